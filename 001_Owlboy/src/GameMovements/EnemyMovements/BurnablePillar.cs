/*
 * Makes a solid pillar that burns away under fire. A lighter hit keeps it glowing, and five
 * completed glow cycles while the lighter keeps hitting make it burn up. Any other bullet carrying
 * fire damage burns it at once. Burning removes its collision area and flags the level, and the
 * permanent-death path shows the burnt final frame. An optional overlay sprite on another layer
 * mirrors its animation.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BurnablePillar : BaseEnemyMovement
    {
        private AutoTimer timer;
        private int repeatTimes;

        private TextureSprite sprOverlay;

        public BurnablePillar(Level level, TextureSprite self) : base(level, self)
        {
            // The collision box is 40 px wide, centred horizontally on the sprite's position and
            // extending its full height upward from it. AddCollisions registers it as level
            // collision.
            self.SetCollisionDefinition(-20, -self.Height, 40, self.Height);
            self.CreateAnimations(level, 3, true);
            self.DefineAnimation(1, -1, 0, 0.12f);
            // Each time the glow animation ends, it calls BurnUpOrSubside, which decides whether
            // to replay it, burn up, or fall back to animation 0.
            self.DefineAnimation(7, "glow", 0, 0, 0.06f, -1, BurnUpOrSubside);
            self.DefineAnimation(20, "burnUp", 0, 0, 0.06f, -1);
            // The timer's own action does nothing. It only serves as a window that a lighter hit
            // opens and BurnUpOrSubside reads.
            timer = new AutoTimer(level, 0, () => { });
            self.AddAnimator(timer);

            // Permanent death routes a destroyed pillar through OnPermanentDeath.
            PermanentDeath = true;

            repeatTimes = 5;

            AddCollisions();
            level.AddToEnemyList(self);
        }

        public BurnablePillar(Level level, TextureSprite self, string[] args) : this (level, self)
        {
            //Overlay Sprite
            if (args != null && args[0].IsNotNull())
            {
                // args[0] must name an entry in level.layerDictionary. The overlay starts at the
                // pillar's position and origin, and an AnimationMimic keeps its frames in step
                // with the pillar.
                var overlayLayer = level.layerDictionary[args[0]];
                sprOverlay = TextureSprite.CreateSprite(level, "Levels\\AdventAttack\\burnablePillarOverlay_68x128", 68, 128, self.X, self.Y, overlayLayer, true);
                sprOverlay.SetOrigin(self.origin);

                var animateMimic = new AnimationMimic(level, sprOverlay, self);
                sprOverlay.AddAnimator(animateMimic);
            }  
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // The base damage handling runs before the burn logic for every bullet.
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            //Bullet Collision Check
            var type = bullet.GetBulletType;
            if (type == BulletType.AlphonseLighter)
            {
                // Once burnUp is playing, further lighter hits are ignored.
                if (self.Animator.AnimationPlaying != "burnUp")
                {
                    //Play Windup Animation every time

                    self.Animator.PlayAnimation("glow");

                    //...Burn up or subside...
                    if (timer.Done)
                    {
                        // Opens a 60-frame window, but only when the previous window has run out.
                        timer.SetDelayAtLeast(60);
                    }
                }
            }
            else
            {
                // For non-lighter bullets, any positive fireDamage burns the pillar immediately,
                // with no glow cycles.
                if (bullet.fireDamage > 0)
                {
                    //Burn Only Option
                    self.Animator.PlayAnimation("burnUp");
                    RemoveCollisions();
                    level.Flag(self, 1);
                }
            }
        }

        /// <summary>
        /// Shows the burnUp animation frozen on its last frame and drops collision, so the pillar
        /// appears already burnt and can be passed through.
        /// </summary>
        protected override void OnPermanentDeath()
        {
            var animator = self.Animator;

            animator.PlayAnimation("burnUp");
            animator.active = false;

            //Show final frame of windDown
            animator.CurrentFrame = animator.CurrentMaxFrame - 1;
            RemoveCollisions();
        }

        private void BurnUpOrSubside()
        {
            // While the lighter window is open, each glow completion uses up one of the repeats.
            // From 5, four completions replay the glow and the fifth burns the pillar up. The
            // count is not restored when the glow subsides, so cycles add up across separate
            // lighting attempts.
            if (!timer.Done)
            {
                if (repeatTimes > 0)
                {
                    repeatTimes--;
                    if (repeatTimes == 0)
                    {
                        //activate burnup
                        self.Animator.PlayAnimation("burnUp");
                        AudioManager.PlaySound("burnablePillarBurnUp", "Flame");

                        level.Flag(self, 1);
                        RemoveCollisions();
                    }
                    else
                    {
                        //keep on glowing...
                        self.Animator.PlayAnimation("glow", true);
                    }
                }
            }
            else
            {
                //reset
                self.Animator.PlayAnimation(0);
            }
        }

        /// <summary>
        /// Registers definedRectangles[0] as level collision. RemoveCollisions takes out the same
        /// rectangle.
        /// </summary>
        private void AddCollisions()
        {
            level.col.AddCollisionArea(self.definedRectangles[0]);
        }

        private void RemoveCollisions()
        {
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
        }
    }
}
