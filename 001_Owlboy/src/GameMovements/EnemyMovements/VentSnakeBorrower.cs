/*
 * Drives an enemy that hides until the hero enters one of its defined rectangles, then tunnels as
 * a hidden point along one edge of that rectangle toward the hero. Once it passes the hero, it
 * bursts out at an angle and flies in an arc under its own gravity direction. A four-state cycle
 * chooses what each Update tick does: Hiding, Borrowing, Emerging, Soaring and Submerging. The
 * Borrowing state picks the burrow start point, direction and dust orientation, and Emerging and
 * Soaring reuse that direction. The Gravity animator is inactive and is used only as a collision
 * probe, to detect when the snake enters and leaves solid ground during the flight.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.EnemyMovements
{
	public class VentSnakeBorrower : VentSnakeJumper
	{
		/// <summary>
		/// Hiding waits for the hero, Borrowing moves unseen, Emerging counts down before the jump,
		/// Soaring is the visible flight, and Submerging waits before Hiding again.
		/// </summary>
		private enum Status
		{
			Hiding,
			Borrowing,
			Emerging,
			Soaring,
			Submerging
		}

		private Vector2 pos;
		private Vector2 velocity;
		private Vector2 borrowPos;
		private Vector2 borrowTargetVelocity;
		private Vector2 borrowVelocity;
		private int stopJumpTimer;
		private int stopJumpTimerOrig;
		private int borrowTimer;
		/// <summary>
		/// Radians, from args[4] in degrees (default 90); Update rounds it back to degrees and
		/// handles only 0, 90, 180 and 270.
		/// </summary>
		private float gravityDirection;
		private float speed;
		/// <summary>
		/// Never moves the sprite because it is inactive; Soaring calls CheckAll on it only to
		/// learn whether the snake overlaps solid ground.
		/// </summary>
		private Gravity grav;
		/// <summary>
		/// Set on the first ground contact in Soaring; the second contact then sets exitBorrow and
		/// starts the hide countdown.
		/// </summary>
		private bool emergeBorrow;
		private bool exitBorrow;
		/// <summary>
		/// Holds the previous tick's overlap result so that only the change from clear to
		/// overlapping counts as a new contact.
		/// </summary>
		private bool collidingWithWall;
		private VentSnakeBorrower.Status status;
		private Rectangle guardRect;
		private float borrowPartAngle;
		private SpriteEffects borrowPartFlip;
		/// <summary>
		/// A random distance, up to 128, that shifts where the burrow stops relative to the hero,
		/// so the jump does not always start right under them.
		/// </summary>
		private float borrowOffset;
		private SpriteList particleLayer;

		/// <summary>
		/// Reads args[0] as the first Submerging countdown, args[1] frequencyTimer, args[2]
		/// animCooldown, args[3] launch speed and the optional args[4] gravity in degrees. The
		/// snake and its tail start hidden and in Submerging, so it waits args[0] ticks before it
		/// starts watching for the hero.
		/// </summary>
		public VentSnakeBorrower(Level level, TextureSprite self, string[] args) : base(level, self, args)
		{
			this.status = VentSnakeBorrower.Status.Submerging;
			this.jumpTimer = Utility.Randomize(120);
			this.KnockOutHero = true;
			this.jumpTimer = int.Parse(args[0]);
			this.frequencyTimer = int.Parse(args[1]);
			this.animCooldown = int.Parse(args[2]);
			this.origAnimCooldown = this.animCooldown;
			this.speed = Parse.AsFloat(args[3]);
			this.particleLayer = level.layerDictionary["behind"];
			if (args.Length > 4)
			{
				this.gravityDirection = Utility.ToRadians(int.Parse(args[4]));
			}
			else
			{
				this.gravityDirection = Utility.ToRadians(90);
			}
			this.InvulnerableToPunch = true;
			this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
			this.grav.active = false;
			// With no obstacle list and active false, the gravity animator never moves the sprite
			// on its own.
			this.grav.ObstacleList = null;
			self.AddAnimator(this.grav);
			self.Visible = false;
			for (int i = 0; i < this.tailList.Count; i++)
			{
				this.tailList[i].Visible = false;
			}
			this.pos = Utility.AsVector2(self.Position);
			this.borrowPos = this.pos;
			self.SetPosition(this.pos);
		}

		/// <summary>
		/// base.Update runs on every tick, even while this movement is inactive; only the state
		/// machine and the burrow rocks are skipped.
		/// </summary>
		public override void Update(Sprite parent)
		{
			if (this.active)
			{
				TextureSprite hero = this.level.hero;
				switch (this.status)
				{
					case VentSnakeBorrower.Status.Hiding:
						// The first rectangle the hero touches becomes guardRect, and the break at
						// the end of the block stops the search there.
						foreach (Rectangle rect in this.self.definedRectangles)
						{
							if (hero.collisionRect.Intersects(rect))
							{
								this.guardRect = rect;
								this.status = VentSnakeBorrower.Status.Borrowing;
								// For gravity angles other than 0, 90, 180 and 270 no case
								// matches, so borrowPos and borrowTargetVelocity keep their old
								// values.
								int gravityDegrees = Utility.Round(Geometry.ToDegrees(this.gravityDirection));
								switch (gravityDegrees)
								{
									case 0:
									case 180:
										// With sideways gravity (0 or 180), the burrow starts 8 px
										// in from one side edge and runs vertically toward the
										// hero: upward from the bottom if the hero is in the upper
										// half, otherwise downward from the top.
										if (hero.Y < (float)(this.guardRect.Y + this.guardRect.Height / 2))
										{
											this.borrowPos = ((gravityDegrees == 0) ? new Vector2(this.guardRect.Right - 8, this.guardRect.Bottom) : new Vector2(this.guardRect.Left + 8, this.guardRect.Bottom));
											this.borrowTargetVelocity = new Vector2(0f, -(3 + Utility.Randomize(2)));
											if (gravityDegrees == 0)
											{
												this.borrowPartAngle = 270f;
												this.borrowPartFlip = SpriteEffects.FlipHorizontally;
											}
											else
											{
												this.borrowPartAngle = 90f;
												this.borrowPartFlip = SpriteEffects.None;
											}
										}
										else
										{
											this.borrowPos = ((gravityDegrees == 0) ? new Vector2(this.guardRect.Right - 8, this.guardRect.Top) : new Vector2(this.guardRect.Left + 8, this.guardRect.Top));
											this.borrowTargetVelocity = new Vector2(0f, 3 + Utility.Randomize(2));
											if (gravityDegrees == 0)
											{
												this.borrowPartAngle = 270f;
												this.borrowPartFlip = SpriteEffects.None;
											}
										}
										break;
									case 90:
									case 270:
										// With vertical gravity (90 or 270), the burrow starts up
										// to 64 px in from the edge on the far side from the hero
										// and runs horizontally toward them. For example, a hero
										// left of centre gives a start near the right edge and a
										// leftward target speed of 3 plus a random amount.
										if (hero.X < (float)(this.guardRect.X + this.guardRect.Width / 2))
										{
											this.borrowPos = ((gravityDegrees == 90) ? new Vector2(this.guardRect.Right - Utility.Randomize(64), this.guardRect.Bottom - 8) : new Vector2(this.guardRect.Right - Utility.Randomize(64), this.guardRect.Top + 8));
											this.borrowTargetVelocity = new Vector2(-(3 + Utility.Randomize(2)), 0f);
											this.borrowPartAngle = 0f;
											if (gravityDegrees == 90)
											{
												this.borrowPartFlip = SpriteEffects.None;
											}
											else
											{
												this.borrowPartFlip = SpriteEffects.FlipVertically;
											}
										}
										else
										{
											this.borrowPos = ((gravityDegrees == 90) ? new Vector2(this.guardRect.Left + Utility.Randomize(64), this.guardRect.Bottom - 8) : new Vector2(this.guardRect.Left + Utility.Randomize(64), this.guardRect.Top + 8));
											this.borrowTargetVelocity = new Vector2(3 + Utility.Randomize(2), 0f);
											if (gravityDegrees == 90)
											{
												this.borrowPartFlip = SpriteEffects.FlipHorizontally;
												this.borrowPartAngle = 0f;
											}
											else
											{
												this.borrowPartFlip = SpriteEffects.None;
												this.borrowPartAngle = 180f;
											}
										}
										break;
								}
								this.borrowOffset = Utility.Randomize(128);
								break;
							}
						}
						break;
					// The speed moves 0.1 per tick toward the target, so reaching a target of 4
					// from rest takes 40 ticks.
					case VentSnakeBorrower.Status.Borrowing:
						this.borrowVelocity.X = Utility.StepTowards(this.borrowVelocity.X, 0.1f, this.borrowTargetVelocity.X);
						this.borrowVelocity.Y = Utility.StepTowards(this.borrowVelocity.Y, 0.1f, this.borrowTargetVelocity.Y);
						this.borrowPos += this.borrowVelocity;
						// Each axis stops the burrow once it passes the hero's coordinate, shifted
						// back by borrowOffset, or goes past the far edge of guardRect. Only the
						// axis with a nonzero target can trigger.
						if (this.borrowTargetVelocity.X > 0f)
						{
							if (this.borrowPos.X > hero.X - this.borrowOffset || this.borrowPos.X > this.guardRect.Right)
							{
								this.status = VentSnakeBorrower.Status.Emerging;
							}
						}
						if (this.borrowTargetVelocity.X < 0f)
						{
							if (this.borrowPos.X < hero.X + this.borrowOffset || this.borrowPos.X < this.guardRect.Left)
							{
								this.status = VentSnakeBorrower.Status.Emerging;
							}
						}
						if (this.borrowTargetVelocity.Y > 0f)
						{
							if (this.borrowPos.Y > hero.Y - this.borrowOffset || this.borrowPos.Y > this.guardRect.Bottom)
							{
								this.status = VentSnakeBorrower.Status.Emerging;
							}
						}
						if (this.borrowTargetVelocity.Y < 0f)
						{
							if (this.borrowPos.Y < hero.Y + this.borrowOffset || this.borrowPos.Y < this.guardRect.Top)
							{
								this.status = VentSnakeBorrower.Status.Emerging;
							}
						}
						if (this.status == VentSnakeBorrower.Status.Emerging)
						{
							// The launch direction is the direction opposite gravity, tilted 30
							// degrees toward the burrow's travel, plus or minus up to 10. For
							// example, gravity 90 while moving right gives 300, which is 270 plus
							// 30 toward angle 0.
							this.jumpTimer = 30;
							int emergeAngle = 0;
							int gravityDegrees = Utility.Round(Geometry.ToDegrees(this.gravityDirection));
							switch (gravityDegrees)
							{
								case 0:
									emergeAngle = ((this.borrowTargetVelocity.Y > 0f) ? 150 : 210);
									break;
								case 90:
									emergeAngle = ((this.borrowTargetVelocity.X > 0f) ? 300 : 240);
									break;
								case 180:
									emergeAngle = ((this.borrowTargetVelocity.Y > 0f) ? 30 : -30);
									break;
								case 270:
									emergeAngle = ((this.borrowTargetVelocity.X > 0f) ? 60 : 120);
									break;
							}
							float launchAngle = Utility.ToRadians(emergeAngle + 10 - Utility.Randomize(20));
							this.velocity = Geometry.ToVector(this.speed, launchAngle);
						}
						else
						{
							// While tunnelling, a dust puff appears every third tick, within 3 px
							// of the burrow point, rotated and flipped by the values chosen in
							// Hiding.
							if (this.level.ticks % 3u == 0u)
							{
								Vector2 particlePos = new Vector2(this.borrowPos.X + 3f - Utility.Randomize(6), this.borrowPos.Y + 3f - Utility.Randomize(6));
								this.CreateMoveParticle(particlePos, (int)this.borrowPartAngle, this.borrowPartFlip);
							}
						}
						break;
					case VentSnakeBorrower.Status.Emerging:
						// The 30-tick delay set when Borrowing ended; steam rises from the burrow
						// point every seventh tick, tilted from the launch velocity.
						this.jumpTimer--;
						if (this.jumpTimer <= 0)
						{
							this.status = VentSnakeBorrower.Status.Soaring;
							// The dust is rotated to point opposite the gravity direction, because
							// 270 degrees is added to gravityDirection.
							ReuseSprite dust = this.level.effects.CreateLandingDust((int)this.borrowPos.X, (int)this.borrowPos.Y, this.particleLayer);
							if (dust != null)
							{
								dust.angle = this.gravityDirection + Utility.ToRadians(270);
							}
							AudioManager.PlaySound("VentSnakeBorrowerSoar", "digging");
							// 20 ticks of burrowTimer produce ten rock bursts at the exit, since
							// the rocks appear only on even ticks.
							this.borrowTimer = 20;
							this.self.Visible = true;
							this.pos = this.borrowPos;
							this.self.SetPosition(this.pos);
							this.moving = true;
							this.self.Animator.setAnimation(0);
							this.animCooldown = this.origAnimCooldown;
							this.effectTimer = 5;
							this.emergeBorrow = false;
							this.exitBorrow = false;
							// Every tail segment starts at the exit point, so the tail spreads out
							// from the hole as the head flies.
							foreach (TextureSprite tail in this.tailList)
							{
								tail.Visible = true;
								tail.SetPosition(this.borrowPos);
								this.borrowVelocity = Vector2.Zero;
							}
						}
						else
						{
							if (this.level.ticks % 7u == 0u)
							{
								Vector2 offset = new Vector2(-8 + Utility.Randomize(16), -8 + Utility.Randomize(16));
								TextureSprite sprite = TextureSprite.CreateSprite(this.level, "steambomb-steam", 29, 31, this.borrowPos + offset, this.particleLayer);
								sprite.angle = Geometry.GetAngle(this.velocity) + Utility.ToRadians(105 - Utility.Randomize(30));
								sprite.setOriginBottom();
								sprite.AddAnimator(new LightweightAnimator(this.level, sprite, 4, 0.08f + Utility.Randomize(0.02f), false, false));
								sprite.AddAnimator(new FadeOutAndDestroy(this.level, sprite, 0.1f, 15 + Utility.Randomize(10), false));
							}
						}
						break;
					case VentSnakeBorrower.Status.Soaring:
						if (this.moving)
						{
							// Gravity adds 0.12 per tick along gravityDirection, which bends the
							// launch velocity into an arc.
							this.velocity += Geometry.ToVector(0.12f, this.gravityDirection);
							this.pos += this.velocity;
							this.self.SetPosition(this.pos);
							// stopJumpTimer is nonzero only after the second ground contact, so
							// this countdown hides the snake 30 ticks after that contact.
							if (this.stopJumpTimer > 0)
							{
								this.stopJumpTimer--;
								if (this.stopJumpTimer <= 0)
								{
									this.self.Visible = false;
									foreach (TextureSprite tail in this.tailList)
									{
										tail.Visible = false;
									}
									this.status = VentSnakeBorrower.Status.Submerging;
									this.self.Animator.setAnimation(0);
									// stopJumpTimerOrig is not assigned in this class, so this
									// puts the timer back to zero, and the countdown stays idle
									// until the next second contact.
									this.stopJumpTimer = this.stopJumpTimerOrig;
									this.moving = false;
								}
							}
							// CheckAll is called with the gravity animator's detectors; overlap
							// must clear before another contact can count.
							if (this.collidingWithWall)
							{
								if (!this.grav.CheckAll(this.self))
								{
									this.collidingWithWall = false;
								}
							}
							else
							{
								if (this.grav.CheckAll(this.self))
								{
									this.collidingWithWall = true;
									// The first contact marks the snake diving back into ground
									// and throws rocks at that point.
									if (!this.emergeBorrow)
									{
										this.emergeBorrow = true;
										AudioManager.PlaySound("VentSnakeBorrowerDash", "sndDashAttack");
										this.borrowTimer = 20;
										this.borrowPos = Utility.AsVector2(this.self.Position);
									}
									else
									{
										// The second contact marks it coming out on the other
										// side. It starts the hide countdown and sets the random
										// wait, up to 60 ticks, that Submerging uses before Hiding
										// again.
										if (!this.exitBorrow)
										{
											this.stopJumpTimer = 30;
											this.exitBorrow = true;
											AudioManager.PlaySound("VentSnakeBorrowerDash", "sndDashAttack");
											this.borrowTimer = 20;
											this.borrowPos = Utility.AsVector2(this.self.Position);
											this.jumpTimer = Utility.Randomize(60);
										}
									}
								}
							}
						}
						break;
					case VentSnakeBorrower.Status.Submerging:
						this.jumpTimer--;
						if (this.jumpTimer <= 0)
						{
							this.status = VentSnakeBorrower.Status.Hiding;
						}
						break;
				}
				// Runs in every state: while burrowTimer counts down, rocks fly out every other
				// tick from borrowPos, opposite the gravity direction.
				if (this.borrowTimer > 0)
				{
					this.borrowTimer--;
					if (this.level.ticks % 2u == 0u)
					{
						this.CreateBurrowParticle(this.borrowPos.X, this.borrowPos.Y, this.gravityDirection + Utility.ToRadians(180));
					}
				}
			}
			base.Update(parent);
		}

		/// <summary>
		/// Spawns a lava-wall fragment offset from (x, y) and sets its bounce direction, both
		/// derived from angle.
		/// </summary>
		private void CreateDigParticle(int x, int y, float angle)
		{
			int pieceIndex = 1 + Utility.Randomize(4);
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\LavaWallPiece\\" + pieceIndex.ToString(), 8, 7, x, y, this.particleLayer, true);
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(-3, -3, 6, 6);
			// The launch angle lies 45 degrees past angle, plus a random amount up to a further 90
			// degrees.
			float launchAngle = angle + Geometry.Rad(45f) + Utility.Randomize(Geometry.Rad(90f));
			Vector2 offset = Geometry.ToVector(64f, launchAngle);
			float maxScale = 4f;
			float minScale = 1f;
			float cos = (float)Math.Cos((double)angle);
			float absCos = Utility.Abs(cos);
			// The spread is squashed along the axis that angle points along. For example, angle 0
			// gives scaleX 4 and scaleY 1, so the 64 px offset shrinks to at most 16 px in X but
			// keeps its full length in Y.
			float scaleX = minScale + (maxScale - minScale) * absCos;
			float sin = (float)Math.Sin((double)angle);
			float absSin = Utility.Abs(sin);
			float scaleY = minScale + (maxScale - minScale) * absSin;
			offset.X /= scaleX;
			offset.Y /= scaleY;
			textureSprite.X += Utility.Floor(offset.X);
			textureSprite.Y += Utility.Floor(offset.Y);
			// launchAngle becomes relative to angle and is mirrored about 90 degrees (180 minus
			// it, kept in 0 to 360), then turned back by angle. A fragment thrown at 60 degrees
			// relative leaves at 120.
			launchAngle -= angle;
			launchAngle %= 6.28318548f;
			float bounceAngle = (Geometry.Rad(180f) - launchAngle + Geometry.Rad(360f)) % Geometry.Rad(360f);
			bounceAngle += angle;
			offset = Geometry.ToVector(5f + Utility.Randomize(5f), bounceAngle);
			// The scales are swapped here compared with the position offset, so the starting speed
			// is damped on the other axis.
			offset.X /= scaleY;
			offset.Y /= scaleX;
			ParticleMovement particleMovement = new ParticleMovement(this.level, textureSprite, true, offset.X, offset.Y, Utility.Randomize(0.5f), 0.12f);
			particleMovement.bounceFromGround = true;
			particleMovement.grav.active = true;
			// The falling force starts at the particle's own vertical speed, so the fall continues
			// the launch without a jump.
			particleMovement.grav.PullDelay = (particleMovement.grav.MaxPull = 0.5f);
			particleMovement.grav.force = particleMovement.vspeed;
			particleMovement.grav.FloatingPointPrecision = true;
			particleMovement.grav.Bounce = true;
			particleMovement.grav.RecalculateDetectors(textureSprite, 0);
			particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
			particleMovement.frictionX = 0.02f;
			textureSprite.AddAnimator(particleMovement);
			FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(this.level, textureSprite, 0.05f, 0, false);
			fadeOutAndDestroy.delaySteps = 15;
			textureSprite.AddAnimator(fadeOutAndDestroy);
		}

		/// <summary>
		/// Places a boulder chip 24 px from (x, y) within 30 degrees of angle and launches it
		/// outward at 3 plus a random amount along the same direction. It bounces, makes no sound,
		/// and fades after a 60-step delay.
		/// </summary>
		private void CreateBurrowParticle(float x, float y, float angle)
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Levels\\Dungeon2\\sprBoulderParticle_19x19_strip1", 19, 19, Utility.Floor(x), Utility.Floor(y), this.particleLayer, true);
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(-5, -5, 10, 10);
			float launchAngle = angle + Utility.ToRadians(30 - Utility.Randomize(60));
			Vector2 offset = Geometry.ToVector(24f, launchAngle);
			textureSprite.X += Utility.Floor(offset.X);
			textureSprite.Y += Utility.Floor(offset.Y);
			offset = Geometry.ToVector(3f + Utility.Randomize(2f), launchAngle);
			ParticleMovement particleMovement = new ParticleMovement(this.level, textureSprite, true, offset.X, offset.Y, Utility.Randomize(0.5f), 0.12f);
			particleMovement.bounceFromGround = true;
			particleMovement.grav.active = true;
			particleMovement.grav.PullDelay = (particleMovement.grav.MaxPull = 0.5f);
			particleMovement.grav.force = particleMovement.vspeed;
			particleMovement.grav.FloatingPointPrecision = true;
			particleMovement.grav.Bounce = true;
			particleMovement.grav.RecalculateDetectors(textureSprite, 0);
			particleMovement.PlaySound = false;
			particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
			particleMovement.frictionX = 0.02f;
			textureSprite.AddAnimator(particleMovement);
			FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(this.level, textureSprite, 0.02f, 0, false);
			fadeOutAndDestroy.delaySteps = 60;
			textureSprite.AddAnimator(fadeOutAndDestroy);
		}

		/// <summary>
		/// Adds a short dust animation at pos, with the burrow's rotation and flip; unlike the rock
		/// particles, it uses the level's spriteLayer instead of particleLayer.
		/// </summary>
		private void CreateMoveParticle(Vector2 pos, int angle, SpriteEffects flip)
		{
			int dustIndex = 1 + Utility.Randomize(2);
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\directDust" + dustIndex.ToString() + "_40x26_strip6", 40, 26, pos, this.level.spriteLayer);
			textureSprite.angle = Utility.ToRadians(angle);
			textureSprite.flipped = flip;
			textureSprite.setOriginMiddle();
			textureSprite.AddAnimator(new LightweightAnimator(this.level, textureSprite, 6, 0.06f + Utility.Randomize(0.02f), false, false));
			textureSprite.AddAnimator(new FadeOutAndDestroy(this.level, textureSprite, 0.05f + Utility.Randomize(0.02f), 15 + Utility.Randomize(5), false));
		}
	}
}
