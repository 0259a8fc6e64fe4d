/*
 * Builds a pause bar of four icon buttons over a half-transparent black strip and highlights the
 * icon under the mouse. The constructor places the strip, a speech-bubble label driven by a
 * MenuItem, and the icons, each tagged with its label text. When mouse control is on, Update finds
 * the hovered icon, pulses its size, dims the others and shows the hovered label in the bubble.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{
	public class PauseMainMenu : SpriteAnimator
	{
		private TextureSprite[] options;
		private SpriteList currentLayer;
		private SpeechBubbleSprite text;
		private int selected;
		private float zoomStep;
		private int numIcons = 4;

		public PauseMainMenu(SpriteHandler sprites, SpriteList currentLayer)
			: base(sprites)
		{

			this.currentLayer = currentLayer;
			selected = 0;
			zoomStep = 0.0f;
			active = true;

			TextureSprite bg;
			bg = new TextureSprite(sprites, "black", 32, 32);
			bg.SetDestinationRectHeight(32);
			bg.SetDestinationRectWidth(533);
			bg.origin = Vector2.Zero;
			bg.X = 533;
			bg.Y = 500;
			bg.Alpha = 0.5f;

			Room area = new Room();
			area.minX = 533;
			area.maxX = 1066;
			area.minY = 300;
			area.maxY = 600;

			SpeechBubbleSprite deetText;
			deetText = new SpeechBubbleSprite(_spriteHandler, "speechBubble", "SpriteFont3", "miniFont");
			deetText.displayText = "Gunners"; //dummy text
			deetText.textColor = new Color(69, 41, 43);
			SpeechBubbleRenderer speechRender = deetText.SpriteRenderer as SpeechBubbleRenderer;
			speechRender.showArrow = false;
			speechRender.CenterText = true;
			speechRender.SpeechBubbleTileHeight = 13;
			speechRender.SpeechBubbleTileWidth = 6;
			deetText.Y = 560;

			MenuItem menu = new MenuItem(sprites, speechRender, 0, area, null, deetText);

			deetText.AddAnimator(menu);
			deetText.AddToLayer(currentLayer);

			currentLayer.AddSprite(bg);

			text = deetText;

			// The icons, 45 units apart, are centred in the area: 533 + 266 - 90 gives 709. With
			// the 18 added below, the icon centres land at 727, 772, 817 and 862.
			int startPos = area.minX + ((area.maxX - area.minX) / 2) - (45 * numIcons) / 2;

			options = new TextureSprite[numIcons];

			string[] optionNames = new string[] { "Gunners", "Items", "Options", "Quit Game" };

			for (int i = 0; i < numIcons; i++)
			{
				TextureSprite option = new TextureSprite(sprites, "menuOptions", 37, 37);
				// The collision box is shifted by half the icon size to match the centred origin
				// set below, so mouse hits line up with the drawn icon.
				option.collisionDefinition = new Rectangle(-18, -18, 37, 37);

				TextureSpriteAnimator animator = new TextureSpriteAnimator(sprites, numIcons);

				for (int j = 0; j < numIcons; j++)
				{
					animator.setAnimationDetails(j, 1, -1, 0, 0.15f, -1, "", 0, null);
				}

				animator.active = true;
				animator.Loop = true;
				// Each icon plays the animation with its own index, so the four show different
				// entries of the same sheet.
				animator.setAnimation(i, true, 0);
				option.AddAnimator(animator);
				option.AlterableStrings["label"] = optionNames[i];

				option.setOriginMiddle();
                option.Y = 516;
                option.X = startPos + (45 * i) + 18; //gah deal with these center origins

				currentLayer.AddSprite(option);
				options[i] = option;
			}

		}

		public override void Update(Sprite parent)
		{
			// Zoom swings between 0.8 and 1.2 as zoomStep grows by 0.1 per update. The reset below
			// is keyed on the previous update's selection, so the pulse restarts at 1.0 when an
			// icon becomes hovered.
			float zoom = 1.0f + ((float)Math.Sin(zoomStep) * 0.2f);
			zoomStep += 0.1f;

			if (selected < 0)
			{
				zoomStep = 0f;
			}

			base.Update(parent);

			if (active)
			{
				var keyboard = Input.State;

				// Selection is cleared on every update and set only from the mouse. When boxes
				// overlap, the highest index wins.
				selected = -1;

				if (Input.mouseControl)
				{
					Rectangle mouser = new Rectangle((int)Input.adjustedMousePos.X, (int)Input.adjustedMousePos.Y, 1, 1);

					for (int i = 0; i < numIcons; i++)
					{
						if (mouser.Intersects(options[i].collisionRect))
						{
							selected = i;
						}
					}
				}

				for (int i = 0; i < numIcons; i++)
				{
					float enlarge = 1.0f;

					if (selected != i)
					{
						options[i].Alpha = 0.5f;
					}
					else
					{
						enlarge = zoom;
						options[i].Alpha = 1.0f;

						text.displayText = options[i].AlterableStrings["label"];
					}

					// Size is rebuilt from 37 on every update, so an icon that stops being hovered
					// drops straight back to 37.
					options[i].DestinationRect = new Rectangle(options[i].X, options[i].Y, (int)(37 * enlarge), (int)(37 * enlarge));
				}

				text.Visible = (selected >= 0);
			}
		}
	}
}
