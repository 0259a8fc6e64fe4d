/*
 * Keeps the hero electrified for as long as this component is in the sprite's animator list. Every
 * 3 ticks it toggles the shader colour and drops a spark. Each Update tints the screen light blue
 * with a jittered alpha, and a timer hurts the hero. Unlike the fire effect, one qualifying
 * animation edge ends it at once with a flash, stopped spark sounds and a burst of 15 outward
 * particles. It has no countdown of its own.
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
	public class HeroLightningMovement : SpriteAnimator
	{
		public int lightningDmg;

		/// <summary>
		/// The first hit comes after 30 Updates; the timer then resets to 15, so later hits come
		/// twice as often.
		/// </summary>
		private int hurtTimer;

		private PlatformMovement heroMove;

		private float currentLightLevel;

		private float baseLightLevel;

		private float maxVariance;

		private Color tint;

		public HeroLightningMovement(Level level, TextureSprite self, PlatformMovement heroMove)
			: base(level, self)
		{
			this.heroMove = heroMove;
			lightningDmg = 5;
			hurtTimer = 30;
			baseLightLevel = 0.1f;
			maxVariance = 0.1f;
			tint = Color.LightBlue;
		}

		public override void Update(Sprite parent)
		{
			bool isFlying = heroMove.animator.IsAnimationPlaying(25, 29, 80);
			// The sprite's shader must be a FullColorShader, because the colour calls below
			// dereference this result.
			FullColorShader shader = self.TexRenderer.shader as FullColorShader;
			if (level.ticks % 3 == 0)
			{
				// The colour alternates between White and a dark blue every 3 ticks.
				if (shader.color == Color.White)
				{
					shader.SetColor(new Color(0, 0, 64));
				}
				else
				{
					shader.SetColor(Color.White);
				}
			}
			self.TexRenderer.SetUseEffect(true);
			if (level.ticks % 3 == 0)
			{
				// Each spark's depth is 100000 minus a random value, so the sparks vary in draw
				// order.
				CreateSparkParticle(100000 - Utility.Randomize(200000));
			}
			currentLightLevel = Utility.StepTowards(currentLightLevel, 0.02f, baseLightLevel);
			// The level steps 0.02 toward 0.1, gets random jitter, and is multiplied by 255, with
			// negatives raised to 0. For example, 0.1 with no jitter gives 25.
			int alpha = (int)((255f * (currentLightLevel + Utility.Randomize(maxVariance))));
			alpha = Math.Max(alpha, 0);
			level.MainGameFrame.BackBufferColor = tint;
			level.MainGameFrame.ScreenFade = alpha;
			hurtTimer--;
			if (hurtTimer <= 0)
			{
				AudioManager.PlayRandomSound("spark1", "spark2", "spark3", "spark4", "spark5");
				heroMove.HurtPlayer(3);
				hurtTimer = 15;
			}
			TextureSpriteAnimator playerAnimator = heroMove.Animator;
			// These are edge checks, true only on the Update an animation is entered. For 29 and
			// 80 they are also true when the loop comes back to frame 5 or 0.
			bool wasFlying = playerAnimator.CurrentAnimation == 29 && (playerAnimator.LastAnimation != 29 || (playerAnimator.CurrentFrame == 5 && playerAnimator.LastFrame != 5));
			bool wasNinjaRolling = playerAnimator.CurrentAnimation == 80 && (playerAnimator.LastAnimation != 80 || (playerAnimator.CurrentFrame == 0 && playerAnimator.LastFrame != 0));
			bool wasHurt = playerAnimator.CurrentAnimation == 25 && playerAnimator.LastAnimation != 25;
			bool wasLandFromFly = playerAnimator.CurrentAnimation == 26 && playerAnimator.CurrentFrame == 0 && playerAnimator.LastFrame != 0;
			// Any edge ends the effect immediately. All five spark sounds are stopped so none
			// keeps playing, then 5 back and 10 front particles burst outward.
			if (wasHurt || wasFlying || wasNinjaRolling || wasLandFromFly)
			{
				level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
				AudioManager.PlaySound("HeroLightningExtinguish", "impact");
				self.Tint = Color.White;
				shader.SetColor(Color.White);
				self.TexRenderer.SetUseEffect(false);
				self.SpriteAnimators.Remove(this);
				AudioManager.stopSound("spark1");
				AudioManager.stopSound("spark2");
				AudioManager.stopSound("spark3");
				AudioManager.stopSound("spark4");
				AudioManager.stopSound("spark5");
				for (int i = 0; i < 5; i++)
				{
					CreateLightningParticleBack(spread: true);
				}
				for (int j = 0; j < 5 * 2; j++)
				{
					CreateLightningParticleFront(spread: true);
				}
			}
			base.Update(parent);
		}

		/// <summary>
		/// Background burst particle: a 4-frame spark at a random rotation, placed at a random
		/// point in the collision rectangle, fading after 10 and drawn at -1000000. Only with
		/// spread does it move, outward at speed 5 plus jitter with 0.25 friction.
		/// </summary>
		private void CreateLightningParticleBack(bool spread)
		{
			Rectangle collisionRect = self.collisionRect;
			int posX = collisionRect.X + Utility.Randomize(collisionRect.Width);
			int posY = collisionRect.Y + Utility.Randomize(collisionRect.Height);
			TextureSprite sprite = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\sprSpark_36x36_strip4", 36, 36, posX, posY, self.Layer, true);
			LightweightAnimator animator = new LightweightAnimator(level, sprite, 4, 0.06f, activeOnStart: false, updateWithHero: false);
			sprite.AddAnimator(animator);
			sprite.setOriginMiddle();
			FadeOutAndDestroy fader = new FadeOutAndDestroy(level, sprite, 0.03f + Utility.Randomize(0.02f), 10);
			sprite.AddAnimator(fader);
			sprite.angle = Utility.ToRadians(Utility.Randomize(360));
			sprite.zOrder = -1000000;
			sprite.AddAnimator(new DeleteOffScreen(level, sprite));
			if (spread)
			{
				ParticleMovement mover = new ParticleMovement(level.sprites, sprite);
				float dir = Geometry.PointDirection(Utility.AsVector2(self.Center), sprite.Pos);
				Vector2 vel = Geometry.ToVector(5f + Utility.Randomize(1f), dir);
				mover.hspeed = vel.X;
				mover.vspeed = vel.Y;
				mover.frictionX = 0.25f;
				mover.frictionY = 0.25f;
				sprite.AddAnimator(mover);
			}
		}

		/// <summary>
		/// Ambient spark with no motion. It picks a numbered texture from 1 plus a rounded random
		/// value, plays 3 frames, and fades at a randomized rate and delay at the given depth.
		/// </summary>
		private void CreateSparkParticle(int zOrder)
		{
			Rectangle collisionRect = self.collisionRect;
			int posX = collisionRect.X + Utility.Randomize(collisionRect.Width);
			int posY = collisionRect.Y + Utility.Randomize(collisionRect.Height);
			int sparkY = 1 + Utility.Round(Utility.Randomize(3));
			TextureSprite sprite = TextureSprite.CreateSprite(level, "Effects\\Sparks\\spark" + sparkY + "_16x16_strip3", 16, 16, posX, posY, self.Layer, true);
			LightweightAnimator animator = new LightweightAnimator(level, sprite, 3, 0.12f, activeOnStart: false, updateWithHero: false);
			sprite.AddAnimator(animator);
			sprite.setOriginMiddle();
			FadeOutAndDestroy fader = new FadeOutAndDestroy(level, sprite, 0.03f + Utility.Randomize(0.02f), 10 + Utility.Randomize(10));
			sprite.AddAnimator(fader);
			sprite.zOrder = zOrder;
			sprite.AddAnimator(new DeleteOffScreen(level, sprite));
		}

		/// <summary>
		/// Light-blue foreground spark at zOrder 300001. With spread it flies outward like the back
		/// particle, but its vertical speed is clamped into -3..3.
		/// </summary>
		private void CreateLightningParticleFront(bool spread)
		{
			Rectangle collisionRect = self.collisionRect;
			int posX = collisionRect.X + Utility.Randomize(collisionRect.Width);
			int posY = collisionRect.Y + Utility.Randomize(collisionRect.Height);
			int sparkX = 1 + Utility.Round(Utility.Randomize(3));
			TextureSprite sprite = TextureSprite.CreateSprite(level, "Effects\\Sparks\\spark" + sparkX + "_16x16_strip3", 16, 16, posX, posY, self.Layer, true);
			LightweightAnimator animator = new LightweightAnimator(level, sprite, 3, 0.12f, activeOnStart: false, updateWithHero: false);
			sprite.AddAnimator(animator);
			sprite.setOriginMiddle();
			sprite.Tint = Color.LightBlue;
			FadeOutAndDestroy fader = new FadeOutAndDestroy(level, sprite, 0.05f, 15 + Utility.Randomize(15));
			sprite.AddAnimator(fader);
			sprite.zOrder = 300001;
			if (spread)
			{
				ParticleMovement mover = new ParticleMovement(level.sprites, sprite);
				float dir = Geometry.PointDirection(Utility.AsVector2(self.Center), sprite.Pos);
				Vector2 vel = Geometry.ToVector(5f + Utility.Randomize(1f), dir);
				mover.hspeed = vel.X;
				mover.vspeed = vel.Y;
				mover.frictionX = 0.25f;
				mover.frictionY = 0.25f;
				if (mover.vspeed > 0f)
				{
					mover.vspeed = Utility.Clamp(mover.vspeed, 0f, 3f);
				}
				else
				{
					mover.vspeed = Utility.Clamp(mover.vspeed, -3f, 0f);
				}
				sprite.AddAnimator(mover);
			}
			sprite.AddAnimator(new DeleteOffScreen(level, sprite));
		}
	}
}
