/*
 * A rock-throwing enemy driven by a state machine. It patrols a rectangle, turns at the edges,
 * spots the hero, holds a rock through a charge phase, throws it, and can be stunned, webbed,
 * frozen, dazed or defeated. The CurrentState setter also sets contact damage for each state. A
 * rock lives in currentRock from CreateRock through UpdateRock (which keeps it in the hand) until
 * Throw sees it deleted. Other objects reach it through the IRobbable members, through HurtEnemy,
 * and through FreezePop, which is the only path into Frozen.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;
using System;
using static Owlboy.GameMovements.BulletMovements.BulletType;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class Torque : TorqueBase, IRobbable
	{
		private enum State
		{
			Idle,
			Move,
			Spot,
			ThrowCharge,
			Throw,
			Stunned,
			Dead,
			Webbed,
			Frozen,
			Punch,
			Daze
		}

		/// <summary>
		/// This is read before the first state assignment, so the setter can restore the original
		/// contact damage after a disabled state ends.
		/// </summary>
		private readonly int origEnemyDamage;

		/// <summary>
		/// A general countdown whose meaning depends on the state. Webbed and Daze set it to -1,
		/// and Stunned and Dead only count while it is above zero.
		/// </summary>
		private int actionDelay;

		/// <summary>
		/// Counts how often the thrown rock comes back and hits this Torque. It is reset on each
		/// throw from ThrowCharge, and the third hit defeats the Torque.
		/// </summary>
		private int reflectTimes;

		/// <summary>
		/// Daze countdown. While it is above zero the daze stars are shown, and roll or swish hits
		/// are ignored.
		/// </summary>
		private int dazeDelay;

		/// <summary>
		/// Only Idle counts this down, and Idle skips CheckSpot while it is above zero. It gives 60
		/// ticks of grace after leaving Frozen or Daze.
		/// </summary>
		private int spotDelay;

		private bool isThrowSound;

		/// <summary>
		/// Created only in FreezePop. The Frozen state reads it to find out when the Torque lands.
		/// </summary>
		private Gravity grav;

		/// <summary>
		/// Taken from the first defined rectangle. When it is Empty, the Torque never moves and
		/// only turns around in place.
		/// </summary>
		private Rectangle patrolRect;

		/// <summary>
		/// An optional second rectangle. When it is Empty, CheckSpot skips the sight-area test.
		/// </summary>
		private Rectangle sightRect;

		/// <summary>
		/// Progress of the squash effect after spotting, from 0 to 1. A value of 1 means the effect
		/// is not running.
		/// </summary>
		private float spotFactor = 1f;

		private SpotEffect spotEffect;

		private DazeStarEffect dazeEffect;

		/// <summary>
		/// The rock currently held or in flight, or null. Several branches destroy it and clear it
		/// together.
		/// </summary>
		private TorqueRock currentRock;

		private int webbedDelay;

		private State m_state;

		/// <summary>
		/// Setting the state also sets contact damage. Frozen, Daze, Dead, Stunned and Webbed do no
		/// contact damage. Webbed also resets alpha and ends any daze. Every other state restores
		/// origEnemyDamage.
		/// </summary>
		private State CurrentState
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state = value;
				switch (m_state)
				{
				case State.Frozen:
				case State.Daze:
				case State.Dead:
				case State.Stunned:
					EnemyDamage = 0;
					break;
				case State.Webbed:
					EnemyDamage = 0;
					self.Alpha = 1f;
					dazeDelay = 0;
					break;
				default:
					EnemyDamage = origEnemyDamage;
					break;
				}
			}
		}

		public Torque(Level level, TextureSprite self) : base(level, self)
		{
			origEnemyDamage = EnemyDamage;
			KnockOutGeddy = true;
			CurrentState = State.Idle;
			actionDelay = 30 + Utility.Randomize(30);
			// With no defined rectangles, both patrolRect and sightRect stay Empty.
			if (self.definedRectangles != null)
			{
				patrolRect = self.definedRectangles[0];
				if (self.definedRectangles.Count > 1)
				{
					sightRect = self.definedRectangles[1];
				}
			}
			if (self.TexRenderer.Texture[0] == "thrower")
			{
				self.SetNewTexture(100, 70, "Enemies\\Torque\\spr_Torque_100x70");
			}
			TextureSprite self2 = TextureSprite.CreateSprite(level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, self.X, self.Y, self.Layer);
			spotEffect = new SpotEffect(level, self2);
			spotEffect.AddTo(self2);
			TextureSprite self3 = TextureSprite.CreateSprite(level, "Effects\\DazeStar\\dazeStar_25x17", 25, 17, self.X, self.Y, self.Layer);
			dazeEffect = new DazeStarEffect(level, self3, self, 4, -52);
			dazeEffect.AddTo(self3);
			reflectShader = new ReflectShader(_spriteHandler, self, 0.025f, 0.2f);
			reflectShader.Ticks = (Option<int>)(reflectShader.Ticks.Value - 8);
			AudioManager.PreloadSounds("torqueThrow2", "torqueThrow1", "torqueSeen");
			level.AddToEnemyList(self);
		}

		public override void Update(Sprite parent)
		{
			// The hand overlay is hidden on every tick and only ThrowCharge shows it again, so it
			// disappears as soon as the Torque leaves that state.
			sprHandOverlay.Visible = false;
			UpdateSpotEffect();
			switch (CurrentState)
			{
			case State.Idle:
				// While filming, the idle Torque neither turns nor tries to spot the hero.
				if (!DebugInfo.Filming)
				{
					actionDelay--;
					if (actionDelay <= 0)
					{
						// The Torque turns each time the delay runs out. With a patrol rectangle
						// it then walks. Without one it waits 120 ticks plus a random amount and
						// turns again.
						self.IsFlipped = !self.IsFlipped;
						if (patrolRect != Rectangle.Empty)
						{
							anims.setAnimation("move", false, 0);
							CurrentState = State.Move;
							float spd = 0.12f + Utility.Randomize(0.03f);
							anims.setAnimationSpeed("move", spd);
						}
						else
						{
							actionDelay = 120 + Utility.Randomize(60);
						}
					}
					if (spotDelay > 0)
					{
						spotDelay--;
					}
					else if (CheckSpot())
					{
						Spot();
					}
				}
				break;
			case State.Move:
				UpdateMove();
				// The Torque walks one pixel per tick. When it passes the far edge it is snapped
				// back onto that edge and goes idle for 180 ticks plus a random amount. Idle then
				// turns it, so it paces between Left and Right.
				if (patrolRect != Rectangle.Empty)
				{
					if (self.IsFlipped)
					{
						if (self.X < patrolRect.Left)
						{
							self.X = patrolRect.Left;
							CurrentState = State.Idle;
							anims.setAnimation("idle", false, 0);
							actionDelay = 180 + Utility.Randomize(60);
							if (self.IsInsideView(level))
							{
								AudioManager.PlaySound("TorqueIdle", "turn2");
							}
						}
					}
					else if (self.X > patrolRect.Right)
					{
						self.X = patrolRect.Right;
						CurrentState = State.Idle;
						anims.setAnimation("idle", false, 0);
						actionDelay = 180 + Utility.Randomize(60);
						if (self.IsInsideView(level))
						{
							AudioManager.PlaySound("TorqueIdle", "turn2");
						}
					}
				}
				if (CheckSpot())
				{
					Spot();
				}
				break;
			case State.Spot:
				// The Torque keeps facing the hero during the delay set by Spot, then gets a rock
				// and charges for 120 ticks.
				self.IsFlipped = (level.hero.X < self.X);
				actionDelay--;
				if (actionDelay <= 0)
				{
					CreateRock();
					actionDelay = 120;
					CurrentState = State.ThrowCharge;
					anims.setAnimation("readyThrow", false, 0);
				}
				break;
			case State.ThrowCharge:
				self.IsFlipped = (level.hero.X < self.X);
				sprHandOverlay.Visible = true;
				sprHandOverlay.zOrder = self.zOrder + 2;
				sprHandOverlay.SetPosition(self.Pos);
				sprHandOverlay.IsFlipped = self.IsFlipped;
				// Copying the body's source-rectangle X keeps the hand overlay on the same
				// animation frame as the body.
				sprHandOverlay.SetSourceRectX(self.TexRenderer.SourceRect.X);
				if (self.IsInsideView(level) && anims.CheckFrameChange())
				{
					if (isThrowSound)
					{
						AudioManager.PlaySound("TorqueThrowReady", "torqueThrow1");
					}
					else
					{
						AudioManager.PlaySound("TorqueThrowReady", "torqueThrow2");
					}
					// The two charge sounds alternate on each visible frame change.
					isThrowSound = !isThrowSound;
				}
				UpdateRock();
				actionDelay--;
				if (actionDelay <= 0)
				{
					CurrentState = State.Throw;
					actionDelay = 120 + Utility.Randomize(60);
					// The aim is taken at the moment of release, from this Torque's center to the
					// hero's center. The throw speed is 6.
					float dir = Geometry.PointDirection(self.CenterPos, level.hero.CenterPos);
					currentRock.self.SetPosition(self.CenterPos);
					currentRock.Throw(6f, dir);
					currentRock.self.zOrder = self.zOrder + 100;
					reflectTimes = 0;
					SetShakeAmount(0f, 3f);
					anims.setAnimation("throw", false, 0);
					AudioManager.PlaySound("TorqueActuallyThrow", "break", 3f);
				}
				break;
			case State.Throw:
				self.IsFlipped = (level.hero.X < self.X);
				if (anims.AnimationPlaying == "throw" && anims.AnimationFinished)
				{
					anims.setAnimation("idle", false, 0);
				}
				// The post-throw delay only counts down after the rock is gone. The rock reference
				// is cleared one tick after the rock reports ShouldDelete.
				if (currentRock == null)
				{
					actionDelay--;
					if (actionDelay <= 0)
					{
						if (DebugInfo.Filming)
						{
							CurrentState = State.Idle;
							anims.PlayAnimation("idle");
						}
						else if (CheckSpot(false))
						{
							CreateRock();
							actionDelay = 120;
							CurrentState = State.ThrowCharge;
							anims.setAnimation("readyThrow", false, 0);
						}
						else if (patrolRect != Rectangle.Empty)
						{
							CurrentState = State.Move;
							anims.setAnimation("move", false, 0);
						}
						else
						{
							CurrentState = State.Idle;
							anims.PlayAnimation("idle");
						}
					}
				}
				else if (currentRock.self.ShouldDelete())
				{
					currentRock = null;
				}
				else
				{
					// A reflected rock that touches this Torque is sent back at the hero, 1 faster
					// each time. The first return flies at speed 7 and the second at 8. The third
					// contact defeats the Torque and destroys the rock.
					if (currentRock.IsReflected && currentRock.self.CollidesWith(self))
					{
						reflectTimes++;
						if (reflectTimes >= 3)
						{
							health = 0;
							Defeat();
							currentRock.Destroy();
						}
						else
						{
							SetShakeAmount(0f, 3f);
							AudioManager.PlaySound("TorqueReflectRock", "break", 3f);
							anims.setAnimation("throw", true, 0);
							float dir = Geometry.PointDirection(self.CenterPos, level.hero.CenterPos);
							currentRock.Throw(6f + reflectTimes, dir);
							currentRock.PerformReflect();
						}
					}
				}
				break;
			case State.Stunned:
				// Stunned has two steps. If the hurt animation is still set when the delay runs
				// out, the Torque switches to idle and waits 60 more ticks. Then it either
				// attacks, if it sees the hero, or goes back to Idle.
				if (actionDelay > 0)
				{
					actionDelay--;
					if (actionDelay <= 0)
					{
						if (anims.AnimationPlaying == "hurt")
						{
							anims.setAnimation("idle", false, 0);
							actionDelay = 60;
						}
						else if (CheckSpot())
						{
							actionDelay = 120;
							CreateRock();
							CurrentState = State.ThrowCharge;
							anims.setAnimation("readyThrow", false, 0);
						}
						else
						{
							actionDelay = 60;
							CurrentState = State.Idle;
						}
					}
				}
				break;
			case State.Punch:
				// The Torque returns to animation 0 once animation 3 has finished. After the
				// 120-tick delay set in PunchHero, it goes back to Idle.
				if (anims.IsFinished && anims.CurrentAnimation == 3)
				{
					anims.setAnimation(0);
				}
				actionDelay--;
				if (actionDelay <= 0)
				{
					actionDelay = 60;
					CurrentState = State.Idle;
				}
				break;
			case State.Dead:
				// The explosion is created once, 30 ticks after Defeat, because actionDelay then
				// stays at zero.
				if (actionDelay > 0)
				{
					actionDelay--;
					if (actionDelay <= 0)
					{
						level.effects.CreateExplosionCentered(Utility.AsVector2(parent.collisionRect.Center), level.spriteLayer, Color.White, self);
					}
				}
				break;
			case State.Webbed:
				// The Torque shakes and plays a sound every 120 ticks while it is visible. Update
				// has no way out of Webbed; only HurtEnemy or the other entry points change the
				// state.
				webbedDelay--;
				if (webbedDelay <= 0)
				{
					webbedDelay = 120;
					if (self.IsInsideView(level))
					{
						SetShakeAmount(3f, 0f);
						AudioManager.PlaySound("TorqueWebbed", "sndItemFull");
					}
				}
				break;
			case State.Frozen:
				// The Torque spins 5 degrees per tick while the gravity set up in FreezePop
				// carries it, until it reports landing. It then restores its bottom origin, clears
				// the offset FreezePop added, and can be punched again.
				self.angle += Geometry.Rad(5f);
				if (grav.BottomCollision)
				{
					InvulnerableToPunch = false;
					CurrentState = State.Idle;
					actionDelay = 180;
					anims.setAnimation("idle", false, 0);
					self.angle = 0f;
					level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
					AudioManager.PlaySound("TorqueUnfrozen", "crushSmall");
					SetShakeAmount(0f, 4f);
					self.setOriginBottom();
					self.offsetY = 0;
					spotDelay = 60;
				}
				break;
			case State.Daze:
				dazeDelay--;
				// Alpha toggles on every third tick, so the dazed Torque blinks until the
				// countdown reaches zero.
				if (dazeDelay % 3 == 0)
				{
					if (self.Alpha > 0f)
					{
						self.Alpha = 0f;
					}
					else
					{
						self.Alpha = 1f;
					}
				}
				if (dazeDelay <= 0)
				{
					self.Alpha = 1f;
					CurrentState = State.Idle;
					actionDelay = 120;
					anims.setAnimation("idle", false, 0);
					self.angle = 0f;
					level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
					AudioManager.PlaySound("TorqueUnfrozen", "crushSmall");
					SetShakeAmount(3f, 0f);
					spotDelay = 60;
				}
				break;
			}
			// The star effect is mirrored against the body's facing.
			dazeEffect.self.IsFlipped = !self.IsFlipped;
			if (dazeDelay > 0)
			{
				dazeEffect.Show();
			}
			else
			{
				dazeEffect.Hide();
			}
			UpdateFlashEffect();
			base.Update(parent);
		}

		public void FreezePop()
		{
			grav = MovementCreator.CreateGravityMovement(level, self, 0);
			// A negative force starts the pop upward. Gravity then pulls the Torque down until
			// BottomCollision ends Frozen.
			grav.force = -7f;
			grav.MaxPull = (grav.PullDelay = 0.3f);
			grav.MaxFallSpeed = 12f;
			grav.ShadowOffsetY = -3;
			grav.AddTo(self);
			InvulnerableToPunch = true;
			float fixOffset = self.origin.Y;
			self.setOriginMiddle();
			// The origin moves to the middle so the sprite spins around its center. offsetY is the
			// new origin Y minus the old one, so the sprite is not drawn in a new place. For
			// example, an old origin Y of 70 and a new one of 35 gives -35.
			self.offsetY = (int)self.origin.Y - (int)fixOffset;
			AudioManager.PlaySound("TorqueFreezePop", "jumpHard");
			AudioManager.PlaySound("TorqueFreezePop2", "spot", 6f);
			anims.setAnimation("hurt", false, 0);
			CurrentState = State.Frozen;
		}

		private void CreateRock()
		{
			TextureSprite self = TextureSprite.CreateSprite(level, "Rock", 23, 21, this.self.Layer);
			// The rock gets a reference to this Torque.
			currentRock = new TorqueRock(level, self, this);
			currentRock.AddTo(self);
		}

		private void UpdateRock()
		{
			int xOffset = 0;
			int yOffset = 0;
			// Hand offsets are given for charge frames 0 to 2. Any other frame leaves the rock at
			// the Torque's position. The X offset is mirrored when the Torque is flipped.
			switch (anims.CurrentFrame)
			{
			case 0:
				xOffset = -14;
				yOffset = -27;
				break;
			case 1:
				xOffset = -22;
				yOffset = -32;
				break;
			case 2:
				xOffset = -26;
				yOffset = -33;
				break;
			}
			if (self.IsFlipped)
			{
				xOffset = -xOffset;
			}
			if (currentRock != null)
			{
				currentRock.self.SetPosition(self.X + xOffset, self.Y + yOffset);
				// One layer above the body while the rock is held. The throw raises it by 100.
				currentRock.self.zOrder = self.zOrder + 1;
			}
		}

		private void UpdateSpotEffect()
		{
			if (spotFactor < 1f)
			{
				// Spot resets the factor to 0, and it rises by 0.08 per tick, so the squash ends
				// after 13 ticks (13 × 0.08 = 1.04, clamped to 1), when the normal bounds are
				// restored.
				spotFactor += 0.08f;
				spotFactor = Utility.Clamp(spotFactor, 0f, 1f);
				if (spotFactor >= 1f)
				{
					self.SetDestinationRectBounds(self.Width, self.Height);
					return;
				}
				// The width uses the factor times 1.2, so it finishes its tween at a factor of
				// about 0.83, before the height does.
				int width = (int)Tween.ByFunction(self.Width, self.Width - 10, Utility.Clamp(spotFactor * 1.2f, 0f, 1f), Tween.Hop);
				int height = (int)Tween.ByFunction(self.Height, self.Height + 10, spotFactor, Tween.Hop);
				self.SetDestinationRectBounds(width, height);
			}
		}

		/// <summary>
		/// All four tests must pass: the hero is less than 350 pixels from this Torque's position,
		/// the Torque faces the hero, the hero's center is higher on screen than the Torque's Y
		/// (skipped when checkAbove is false), and the hero's collision box overlaps sightRect when
		/// sightRect is set.
		/// </summary>
		private bool CheckSpot(bool checkAbove = true)
		{
			bool inGeddySight = true;
			if (sightRect != Rectangle.Empty)
			{
				inGeddySight = sightRect.Intersects(level.hero.collisionRect);
			}
			float dist = Geometry.PointDistance(self.Pos, level.hero.Pos);
			bool isGeddyAbove = true;
			if (checkAbove)
			{
				isGeddyAbove = level.hero.CenterY < self.Y;
			}
			bool facingGeddy = (self.IsFlipped && self.X > level.hero.X) || (!self.IsFlipped && self.X < level.hero.X);
			if (dist < 350f && facingGeddy && isGeddyAbove && inGeddySight)
			{
				return true;
			}
			return false;
		}

		public void Spot()
		{
			// Spotting only starts from Idle or Move, so calling this in any other state does
			// nothing.
			if (CurrentState == State.Idle || CurrentState == State.Move)
			{
				self.IsFlipped = (level.hero.X < self.X);
				spotFactor = 0f;
				AudioManager.PlaySound("TorqueSpot", "torqueSeen");
				CurrentState = State.Spot;
				anims.setAnimation("idle", false, 0);
				actionDelay = 60 + Utility.Randomize(60);
				spotEffect.self.IsFlipped = self.IsFlipped;
				if (self.IsFlipped)
				{
					// The popup appears 54 pixels above the Torque and 16 pixels toward the side
					// it faces.
					spotEffect.Show(self.X - 16, self.Y - 54);
				}
				else
				{
					spotEffect.Show(self.X + 16, self.Y - 54);
				}
			}
		}

		public bool IsSpotting()
		{
			return CurrentState == State.Spot || CurrentState == State.ThrowCharge;
		}

		public void UpdateMove()
		{
			if (self.IsInsideView(level))
			{
				anims.CheckFrameChange();
			}
			if (self.IsFlipped)
			{
				self.X--;
			}
			else
			{
				self.X++;
			}
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// Hits are ignored when the Torque is already dead, when the bullet is an
			// AlphonseLighter, or while the Torque is Frozen. The base handler still runs in every
			// case.
			if (health > 0 && bullet.bulletType != AlphonseLighter && CurrentState != State.Frozen)
			{
				health -= damage;
				// HeroSpinAttack bullets lower health but return before the defeat check, the hit
				// feedback and the base handler.
				if (bullet.bulletType == HeroSpinAttack)
				{
					return;
				}
				if (health <= 0)
				{
					Defeat();
				}
				else
				{
					if (CurrentState == State.Idle || CurrentState == State.Move)
					{
						self.IsFlipped = (level.hero.X < self.X);
						Spot();
						// Because Spot sets its own random delay first, setting 1 here makes the
						// Torque move on to the rock charge on the next tick.
						actionDelay = 1;
					}
					AudioManager.PlaySound("TorqueHit", "sndHit");
					SetShakeAmount(3f, 0f);
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, null, 99999, -1f);
					flashDelay = 7;
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override void OnHurtHero()
		{
			PunchHero();
			base.OnHurtHero();
		}

		private void PunchHero()
		{
			// Contact with the hero leads to a punch only while the Torque is active and not
			// already punching. A rock held during the charge is destroyed first.
			if (Utility.Is(CurrentState, State.Dead, State.Frozen, State.Stunned, State.Webbed, State.Punch))
			{
				return;
			}
			if (m_state == State.ThrowCharge && currentRock != null)
			{
				currentRock.Destroy();
				currentRock = null;
			}
			level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
			actionDelay = 120;
			anims.setAnimation("throw", false, 0);
			CurrentState = State.Punch;
		}

		private void StopTime()
		{
			if (!GameInfo.ScreenManager.ContainsScreen(typeof(StopTimeScreen)))
			{
				level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
				GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7));
			}
		}

		private void Defeat()
		{
			// Only a rock still held in the charge phase is destroyed. A rock already thrown keeps
			// flying.
			if (m_state == State.ThrowCharge && currentRock != null)
			{
				currentRock.Destroy();
				currentRock = null;
			}
			CurrentState = State.Dead;
			// The Dead state counts this down to trigger the explosion.
			actionDelay = 30;
			anims.setAnimation("hurt", true, 1);
			anims.active = false;
			AudioManager.PlaySound("TorqueDeath", "sndEnemyDeath");
			SetShakeAmount(0f, 6f);
			CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 5, 8, null, 99999, -1f);
			flashDelay = 12;
			flashEffect.SetColor(Color.Red);
			enemyDamage = 0;
		}

		public PickUpItem TwigSteal()
		{
			// When there is a rock, this stuns the Torque for 120 ticks and swaps the rock for a
			// pickup at the same spot. With no rock it returns null.
			if (currentRock != null)
			{
				actionDelay = 120;
				CurrentState = State.Stunned;
				anims.setAnimation("hurt", false, 0);
				SetShakeAmount(3f, 0f);
				PickUpItem pickUpItem = CreatePickupRock(currentRock.self.Pos);
				currentRock.self.destroy();
				currentRock = null;
				return pickUpItem;
			}
			return null;
		}

		public bool CheckRobbable()
		{
			if (currentRock != null)
			{
				// The rock can only be stolen while it is held in the charge phase.
				return CurrentState == State.ThrowCharge;
			}
			return false;
		}

		public Vector2 GetGrapplePoint()
		{
			if (currentRock != null)
			{
				return currentRock.self.CenterPos;
			}
			return self.CenterPos;
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (health <= 0)
			{
				return false;
			}
			// A thrown Gawk or any action starting with "fruit" costs 3 health and drops any rock.
			// A second hit before flashDelay expires skips this branch and goes to base.HurtEnemy.
			if ((action == "thrownGawk" || action.StartsWith("fruit")) && flashDelay <= 0)
			{
				if (currentRock != null)
				{
					currentRock.Destroy();
					currentRock = null;
				}
				flashDelay = 7;
				SetShakeAmount(0f, 3f);
				AudioManager.PlaySound("TorqueHit", "sndHit");
				anims.setAnimation("hurt", false, 0);
				CreateHitSteamEffect(self.CenterX, self.collisionRect.Top, 0f, 180f, 3, 8, null, 99999, -1f);
				actionDelay = 60;
				CurrentState = State.Stunned;
				health -= 3;
				if (health <= 0)
				{
					Defeat();
				}
				return true;
			}
			// These actions defeat the Torque whatever its remaining health.
			if (action == "breakablerock" || action == "explode")
			{
				Defeat();
				return true;
			}
			if (action == "twigWeb")
			{
				// The web knocks a carried rock out as a pickup. The angle is 265 minus a random
				// amount, or 275 plus a random amount when the web came from the left, so the rock
				// flies away from that side.
				if (currentRock != null)
				{
					flashDelay = 12;
					SetShakeAmount(0f, 3f);
					anims.setAnimation("hurt", false, 0);
					AudioManager.PlaySound("TorqueWebDisarm", "sndHit");
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, null, 99999, -1f);
					actionDelay = 90;
					CurrentState = State.Stunned;
					PickUpItem pickUpItem = CreatePickupRock(currentRock.self.Pos);
					int rockAnglePhi = 265 - Utility.Randomize(15);
					if (otherMovement.self.X < self.X)
					{
						rockAnglePhi = 275 + Utility.Randomize(15);
					}
					pickUpItem.PerformEnemyThrow(null, 5f, Geometry.Rad(rockAnglePhi));
					pickUpItem.grav.MaxPull = 0.15f;
					pickUpItem.grav.PullDelay = 0.15f;
					pickUpItem.grav.IgnorePlatforms = false;
					currentRock.self.destroy();
					currentRock = null;
				}
				// The entry sounds and effects only play the first time; further webs only shake
				// the Torque and reset the 120-tick timer.
				if (CurrentState != State.Webbed)
				{
					AudioManager.PlaySound("TorqueWebbed1", "gawkBigflap");
					AudioManager.PlaySound("TorqueWebbed2", "twigShotHit");
					CreateHitSteamEffect(self.X, self.Y, 0f, 180f, 3, 8, null, 99999, -1f);
					level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
				}
				SetShakeAmount(3f, 0f);
				anims.setAnimation("webbed", false, 0);
				CurrentState = State.Webbed;
				webbedDelay = 120;
				actionDelay = -1;
				AudioManager.PlaySound("TorqueWebbed2", "sndItemFull");
				return true;
			}
			// Punch-type actions are blocked while InvulnerableToPunch is set, which FreezePop
			// does for the Frozen state.
			if (!InvulnerableToPunch && (action == "heroRoll" || action == "heroSpin" || action == "twigSwish" || action == "collideWithGeddy"))
			{
				// A roll or swish does nothing to a Torque that is already dazed, while a spin or
				// a body collision dazes it again.
				if ((action == "heroRoll" || action == "twigSwish") && dazeDelay > 0)
				{
					return false;
				}
				if (currentRock != null)
				{
					AudioManager.PlaySound("TorqueWebDisarm", "sndHit");
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, null, 99999, -1f);
					actionDelay = 90;
					CurrentState = State.Stunned;
					PickUpItem pickUpItem = CreatePickupRock(currentRock.self.Pos);
					int rockAnglePhi = 265 - Utility.Randomize(15);
					if (otherMovement.self.X < self.X)
					{
						rockAnglePhi = 275 + Utility.Randomize(15);
					}
					pickUpItem.PerformEnemyThrow(null, 5f, Geometry.Rad(rockAnglePhi));
					pickUpItem.grav.MaxPull = 0.15f;
					pickUpItem.grav.PullDelay = 0.15f;
					pickUpItem.grav.IgnorePlatforms = false;
					currentRock.self.destroy();
					currentRock = null;
				}
				reflectShader.Offset = 0.2f;
				// The reflect effect runs for the shader's tick count, which the constructor
				// lowered by 8.
				reflectDelay = reflectShader.Ticks.Value;
				anims.setAnimation("hurt", true, 1);
				dazeDelay = 120;
				AudioManager.PlaySound("TorqueWebbed1", "gawkBigflap");
				AudioManager.PlaySound("TorqueWebbed2", "twigShotHit");
				actionDelay = -1;
				SetShakeAmount(0f, 3f);
				CurrentState = State.Daze;
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}

		private PickUpItem CreatePickupRock(Vector2 pos)
		{
			TextureSprite self = TextureSprite.CreateSprite(level, "Rock", 23, 21, pos, this.self.Layer);
			self.SetCollisionDefinition(-10, -10, 20, 20);
			self.setOriginMiddle();
			// The ID combines this Torque's spriteID with a new unique number.
			self.spriteID = "TorqueRock-" + this.self.spriteID + GameInfo.UniqueSpriteId;
			MovementCreator.CreateRockMovement2(self, false, this.self, level);
			level.AddToPickupList(self);
			return self.MustGetAnimator<PickUpItem>();
		}
	}
}
