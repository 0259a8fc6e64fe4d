/*
 * Keeps the hero burning for as long as this component stays in the sprite's animator list. Each
 * Update flickers the sprite's FullColorShader, spawns flame, steam and dust effects, tints the
 * screen, and hurts the hero on a timer. Extinguish ends the fire: it resets the colours, turns
 * the effect off and removes the component. Update calls it when extinguishDelay runs out, when
 * fireDamage is used up by certain animation edges, or when a cutscene plays. Extinguish relies on
 * the shader field that Update stores, so it can reset the shader colour only after at least one
 * Update has run.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.PlayerMovements
{
	public class HeroIgniteMovement : SpriteAnimator
	{
		/// <summary>
		/// How many qualifying animation edges the fire survives. It defaults to 3, so the first
		/// two edges give a gold flash and the third extinguishes. SetFireDamage replaces the
		/// value.
		/// </summary>
		public int fireDamage;

		/// <summary>
		/// The first self-damage lands on the 30th Update, and later ones every 30 Updates after
		/// that.
		/// </summary>
		private int hurtTimer;

		/// <summary>
		/// Burn-out countdown: with 180, the fire ends on the 180th Update whatever fireDamage
		/// holds.
		/// </summary>
		private int extinguishDelay;

		private PlatformMovement heroMove;

		private float currentLightLevel;

		private float baseLightLevel;

		private float maxVariance;

		private Color tint;

		private FullColorShader shader;

		public HeroIgniteMovement(Level level, TextureSprite self, PlatformMovement heroMove)
			: base(level, self)
		{
			this.heroMove = heroMove;
			fireDamage = 3;
			hurtTimer = 30;
			baseLightLevel = 0.1f;
			maxVariance = 0.1f;
			tint = Color.Red;
			extinguishDelay = 180;
		}

		public override void Update(Sprite parent)
		{
			// True while animation 25, 29 or 80 plays. It picks the front particle spread and the
			// dust arguments below.
			bool isFlying = heroMove.animator.IsAnimationPlaying(25, 29, 80);
			if (Input.mouseControl)
			{
				level.guiUpdater.SetTooltipRight("spin", "mouseLeft");
			}
			else
			{
				level.guiUpdater.SetTooltipRight("spin", "X");
			}
			// Stored in the field for Extinguish. The as-cast gives null for other shader types,
			// and both uses guard against that.
			shader = (self.TexRenderer.shader as FullColorShader);
			if (level.ticks % 7 == 0 && shader != null)
			{
				// Every 7 ticks the colour alternates between DarkRed and a darker red.
				shader.SetColor((shader.color == Color.DarkRed) ? new Color(64, 0, 0) : Color.DarkRed);
			}
			self.TexRenderer.SetUseEffect(true);
			if (level.ticks % 5 == 0)
			{
				CreateIgniteParticleFront(isFlying);
			}
			// The level moves 0.02 per Update toward baseLightLevel and then gets random jitter.
			// For example, 0.1 with no jitter gives alpha (int)25.5 = 25, and Math.Max raises
			// negative results to 0.
			currentLightLevel = Utility.StepTowards(currentLightLevel, 0.02f, baseLightLevel);
			int alpha = (int)((255f * (currentLightLevel + Utility.Randomize(maxVariance))));
			alpha = Math.Max(alpha, 0);
			if (!GameInfo.Options.DisableFlash)
			{
				level.MainGameFrame.BackBufferColor = tint;
				level.MainGameFrame.ScreenFade = alpha;
			}
			if (level.ticks % 10 == 0)
			{
				CreateIgniteParticleBack(spread: false);
				AudioManager.PlaySound("HeroIgniteSteam", "kickoff");
				Rectangle collisionRect = self.collisionRect;
				int posX = collisionRect.X + Utility.Randomize(collisionRect.Width);
				int posY = collisionRect.Y + Utility.Randomize(collisionRect.Height);
				if (isFlying)
				{
					level.effects.CreateDustEffect(posX, posY, 32, self.Layer, 0.005f, -0.5f, -1f, -3f, 3f, 1f, 1.5f);
				}
				else
				{
					level.effects.CreateDustEffect(posX, posY, 32, self.Layer, 0.005f, -0.5f, -1f, 0f, 0f, 1f, 1.5f);
				}
			}
			hurtTimer--;
			if (hurtTimer <= 0)
			{
				AudioManager.PlaySound("HeroIgniteHurtOtus", "Flame");
				heroMove.HurtPlayer(5);
				hurtTimer = 30;
			}
			extinguishDelay--;
			if (extinguishDelay <= 0)
			{
				fireDamage = 0;
				Extinguish();
			}
			else
			{
				TextureSpriteAnimator playerAnimator = heroMove.Animator;
				// Each flag is an edge, true only on the Update the animator enters the animation.
				// For 29 and 80 it is also true when frame 5 or 0 comes round again, so a held
				// animation counts once per entry or loop.
				bool wasFlying = playerAnimator.CurrentAnimation == 29 && (playerAnimator.LastAnimation != 29 || (playerAnimator.CurrentFrame == 5 && playerAnimator.LastFrame != 5));
				bool wasNinjaRolling = playerAnimator.CurrentAnimation == 80 && (playerAnimator.LastAnimation != 80 || (playerAnimator.CurrentFrame == 0 && playerAnimator.LastFrame != 0));
				bool wasHurt = playerAnimator.CurrentAnimation == 25 && playerAnimator.LastAnimation != 25;
				bool wasLandFromFly = playerAnimator.CurrentAnimation == 26 && playerAnimator.CurrentFrame == 0 && playerAnimator.LastFrame != 0;
				if (wasHurt || wasFlying || wasNinjaRolling || wasLandFromFly)
				{
					// Each edge costs one point. At 0 the fire goes out; otherwise a gold flash, a
					// sound and 10 spread flames mark the hit.
					fireDamage--;
					if (fireDamage <= 0)
					{
						Extinguish();
					}
					else
					{
						level.MainGameFrame.SetScreenFlashEffect(Color.Gold, 0.25f, 0.05f);
						AudioManager.PlaySound("HeroIgniteTryExtinguish", "crushSmall");
						for (int i = 0; i < 10; i++)
						{
							CreateIgniteParticleFront(spread: true);
						}
					}
				}
				if (level.CutsceneIsPlaying)
				{
					fireDamage = 0;
					Extinguish();
				}
			}
			base.Update(parent);
		}

		public void SetFireDamage(int dmg)
		{
			fireDamage = dmg;
		}

		/// <summary>
		/// Also gives heroMove a flashingDelay of 60 and bursts 30 dust puffs at the hero's centre
		/// height.
		/// </summary>
		public void Extinguish()
		{
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
			AudioManager.PlaySound("HeroIgniteExtinguish", "impact");
			self.Tint = Color.White;
			if (shader != null)
			{
				shader.SetColor(Color.White);
			}
			self.TexRenderer.SetUseEffect(false);
			self.SpriteAnimators.Remove(this);
			heroMove.flashingDelay = 60;
			for (int i = 0; i < 30; i++)
			{
				level.effects.CreateDustEffect(self.X, self.CenterY, 32, self.Layer, -0.005f, -2f, -2f, -2f, 2f, 1f, 1.5f);
			}
		}

		/// <summary>
		/// Spawns a flame behind the hero at a random point in its collision rectangle. The flame
		/// plays 8 frames at a randomized speed, fades, drifts with gravity -0.05, and is deleted
		/// off screen. With spread it is pushed away from the hero's centre at speed 5 plus jitter,
		/// with 0.25 friction on both axes.
		/// </summary>
		private void CreateIgniteParticleBack(bool spread)
		{
			Rectangle collisionRect = self.collisionRect;
			int posX = collisionRect.X + Utility.Randomize(collisionRect.Width);
			int posY = collisionRect.Y + Utility.Randomize(collisionRect.Height);
			TextureSprite sprite = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\sprFireBreath_39x53_strip8", 39, 53, posX, posY, self.Layer, true);
			LightweightAnimator animator = new LightweightAnimator(level, sprite, 8, 0.06f + Utility.Randomize(0.04f), activeOnStart: false, updateWithHero: false);
			sprite.AddAnimator(animator);
			sprite.setOriginMiddle();
			FadeOutAndDestroy fader = new FadeOutAndDestroy(level, sprite, 0.05f, 30);
			sprite.AddAnimator(fader);
			sprite.angle = Utility.ToRadians(260 + Utility.Randomize(20));
			sprite.zOrder = 300001;
			ParticleMovement mover = new ParticleMovement(level.sprites, sprite);
			mover.gravity = -0.05f;
			sprite.zOrder = -1000000;
			if (spread)
			{
				float dir = Geometry.PointDirection(Utility.AsVector2(self.Center), sprite.Pos);
				Vector2 vel = Geometry.ToVector(5f + Utility.Randomize(1f), dir);
				mover.hspeed = vel.X;
				mover.vspeed = vel.Y;
				mover.frictionX = 0.25f;
				mover.frictionY = 0.25f;
			}
			sprite.AddAnimator(mover);
			sprite.AddAnimator(new DeleteOffScreen(level, sprite));
		}

		/// <summary>
		/// Front flame: tinted OrangeRed, 13 frames, gravity -0.1, drawn at zOrder 300001.
		/// </summary>
		private void CreateIgniteParticleFront(bool spread)
		{
			Rectangle collisionRect = self.collisionRect;
			int posX = collisionRect.X + Utility.Randomize(collisionRect.Width);
			int posY = collisionRect.Y + Utility.Randomize(collisionRect.Height);
			TextureSprite sprite = TextureSprite.CreateSprite(level, "Effects\\flair_35x37_strip13", 35, 37, posX, posY, self.Layer, true);
			LightweightAnimator animator = new LightweightAnimator(level, sprite, 13, 0.06f + Utility.Randomize(0.04f), activeOnStart: false, updateWithHero: false);
			sprite.AddAnimator(animator);
			sprite.setOriginMiddle();
			sprite.Tint = Color.OrangeRed;
			FadeOutAndDestroy fader = new FadeOutAndDestroy(level, sprite, 0.05f, 30);
			sprite.AddAnimator(fader);
			sprite.angle = Utility.ToRadians(80 + Utility.Randomize(20));
			sprite.zOrder = 300001;
			ParticleMovement mover = new ParticleMovement(level.sprites, sprite);
			mover.gravity = -0.1f;
			if (spread)
			{
				float dir = Geometry.PointDirection(Utility.AsVector2(self.Center), sprite.Pos);
				Vector2 vel = Geometry.ToVector(5f + Utility.Randomize(1f), dir);
				mover.hspeed = vel.X;
				mover.vspeed = vel.Y;
				mover.frictionX = 0.25f;
				// Spread flames keep vertical speed within -3..3. Those with positive vspeed also
				// get gravity -0.2, which reverses them sooner.
				if (mover.vspeed > 0f)
				{
					mover.gravity = -0.2f;
					mover.vspeed = Utility.Clamp(mover.vspeed, 0f, 3f);
				}
				else
				{
					mover.vspeed = Utility.Clamp(mover.vspeed, -3f, 0f);
				}
			}
			sprite.AddAnimator(mover);
			sprite.AddAnimator(new DeleteOffScreen(level, sprite));
		}
	}
}
