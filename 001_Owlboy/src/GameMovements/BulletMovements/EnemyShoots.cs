/*
 * Enemy projectile behaviours. The Geddy bullets step along their angle twice per frame; when a
 * step lands in an obstacle tile, they go back one step and probe one pixel at a time so they are
 * destroyed at the wall. Each Geddy bullet also has a countdown that destroys it with its own
 * effect and sets WillCreateEffect to false. The three spread bullets tween from their start to a
 * target point as positionFactor goes from 0 to 1, and add a sideways offset at right angles to
 * the path; each class shapes that offset differently. OozeMovement steers toward a jittered point
 * near a target sprite, and on contact it adds to the vial value and destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.BulletMovements
{
	public class GeddyRoundBullet : LightweightBullet
	{
		private Vector2 pos;

		private Vector2 moveVector;

		private Vector2 checkVector;

		private bool canPierceWalls;

		private bool stopped;

		private int destroyTimer;

		private float rotateSpeed;

		/// <summary>
		/// Update recomputes moveVector at length 8 from self.angle on every frame before a
		/// reflect, so speed sets only the vector that exists before the first Update.
		/// </summary>
		public GeddyRoundBullet(Level level, TextureSprite self, bool canPierceWalls, bool canPierceEnemies, int destroyTimer = 30, float speed = 8f) : base(level, self)
		{
			this.bulletMove = new BulletMovement(level, self, BulletType.GeddyBullet)
			{
				powerValue = 1
			};
			base.canReflect = true;
			this.moveVector = Geometry.ToVector(speed, self.angle);
			this.checkVector = Geometry.ToVector(1f, self.angle);
			this.pos = Utility.AsVector2(self.Position);
			// Walls are handled by this class's own tile probe in Update, which canPierceWalls
			// turns off.
			base.ignoreWalls = true;
			this.canPierceWalls = canPierceWalls;
			this.destroyTimer = destroyTimer;
		}

		protected virtual void CreateDestroyTimerEffect(float hue = -1f)
		{
			base.level.effects.CreateGreenFlairParticles(this.self.Pos, 4, 8, this.self.Layer, hue);
		}

		public override void CreateReflectEffect(TextureSprite textureSprite)
		{
			base.level.effects.CreateGreenFlairParticles(this.self.Pos, 4, 8, this.self.Layer, -1f);
			// After a reflect, the bullet is drawn at 60% height (for example 20 becomes 12),
			// spins 0.2 rad per frame, and starts at 7 along the bullet's angle with a 4-pixel
			// upward kick, since Y grows downward.
			int height = this.self.DestinationRect.Height;
			this.self.SetDestinationRectHeight((int)(height * 0.6f));
			this.rotateSpeed = 0.2f;
			this.self.setOriginMidRight();
			this.self.AddOriginX(-5);
			this.moveVector = Geometry.ToVector(7f, this.bulletMove.Angle);
			this.moveVector.Y -= 4f;
			if (base.level.bulletList.ContainsKey(this.self.spriteID))
			{
				base.level.bulletList.Remove(this.self.spriteID);
			}
		}

		public override void Update(Sprite parent)
		{
			// Before a reflect, the bullet takes two 8-pixel steps per frame, so it moves 16
			// pixels a frame.
			if (!base.reflected)
			{
				if (!this.stopped)
				{
					this.moveVector = Geometry.ToVector(8f, this.self.angle);
					this.checkVector = Geometry.ToVector(1f, this.self.angle);
					for (int i = 0; i < 2; i++)
					{
						this.pos += this.moveVector;
						if (!this.canPierceWalls && base.level.col.IsObstacleTile((int)this.pos.X, (int)this.pos.Y))
						{
							this.pos -= this.moveVector;
							// The probe goes back one step and advances 1 pixel up to 8 times,
							// which covers one full step. On a hit, i is set to 2 so the outer
							// loop ends. With no hit, pos ends where the step had put it, and the
							// next step goes on.
							for (int j = 0; j < 8; j++)
							{
								this.pos += this.checkVector;
								if (base.level.col.IsObstacleTile((int)this.pos.X, (int)this.pos.Y))
								{
									this.self.destroy();
									i = 2;
									this.stopped = true;
									break;
								}
							}
						}
					}
				}
			}
			else
			{
				// A reflected bullet falls with 0.4 gravity and 2% drag per frame, and it is
				// destroyed once the top of its sprite is below the camera's bottom edge.
				this.moveVector.Y += 0.4f;
				this.moveVector *= 0.98f;
				this.self.angle += this.rotateSpeed;
				this.pos += this.moveVector;
				if (this.self.RealDestRect.Top > base.level.cam.Bottom())
				{
					this.self.destroy();
				}
			}
			this.self.SetPosition(this.pos);
			// The countdown runs only while the bullet has not been reflected, so a reflected
			// bullet lives until it falls out of view; the default of 30 means 30 frames.
			if (this.destroyTimer > 0 && !base.reflected)
			{
				this.destroyTimer--;
				if (this.destroyTimer <= 0)
				{
					this.CreateDestroyTimerEffect(-1f);
					base.WillCreateEffect = false;
					AudioManager.PlaySoundPitched("GeddyRoundBulletDestroy", "kickoff", 0.5f + Utility.Randomize(0.25f), 0f, true);
					this.self.destroy();
				}
			}

			base.Update(parent);
		}

		public override void CreateDestroyEffect()
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(base.level, "sprMechanicBulletEffect_41x40_strip18", 41, 40, this.self.X, this.self.Y, this.self.Layer, true);
			// The origin (40, 20) is the middle of the right edge of the 41×40 frame. The effect
			// is turned back by 180°, moved 6 pixels in a random direction, flipped at random, and
			// removed after its 18 frames.
			textureSprite.origin = new Vector2(40f, 20f);
			textureSprite.zOrder = 10000;
			textureSprite.angle = this.self.angle + Utility.ToRadians(180);
			textureSprite.SetPosition(this.self.Pos + Geometry.ToVector(6f, Geometry.Rad(Utility.Randomize(360))));
			textureSprite.IsFlipped = (Utility.Randomize(1) == 0);
			LightweightAnimator animator = new LightweightAnimator(base.level, textureSprite, 18, 0.06f - Utility.Randomize(0.03f), false, true);
			textureSprite.AddAnimator(animator);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(base.level, textureSprite, animator, 18));
			AudioManager.PlaySoundPitched("geddyRoundBulletDestroy", "break", 0.25f + Utility.Randomize(0.25f), 5f, true);
			this.self.Visible = false;
		}
	}
	/// <summary>
	/// A red-tinted variant (hue 6.7) that cannot pierce walls and has a 15-frame countdown.
	/// </summary>
	public class GeddyRoundBulletRed : GeddyRoundBullet
	{
		public GeddyRoundBulletRed(Level level, TextureSprite self) : base(level, self, false, false, 15, 8f)
		{
			self.Shader = new Shaders.HueShader(base._spriteHandler, 6.7f, true);
			self.Shader.LoadEffect();
			self.TexRenderer.SetUseEffect(true);
		}

		protected override void CreateDestroyTimerEffect(float hue = -1f)
		{
			base.CreateDestroyTimerEffect(6.7f);
		}

		/// <summary>
		/// Unlike the base, this only spawns particles, so the bullet keeps its size, spin and
		/// moveVector when reflected.
		/// </summary>
		public override void CreateReflectEffect(TextureSprite textureSprite)
		{
			base.level.effects.CreateGreenFlairParticles(this.self.Pos, 4, 8, this.self.Layer, 6.7f);
		}

		public override void CreateDestroyEffect()
		{
			// Unlike the base, the effect goes on the level's spriteLayer and is drawn with the
			// same 6.7 hue shader.
			TextureSprite textureSprite = TextureSprite.CreateSprite(base.level, "sprMechanicBulletEffect_41x40_strip18", 41, 40, this.self.X, this.self.Y, base.level.spriteLayer, true);
			textureSprite.origin = new Vector2(40f, 20f);
			textureSprite.zOrder = 10000;
			textureSprite.angle = this.self.angle + Utility.ToRadians(180);
			textureSprite.SetPosition(this.self.Pos + Geometry.ToVector(6f, Geometry.Rad(Utility.Randomize(360))));
			textureSprite.IsFlipped = (Utility.Randomize(1) == 0);
			textureSprite.Shader = new Shaders.HueShader(base._spriteHandler, 6.7f, true);
			textureSprite.Shader.LoadEffect();
			textureSprite.TexRenderer.SetUseEffect(true);
			LightweightAnimator animator = new LightweightAnimator(base.level, textureSprite, 18, 0.06f - Utility.Randomize(0.03f), false, true);
			textureSprite.AddAnimator(animator);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(base.level, textureSprite, animator, 18));
			AudioManager.PlaySoundPitched("geddyRoundBulletDestroy", "break", 0.25f + Utility.Randomize(0.25f), 5f, true);
			this.self.Visible = false;
		}
	}

	/// <summary>
	/// A charged bullet that moves two 4-pixel steps per frame, probes 4 pixels (one step) to find
	/// walls, deals 10 damage, and has a countdown that runs whether or not it is reflected.
	/// </summary>
	public class GeddyBulletCharged : LightweightBullet
	{
		private Vector2 pos;

		private Vector2 moveVector;

		private Vector2 checkVector;

		private bool canPierceWalls;

		private bool canPierceEnemies;

		private bool stopped;

		private int destroyTimer;

		public GeddyBulletCharged(Level level, TextureSprite self, bool canPierceWalls, bool canPierceEnemies, int destroyTimer = 15) : base(level, self)
		{
			this.bulletMove = new BulletMovement(level, self, BulletType.GeddyBullet)
			{
				powerValue = 10
			};

			this.damage = 10;
			base.canReflect = true;
			this.moveVector = Geometry.ToVector(4f, self.angle);
			this.checkVector = Geometry.ToVector(1f, self.angle);
			this.pos = Utility.AsVector2(self.Position);
			base.ignoreWalls = true;
			this.canPierceWalls = canPierceWalls;
			this.canPierceEnemies = canPierceEnemies;
			this.destroyTimer = destroyTimer;
			self.Shader = new Shaders.HueShader(base._spriteHandler, 0.35f, true);
			self.Shader.LoadEffect();
			self.TexRenderer.SetUseEffect(true);
		}

		public override void Update(Sprite parent)
		{
			if (!this.stopped)
			{
				for (int i = 0; i < 2; i++)
				{
					this.pos += this.moveVector;
					if (!this.canPierceWalls && base.level.col.IsObstacleTile((int)this.pos.X, (int)this.pos.Y))
					{
						this.pos -= this.moveVector;
						for (int j = 0; j < 4; j++)
						{
							this.pos += this.checkVector;
							if (base.level.col.IsObstacleTile((int)this.pos.X, (int)this.pos.Y))
							{
								this.self.destroy();
								i = 2;
								this.stopped = true;
								break;
							}
						}
					}
				}
			}
			this.self.SetPosition(this.pos);
			if (this.destroyTimer > 0)
			{
				this.destroyTimer--;
				if (this.destroyTimer <= 0)
				{
					// The countdown effect matches CreateDestroyEffect except for the second,
					// "crush2" sound.
					base.level.effects.CreateSmallExplosion(this.self.Pos, this.self.Layer, 0f, -1f);
					base.level.effects.CreateGreenFlairParticles(this.self.Pos, 12, 16, this.self.Layer, 0.35f);
					AudioManager.PlaySoundPitched("geddyChargedBulletDestroy", "break", 0.25f + Utility.Randomize(0.25f), 6f, true);
					base.WillCreateEffect = false;
					this.self.destroy();
				}
			}
			base.Update(parent);
		}

		public override void CreateDestroyEffect()
		{
			base.level.effects.CreateSmallExplosion(this.self.Pos, this.self.Layer, 0f, -1f);
			base.level.effects.CreateGreenFlairParticles(this.self.Pos, 12, 16, this.self.Layer, 0.35f);
			AudioManager.PlaySoundPitched("geddyChargedBulletDestroy", "break", 0.25f + Utility.Randomize(0.25f), 6f, true);
			AudioManager.PlaySoundPitched("geddyChargedBulletDestroy", "crush2", 0.25f + Utility.Randomize(0.25f), 3f, true);
		}
	}

	/// <summary>
	/// Moves a sprite toward a target through a RoamMovement and consumes it on contact.
	/// </summary>
	public class OozeMovement : SpriteAnimator
	{
		private RoamMovement roamMove;

		private TextureSprite sprTarget;

		private Vector2 offsetTarget;

		public OozeMovement(Level level, TextureSprite self, TextureSprite sprTarget, float initSpeed, float initAngle) : base(level, self)
		{
			this.roamMove = new RoamMovement(level, self);
			this.roamMove.SetAngleInstant(initAngle);
			this.roamMove.SetSpeedInstant(initSpeed);
			this.roamMove.TurnSpeed = Utility.ToRadians(7);
			self.AddAnimator(this.roamMove);
			this.sprTarget = sprTarget;
			// Each ooze aims at its own offset from the target's center; for example,
			// Randomize(24) returning 5 gives an offset of 7.
			this.offsetTarget = new Vector2(12 - Utility.Randomize(24), 12 - Utility.Randomize(24));
			self.SetCollisionDefinition(-8, -8, 16, 16);
		}

		public override void Update(Sprite parent)
		{
			// With no target, only the RoamMovement runs, so the ooze keeps its starting heading
			// and speed.
			if (this.sprTarget != null)
			{
				float rad = Geometry.PointDirection(this.self.CenterX, this.self.CenterY, this.sprTarget.CenterX + this.offsetTarget.X, this.sprTarget.CenterY + this.offsetTarget.Y);
				// RoamMovement works in degrees, so the angle is converted to degrees here and
				// back to radians for drawing.
				this.roamMove.TargetAngle = Geometry.ToDegrees(rad);
				this.self.angle = Utility.ToRadians(this.roamMove.CurrentAngle);
				// Speed rises by 0.1 per frame until it reaches at least 6.
				if (this.roamMove.CurrentSpeed < 6f)
				{
					this.roamMove.CurrentSpeed += 0.1f;
				}
				if (this.self.collisionRect.Intersects(this.sprTarget.collisionRect))
				{
					AudioManager.PlaySound("oozeGlow", "sndPickupItem");
					// The glow appears within about 8 pixels of the parent's position, not the
					// ooze's.
					TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\sprPickupGlow_9x13_strip7", 9, 13, parent.X + 8 - Utility.Randomize(16), parent.Y + 8 - Utility.Randomize(16), this.self.Layer, true);
					textureSprite.zOrder = 200000;
					textureSprite.setOriginMiddle();
					LightweightAnimator animator = new LightweightAnimator(this.level, textureSprite, 7, 0.1f, false, true);
					textureSprite.AddAnimator(animator);
					textureSprite.AddAnimator(new LightweightAnimatorDestroyer(this.level, textureSprite, animator, 7));
					this.level.guiRender.AddVialValue(0.002f, 0.002f, 0.002f);
					this.self.destroy();
				}
			}
			base.Update(parent);
		}
	}

	/// <summary>
	/// A spread bullet that eases toward its target while drifting sideways in a straight line, so
	/// it ends up to one side of the target.
	/// </summary>
	public class BulletSpreadNormal : LightweightBullet
	{
		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 midPos;

		private Vector2 endPos;

		private float angleToTarget;

		private float speed;

		private float factor;

		private float maxOffset;

		private float totalDistanceToTravel;

		private float angleOffset;

		private float positionFactor;

		public BulletSpreadNormal(Level level, TextureSprite self, Vector2 targetPos) : base(level, self)
		{
			pos = new Vector2(self.X, self.Y);
			origPos = pos;
			self.SetCollisionDefinition(-16, -16, 32, 32);
			self.setOriginMiddle();
			self.UpdateOffscreen = true;
			AudioManager.PlaySound("bulletSpreadSpawn", "bolt");
			var animator = new LightweightAnimator(level, self, 4, 0.06f, false, true)
			{
				CurrentFrame = Utility.Randomize(4)
			};
			self.AddAnimator(animator);
			angleToTarget = Geometry.PointDirection(self.X, self.Y, targetPos.X, targetPos.Y);
			totalDistanceToTravel = Vector2.Distance(pos, targetPos);
			endPos = targetPos;
			// positionFactor goes up by this amount each frame, so the flight lasts about 1/speed
			// frames; for example, 0.04 gives 25 frames.
			speed = 0.025f + Utility.Randomize(0.025f);
			self.SetPosition(pos);
			// For example, a distance of 200 with Randomize returning 120 gives a side offset of
			// 60 at the end.
			maxOffset = Utility.Randomize(totalDistanceToTravel) / 2f;
			angleOffset = Utility.ToRadians(90);
			// Picks at random which side of the path the bullet drifts to.
			if (Utility.Round(Utility.Randomize(1)) == 0)
			{
				angleOffset = -Utility.ToRadians(90);
			}
			self.angle = angleToTarget;
			midPos = new Vector2(pos.X, pos.Y);
			Geometry.MoveInDirection(ref midPos, totalDistanceToTravel / 2f, angleToTarget);
		}
		public override void Update(Sprite parent)
		{
			if (this.positionFactor < 1f)
			{
				this.positionFactor += speed;
				pos = Tween.ByFunction(origPos, endPos, positionFactor, Tween.EaseOutSine);
				// The bullet is destroyed when positionFactor reaches 1, but the rest of this
				// Update still places it for that frame.
				if (this.positionFactor >= 1f)
				{
					this.self.destroy();
				}
			}
			// The linear tween makes the offset equal maxOffset × positionFactor; for example, 0.5
			// × 60 gives 30 pixels.
			float factor = Tween.ByFunction(0f, 1f, positionFactor, Tween.LinearTween);
			Vector2 sideOffset = Vector2.Zero;
			Geometry.MoveInDirection(ref sideOffset, maxOffset * factor, angleToTarget + angleOffset);
			self.SetPosition(pos + sideOffset);
			// A stretch of 1 resets the drawn size to the source frame size every frame.
			float stretch = 1f;
			self.SetDestinationRectWidth(Utility.Floor(self.TexRenderer.SourceRect.Width * stretch));
			self.SetDestinationRectHeight(Utility.Floor(self.TexRenderer.SourceRect.Height / stretch));
			base.Update(parent);
		}
	}

	/// <summary>
	/// A spread bullet that swings out sideways in the first half of its flight and keeps that
	/// offset until it reaches the target.
	/// </summary>
	public class BulletSpreadConverge : LightweightBullet
	{
		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 midPos;

		private Vector2 endPos;

		private float angleToTarget;

		private float speed;

		private float factor;

		private float maxOffset;

		private float totalDistanceToTravel;

		private float angleOffset;

		private float positionFactor;

		public BulletSpreadConverge(Level level, TextureSprite self, Vector2 targetPos) : base(level, self)
		{
			pos = new Vector2(self.X, self.Y);
			origPos = pos;
			self.SetCollisionDefinition(-16, -16, 32, 32);
			self.setOriginMiddle();
			self.UpdateOffscreen = true;
			AudioManager.PlaySound("bulletSpreadSpawn", "bolt");
			var animator = new LightweightAnimator(level, self, 4, 0.06f, false, true)
			{
				CurrentFrame = Utility.Randomize(4)
			};
			self.AddAnimator(animator);
			angleToTarget = Geometry.PointDirection(self.X, self.Y, targetPos.X, targetPos.Y);
			totalDistanceToTravel = Vector2.Distance(pos, targetPos);
			endPos = targetPos;
			speed = 0.025f + Utility.Randomize(0.025f);
			self.SetPosition(pos);
			// The offset is drawn at random up to half the distance to the target.
			maxOffset = Utility.Randomize(totalDistanceToTravel / 2f);
			angleOffset = Utility.ToRadians(90);
			if (Utility.Round(Utility.Randomize(1)) == 0)
			{
				angleOffset = -Utility.ToRadians(90);
			}
			self.angle = angleToTarget;
			midPos = new Vector2(pos.X, pos.Y);
			Geometry.MoveInDirection(ref midPos, totalDistanceToTravel / 2f, angleToTarget);
		}

		public override void Update(Sprite parent)
		{
			if (this.positionFactor < 1f)
			{
				this.positionFactor += speed;
				pos = Tween.ByFunction(origPos, endPos, positionFactor, Tween.EaseOutSine);
				if (this.positionFactor >= 1f)
				{
					this.self.destroy();
				}
			}
			// The ratio is the straight-line progress from the start point. If the target is the
			// start point, 0/0 gives NaN, the test below fails, and factor stays 0.
			float distanceTravelled = Vector2.Distance(origPos, pos);
			float distanceRatio = distanceTravelled / totalDistanceToTravel;
			// In the first half, factor eases from 0 to 1. After that, the field keeps its last
			// value, so the side offset stays fixed for the second half.
			if (distanceRatio <= 0.5f)
			{
				factor = Tween.ByFunction(0f, 1f, distanceRatio * 2f, Tween.EaseOutSine);
			}
			Vector2 sideOffset = Vector2.Zero;
			Geometry.MoveInDirection(ref sideOffset, maxOffset * factor, angleToTarget + angleOffset);
			self.SetPosition(pos + sideOffset);
			float stretch = 1f;
			self.SetDestinationRectWidth(Utility.Floor(self.TexRenderer.SourceRect.Width * stretch));
			self.SetDestinationRectHeight(Utility.Floor(self.TexRenderer.SourceRect.Height / stretch));
			base.Update(parent);
		}
	}

	/// <summary>
	/// A spread bullet that bows out sideways and back in, following an arc that ends on the
	/// target.
	/// </summary>
	public class BulletSpreadX : LightweightBullet
	{
		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 midPos;

		private Vector2 endPos;

		private float angleToTarget;

		private float speed;

		private float factor;

		private float maxOffset;

		private float totalDistanceToTravel;

		private float angleOffset;

		private float positionFactor;

		public BulletSpreadX(Level level, TextureSprite self, Vector2 targetPos) : base(level, self)
		{
			pos = new Vector2(self.X, self.Y);
			origPos = pos;
			self.SetCollisionDefinition(-16, -16, 32, 32);
			self.setOriginMiddle();
			self.UpdateOffscreen = true;
			AudioManager.PlaySound("bulletSpreadXSpawn", "bolt");
			var animator = new LightweightAnimator(level, self, 4, 0.06f, false, true)
			{
				CurrentFrame = Utility.Randomize(4)
			};
			self.AddAnimator(animator);
			angleToTarget = Geometry.PointDirection(self.X, self.Y, targetPos.X, targetPos.Y);
			totalDistanceToTravel = Vector2.Distance(pos, targetPos);
			endPos = targetPos;
			speed = 0.025f + Utility.Randomize(0.025f);
			self.SetPosition(pos);
			// The size of the bulge grows with distance; for example, a distance of 300 with
			// Randomize(32) returning 12 gives (8 + 12) × 2 = 40.
			maxOffset = (8 + Utility.Randomize(32)) * (totalDistanceToTravel / 150f);
			angleOffset = Utility.ToRadians(90);
			if (Utility.Round(Utility.Randomize(1)) == 0)
			{
				angleOffset = -Utility.ToRadians(90);
			}
			self.angle = angleToTarget;
			midPos = new Vector2(pos.X, pos.Y);
			Geometry.MoveInDirection(ref midPos, totalDistanceToTravel / 2f, angleToTarget);
		}

		public override void Update(Sprite parent)
		{
			if (this.positionFactor < 1f)
			{
				this.positionFactor += speed;
				// With a linear tween, distanceRatio tracks positionFactor.
				pos = Tween.ByFunction(origPos, endPos, positionFactor, Tween.LinearTween);
				if (this.positionFactor >= 1f)
				{
					this.self.destroy();
				}
			}
			float distanceTravelled = Vector2.Distance(origPos, pos);
			float distanceRatio = distanceTravelled / totalDistanceToTravel;
			if (distanceRatio <= 0.5f)
			{
				factor = Tween.ByFunction(0f, 1f, distanceRatio * 2f, Tween.EaseOutSine);
			}
			else
			{
				// In the second half, factor eases from 1 back to 0; for example, a ratio of 0.75
				// passes 0.5 into the ease-in. The bullet is destroyed once factor reaches 0.
				factor = Tween.ByFunction(1f, 0f, distanceRatio * 2f - 1f, Tween.EaseInSine);
				if (this.factor <= 0f)
				{
					this.self.destroy();
				}
			}
			Vector2 sideOffset = Vector2.Zero;
			Geometry.MoveInDirection(ref sideOffset, maxOffset * factor, angleToTarget + angleOffset);
			self.SetPosition(pos + sideOffset);
			float stretch = 1f;
			self.SetDestinationRectWidth(Utility.Floor(self.TexRenderer.SourceRect.Width * stretch));
			self.SetDestinationRectHeight(Utility.Floor(self.TexRenderer.SourceRect.Height / stretch));
			base.Update(parent);
		}
	}
}
