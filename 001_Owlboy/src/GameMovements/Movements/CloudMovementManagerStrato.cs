/*
 * Spawns the Strato sky's clouds and mists across a list of parallax layers, then fades them each
 * update by time of day, the hero's position and two flags set from outside. The constructor reads
 * a count and the layer names. LoadAdditionalContent looks up the day/night and optional hue
 * managers, creates sprites per layer and sorts them into three lists. Update and the fade helpers
 * change only alpha or visibility on those lists. StratoCloud gives each normal cloud a renderer
 * that blends two recolored copies of its texture by the hue manager's ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ScreenManagement;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
	public class CloudMovementManagerStrato : SpriteAnimator
	{
		/// <summary>
		/// Mists on layers scrolling at 1 or faster; each loop pass adds one.
		/// </summary>
		readonly List<TextureSprite> frontMists;
		/// <summary>
		/// Mists on layers scrolling from 0.75 up to 1; each loop pass adds two.
		/// </summary>
		readonly List<TextureSprite> backMists;
		readonly List<TextureSprite> cloudList;
		/// <summary>
		/// Every name must be a key of level.layerDictionary, or the lookup in
		/// LoadAdditionalContent throws.
		/// </summary>
		readonly string[] layers; //the parallax layers where the cloud movement will take place
		/// <summary>
		/// Loop passes per layer, not sprites: a back-mist layer with amount 3 yields 6 mists.
		/// </summary>
		readonly int amount;
		DayNightCycleManager dayManager;
		StratoHueManager hueManager;

		/// <summary>
		/// When set, daytime mists fade out slowly even while the hero is inside an obstruction
		/// rectangle.
		/// </summary>
		bool forceFadeMists;
		/// <summary>
		/// When set, Update fades in back mists, fades out everything else and returns before the
		/// time-of-day logic.
		/// </summary>
		bool showBackMistsOnly;

		/// <summary>
		/// Mirrors the last GraphicsInfo.CloudsVisible value seen, so visibility is pushed to the
		/// sprites only when the setting changes.
		/// </summary>
		bool isHidden;

		public CloudMovementManagerStrato(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			// args[0] is the per-layer count; the remaining entries are layer names.
			amount = int.Parse(args[0]);

			layers = args.Skip(1).ToArray();
			self.UpdateOffscreen = true;
			frontMists = new List<TextureSprite>();
			backMists = new List<TextureSprite>();
			cloudList = new List<TextureSprite>();
		}

		public override void LoadAdditionalContent()
		{
			// The level must contain a DayNightCycleManager sprite, while the hue manager is
			// optional and may stay null.
			Sprite dayManagerSprite = level.npcList["DayNightCycleManager"];
			dayManager = dayManagerSprite.MustGetAnimator<DayNightCycleManager>();
			if (level.npcList.ContainsKey("StratoHueManager"))
				hueManager = level.npcList["StratoHueManager"].MustGetAnimator<StratoHueManager>();

			var cam = level.cam;
			int screenW = cam.getRealScreenWidth();
			int screenH = cam.getRealScreenHeight();

			// Shared by every create call, so cloud textures and mist sizes keep cycling across
			// layers instead of restarting per layer.
			int index = 0;
			// Starting at 0 covers every listed layer, since the count was already skipped.
			for (int i = 0; i < layers.Length; i++)
			{
				SpriteList layer = level.layerDictionary[layers[i]];
				// Camera view in this layer's coordinates: the camera position is scaled by the
				// layer's scroll factor and shifted by half a screen to get the top-left corner.
				var camRect = new Rectangle(
					(int)(cam.x * layer.scrollingCoeff.X - screenW / 2f),
					(int)(cam.y * layer.scrollingCoeff.Y - screenH / 2f),
					screenW,
					screenH
				);

				for (int j = 0; j < amount; j++)
				{
					if (layer.scrollingCoeff.X >= 0.75f)
					{
						if (layer.scrollingCoeff.X >= 1f)
						{
							TextureSprite front = CreateMist(ref index, camRect, layer);
							frontMists.Add(front);
						}
						else
						{
							TextureSprite back = CreateMist(ref index, camRect, layer);
							backMists.Add(back);
							TextureSprite back2 = CreateMist(ref index, camRect, layer);
							backMists.Add(back2);
						}
					}
					else
					{
						CreateNormalCloud(ref index, camRect, layer);
					}
				}
			}

			// GetTime is divided by 60 to get the hour, so 1380 gives 23 and the sky starts bare
			// rather than fading out during the first updates.
			float time = dayManager.GetTime();
			float hour = time / 60;
			if (hour >= 22 && hour < 24 || hour < 4)
			{
				HideCloudsInsta();
			}

			if (!GraphicsInfo.CloudsVisible)
				SetCloudsVisible(false);

			base.LoadAdditionalContent();
		}

		public void SetForceFadeMist(bool f)
		{
			forceFadeMists = f;
		}

		/// <summary>
		/// Alpha 0 leaves the mists visible but transparent, and the next Update's fades move them
		/// from there.
		/// </summary>
		public void HideMistInsta()
		{
			if (frontMists.Count > 0)
			{
				foreach (TextureSprite m in frontMists)
				{
					m.Alpha = 0;
				}
			}

			if (backMists.Count > 0)
			{
				foreach (TextureSprite m in backMists)
				{
					m.Alpha = 0;
				}
			}
		}

		/// <summary>
		/// 0.3 is the same level that FadeInFrontMists and FadeInBackMists step toward.
		/// </summary>
		public void ShowMistInsta()
		{
			if (frontMists.Count > 0)
			{
				foreach (TextureSprite m in frontMists)
				{
					m.Alpha = 0.3f;
				}
			}

			if (backMists.Count > 0)
			{
				foreach (TextureSprite m in backMists)
				{
					m.Alpha = 0.3f;
				}
			}
		}

		void SetCloudsVisible(bool v)
		{
			foreach (TextureSprite c in cloudList)
			{
				c.Visible = v;
			}

			if (frontMists.Count > 0)
			{
				foreach (TextureSprite m in frontMists)
				{
					m.Visible = v;
				}
			}

			if (backMists.Count > 0)
			{
				foreach (TextureSprite m in backMists)
				{
					m.Visible = v;
				}
			}
		}

		/// <summary>
		/// Picks a random point inside camRect as the cloud's center, so clouds start spread over
		/// the visible part of the layer.
		/// </summary>
		void CreateNormalCloud(ref int index, Rectangle camRect, SpriteList layer)
		{
			int x = camRect.Left + Utility.Randomize(camRect.Width);
			int y = camRect.Top + Utility.Randomize(camRect.Height);
			
			TextureSprite newCloud;
			// Cycles four cloud textures: 0→cloud_1, 1→cloud_3, 2→cloud_4, any other
			// value→cloud_5, then back to 0.
			switch (index)
			{
				case 0:
					newCloud = TextureSprite.CreateSprite(level, "Levels\\Strato\\_Clouds\\cloud_1", 283, 121, x, y, layer, true);
					index = 1;
					break;
				case 1:
					newCloud = TextureSprite.CreateSprite(level, "Levels\\Strato\\_Clouds\\cloud_3", 314, 295, x, y, layer, true);
					index = 2;
					break;
				case 2:
					newCloud = TextureSprite.CreateSprite(level, "Levels\\Strato\\_Clouds\\cloud_4", 155, 73, x, y, layer, true);
					index = 3;
					break;
				default:
					newCloud = TextureSprite.CreateSprite(level, "Levels\\Strato\\_Clouds\\cloud_5", 83, 65, x, y, layer, true);
					index = 0;
					break;
			}

			newCloud.setOriginMiddle();
			newCloud.IsFlipped = Utility.Randomize(2) == 0;
			var prevScrollCoeff = new Vector2(layer.scrollingCoeff.X, layer.scrollingCoeff.Y);
			// Clouds pass a sixth of the layer's horizontal scroll factor to their parallax
			// movement, and mists pass half.
			var parallax = new CloudParallaxMovement(level, newCloud, layer.scrollingCoeff.X / 6f, prevScrollCoeff);
			parallax.SetHueManager(hueManager);
			newCloud.AddAnimator(parallax);

			// The BlueSky palette must exist in level.ColorSwaps, or the StratoCloud constructor
			// throws.
			var manager = new StratoCloud(level, newCloud, hueManager, "BlueSky");
			newCloud.AddAnimator(manager);

			cloudList.Add(newCloud);
		}

		TextureSprite CreateMist(ref int index, Rectangle camRect, SpriteList layer)
		{
			int w = 0;
			int h = 0;
			// The shared index may be 2 or 3 after normal clouds, so it is folded back to the two
			// mist sizes.
			if (index > 1)
				index = 0;
			switch (index)
			{
				case 0:
					w = 533;
					h = 265;
					index = 1;
					break;
				case 1:
					w = 628;
					h = 314;
					index = 0;
					break;
			}

			int halfW = w / 2;
			int halfH = h / 2;
			// The center range is widened by the mist size, so a mist may overhang the view by
			// half its width. For a 533 wide mist and view left 100, x starts at 100 − 266 = −166.
			int x = camRect.Left - halfW + Utility.Randomize(camRect.Width + w);
			int y = camRect.Top - halfH + Utility.Randomize(camRect.Height + h);

			// The texture name is built from the size, so the w and h pairs must match existing
			// mist assets.
			string tex = "Levels\\Misc\\_Mist\\mist_" + w + "x" + h;
			var mist = TextureSprite.CreateSprite(level, tex, w, h, x, y, layer, true);
			mist.Alpha = 0.3f + Utility.Randomize(0.1f);
			mist.setOriginMiddle();
			if (Utility.Randomize(1) == 0)
			{
				mist.IsFlipped = Utility.Randomize(1) == 0;
			}
			else if (Utility.Randomize(1) == 0)
			{
				mist.flipped = SpriteEffects.FlipVertically;
			}

			mist.AddAnimator(new CloudParallaxMovement(level, mist, layer.scrollingCoeff.X / 2f, new Vector2(layer.scrollingCoeff.X, layer.scrollingCoeff.Y)));
			// Mists take the owner's color swap if it has one; normal clouds get their color from
			// StratoCloud instead.
			if (self.ColorSwap != -1)
			{
				ColorSwap c = level.ColorSwaps[self.ColorSwap];
				mist.Recolor(c);
			}
			return mist;
		}

		public void SetShowBackMists(bool showBackmists)
		{
			showBackMistsOnly = showBackmists;
		}

		public override void Update(Sprite parent)
		{
			bool isPositionObstructed = false;

			if (isHidden)
			{
				if (GraphicsInfo.CloudsVisible)
				{
					isHidden = false;
					SetCloudsVisible(true);
				}
			}
			else
			{
				if (!GraphicsInfo.CloudsVisible)
				{
					isHidden = true;
					SetCloudsVisible(false);
				}
			}

			if (self.definedRectangles != null)
			{
				foreach (Rectangle r in self.definedRectangles)
				{
					if (level.hero.Intersects(r))
						isPositionObstructed = true;
				}
			}

			if (showBackMistsOnly)
			{
				FadeInBackMists(0.001f);
				FadeOutClouds(0.0003f);
				FadeOutFrontMists(0.001f);
				return;
			}
			
			// Hours from 20 to 22 take the slower sunset rates, and from 22 to 6 the faster night
			// rates. For example, 21 uses 0.0003 and 23 or 3 uses 0.0006. The inner check can only
			// match 20 to 22, because hours under 6 fail hour > 6.
			var hour = dayManager.GetTime() / 60;
			if (hour > 20 || hour < 6)
			{
				if (hour > 6 && hour < 22) //sunrise && sunset
				{
					FadeOutClouds(0.0003f);
					FadeOutFrontMists(0.001f);
					FadeOutBackMists(0.001f);
				}
				else //night
				{
					FadeOutClouds(0.0006f);
					FadeOutFrontMists(0.0015f);
					FadeOutBackMists(0.0015f);
				}
			}
			else
			{
				FadeInClouds(0.0005f);
				// In daytime, mists show only while the hero is inside one of the owner's defined
				// rectangles.
				if (isPositionObstructed && !forceFadeMists)
				{
					FadeInFrontMists(0.001f);
					FadeInBackMists(0.001f);
				}
				else
				{
					if (forceFadeMists)
					{
						FadeOutFrontMists(0.0003f);
						FadeOutBackMists(0.0003f);
					}
					else
					{
						FadeOutFrontMists(0.001f);
						FadeOutBackMists(0.001f);
					}
				}
			}

			base.Update(parent);
		}

		/// <summary>
		/// A step of 1 takes any alpha in [0,1] to 0 after the clamp, so everything becomes
		/// transparent in one call.
		/// </summary>
		public void HideCloudsInsta()
		{
			FadeOutClouds(1);
			FadeOutFrontMists(1);
			FadeOutBackMists(1);
		}

		void FadeOutBackMists(float fadePerStep)
		{
			if (backMists.Count > 0)
			{
				foreach (TextureSprite m in backMists)
				{
					if (m.Alpha > 0)
					{
						m.Alpha -= fadePerStep;
						m.Alpha = Utility.Clamp(m.Alpha, 0, 1f);
					}
				}
			}
		}

		void FadeOutFrontMists(float fadePerStep)
		{
			if (frontMists.Count > 0)
			{
				foreach (TextureSprite m in frontMists)
				{
					if (m.Alpha > 0)
					{
						m.Alpha -= fadePerStep;
						m.Alpha = Utility.Clamp(m.Alpha, 0, 1f);
					}
				}
			}
		}

		void FadeInFrontMists(float fadePerStep)
		{
			foreach (TextureSprite m in frontMists)
			{
				m.Alpha = Utility.StepTowards(m.Alpha, fadePerStep, 0.3f);
			}
		}

		void FadeInBackMists(float fadePerStep)
		{
			foreach (TextureSprite m in backMists)
			{
				m.Alpha = Utility.StepTowards(m.Alpha, fadePerStep, 0.3f);
			}
		}

		/// <summary>
		/// Adds the step while alpha is under 1. At 0.0005 per update a cloud goes from 0 to full
		/// in about 2000 updates.
		/// </summary>
		void FadeInClouds(float fadePerStep)
		{
			foreach (TextureSprite c in cloudList)
			{
				if (c.Alpha < 1)
				{
					c.Alpha += fadePerStep;
				}
			}
		}

		void FadeOutClouds(float fadePerStep)
		{
			foreach (TextureSprite c in cloudList)
			{
				if (c.Alpha > 0)
				{
					c.Alpha -= fadePerStep;
					c.Alpha = Utility.Clamp(c.Alpha, 0, 1f);
				}
			}
		}
	}

	class StratoCloud : SpriteAnimator
	{
		/// <summary>
		/// Owned by this animator and installed as the sprite's renderer; Update writes its blend
		/// ratio before each draw.
		/// </summary>
		readonly StratoCloudRenderer render;
		readonly StratoHueManager stratoManager;
		
		public StratoCloud(Level level, TextureSprite self, StratoHueManager stratoManager, string paletteName) : base(level, self)
		{
			this.stratoManager = stratoManager;
			ColorSwap b = GetSwap(paletteName);
			render = new StratoCloudRenderer(level.sprites, self, null, b);
			self.SpriteRenderer = render;
		}

		public override void Update(Sprite parent)
		{
			// Without a hue manager the ratio stays 0, so the cloud always draws in the BlueSky
			// colors.
			if (stratoManager != null)
				render.AtoBRatio = stratoManager.GreenRatio;
			base.Update(parent);
		}

		ColorSwap GetSwap(string paletteName)
		{
			foreach (ColorSwap swap in level.ColorSwaps)
			{
				if (swap.Id == paletteName)
					return swap;
			}
			throw new Exception("Couldn't find the " + paletteName + " palette, which is required for Strato.");
		}

		/// <summary>
		/// Holds two atlas frames of the sprite's texture: "green" from swap a (the source itself
		/// when a is null, as StratoCloud passes) and "blue" from swap b. Each draw points texture
		/// slot 0 at one or both frames.
		/// </summary>
		class StratoCloudRenderer : TextureSpriteRenderer
		{
			readonly DrawInfo greenDrawInfo;
			readonly DrawInfo blueDrawInfo;
			readonly TextureSprite self;
			public float AtoBRatio;

			public StratoCloudRenderer(SpriteHandler spriteHandler, TextureSprite self, ColorSwap a, ColorSwap b) : base(spriteHandler)
			{
				this.self = self;
				TextureAtlasManager atlasManager = spriteHandler.AtlasManager;
				string texName = self.TexRenderer.Texture[0];
				Texture2D source = self.TexRenderer._texture[0];
				Texture2D recoloredTexA = a == null ? source : GetRecoloredTexture(spriteHandler, source, a, texName);
				Texture2D recoloredTexB = b == null ? source : GetRecoloredTexture(spriteHandler, source, b, texName);
				var frameToA = new Frame(recoloredTexA, self.TexRenderer.SourceRect);
				var frameToB = new Frame(recoloredTexB, self.TexRenderer.SourceRect);
				greenDrawInfo = atlasManager.AddFrame("CloudStuff", frameToA);
				blueDrawInfo = atlasManager.AddFrame("CloudStuff", frameToB);
				// A single-slot collection whose slot 0 the draw methods rewrite before every
				// DrawSprite.
				_texture = new TextureCollection(this, 1);
			}

			/// <summary>
			/// Does the same as Draw but passes the tint through.
			/// </summary>
			public override void DrawTinted(ScaledSpriteBatch sb, Sprite parent, Color tint)
			{
				float origAlpha = parent.Alpha;
				float ratio = AtoBRatio;

				if (ratio <= 0)
				{
					_texture[0] = blueDrawInfo.texture;
					SourceRect = blueDrawInfo.area;
					DrawSprite(sb, parent, 0, 0, tint);
					return;
				}

				if (ratio >= 1)
				{
					_texture[0] = greenDrawInfo.texture;
					SourceRect = greenDrawInfo.area;
					DrawSprite(sb, parent, 0, 0, tint);
					return;
				}

				// Between 0 and 1 it draws green at full alpha, then blue over it at (1 − ratio) ×
				// alpha. At ratio 0.25 and alpha 0.8, blue is drawn at 0.6. The alpha is then
				// restored so the fades in the manager see the original value.
				_texture[0] = greenDrawInfo.texture;
				SourceRect = greenDrawInfo.area;
				self.Alpha = origAlpha;
				DrawSprite(sb, parent, 0, 0, tint);
				_texture[0] = blueDrawInfo.texture;
				SourceRect = blueDrawInfo.area;
				self.Alpha = (1 - ratio) * origAlpha;
				DrawSprite(sb, parent, 0, 0, tint);
				self.Alpha = origAlpha;
			}

			public override void Draw(ScaledSpriteBatch sb, Sprite parent)
			{
				float origAlpha = parent.Alpha;
				float ratio = AtoBRatio;

				if (ratio <= 0)
				{
					_texture[0] = blueDrawInfo.texture;
					SourceRect = blueDrawInfo.area;
					DrawSprite(sb, parent, 0, 0);
					return;
				}

				if (ratio >= 1)
				{
					_texture[0] = greenDrawInfo.texture;
					SourceRect = greenDrawInfo.area;
					DrawSprite(sb, parent, 0, 0);
					return;
				}

				_texture[0] = greenDrawInfo.texture;
				SourceRect = greenDrawInfo.area;
				self.Alpha = origAlpha;
				DrawSprite(sb, parent, 0, 0);
				_texture[0] = blueDrawInfo.texture;
				SourceRect = blueDrawInfo.area;
				self.Alpha = (1 - ratio) * origAlpha;
				DrawSprite(sb, parent, 0, 0);
				self.Alpha = origAlpha;
			}

			static Texture2D GetRecoloredTexture(SpriteHandler spriteHandler, Texture2D source, ColorSwap swap,
				string texName)
			{
				return TextureHandler.GetRecoloredTexture(texName, swap, spriteHandler.LoadHandle);
			}
		}
	}
}
