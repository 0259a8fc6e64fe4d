/*
 * A thrown rubble projectile built on PickUpItem. It starts as enemy-thrown, ignores walls, falls
 * under the given gravity and deals 15 damage to the hero. Each Update makes it blink, spins it,
 * and destroys it if it lands while CollideDown is set, drops below the camera view, or passes
 * MaximumY. Destruction spawns an explosion and ten crystal particles. A player reflect sends it
 * back at its thrower at speed 12, with gravity and friction removed, and marks it player-thrown.
 */
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Renderers;

using Movements = Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.ItemMovements
{
	public class RubbleMovement : PickUpItem
	{
        public float hspeed;
        public float vspeed;
		private readonly float angleIncrease;

		private int persistentTimer;

		public RubbleMovement(Level level, TextureSprite self, Gravity grav, bool rotate = false)
			: base(level, self, grav, 0, 0, -1, false, 0)
		{
			if (rotate)
			{
				// Random.Next(4) gives 0 to 3, so a rotating piece turns 2 to 5 degrees per
				// update.
				angleIncrease = 2 + GameInfo.random.Next(4);
			}

			int upOrDown = GameInfo.random.Next(2);
			// Half the time the spin direction is reversed. Without rotate, angleIncrease stays 0,
			// so the flip has no effect.
			if (upOrDown == 0)
			{
				angleIncrease = -angleIncrease;
			}

			IsThrowable = true;
			CanEnemyPickUp = false;
			HeroDamage = 15;
			EnemyDamage = 0;
			heroCollisionSoundEffect = "strike2";

			PlayerThrown = false;
			EnemyThrown = true;
			overlappedPlayer = false;
			overlappedEnemy = false;
			isPickedUp = false;
			enemyPickedUp = false;
			destroyOnImpact = false;
			ignoreWallCollisions = true;
			friction = 0.025f;

			this.grav = grav;
			// Gravity settings are overwritten here, so the Gravity passed in ends up with these
			// values.
			this.grav.PullDelay = 0.16f;
			this.grav.MaxPull = 0.16f;
			this.grav.active = true;
			self.AddAnimator(this.grav);

			self.zOrder = 10000 + Utility.Randomize(10000);
		}

		public SpriteShader Shader
		{
            get
            {
                TextureSpriteRenderer tsr = (TextureSpriteRenderer)self.SpriteRenderer;
                return tsr.shader;
            }
            set
            {
                TextureSpriteRenderer tsr = (TextureSpriteRenderer)self.SpriteRenderer;
                tsr.shader = value;
                // Loads the effect as soon as it is assigned, so the value must not be null.
                tsr.shader.LoadEffect();
            }
		}

        public bool CollideDown
        {
            get;
            set;
        }

        public bool DestroyByRoom
        {
            get;
            set;
        }

        public int Cooldown
        {
            get;
            set;
        }

        public bool Slow
        {
            get;
            set;
        }

        public bool DontBlink
        {
            get;
            set;
        }

        public bool Knockback
        {
            get;
            set;
        }

        public int? MaximumY
        {
            get;
            set;
        }

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Adjust blinking countdown timr
			if (!DontBlink)
			{
				++persistentTimer;
			}
		    else
		    {
                // Pinning the timer at 2, which is never a multiple of 5, stops the blinking.
                persistentTimer = 2;
            }

		    // The blink toggles every 5th update. Without a shader, the tint swaps between Brown
		    // and White, and any other tint becomes Brown first. With a shader, its Active flag is
		    // toggled instead.
		    if (persistentTimer % 5 == 0)
		    {
                if (Shader == null)
                {
                    parent.Tint = parent.Tint == Color.Brown
                                      ? Color.White
                                      : Color.Brown;
                }
		        else
		        {
                    var tsr = (TextureSpriteRenderer) self.SpriteRenderer;
                    tsr.shader.Active = !tsr.shader.Active;
                }
		    }

		    if (CollideDown)
            {
                // With CollideDown, touching the ground destroys the piece, which triggers
                // OnDestroy's burst.
                if (grav.CheckBottom(self))
                {
                    self.destroy();
                }
            }

			parent.angle += MathHelper.ToRadians(angleIncrease);

			// Destroy if below view
			if (!camera.IsInCurrentView(self.collisionRect) && self.Y > camera.getBottomScreenY())
			{
				parent.destroy();
			}

		    if (MaximumY.HasValue)
		    {
		        if (self.Y > MaximumY.Value)
		        {
		            parent.destroy();
		        }
		    }
        }

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);

			level.effects.CreateExplosionEffect(self.collisionRect.Center.X, self.collisionRect.Center.Y, level.spriteLayer);

			// The explosion at the collision centre is followed by this many crystal particles.
			const int NumberOfParticles = 10;
			for (int i = 0; i < NumberOfParticles; i++)
			{
				// Next(0, 3) yields 0 to 2, which picks one of the three crystal textures with its
				// matching size.
				int newSprite = GameInfo.random.Next(0, 3);
				string textureName = "";
				int width = 0;
				int height = 0;

				switch (newSprite)
				{
					case 0:
						textureName = @"levels\dungeon2\_lava\sprCrystalParticle1_15x23";
						width = 15;
						height = 23;
						break;

					case 1:
						textureName = @"levels\dungeon2\_lava\sprCrystalParticle2_13x21";
						width = 13;
						height = 21;
						break;

					case 2:
						textureName = @"levels\dungeon2\_lava\sprCrystalParticle3_15x15";
						width = 15;
						height = 15;
						break;
				}

				TextureSprite rubble = TextureSprite.CreateSprite(level,
					textureName,
					width,
					height,
					self.collisionRect.Center.X,
					self.collisionRect.Center.Y + 10,
					level.spriteLayer,
					true);

				// The base direction is -120 degrees plus a random share of 60 degrees. With
				// screen Y growing downward, -90 points straight up, so shards fly upward.
				float angle = -Geometry.Rad(90) - Geometry.Rad(30) + Utility.Randomize(Geometry.Rad(60));
				Movements.ParticleMovement pm = new Movements.ParticleMovement(level.sprites, rubble);
				float speed = 5 + Utility.Random(2);
				pm.hspeed = speed * (float)System.Math.Cos(angle);
				pm.vspeed = speed * (float)System.Math.Sin(angle);
				pm.gravity = 0.16f;
				// Particles take the rubble's current friction, which is 0 after a player reflect.
				pm.frictionX = friction;
				pm.frictionY = friction;
				pm.rotateSpeed = Utility.Randomize(20) - 10;
				rubble.AddAnimator(pm);

                // Each shard starts fading only after a delay of 30 steps.
                rubble.AddAnimator(new Movements.FadeOutAndDestroy(level, rubble, 0.05f, 0, false)
                {
                    delaySteps = 30,
                });
			}
		}

        public override void PerformPlayerReflect()
        {
            // sprThrower is cleared at the end, so a piece can be reflected only once.
            if (sprThrower != null)
            {
                var hero = sprThrower as TextureSprite;
                aimAngle = Geometry.PointDirection(self.CenterX, self.CenterY,
                    hero.CenterX, hero.CenterY);

                // Friction and all gravity are cleared so the reflected piece flies straight at 12
                // toward the thrower's centre.
                friction = 0;
                SetVelocity(12, aimAngle);

                grav.PullDelay = 0;
                grav.MaxPull = 0;
                grav.force = 0;

                // Swapping the thrown flags changes the piece from a threat to the hero into one
                // thrown by the player.
                PlayerThrown = true;
                EnemyThrown = false;
                overlappedEnemy = false;
                sprThrower = null;
            }
        }
	}
}
