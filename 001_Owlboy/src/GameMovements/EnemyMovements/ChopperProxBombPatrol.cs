/*
 * Adds a sweeping searchlight to the chopper. While patrolling, the light swings between two
 * angles, with a 60-tick pause and a cannon shake at each end, and the cannon follows it. When the
 * light touches the hero outside hiding places, SpotHero alerts the chopper once, turns the light
 * red and starts the optional spot event. After that, the light fades out and follows the cannon's
 * aim.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{

	public class ChopperProxBombPatrol : ChopperProxBomb
	{
		ShakerMovement shakeMove;
		private TextureSprite sprLight;
		private PreciseCollisionChecker colChecker;
		private CrateAreaManager hideManager;
		private string eventOnSpot;
		private int lightDelay;
		private bool isUpAngle;
		private float lightAngleFactor;
		private float lightAngle, lightAngleTarget, lightAnglePrev;

		public ChopperProxBombPatrol(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
			sprLight = TextureSprite.CreateSprite(level, "Misc\\Lights\\yellowSearchLight_237x82", 237, 82, self.X, self.Y, self.Layer);

			// The origin sits left of the texture at its vertical middle (82 / 2), so the beam
			// pivots from just beyond its left end.
			sprLight.origin = new Vector2(-30, 41);
			sprLight.Alpha = .6f;
			sprLight.zOrder = self.zOrder + 1;

			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			colChecker = new PreciseCollisionChecker(level, sprLight);

			if (self.IsFlipped)
			{
				lightAngleTarget = 45;
				lightAnglePrev = 45;
				lightAngle = 45;
			}
			else
			{
				lightAngleTarget = 225;
				lightAnglePrev = 225;
				lightAngle = 225;
			}

			// Index 6 is the event started when the hero is spotted; indexes 0 to 5 are read by
			// the base constructor.
			if (args.Count > 6)
			{
				eventOnSpot = args [6];
				AddEvent (eventOnSpot);
			}

			movementType = "ChopperProxBombSearcher";
		}

		public override void LoadAdditionalContent ()
		{
			// Without a CrateAreaManager, only the extra defined rectangles can hide the hero.
			if (level.npcList.ContainsKey ("CrateAreaManager"))
			{
				hideManager = level.npcList ["CrateAreaManager"].MustGetAnimator<CrateAreaManager> ();
			}

			base.LoadAdditionalContent ();
		}

		public override void Update(Sprite parent)
		{
			if (!isPatroling)
			{
				sprLight.Alpha = sprLight.Alpha.StepTowards(.01f, 0);
				sprLight.angle = cannonMove.self.angle;

				sprLight.SetPosition(cannonMove.self.Pos + 6f.ToVector(sprLight.angle));
				sprLight.Offset = cannonMove.self.Offset;
			}
			else
			{
				UpdateSearch();
			}

			base.Update(parent);
		}

		/// <summary>
		/// Sweeps 45 to -45 degrees when flipped, else 225 to 135. The tween advances 0.015 per
		/// tick, about 67 ticks per swing.
		/// </summary>
		protected override void UpdatePatrol()
		{
			if (lightDelay > 0)
			{
				lightDelay--;
				if (lightDelay <= 0)
				{
					lightAnglePrev = lightAngleTarget;
					if (self.IsFlipped)
					{
						if (isUpAngle)
						{
							lightAngleTarget = 45;
						}
						else
						{
							lightAngleTarget = -45;
						}
					}
					else
					{
						if (isUpAngle)
						{
							lightAngleTarget = 225;
						}
						else
						{
							lightAngleTarget = 135;
						}
					}

					isUpAngle = !isUpAngle;
					lightAngleFactor = 0;
				}
			}
			else
			{
				if (lightAngleFactor < 1)
				{
					lightAngleFactor += .015f;

					if (lightAngleFactor >= 1)
					{
						cannonMove.shakeMove.SetShake(2, 2);
						lightDelay = 60;
					}
				}

				lightAngle = Tween.ByFunction(lightAnglePrev, lightAngleTarget, lightAngleFactor, Tween.EaseInOutSine);
			}

			sprLight.angle = lightAngle.Rad();
			sprLight.SetPosition(cannonMove.self.Pos + 6f.ToVector(sprLight.angle));
			sprLight.Offset = cannonMove.self.Offset;
			cannonMove.self.angle = sprLight.angle;

			base.UpdatePatrol();
		}

		/// <summary>
		/// Rectangle 0 is the flight area; any further rectangles are hiding spots. The hero is
		/// only spotted beyond 50 units and when the light's collision shape touches them.
		/// </summary>
		private void UpdateSearch()
		{
			bool hide = false;

			//outside
			if (hideManager != null)
			{
				hide = hideManager.IsHidden(level.hero);
			}

			//crate inside monitor
			if (self.definedRectangles.Count > 1)
			{
				for (int i = 1; i < self.definedRectangles.Count; i++)
				{
					if (level.hero.CollidesWith(self.definedRectangles[i]))
					{
						hide = true;
						break;
					}
				}
			}

			//if inside hiding area, avoid option
			if (!hide)
			{
				TextureSprite target = level.hero;

				float dist = self.DistanceTo(target);
				if (dist > 50)
				{
					colChecker.RecalculateTransform();
					if (colChecker.CollidesWith(level.hero.collisionRect))
					{
						SpotHero();
					}
				}
			}
		}

		/// <summary>
		/// Alert ends patrolling, so this runs once. Resetting targetPos and prevPos to the current
		/// position starts the chase without a leftover patrol leg.
		/// </summary>
		public void SpotHero()
		{
			if (isPatroling)
			{
				Alert();
				AudioManager.PlaySound("ChopperProxBombPatrolSpotHero", "sndAlarmOnce", 6);
				sprLight.Tint = Color.Red;
				cannonMove.shakeMove.SetShake(3, 3);
				targetPos = pos;
				prevPos = pos;

				if (eventOnSpot.IsNotNull())
				{
					StartEvent(eventOnSpot);
				}
			}
		}

	}
}
