/*
 * Poisons the hero for a set number of steps. The constructor keeps the sprite's original shader
 * and swaps in a purple BlendColorShader. Each Update flickers the blend colour, places bubbles
 * above the head and, outside cutscenes, counts down hurtTimer. Every 30 Updates one step is
 * consumed. Cure restores the saved shader, turns the effect off, removes this component and sets
 * flashingDelay to 60.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.PlayerMovements
{
	public class HeroPoisonMovement : SpriteAnimator
	{
		private readonly PlatformMovement heroMove;

		private readonly SpriteShader origShader;

		private readonly BlendColorShader blend;

		private readonly int dmgPerStep;

		/// <summary>
		/// With the default of 5, steps runs 4, 3, 2, 1 with a dmgPerStep hit each, and the fifth
		/// timeout cures, 150 counted Updates in.
		/// </summary>
		private int steps;

		private int hurtTimer;

		private float currentLightLevel;

		public HeroPoisonMovement(Level level, TextureSprite self, PlatformMovement heroMove, int dmgPerStep = 3, int steps = 5)
			: base(level, self)
		{
			this.heroMove = heroMove;
			this.dmgPerStep = dmgPerStep;
			this.steps = steps;
			hurtTimer = 30;
			origShader = self.Shader;
			blend = new BlendColorShader(_spriteHandler, Color.Purple, 0.6f);
			self.Shader = blend;
		}

		public override void Update(Sprite parent)
		{
			if (level.ticks % 7 == 0)
			{
				if (blend.Color == Color.Purple)
				{
					blend.Color = Color.Green;
				}
				else
				{
					blend.Color = Color.Purple;
				}
			}
			// Reapplies the blend if another shader has replaced it, but only once heroMove's
			// flashingDelay has run out.
			if (self.Shader != blend && heroMove.flashingDelay <= 0)
			{
				self.Shader = blend;
			}
			self.UseEffect = true;
			if (level.ticks % 15 == 0)
			{
				CreateParticleFront();
			}
			if (!level.CutsceneIsPlaying)
			{
				hurtTimer--;
				if (hurtTimer <= 0)
				{
					steps--;
					if (steps <= 0)
					{
						Cure();
					}
					else
					{
						AudioManager.PlaySound("HeroPoisonBlob", "waterStep");
						heroMove.HurtPlayer(dmgPerStep);
						hurtTimer = 30;
					}
				}
			}
			base.Update(parent);
		}

		/// <summary>
		/// Only replaces the step count; hurtTimer keeps its current countdown.
		/// </summary>
		public void RenewPoison(int newSteps)
		{
			steps = newSteps;
		}

		public void Cure()
		{
			AudioManager.PlaySound("HeroPoisonCure", "sndSteamShort");
			self.Shader = origShader;
			self.UseEffect = false;
			self.SpriteAnimators.Remove(this);
			heroMove.flashingDelay = 60;
		}

		private void CreateParticleBack()
		{
			int sprSpitIn = 1 + Utility.Randomize(1);
			string texture = "Effects\\sprSpit" + sprSpitIn + "_103x87_strip6";
			TextureSprite sprite = TextureSprite.CreateSprite(level, texture, 103, 87, self.X, self.Y, self.Layer, true);
			sprite.setOriginMiddle();
			sprite.AddAnimator(new LightweightAnimator(level, sprite, 6, 0.08f + Utility.Randomize(0.02f), activeOnStart: true, updateWithHero: false));
			sprite.IsFlipped = (Utility.Randomize(2) == 0);
		}

		private void CreateParticleFront()
		{
			// The bubble area is a 40x40 square centred 40 pixels above the sprite's position.
			Point pos = self.Position;
			pos.Y -= 40;
			Rectangle bubbleRect = new Rectangle(pos.X - 20, pos.Y - 20, 40, 40);
			level.effects.Bubbles.PlaceParticle(bubbleRect, self.Layer);
		}
	}
}
