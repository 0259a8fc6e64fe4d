/*
 * Runs a lava pillar that, once its start delay has passed, plays animations 0 to 4 in turn and
 * then rests for an interval before the next cycle. Update drives the cycle: it enables the pillar
 * as an obstacle in animation 3 and early animation 4, kills the hero and sends away gunners in
 * the late frames of animation 2, and sheds debris during animations 0 and 1. When an animation
 * finishes, Update either advances to the next one or, after 4, returns to an idle 0 and restarts
 * the cooldown. Activate switches the pillar between cycling and holding in animation 3.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LavaPillar : SpriteAnimator
    {
        /// <summary>
        /// Ticks to wait before the pillar's first cycle; only counted down while activated.
        /// </summary>
        private int delay;
        /// <summary>
        /// Counts down idle ticks in animation 0. Reaching zero starts the next cycle, and it is
        /// refilled from intervalTimer when animation 4 ends.
        /// </summary>
        private int cooldown;
        private TextureSpriteAnimator anims;
        private int intervalTimer;
        private bool smokeEffect;

        /// <summary>
        /// While false, Update counts down neither delay nor cooldown, so no new cycle starts;
        /// Activate also adjusts the animations when this changes.
        /// </summary>
        public bool activated = true;

        public LavaPillar(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            this.anims = AnimationCreator.CreateLavaPillarAnims(this._spriteHandler, self);
            this.anims.active = false;
            // args[0] is required and must parse as an integer; args[1] to args[5] are optional
            // and read by position.
            this.delay = int.Parse(args[0]);
            // With "true" in args[1], animations 0, 1 and 3 are given alternative details.
            if(args.Length > 1 && args[1] == "true")
            {
                this.anims.setAnimationDetails(0, 5, 1, 0, 50.ToSeconds(), -1, "", 0, null);
                this.anims.setAnimationDetails(1, 7, 1, 0, 50.ToSeconds(), -1, "", 0, null);
                this.anims.setAnimationDetails(3, 5, 2, 0, 50.ToSeconds(), -1, "", 0, null);
            }
            if(args.Length > 2)
            {
                this.activated = args[2] == "true";
            }
            // Default rest time between cycles when args[3] is absent.
            intervalTimer = 30;

            if(args.Length > 3)
            {
                this.intervalTimer = args[3].AsInt();
            }
            // args[4] only replaces the third setting of animation 3; Activate later overwrites
            // that setting with 5 or -1.
            if(args.Length > 4)
            {
                int adjust = args[4].AsInt();
                this.anims.setAnimationDetails(3, 5, adjust, 0, 50.ToSeconds(), -1, "", 0, null);
            }


            // Default to true
            this.smokeEffect = true;
            if(args.Length > 5)
            {
                this.smokeEffect = args[5] == "true";
            }

            // The first cycle therefore waits a full interval after the start delay has run out.
            this.cooldown = this.intervalTimer;
            // A pillar placed deactivated starts directly in animation 3, the state in which
            // Update keeps it enabled as an obstacle.
            if(!activated)
            {
                this.anims.setAnimationDetails(3, 5, -1, 0, 50.ToSeconds(), -1, "", 0, null);
                this.anims.setAnimation(3);
            }

            // Get a bounding box which accounts for the rotation.
            var rotatedRectangle = Geometry.RotateRectangle(new Rectangle(0, 0, 120, 180), this.self.origin, this.self.angle);
            rotatedRectangle.X -= 60;
            rotatedRectangle.Y -= 180;
            // Inflate with negative values shrinks the box by 12 on each side, 24 in width and in
            // height overall, so the hit and obstacle area is smaller than the measured bounds.
            rotatedRectangle.Inflate(-12, -12);
            this.self.SetCollisionDefinition(rotatedRectangle);

            this.self.ObstacleCollisionList = new Rectangle[1];
            // The obstacle shape is the same rectangle as the hit box. It starts disabled, and
            // Update turns it on only in the obstacle phases.
            this.self.ObstacleCollisionList[0] = this.self.collisionDefinition;
            this.self.ObstacleEnabled = false;
            // Sounds and effects in Update are gated separately on the view check, so the cycle's
            // timing does not depend on whether the pillar is visible.
            this.self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            this.level.AddToObstacleList(this.self);

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Deactivating sends a pillar in animation 0, 1 or 4 to animation 2, and the finish
        /// handling in Update then moves it on to 3. Activating sends a pillar in 3 to 4, whose
        /// finish returns it to an idle 0. Zeroing the cooldown on activation means no countdown
        /// runs until the end of animation 4 refills it.
        /// </summary>
        public void Activate(bool activate)
        {
            this.activated = activate;

            if(!activated)
            {
                if(this.anims.CurrentAnimation == 0
                   || this.anims.CurrentAnimation == 1
                   || this.anims.CurrentAnimation == 4)
                {
                    this.anims.setAnimation(2, false, 0);
                }
                this.anims.active = true;
                this.anims.setAnimationDetails(3, 5, -1, 0, 50.ToSeconds(), -1, "", 0, null);
            }
            else
            {
                if(this.anims.CurrentAnimation == 3)
                {
                    this.anims.setAnimation(4, false, 0);
                }
                this.anims.active = true;
                this.anims.setAnimationDetails(3, 5, 5, 0, 50.ToSeconds(), -1, "", 0, null);
                this.cooldown = 0;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The obstacle is on in animation 3 and in frames 0 to 2 of animation 4. It is off in
            // animations 0, 1 and 2 and in the later frames of 4.
            parent.ObstacleEnabled = this.anims.CurrentAnimation == 3 || (this.anims.CurrentAnimation == 4 && this.anims.CurrentFrame < 3);

            // Computed once per tick and reused by every sound and effect below.
            var isInside = this.self.IsInsideView(this.level);
            if(this.activated)
            {
                // The start delay must run out before any cooldown is counted.
                if(this.delay > 0)
                {
                    this.delay--;
                }
                else if(this.anims.CurrentAnimation == 0 && this.cooldown > 0)
                {
                    this.cooldown--;
                    if(this.cooldown <= 0)
                    {
                        this.anims.active = true;
                        this.anims.setAnimation(0);

                        // Stopping the sound before playing it again keeps a single instance of
                        // the ready sound when several pillars fire.
                        if(isInside)
                        {
                            AudioManager.stopSound("sndLavaPillarReady");
                            AudioManager.PlaySound("LavaPillarReady", "sndLavaPillarReady");
                        }
                    }
                }
            }

            // The lethal window is animation 2 from frame 3 on. A hero touching the pillar is hurt
            // for 10000, and each gunner touching it is teleported away instead.
            if(this.anims.CurrentAnimation == 2 && this.anims.CurrentFrame > 2)
            {
                if(this.level.hero.collisionRect.Intersects(this.self.collisionRect))
                {
                    this.level.heroMove.HurtPlayer(10000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", true);
                }

                foreach (var e in this.level.gunnerList)
                {
                    if(e.CollidesWith(this.self))
                    {
                        this.level.callGunners.TeleportAway(e);
                    }
                }
            }

            // On every fifth tick of a running animation 0 or 1, one debris piece spawns at a
            // random point across the pillar. It is given a small push along the pillar's angle
            // minus 90 degrees, gravity, bounce, spin and a FadeOutAndDestroy animator.
            if(this.anims.CurrentAnimation <= 1 && this.anims.active && level.ticks % 5 == 0)
            {
                var newPos = self.Pos;
                newPos += Geometry.ToVector(55 - 110.Randomize(), self.angle);
                newPos += Geometry.ToVector(32 + 8.Randomize(), self.angle + 270.ToRadians());
                var x = (int)newPos.X;
                var y = (int)newPos.Y;

                var debris = TextureSprite.CreateSprite(level, "Effects\\sprBrownWallDebris_8x7_strip4", 8, 7, x, y, self.Layer, true);
                var animator = new LightweightAnimator(level, debris, 4, 0.12f, false, true)
                {
                    active = false,
                    CurrentFrame = 3.Randomize()
                };
                debris.AddAnimator(animator);
                debris.AddAnimator(new FadeOutAndDestroy(level, debris, 0.025f));
                debris.setOriginMiddle();
                debris.SetCollisionDefinition(-4, -4, 8, 8);

                var movementVector = Geometry.ToVector(1f.Randomize(), self.angle - 90.ToRadians());
                var movement = new ParticleMovement(level, debris, true, movementVector.X, movementVector.Y, 0.5f.Randomize(), 0.12f);
                movement.bounceFromGround = true;
                movement.grav.active = true;
                // PullDelay and MaxPull both become 0.3, and the gravity force starts from the
                // particle's vertical speed.
                movement.grav.PullDelay = movement.grav.MaxPull = 0.3f;
                movement.grav.force = movement.vspeed;
                movement.grav.FloatingPointPrecision = true;
                movement.grav.Bounce = true;
                movement.grav.RecalculateDetectors(debris, 0);
                movement.IgnoreObstacles = true;
                movement.rotateSpeed = -10 + 20f.Randomize();
                movement.frictionX = 0.02f;
                movement.PlaySound = false;
                debris.AddAnimator(movement);
            }

            // AnimationFinished drives the state machine: animations 0 to 3 advance by one, and
            // the end of 4 resets the pillar to an idle 0 with a fresh cooldown.
            if(this.anims.AnimationFinished)
            {
                if(this.anims.CurrentAnimation < 4)
                {
                    // After pillar has "smashed" into the ground, we reduce alpha and shake the camera.
					if(this.anims.CurrentAnimation == 1)
					{
                        if(isInside)
                        {
                            var dist = Vector2.Distance(self.Pos, this.level.hero.Pos);
                            // Shake strength falls off linearly with distance to the hero. At 320
                            // units the ratio is 0.5 and the shake is 8; at 640 or more the ratio
                            // is zero and no shake is set.
                            var ratio = 1f - (dist / 640f);
                            ratio = ratio.Clamp(0f, 1f);

                            if(ratio > 0)
                                this.level.cam.SetWildShake((int)(16f * ratio), 0.3f, 3);

                            AudioManager.stopSound("sndLavaPillarReady");
                            AudioManager.stopSound("sndLavaPillarSmash");
                            AudioManager.PlaySound("LavaPillarSmash", "sndLavaPillarSmash");
                        }
					}

					// After impact we release smoke and even more debris
					if(this.anims.CurrentAnimation == 2)
					{
                        // Smoke and debris from the impact only spawn when the pillar is in view,
                        // so off-screen pillars create no particles here.
                        if(isInside)
                        {
                            if(this.smokeEffect)
                            {
                                // The 20 smoke puffs are spaced 6 units apart along the pillar's
                                // angle, from -64 for i = 0 to 50 for i = 19. They are placed near
                                // 180 units out along the angle plus 270 degrees and drift toward
                                // the angle plus 90 degrees.
                                for(int i = 0; i < 20; i++)
                                {
                                    var newPos = self.Pos;
                                    newPos += Geometry.ToVector(-64 + 6 * i, self.angle);
                                    newPos += Geometry.ToVector(180 - 8.Randomize(), self.angle + 270.ToRadians());
                                    var x = (int)newPos.X;
                                    var y = (int)newPos.Y;

                                    var smoke = TextureSprite.CreateSprite(level, "Effects\\sprYellowSmoke_37x25", 37, 25, x, y, self.Layer, true);
                                    var smokeAnimator = new LightweightAnimator(level, smoke, 7, .06f + .06f.Randomize(), false, true)
                                    {
                                        CurrentFrame = 7.Randomize()
                                    };
                                    smoke.AddAnimator(smokeAnimator);

                                    smoke.AddAnimator(new FadeOutAndDestroy(level, smoke, 0.05f, 15 + 10.Randomize()));
                                    smoke.AddAnimator(new DecceleratedMovement(level, smoke, 3f, self.angle + 90.ToRadians(), 0.05f + 0.25f.Randomize()));
                                }

                                // Ten extra debris pieces spread across the pillar. Each is
                                // launched at 2 plus a random speed, in a direction 65 degrees
                                // plus a random extra from the pillar's angle.
                                for(int i = 0; i < 10; i++)
                                {
                                    var newPos = self.Pos;
                                    newPos += Geometry.ToVector(55 - 110.Randomize(), self.angle);
                                    newPos += Geometry.ToVector(180 + 8.Randomize(), self.angle + 270.ToRadians());

                                    var x = (int)newPos.X;
                                    var y = (int)newPos.Y;

                                    var debris = TextureSprite.CreateSprite(level, "Effects\\sprBrownWallDebris_8x7_strip4", 8, 7, x, y, self.Layer, true);
                                    var animator = new LightweightAnimator(level, debris, 4, 0.12f, false, true)
                                    {
                                        active = false,
                                        CurrentFrame = 3.Randomize()
                                    };
                                    debris.AddAnimator(animator);

                                    debris.AddAnimator(new FadeOutAndDestroy(level, debris, 0.025f));
                                    debris.setOriginMiddle();
                                    debris.SetCollisionDefinition(-4, -4, 8, 8);

                                    var movementVector = Geometry.ToVector((2 + 4f.Randomize()), self.angle + (65 + 50.Randomize()).ToRadians());
                                    var movement = new ParticleMovement(level, debris, true, movementVector.X, movementVector.Y, 0.5f.Randomize(), 0.12f);
                                    movement.bounceFromGround = true;
                                    movement.grav.active = true;
                                    movement.grav.PullDelay = movement.grav.MaxPull = 0.3f;
                                    movement.grav.force = movement.vspeed;
                                    movement.grav.FloatingPointPrecision = true;
                                    movement.grav.Bounce = true;
                                    movement.grav.RecalculateDetectors(debris, 0);
                                    movement.IgnoreObstacles = true;
                                    movement.rotateSpeed = -10 + 20f.Randomize();
                                    movement.frictionX = 0.02f;
                                    movement.PlaySound = false;
                                    debris.AddAnimator(movement);
                                }
                            }
                        }
					}

                    // Advancing by one also covers animation 3, so 3 moves on to 4 whenever it
                    // finishes.
                    this.anims.setAnimation(this.anims.CurrentAnimation + 1, false, 0);
                }
                else
                {
                    // The idle state is animation 0 with the animator stopped, until the cooldown
                    // expires and restarts it.
                    this.anims.setAnimation(0);
                    this.anims.active = false;
                    this.cooldown = this.intervalTimer;
                }
            }
        }
    }
}
