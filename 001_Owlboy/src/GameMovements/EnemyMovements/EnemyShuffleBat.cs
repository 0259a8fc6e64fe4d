/*
 * A bat enemy that lands on a surface and then runs a per-frame state machine in Update. Its
 * gravity direction gravAngle is the sprite angle plus 90 degrees; that angle, rounded up to whole
 * degrees, picks the axis it steps along and the height of its takeoff. It falls onto its surface
 * in Landing, shuffles inside the first defined rectangle in Moving, turns round from Idle, and
 * goes from ChargeFlight through StartFlight into flapping Fly. The fields pos and velocity carry
 * sub-pixel motion between frames, and actionCooldown counts frames for whichever state is
 * current.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyShuffleBat : EnemySpiteBatBase
	{
		protected enum State
		{
			Idle,
			Moving,
			ChargeFlight,
			StartFlight,
			Fly,
			Landing
		}

		private int actionCooldown;
		private float gravAngle;
		private float targetAngle;
		private float angleFactor;
		private float origAngle;
		private Vector2 pos;
		private Vector2 velocity;
		private Vector2 origPos;
		private Vector2 targetFlightPos;

		protected EnemyShuffleBat.State status;

		public EnemyShuffleBat(Level level, TextureSprite self) : base(level, self)
		{
			enemyDamage = 25;
			KnockOutHero = true;
			// Gravity points 90 degrees past the sprite angle, so a sprite angle of 0 gives a
			// gravAngle of 90 degrees, the case that MakeMove and Land treat as movement along X.
			gravAngle = self.angle + GamedevUtility.Utility.ToRadians(90);
			// It starts in Landing, pushed 2 units along gravAngle so it drops onto its surface.
			// The shared gravity movement is switched off because Landing moves pos itself and
			// uses grav only to test for contact.
			status = EnemyShuffleBat.State.Landing;
			velocity = GamedevUtility.Geometry.ToVector(2f, gravAngle);
			actionCooldown = 30;
			pos = self.Pos;
			grav.active = false;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active || !level.CheckEnemyEnabled(parent))
			{
				return;
			}
			// Overlapping the gunner sprite sends that sprite away through TeleportOutOfDanger.
			if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
			{
				level.CurrentGunnerMovement.TeleportOutOfDanger();
			}
			// flashDelay counts down by one each frame, and the render effect stays on until it
			// reaches 0; landing and takeoff set it to 7, so the flash lasts 7 frames.
			if (flashDelay > 0)
			{
				flashDelay = GamedevUtility.Utility.StepTowards(flashDelay, 1, 0);
				self.TexRenderer.SetUseEffect(flashDelay > 0);
			}
			switch (status)
			{
				case EnemyShuffleBat.State.Moving:
					// StepTowards stops exactly at 0, so this branch runs once the last step has
					// fully ended.
					if (GamedevUtility.Utility.Abs(velocity.X) <= 0f && GamedevUtility.Utility.Abs(velocity.Y) <= 0f)
					{
						// Inside the first defined rectangle it keeps stepping every 30 frames;
						// outside it stops and waits 90 frames in Idle.
						if (self.collisionRect.Intersects(self.definedRectangles[0]))
						{
							actionCooldown--;
							if (actionCooldown <= 0)
							{
								// The reset comes before MakeMove so that MakeMove's cooldown of
								// 1, set when it steps toward the hero, overrides it and the next
								// step follows on the next frame.
								actionCooldown = 30;
								MakeMove(6f);
							}
						}
						else
						{
							actionCooldown = 90;
							status = EnemyShuffleBat.State.Idle;
						}
					}
					else
					{
						// It slows by 0.5 per frame inside the rectangle and by 1 outside. A
						// MakeMove(6f) step inside slows through 5.5, 5, … 0 over 12 frames and
						// covers 33 units; the same step outside covers 15.
						float b = 0.5f;
						if (!self.collisionRect.Intersects(self.definedRectangles[0]))
						{
							b = 1f;
						}
						velocity.X = GamedevUtility.Utility.StepTowards(velocity.X, b, 0f);
						velocity.Y = GamedevUtility.Utility.StepTowards(velocity.Y, b, 0f);
					}
					pos += velocity;
					self.SetPosition(pos);
					return;
				// Idle only counts down. When the count runs out it reverses facing and steps at
				// speed 7 the opposite way, back into Moving.
				case EnemyShuffleBat.State.Idle:
					actionCooldown--;
					if (actionCooldown <= 0)
					{
						status = EnemyShuffleBat.State.Moving;
						self.IsFlipped = !self.IsFlipped;
						actionCooldown = 30;
						MakeMove(7f);
						return;
					}
					break;
				case EnemyShuffleBat.State.ChargeFlight:
					// Any leftover velocity is bled off first, at 0.5 per frame. The charge
					// countdown set by StartFlight only starts once the bat is at rest.
					if (GamedevUtility.Utility.Abs(velocity.X) <= 0f && GamedevUtility.Utility.Abs(velocity.Y) <= 0f)
					{
						actionCooldown--;
						if (actionCooldown <= 0)
						{
							DetermineTargetFlightAngle();
							pos = self.Pos;
							origPos = pos;
							// The takeoff target lies opposite gravity: 90 units when the rounded
							// angle is 0, 180 or 360, 128 for 90, and 64 for 270. Any other
							// rounded angle leaves targetFlightPos at its previous value.
							switch (GamedevUtility.Utility.Ceil(GamedevUtility.Geometry.ToDegrees(gravAngle)))
							{
								case 0:
								case 180:
								case 360:
									targetFlightPos = pos + GamedevUtility.Geometry.ToVector(90f, gravAngle + GamedevUtility.Utility.ToRadians(180));
									break;
								case 90:
									targetFlightPos = pos + GamedevUtility.Geometry.ToVector(128f, gravAngle + GamedevUtility.Utility.ToRadians(180));
									break;
								case 270:
									targetFlightPos = pos + GamedevUtility.Geometry.ToVector(64f, gravAngle + GamedevUtility.Utility.ToRadians(180));
									break;
							}
							origAngle = self.angle;
							angleFactor = 0f;
							status = EnemyShuffleBat.State.StartFlight;
							global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatJump", "jumpHard");
							self.Animator.setAnimation("jumpOff", false, 0);
							return;
						}
					}
					else
					{
						velocity.X = GamedevUtility.Utility.StepTowards(velocity.X, 0.5f, 0f);
						velocity.Y = GamedevUtility.Utility.StepTowards(velocity.Y, 0.5f, 0f);
						pos += velocity;
						self.SetPosition(pos);
						return;
					}
					break;
				case EnemyShuffleBat.State.StartFlight:
					// angleFactor rises by 0.05 per frame, so the turn and the eased rise to
					// targetFlightPos take 20 frames.
					if (angleFactor < 1f)
					{
						angleFactor = GamedevUtility.Utility.StepTowards(angleFactor, 0.05f, 1f);
						self.angle = Tween.ByFunction(origAngle, targetAngle, angleFactor, Tween.EaseOutSine);
						pos = Tween.ByFunction(origPos, targetFlightPos, angleFactor, Tween.EaseOutSine);
						self.SetPosition(pos);
						// When the rise completes it flashes, shakes and waits 45 frames before
						// entering Fly.
						if (angleFactor >= 1f)
						{
							global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatStartFlight", "flash");
							flashDelay = 7;
							level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
							self.Animator.setAnimation("spreadWings", false, 0);
							SetShakeAmount(0f, 3f, true);
							actionCooldown = 45;
							return;
						}
					}
					else
					{
						actionCooldown--;
						if (actionCooldown <= 0)
						{
							// Fly starts with an upward velocity of 2. velocity.X is still zero
							// from ChargeFlight, so flight moves only vertically.
							status = EnemyShuffleBat.State.Fly;
							self.Animator.setAnimation("fly", true, 5);
							velocity.Y = -2f;
							actionCooldown = 30;
							return;
						}
					}
					break;
				case EnemyShuffleBat.State.Fly:
					// A new flap starts only after the previous flap animation has finished and
					// while the bat is below targetFlightPos, since a larger Y lies lower on
					// screen.
					if (self.Animator.AnimationFinished && self.Y > targetFlightPos.Y)
					{
						global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatFlap", "swoosh");
						self.Animator.setAnimation("fly", true, 0);
						self.Animator.setAnimationSpeed(8, 0.1f - GamedevUtility.Utility.Randomize(0.03f));
					}
					// Each frame pulls velocity.Y 0.2 toward 5, which caps the falling speed.
					velocity.Y = GamedevUtility.Utility.StepTowards(velocity.Y, 0.2f, 5f);
					pos += velocity;
					// Frame 2 of the flap gives an upward kick of 4 plus a random amount. It also
					// turns the sprite sideways to face the hero: +90 degrees and unflipped when
					// the hero is to the left.
					if (self.Animator.ChangedFrameTo(2))
					{
						velocity.Y = -(4 + GamedevUtility.Utility.Randomize(1));
						if (self.X > level.hero.X)
						{
							self.angle = GamedevUtility.Utility.ToRadians(90f);
							self.IsFlipped = false;
						}
						else
						{
							self.IsFlipped = true;
							self.angle = -GamedevUtility.Utility.ToRadians(90f);
						}
					}
					self.SetPosition(pos);
					return;
				case EnemyShuffleBat.State.Landing:
					// angleFactor rises by 0.01 per frame, so the angle eases from origAngle to
					// targetAngle over 100 frames while the fall continues.
					angleFactor = GamedevUtility.Utility.StepTowards(angleFactor, 0.01f, 1f);
					self.angle = Tween.ByFunction(origAngle, targetAngle, angleFactor, Tween.EaseOutSine);
					// Adds 0.5 per frame along gravity, and Clamp limits the velocity to 12.
					velocity += GamedevUtility.Geometry.ToVector(0.5f, gravAngle);
					velocity = GamedevUtility.Utility.Clamp(velocity, 12f);
					pos += velocity;
					self.SetPosition(pos);
					// Contact reported by CheckAll stops all motion, aligns the sprite with the
					// surface and waits 60 frames before the first step.
					if (grav.CheckAll(self))
					{
						SetShakeAmount(0f, 3f, false);
						global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatLand", "crushSmall");
						flashDelay = 7;
						actionCooldown = 60;
						status = EnemyShuffleBat.State.Moving;
						self.Animator.setAnimation("idle", false, 0);
						self.angle = gravAngle - GamedevUtility.Utility.ToRadians(90);
						velocity = Vector2.Zero;
						CreateDust();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// CreateLandingDust can return null, so the dust is rotated to match the surface only when
		/// a sprite comes back.
		/// </summary>
		private void CreateDust()
		{
			ReuseSprite reuseSprite = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
			if (reuseSprite != null)
			{
				reuseSprite.angle = gravAngle - GamedevUtility.Utility.ToRadians(90);
				reuseSprite.setOriginMiddle();
			}
		}

		/// <summary>
		/// Bounces the bat 5 units away from its surface, tints it for 7 frames and sets up Landing
		/// to ease back to the surface angle. It then keeps pos within the first defined rectangle
		/// along the surface: on X when the rounded gravity angle is 90 or 270, on Y otherwise.
		/// </summary>
		private void Land()
		{
			status = EnemyShuffleBat.State.Landing;
			self.Animator.setAnimation("spreadWings", false, 0);
			actionCooldown = 30;
			global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatLand2", "sndHit2");
			velocity = GamedevUtility.Geometry.ToVector(5f, gravAngle + GamedevUtility.Utility.ToRadians(180));
			tintTimer = 7;
			self.Tint = DefinedColors.ReflectColor;
			angleFactor = 0f;
			targetAngle = gravAngle - GamedevUtility.Utility.ToRadians(90);
			origAngle = self.angle;
			int angleDeg = GamedevUtility.Utility.Ceil(GamedevUtility.Geometry.ToDegrees(gravAngle));
			Rectangle rectangle = self.definedRectangles[0];
			if (angleDeg == 90 || angleDeg == 270)
			{
				pos.X = GamedevUtility.Utility.Clamp(pos.X, rectangle.Left, rectangle.Right);
				return;
			}
			pos.Y = GamedevUtility.Utility.Clamp(pos.Y, rectangle.Top, rectangle.Bottom);
		}

		/// <summary>
		/// Alternates animations 1 and 2 on each step and pushes velocity along the surface, with
		/// the sign set by IsFlipped. At 90 and 270 degrees, a step toward the hero sets
		/// actionCooldown to 1 so the next step follows at once. At 0, 180 and 360 there is no such
		/// check, and any other rounded angle leaves velocity unchanged.
		/// </summary>
		private void MakeMove(float maxSpeed)
		{
			int animationIndex;
			if (self.Animator.CurrentAnimation == 1)
			{
				animationIndex = 2;
			}
			else
			{
				animationIndex = 1;
			}
			self.Animator.setAnimation(animationIndex);
			global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatStep", "turn2");
			TextureSprite heroPos = level.hero;
			switch (GamedevUtility.Utility.Ceil(GamedevUtility.Geometry.ToDegrees(gravAngle)))
			{
				case 0:
				case 360:
					velocity.Y = maxSpeed;
					if (self.IsFlipped)
					{
						velocity.Y = -maxSpeed;
						return;
					}
					return;
				case 90:
					velocity.X = -maxSpeed;
					if (self.IsFlipped)
					{
						velocity.X = maxSpeed;
					}
					if ((self.IsFlipped && self.X < heroPos.X) || (!self.IsFlipped && self.X > heroPos.X))
					{
						actionCooldown = 1;
						return;
					}
					break;
				case 180:
					velocity.Y = -maxSpeed;
					if (self.IsFlipped)
					{
						velocity.Y = maxSpeed;
						return;
					}
					return;
				case 270:
					velocity.X = maxSpeed;
					if (self.IsFlipped)
					{
						velocity.X = -maxSpeed;
					}
					if ((self.IsFlipped && self.X > heroPos.X) || (!self.IsFlipped && self.X < heroPos.X))
					{
						actionCooldown = 1;
						return;
					}
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Enters ChargeFlight with a charge time of 30 frames plus Randomize(15), turns off grav,
		/// flashes for 3 frames and raises dust.
		/// </summary>
		private void StartFlight()
		{
			status = EnemyShuffleBat.State.ChargeFlight;
			self.Animator.setAnimation("chargeFlight", true, 2);
			actionCooldown = 30 + GamedevUtility.Utility.Randomize(15);
			global::Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyShuffleBatStartFlight", "break");
			grav.active = false;
			flashDelay = 3;
			CreateDust();
		}

		/// <summary>
		/// Sets a quarter turn, negative when flipped and positive otherwise; StartFlight eases the
		/// sprite toward it.
		/// </summary>
		private void DetermineTargetFlightAngle()
		{
			if (self.IsFlipped)
			{
				targetAngle = -GamedevUtility.Utility.ToRadians(90);
				return;
			}
			targetAngle = GamedevUtility.Utility.ToRadians(90);
		}
	}
}
