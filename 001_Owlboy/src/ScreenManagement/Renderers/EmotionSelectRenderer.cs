/*
 * Draws up to three emotion pictures, happy, angry and optionally sad, on a circle of Radius
 * around the parent sprite. Each is cut from its own 37-pixel-tall row of one texture, stacked
 * happy, angry, sad. Selected picks which one pulses in size at full opacity, while the others
 * stay at normal size and slightly transparent. Each picture's x uses the cosine of its angle,
 * while y uses the sine of that angle plus π when IsFlipped, which negates the sine and mirrors
 * the picture vertically about the parent's y plus 5. The pulse advances once per Draw call, so
 * its speed follows the draw rate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement.Renderers
{
	public class EmotionSelectRenderer : TextureSpriteRenderer
	{
		private int radius;

		public static int pictureWidth = 37;

		public static int pictureHeight = 37;

		/// <summary>
		/// All three angles start at π/2, where cosine is 0 and sine is 1, so until changed the
		/// pictures share the point Radius below the parent's y plus 5.
		/// </summary>
		private float angleHappy = (float)Math.PI / 2f;

		private float angleSad = (float)Math.PI / 2f;

		private float angleAngry = (float)Math.PI / 2f;

		/// <summary>
		/// 0 selects none and keeps the pulse reset; 1, 2 and 3 select happy, angry and sad.
		/// </summary>
		private int selected;

		private bool isFlipped;

		private bool showSad = true;

		public bool showArrow;

		public float aimAngle;

		private float zoomStep;

		public bool ShowSad
		{
			get
			{
				return showSad;
			}
			set
			{
				showSad = value;
			}
		}

		public EmotionSelectRenderer(SpriteHandler spriteHandler)
			: base(spriteHandler)
		{
		}

		public EmotionSelectRenderer(SpriteHandler spriteHandler, string texture)
			: base(spriteHandler)
		{
			textureName = new string[1]
			{
				texture
			};
		}

		public EmotionSelectRenderer(SpriteHandler spriteHandler, Texture2D texture)
			: base(spriteHandler)
		{
			_texture = new TextureCollection(this, texture);
		}

		public void loadTexture()
		{
			Texture = textureName;
		}

		public int Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
			}
		}

		public float AngleHappy
		{
			get
			{
				return angleHappy;
			}
			set
			{
				angleHappy = value;
			}
		}

		public float AngleSad
		{
			get
			{
				return angleSad;
			}
			set
			{
				angleSad = value;
			}
		}

		public float AngleAngry
		{
			get
			{
				return angleAngry;
			}
			set
			{
				angleAngry = value;
			}
		}

		public int Selected
		{
			get
			{
				return selected;
			}
			set
			{
				selected = value;
			}
		}

		public bool IsFlipped
		{
			get
			{
				return isFlipped;
			}
			set
			{
				isFlipped = value;
			}
		}

		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// Scale swings between 0.8 and 1.2. It is computed before the step advances, so the
			// first frame after a selection starts at 1.
			float zoomedScale = (float)Math.Sin(zoomStep) * 0.2f + 1f;
			zoomStep += 0.1f;
			// Resetting here makes the pulse restart from scale 1 whenever a picture becomes
			// selected.
			if (selected == 0)
			{
				zoomStep = 0f;
			}
			float normalScale = 1f;
			float scale = 0f;
			// Alpha 180 of 255 dims the unselected pictures.
			Color dimmedColor = new Color(255, 255, 255, 180);
			Color color;
			if (selected == 1)
			{
				scale = zoomedScale;
				color = Color.White;
			}
			else
			{
				scale = normalScale;
				color = dimmedColor;
			}
			float angle = angleHappy;
			if (isFlipped)
			{
				angle += (float)Math.PI;
			}
			// The origin is 18,18 by integer division of 37, so the destination point is the
			// picture's center and scaling grows it about that center.
			spriteBatch.Draw(_texture[0], new Rectangle((int)(parent.X + Math.Cos(angleHappy) * radius), (int)(parent.Y + 5.0 + Math.Sin(angle) * radius), (int)(pictureWidth * scale), (int)(pictureHeight * scale)), new Rectangle(0, 0, pictureWidth, pictureHeight), color, 0f, new Vector2(pictureWidth / 2, pictureHeight / 2), SpriteEffects.None, 0f);
			if (selected == 2)
			{
				scale = zoomedScale;
				color = Color.White;
			}
			else
			{
				scale = normalScale;
				color = dimmedColor;
			}
			angle = angleAngry;
			if (isFlipped)
			{
				angle += (float)Math.PI;
			}
			spriteBatch.Draw(_texture[0], new Rectangle((int)(parent.X + Math.Cos(angleAngry) * radius), (int)(parent.Y + 5.0 + Math.Sin(angle) * radius), (int)(pictureWidth * scale), (int)(pictureHeight * scale)), new Rectangle(0, pictureHeight, pictureWidth, pictureHeight), color, 0f, new Vector2(pictureWidth / 2, pictureHeight / 2), SpriteEffects.None, 0f);
			// With ShowSad off the sad picture is not drawn, even when selected is 3.
			if (!showSad)
			{
				return;
			}
			if (selected == 3)
			{
				scale = zoomedScale;
				color = Color.White;
			}
			else
			{
				scale = normalScale;
				color = dimmedColor;
			}
			angle = angleSad;
			if (isFlipped)
			{
				angle += (float)Math.PI;
			}
			spriteBatch.Draw(_texture[0], new Rectangle((int)(parent.X + Math.Cos(angleSad) * radius), (int)(parent.Y + 5.0 + Math.Sin(angle) * radius), (int)(pictureWidth * scale), (int)(pictureHeight * scale)), new Rectangle(0, 2 * pictureHeight, pictureWidth, pictureHeight), color, 0f, new Vector2(pictureWidth / 2, pictureHeight / 2), SpriteEffects.None, 0f);
		}
	}
}
