/*
 * Drives a pirate enemy with a bomb bag at its side. It lobs bombs, and while Shooting is set it
 * throws them straight at the hero. Update returns early when the enemy is disabled, inactive,
 * below the camera or in a cutscene. Otherwise it reacts to animation changes: ChuckBomb runs on
 * entering animation 3 and ThrowBombAtOtus on throwBomb's frame 1, and then it registers threat.
 * Throw picks what plays next, and bulletDamage plays the reflect animation. HurtEnemy turns an
 * explosion hit seen on screen into the body flying off, and the bag starts spawning bombs.
 */
using System;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateBombChucker : BaseEnemyMovement
    {
        private Rectangle destRect;
        private BombBag bag;

        #region boilerplate private vars
        private readonly ProximityBombCreator bombCreator;
        private readonly Pattern<float> throwPattern;
        #endregion

        public bool Shooting { get; set; }

        public PirateBombChucker(Level level, TextureSprite self)
            : base(level, self)
        {
            this.bombCreator = ProximityBombCreator.GetOrNew(level);
            // ChuckBomb takes its horizontal speeds from this pattern of 6.5, 3.8, 1 and 3.8.
            this.throwPattern = new Pattern<float>(6.5f, 3.8f, 1f, 3.8f);

            #region init
            self.SetNewTexture("Levels\\DungeonPirate\\", 100, 100,
                "sprPirateMinionChucking_100x100",
                "sprPirateMinion_100x100",
                "sprPirateMinionDie_100x100_strip2",
                "sprPirateMinionChucking2_100x100");
            self.AddOriginX(20);
            self.UpdateOffscreen = true;
            self.CreateCustomTimingAnimations(level, 20, true, null);
            // Throw is attached here as this animation's callback.
            self.DefineAnimation(1, 7, 0, 0.12f, -1, "", Throw);
            self.DefineAnimation(2, 0, 0, 0.06f, 2, "", null);
            self.DefineAnimation(2, 0, 0, 0.16f, 3, "", null);
            self.DefineAnimation(4, 0, 0, 0.06f, 0, "", null);
            self.Animator.setAnimationDetails(13, 2, -1, 0, 0.06f, 0, "ouch", 0, null);
            self.Animator.setAnimationDetails(14, 8, 0, 0, 0.04f, 0, "reflect", 0, null);
            self.Animator.setAnimationDetails(15, 15, 0, 0, 0.06f, 0, "lobBomb", 0, null);
            // Animations 16 to 19 are the throw sequence that Update shifts sideways by 20 px.
            self.Animator.setAnimationDetails(16, 2, 0, 0, 0.06f, 17, "liftBomb", 0, null);
            self.Animator.setAnimationDetails(17, 8, 1, 0, 0.06f, 18, "aim", 0, null);
            self.Animator.setAnimationDetails(18, 6, 0, 0, 0.06f, 19, "throwBomb", 0, null);
            self.Animator.setAnimationDetails(19, 1, 0, 0, 0.06f, 0, "turnBack", 0, null);
            self.SetCustomFrameDelay(14, 3, 0.8f);
            self.SetCustomFrameDelay(14, 7, 0.8f);
            var width = self.Width - 30;
            var height = self.Height - 40;
            self.SetCollisionDefinition(-width / 2, -height, width / 2, height / 2);
            // Rectangle is a struct, so this copy is taken once. The offscreen-below check in
            // Update uses the rectangle from construction, not the current one.
            this.destRect = self.RealDestRect;
            // The bag starts with SpawnsPickups off; HurtEnemy turns it on.
            this.bag = BombBag.CreateBombBag(level, self);
            Shooting = false;
            #endregion

        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, Boolean isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            #region boilerplate        
            if (self.Animator.AnimationPlaying == "reflect")
            {
                // A hit during frames 0 to 3 jumps reflect ahead to frame 4; a later hit calls
                // PlayAnimation with true instead.
                if (self.Animator.CurrentFrame <= 3)
                {
                    self.Animator.CurrentFrame = 4;
                }
                else
                {
                    self.Animator.PlayAnimation("reflect", true);
                }
            }
            else
            {
                self.Animator.PlayAnimation("reflect", false);
            }
            #endregion
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!level.CheckEnemyEnabled(parent)) {
                return;
            }

            // Screen Y grows downward, so a top edge greater than the camera bottom means the
            // stored rectangle is fully below the view.
            var offscreenBelow = destRect.Top > level.cam.Bottom();
            if (!active | offscreenBelow)
            {
                return;
            }

            if (!level.gameEvents.isEmpty()) // don't allow behaviour in cutscene
            {
                return;
            }

            var ca = self.Animator;
            var hero = level.hero;
            var wasShooting = Shooting;

            #region colliding with otus hurt box
            var rect = self.definedRectangles[0];
            // While the hero overlaps the first defined rectangle, returns to animation 0 exactly
            // once, on the frame "reflect" first reaches frame 4.
            if (rect.Intersects(hero.collisionRect) && ca.AnimationPlaying == "reflect" && ca.CurrentFrame == 4 && ca.LastFrame != 4)
            {
                ca.PlayAnimation(0);
            }
            #endregion

            #region colliding with Otus(main hurt body)
            // True only on the update the animator enters animation 3, so one bomb is chucked per
            // entry.
            if (ca.CurrentAnimation == 3 && ca.LastAnimation != 3)
            {
                ChuckBomb();
            }

            #endregion
            // The bag shows frame 1 during animation 2 and frame 0 otherwise.
            bag.self.Animator.CurrentFrame = ca.CurrentAnimation == 2 ? 1 : 0;
            #region shooting
            if (Shooting)
            {
                // Faces the hero while shooting. Shooting stops once the enemy leaves the view or
                // the hero is below it (greater Y).
                self.IsFlipped = hero.X > self.X;
                if (!self.IsInsideView(level)) {
                    Shooting = false;
                }
                if (hero.Y > self.Y)
                {
                    Shooting = false;
                }
                // Comparing with LastFrame fires the throw once, on the update when frame 1 is
                // first reached.
                if (ca.AnimationPlaying == "throwBomb" && ca.CurrentFrame == 1 && ca.LastFrame != 1)
                {
                    //shoot bomb
                    ThrowBombAtOtus();
                }
            }
            #endregion

            #region switch animations


            // During the throw sequence offsetX is -20 when flipped and 20 otherwise.
            if (ca.CurrentAnimation.Is(16, 17, 18, 19))
            {
                if (self.IsFlipped)
                {
                    self.offsetX = -20;
                }
                else
                {
                    self.offsetX = 20;
                }
            }
            #endregion



            #region boilerplate
            // Threat time is 50 while shooting and 0 otherwise. newThreat compares with Shooting
            // as it was before this update's shooting checks.
            level.enemySearcher.RegisterThreat(self, timeThreatening: Shooting ? 50 : 0, newThreat: Shooting && !wasShooting);
            #endregion
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "explode")
            {
                // An explosion outside the view is refused and never reaches the base HurtEnemy.
                if (!self.IsInsideView(level)) {
                    return false;
                }

                AudioManager.PlaySound("PirateBombChuckerExplode", "pirateStep2");

                self.Animator.setAnimation("ouch", false, 0);
                active = false;

                // Launch speed 6 at 60 degrees above horizontal, with Y downward. -60 degrees
                // gives about (3, -5.2), up and right, when flipped; -120 degrees gives about (-3,
                // -5.2) otherwise.
                var angle = self.IsFlipped ? new Deg(-60).Rad : new Deg(-120).Rad;
                var bagSpeed = Geometry.ToVector(6, angle);

                self.setOriginMiddle();
                self.AddAnimator(new ParticleMovement(level, self, false, 0, 0, 0, 0.12f)
                    {
                        bounceFromGround = false,
                        hspeed = bagSpeed.X,
                        vspeed = bagSpeed.Y,
                        gravity = 0.12f,
                        rotateSpeed = 10
                    });

                self.AddAnimator(new DeleteOffScreen(level, self));

                bag.SpawnsPickups = true;
            }
            // Reached for every action except an explosion outside the view.
            return base.HurtEnemy(damage, action, otherMovement);
        }
        /// <summary>
        /// While shooting, the lift, aim and throw sequence starts; otherwise animation 1 plays
        /// again.
        /// </summary>
        private void Throw()
        {
            if (Shooting)
            {
                self.Animator.PlayAnimation("liftBomb", false, 0);
                return;
            }
            self.Animator.PlayAnimation(1);
        }

        private void ThrowBombAtOtus()
        {
            var offset = self.IsFlipped ? 40 : -40; //shooting offset
            // Placed 40 px toward the side the enemy faces and 80 px above it. PutSpriteOnLayer
            // returns an optional, so the aiming runs only when a bomb was available.
            var bomb = bombCreator.PutSpriteOnLayer(self.X + offset, self.Y - 80, self.Layer);
            bomb.Try(
                p =>
                {
                    var dir = p.self.PointDirection(level.hero);
                    var force = 5;
                    // Aimed along the direction from the bomb to the hero, at force 5.
                    p.SetCourse(new Rad(dir), force);
                });
        }

        private void ChuckBomb()
        {
            var offset = self.IsFlipped ? 40 : -40; //shooting offset
            var bomb = bombCreator.PutSpriteOnLayer(self.X + offset, self.Y - 80, self.Layer);
            bomb.Try(
                p =>
                {
                    var dir = self.IsFlipped ? new Deg(-45).Rad : new Deg(225).Rad;
                    var force = throwPattern.GetNext();
                    // Speeds are set directly: horizontal from throwPattern and vertical -2, which
                    // is upward.
                    p.SetSpeeds(force, -2);
                });
        }
    }
}
