/*
 * Makes a collectible golden coin that runs as a small state machine. While Floating, it bobs and
 * sheds glow particles until the hero touches it, then starts its event and enters Collected. In
 * Collected it drifts and its animation slows to a stop. BeingAbsorbed and Appearing are entered
 * through SetState or AppearAndMoveTo. In those states it scales and tweens toward or away from
 * the hero. A pulsing light sprite is moved to the coin every tick.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class GoldenCoin : SpriteAnimator
	{
		private enum State { Floating, BeingAbsorbed, Collected, Appearing }

		private readonly PulseLight lightMove;
		private readonly string eventName;
		private readonly int origY;
		private float step;
		private float offsetY, offsetX;
		private Vector2 start, target;
		private float absorbRatio;
		private State m_state;
		
		public GoldenCoin(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			// The bobbing and the Collected drift are both measured from this starting Y.
			this.origY = self.Y;

			self.CreateAnimations(level, 1);
			self.DefineAnimation(34, -1, 0, 0.1f);
			self.SetCollisionDefinition(-32, -32, 64, 64);

			TextureSprite sprLight = new TextureSprite(level.sprites, "Misc\\Lights\\light_150", 150, 150);
			sprLight.LoadTexture();
			sprLight.setOriginMiddle();
			lightMove = new PulseLight(level, sprLight, true, 75);
			lightMove.SetRadiusPerStep(2);
			lightMove.SetTargetRadius(75);
			sprLight.AddAnimator(lightMove);

			eventName = args[0];
			AddEvent(eventName);

			// A coin with a layer whose flag is set for its spriteID is treated as already
			// collected and removed.
			if (self.Layer != null && level.Flags[self.spriteID] > 0)
			{
				self.destroy();
			}
		}

		private State CurrentState
		{
			get { return m_state; }
			// Entering BeingAbsorbed or Appearing resets the tween ratio and centres the origin,
			// so the scaling happens around the coin's middle. BeingAbsorbed also captures the
			// current position as the tween start. Appearing relies on AppearAndMoveTo having set
			// start and target first.
			set
			{
				m_state = value;
				switch (value)
				{
					case State.BeingAbsorbed:
						absorbRatio = 0;
						MoveHelper.SafeSetOriginMiddle(self);
						start = self.PrecisePos;
						break;
					case State.Appearing:
						MoveHelper.SafeSetOriginMiddle(self);
						absorbRatio = 0;
						break;
				}
			}
		}

		public void AppearAndMoveTo(float x, float y)
		{
			start = level.hero.CenterPos;
			target = new Vector2(x, y);
			CurrentState = State.Appearing;
		}

		public void SetState(string state)
		{
			// Enum.Parse matches the names exactly, including letter case. It throws
			// ArgumentException for any name not in State.
			CurrentState = (State)Enum.Parse(typeof(State), state);
		}

		public void AdvanceBigCoinAchievement()
		{
			AdvanceBigCoinAchievement(level.Flags);
		}

		/// <summary>
		/// This counts which of the three named big-coin flags are set and reports that count, from
		/// 0 to 3, as the achievement stat. Nothing is reported when there is no cloud service.
		/// </summary>
		public static void AdvanceBigCoinAchievement(GameFlags gameFlags)
		{
			if (GameInfo.CloudService != null)
			{
				string[] bigCoinNames = new string[3] {"GoldenCoinD1", "GoldenCoinD2_1", "GoldenCoin1"};
				int coins = 0;
				foreach (string flag in bigCoinNames)
				{
					if (gameFlags[flag] > 0) { coins++; }
				}
				coins = coins.Clamp(0, 3);
				GameInfo.CloudService.SetStat(Achievements.AncientMemories, Stat.AncientMemoriesStat, coins);
			}
		}

		public override void Update(Sprite parent)
		{
			switch (CurrentState)
			{
				case State.Floating:
					// step grows by 0.02 per tick. The sine offset, scaled by Rad.TwoPi, is added
					// to origY.
					step += 0.02f;
					self.PreciseY = origY + Geometry.Sin(step) * Rad.TwoPi;
					if (level.ticks % 15 == 0)
					{
						int randX = (self.X + 16 - Utility.Randomize(32));
						int randY = (self.Y + 16 - Utility.Randomize(32));
						level.CoinMaker.glowParticles.PlaceParticle(randX, randY, self.Layer);
					}
					if (self.CollidesWith(level.hero))
					{
						level.MainGameFrame.BackBufferColor = Color.White;
						StartEvent(eventName);
						// step is reused here as a vertical velocity. It starts at 0.3 and falls
						// by 0.005 per tick, so the coin drifts down for 60 ticks, turns around,
						// and reaches its final rate of -0.15 after 90 ticks in total.
						step = 0.3f;
						CurrentState = State.Collected;
					}
					break;
				case State.Collected:
					step = step.StepTowards(0.005f, -0.15f);
					float animSpeed = self.Animator.GetAnimationSpeed(0);
					// The animation speed falls by 0.0003 per tick until it reaches 0. From the
					// defined 0.1, that takes about 333 ticks.
					animSpeed = animSpeed.StepTowards(0.0003f, 0);
					self.Animator.setAnimationSpeed(0, animSpeed);
					offsetY += step;
					self.PreciseY = origY + offsetY;
					break;
				case State.BeingAbsorbed:
					// The ratio rises by 0.01 per tick, so absorption takes 100 ticks and shrinks
					// the coin to 0.2. The hero's centre is read again every tick, so the coin
					// follows a hero who is moving.
					absorbRatio = absorbRatio.StepTowards(0.01f, 1);
					float scale = Tween.ByFunction(1, 0.2f, absorbRatio, Tween.LinearTween);
					Vector2 pos = Tween.ByFunction(start, level.hero.CenterPos, absorbRatio, Tween.EaseInSine);
					self.SetScale(scale);
					self.SetPosition(pos);
					break;
				case State.Appearing:
					// Appearing moves twice as fast, taking 50 ticks. It grows from 0 to full size
					// and eases out from the hero's centre toward the target.
					absorbRatio = absorbRatio.StepTowards(0.02f, 1);
					float scaleNew = Tween.ByFunction(0, 1, absorbRatio, Tween.LinearTween);
					Vector2 posNew = Tween.ByFunction(start, target, absorbRatio, Tween.EaseOutSine);
					self.SetScale(scaleNew);
					self.SetPosition(posNew);
					break;
			}
			lightMove.self.SetPosition(self.Pos);
			base.Update(parent);
		}
	}
}
