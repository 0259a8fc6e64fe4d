/*
 * Runs a pirate cannon that aims at the hero, flashes a warning, and fires cannonballs.
 * PirateCannonBase defines four animations, which the switch in Update treats as idle 0, flash 1,
 * shoot 2 and shootEnd 3, and adds a shaker. PirateCannon's Update is a state machine keyed on the
 * current animation: idle counts down to flashing, flashing slows on each repeat and then fires,
 * shoot repeats until the shots run out, and shootEnd goes back to idle and re-arms aiming.
 * Alongside this, a limited number of aim steps ease the barrel toward the hero. Shoot spawns a
 * TurretPellet and registers it as an enemy.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;

namespace Owlboy.GameMovements
{
	public class PirateCannonBase : SpriteAnimator
	{
		public ShakerMovement shakeMove { get; protected set; }

		public PirateCannonBase(Level level, TextureSprite self) : base(level, self)
		{
			self.SetOrigin(39, 20);
			self.CreateAnimations(level, 4, true);
			self.DefineAnimation(1, "idle", -1, 0, 0.12f, -1);
			self.DefineAnimation(6, 0, 1, 0.12f, -1, "flash");
			self.DefineAnimation(4, 0, 0, 0.1f, -1, "shoot");
			self.DefineAnimation(4, 0, 0, 0.1f, -1, "shootEnd");
			// The flash animation starts at speed 0; StartFlash and case 1 drive its speed.
			self.Animator.setAnimationSpeed(1, 0);

			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
		}

		public virtual void Alert()
		{ }
	}

	public class PirateCannon : PirateCannonBase, IActivatable
	{
		int maxShots;
		int numberOfShots;
		/// <summary>
		/// numberOfFlashes counts down from maxFlashes before each volley, and numberOfShots counts
		/// down from maxShots within a volley.
		/// </summary>
		int maxFlashes;
		int numberOfFlashes;
		int flashTimer;
		float flashSpeed;
		float cannonBallMaxSpeed;

		TextureSprite hero;
		List<PirateBlock> pirateBlocks;

		/// <summary>
		/// lastAngle and targetAngle are the two ends of the current turn; aimFactor runs 0..1
		/// along it.
		/// </summary>
		float lastAngle;
		float targetAngle;
		float aimFactor;
		float aimFactorPerStep;
		float aimTimer;
		/// <summary>
		/// Aim steps left in this cycle; aimTimer counts the ticks until the next one.
		/// </summary>
		int aimNumber;
		int maxAimNumber;

		/// <summary>
		/// Defaults to the cannon's own layer until SetCannonballLayer replaces it.
		/// </summary>
		SpriteList cannonballLayer;

		//setvalues
		bool ignoreWalls;
		bool aimStraight;

		public PirateCannon(Level level, TextureSprite self) : base(level, self)
		{
			maxShots = 1;
			maxAimNumber = 3;
			maxFlashes = 18;
			cannonBallMaxSpeed = 10f;

			// Must come after the max values are set, because it copies them into the live
			// counters.
			ResetValues();
			hero = level.hero;
			cannonballLayer = self.Layer;
		}

		/// <summary>
		/// The interface versions only toggle active, while the parameterless Activate and
		/// Deactivate also reset the animation and counters.
		/// </summary>
		public void Activate(Option<string> arg) => active = true;
		public void Deactivate(Option<string> arg) => active = false;

		/// <summary>
		/// These parameter defaults differ from the constructor's, for example 3 shots here against
		/// 1 there; aimStraight is left unchanged.
		/// </summary>
		public void SetValues(int newMaxShots = 3, int newMaxAimNumber = 3, int newMaxFlashes = 18, bool willIgnoreWalls = false, float newCannonBallSpeed = 10f)
		{
			maxShots = newMaxShots;
			maxAimNumber = newMaxAimNumber;
			maxFlashes = newMaxFlashes;
			cannonBallMaxSpeed = newCannonBallSpeed;
			ignoreWalls = willIgnoreWalls;
			ResetValues();
		}

		private void ResetValues()
		{
			numberOfShots = maxShots;
			numberOfFlashes = maxFlashes;
			aimNumber = maxAimNumber;
			// aimTimer starts at 0 so the first active Update aims at once, and idle lasts 60
			// ticks before flashing.
			flashTimer = 60;
			flashSpeed = 0.12f;
			aimFactorPerStep = 0.02f;
			aimTimer = 0;
		}

		public void SetAimStraight(bool doAimStraight) => aimStraight = doAimStraight;

		public void SetCannonballLayer(SpriteList layer) => cannonballLayer = layer;

		public void Deactivate()
		{
			self.Animator.setAnimation("idle");
			active = false;
			ResetValues();
		}

		public void Activate()
		{
			self.Animator.setAnimation("idle");
			active = true;
			ResetValues();
		}

		private void StartShoot()
		{
			// The first ball fires immediately; the remaining maxShots − 1 come from case 2 as
			// each shoot animation ends.
			numberOfShots = maxShots;

			Shoot();

			self.Animator.setAnimation("shoot");
		}

		private void StartFlash()
		{
			self.Animator.setAnimation("flash");
			flashSpeed = 0.12f;
		}

		private void Shoot()
		{
			// On the map named "Vellie", the cannon uses a bigger sound and shake and sets speed
			// to 12. This overwrites the field, so every later shot from this cannon keeps speed
			// 12.
			if(level.CurrentPlayerInfo.mapfileName == "Vellie")
			{
				AudioManager.PlaySound("PirateCannonShootBig", "sndExplodeBig");
				level.cam.SetWildShake(12, 0.25f, 3);

				cannonBallMaxSpeed = 12f;
			}
			else
			{
				AudioManager.PlaySound("PirateCannonShoot", "sndExplodeBig");
				level.cam.SetWildShake(5, 1f, 3);
			}

			// The ball spawns 25 pixels out along the barrel angle.
			Vector2 pos = self.Pos + Geometry.ToVector(25, self.angle);
			TextureSprite bullet = TextureSprite.CreateSprite(_spriteHandler, "Bullets\\spr_CannonBall_40x41_strip16", 40, 41, pos, cannonballLayer);
			float grav = 0.1f;

			// Straight aim removes gravity, so the ball follows the barrel line; without it, the
			// ball drops by 0.1 per tick.
			if(aimStraight)
			{
				grav = 0;
			}

			bullet.AddAnimator(new TurretPellet(level, bullet, self.angle, pirateBlocks, ignoreWalls, cannonBallMaxSpeed, grav));
			bullet.spriteID = "turretBullet" + GameInfo.UniqueSpriteId;
			level.AddToEnemyList(bullet);
		}

		public override void Update(Sprite parent)
		{
			if(!active)
			{
				return;
			}

			int anim = self.Animator.CurrentAnimation;

			if(aimNumber > 0)
			{
				aimTimer--;

				if(aimTimer <= 0)
				{
					float angle = Geometry.PointDirection(self.Pos, hero.CenterPos);
					float slingRing = 0;

					if(!aimStraight)
					{
						slingRing = CalculateSlingring(angle);
					}

					// The barrel only retargets when it is more than 5° off; otherwise the aim
					// step is still used up.
					if(Geometry.AngleDistance(self.angle, angle + slingRing) > Geometry.Rad(5))
					{
						lastAngle = self.angle;
						float difference = Geometry.TurnDistance(lastAngle, angle);

						// While shooting, the turn overshoots by a further random amount in the
						// same direction, so follow-up shots spread out.
						if(anim == 2)
						{
							if(difference > 0)
							{
								difference += Geometry.Rad(Utility.Randomize(15f));
							}
							else
							{
								difference -= Geometry.Rad(Utility.Randomize(15f));
							}
						}

						targetAngle = lastAngle + difference + slingRing;
						aimFactor = 0;
					}

					aimTimer = 75;
					aimNumber--;
				}
			}

			// At 0.02 per tick a turn takes 50 ticks; during a volley it is 0.05, so 20 ticks.
			if(aimFactor < 1)
			{
				aimFactor += aimFactorPerStep;
				self.angle = Tween.ByFunction(lastAngle, targetAngle, aimFactor, Tween.EaseOutSine);

				// On arrival the barrel shakes and thuds. While turning, it jitters 1 pixel in a
				// random direction and grinds every 7 ticks, pitched by progress.
				if(aimFactor >= 1)
				{
					shakeMove.SetShakeAmount(2, 2, true);
					AudioManager.PlaySound("PirateCannonMovedToTarget", "crush");
				}
				else
				{
					int shake = 1;
					self.Offset = Geometry.ToVector(shake, Geometry.Rad(Utility.Randomize(360)));
					if(level.ticks % 7 == 0)
					{
						AudioManager.PlaySoundPitched("PirateCannonMove", "crushSmall", aimFactor, -3);
					}
				}
			}

			switch(anim)
			{
				case 0:
					flashTimer--;

					if(flashTimer <= 0)
					{
						StartFlash();
					}
					break;

				case 1:
					if(flashSpeed > 0)
					{
						// Flash speed falls by 0.001 per tick from 0.12 toward 0, so each flash
						// repeat plays more slowly.
						flashSpeed = GamedevUtility.Utility.StepTowards(flashSpeed, 0.001f, 0);

						self.Animator.setAnimationSpeed(1, flashSpeed);
					}

					if(self.Animator.AnimationFinished)
					{
						numberOfFlashes--;

						if(numberOfFlashes <= 0)
						{
							numberOfFlashes = maxFlashes;
							self.Animator.setAnimation("shoot", true);

							StartShoot();
						}
						else
						{
							self.Animator.setAnimation("flash", true);
							// Pitch 1 − flashSpeed × 12 runs from −0.44 at speed 0.12 up to 1 as
							// the speed reaches 0.
							AudioManager.PlaySoundPitched("PirateCannonFollowOtus", "speechHigh", 1f - flashSpeed * 12, 6);
						}
					}
					break;

				case 2:
					// On shoot frame 1, a smoke puff appears 54 pixels along the barrel and is
					// flipped at random. A cannon with more than one aim step also schedules one
					// quick re-aim for the next tick.
					if(self.Animator.ChangedFrameTo(1))
					{
						Vector2 pos = self.Pos + Geometry.ToVector(54, self.angle);
						string texture = "Misc\\PirateCannon\\sprBarrelSmoke_39x34_strip11";
						TextureSprite move = TextureSprite.CreateSprite(level, texture, 39, 34, pos, self.Layer);
						float anime = 0.08f + Utility.Randomize(0.04f);
						move.AddAnimator(new LightweightAnimator(level, move, 11, anime, true, true));
						move.angle = self.angle;
						move.setOriginMiddle();

						if(Utility.Randomize(2) == 0)
						{
							move.flipped = SpriteEffects.FlipVertically;
						}

						if(maxAimNumber > 1)
						{
							aimNumber = 1;
							aimTimer = 1;
							aimFactorPerStep = 0.05f;
						}
					}

					if(self.Animator.AnimationFinished)
					{
						numberOfShots--;

						if(numberOfShots <= 0)
						{
							self.Animator.setAnimation("shootEnd");
						}
						else
						{
							self.Animator.setAnimation("shoot", true);

							Shoot();
						}
					}
					break;

				case 3:
					if(self.Animator.AnimationFinished)
					{
						// Re-arms the cycle: 60 idle ticks before flashing, and the first aim
						// after 15 ticks.
						self.Animator.setAnimation("idle");
						flashTimer = 60;
						aimTimer = 15;
						aimNumber = maxAimNumber;
						aimFactorPerStep = 0.02f;
					}
					break;
			}

			base.Update(parent);
		}

		/// <summary>
		/// Returns a ±10° lead added to the aim. It is 0 within 25° of straight up or down, judged
		/// on the absolute angle. Otherwise the sign depends on the band and on the sign of
		/// angleToHero: for example, 45° gives +10° and 135° gives −10°.
		/// </summary>
		private float CalculateSlingring(float angleToHero)
		{
			float spin = 0;

			float down = Geometry.Rad(270);
			float up = Geometry.Rad(90);
			float angle = Utility.Abs(angleToHero);

			if(Geometry.AngleDistance(angle, down) < Geometry.Rad(25) || Geometry.AngleDistance(angle, up) < Geometry.Rad(25))
			{
				spin = 0;
			}
			else if(angle > down || angle < up)
			{
				if(angleToHero > 0)
				{
					spin = Utility.ToRadians(10);
				}
				else
				{
					spin = -Utility.ToRadians(10);
				}
			}
			else if(angleToHero > 0)
			{
				spin = -Utility.ToRadians(10);
			}
			else
			{
				spin = Utility.ToRadians(10);
			}

			return spin;
		}

		public void SetMaxShots(int shots) => maxShots = shots;

		/// <summary>
		/// Animation 2 is shoot, so a higher speed shortens the time between shots in a volley.
		/// </summary>
		public void SetShootSpeed(float animSpeed) => self.Animator.setAnimationSpeed(2, animSpeed);

		/// <summary>
		/// Stores the list, which each later cannonball receives so it can damage those blocks.
		/// </summary>
		public void GetPirateBlocks(List<PirateBlock> blocks) => pirateBlocks = blocks;
	}
}
