/*
 * Drives an enemy that repeatedly lunges toward the hero, can be stunned by coils, and dies to
 * certain bullets. The current animation index doubles as its state: 0 idle, 1 lunge, 2 shocked, 3
 * dazed or dying, and the Enter...State methods set it. Update runs MakeDecisions for the
 * per-state step, tests coil overlap while Shockable, then toggles the solid-colour shader. The
 * single timer field counts down in the idle, shocked and dazed states, and the attached Gravity
 * animator is switched on only when shocked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Linq;
using GamedevUtility;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyChaser : BaseEnemyMovement, IShockable
    {
        /// <summary>
        /// Speed at the start of each lunge, in units per update; MakeDecisions eases it down to
        /// TargetVelocity.
        /// </summary>
        private const float MaxVelocity = 6f;
        private const float TargetVelocity = 3.5f;

        /// <summary>
        /// timer holds the updates left in the idle, shocked or dazed state, and each of those
        /// cases decrements it once per Update.
        /// </summary>
        private int timer, flashingDelay;
        private bool seenHero;
        private bool dying;

        /// <summary>
        /// velocity and angle drive pos during a lunge; pos is kept as a Vector2 between updates
        /// rather than re-read from the sprite.
        /// </summary>
        private float velocity, angle;
        private Vector2 pos;
        /// <summary>
        /// Spawn point, used as the lunge target when the hero is outside the first defined
        /// rectangle.
        /// </summary>
        private Point origPos;

        /// <summary>
        /// Stays null until LoadAdditionalContent fills it, which is why CheckForCoilCollision
        /// checks for null.
        /// </summary>
        private System.Collections.Generic.List<Coil> shockers;

        private Gravity grav;

        public EnemyChaser(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 4, true, null);
            self.DefineAnimation(10, -1, 0, 0.09f, -1, "", null);
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "", null);
            self.DefineAnimation(4, 2, 0, 0.06f, -1, "", null);
            self.DefineAnimation(6, -1, 0, 0.12f, -1, "", null);
            self.Animator.PlayAnimation(0);
            self.SetCollisionDefinition(-15, -46, 23, 28);

            // Solid white shader, switched on only through CheckFlashing; KilledByBullet recolours
            // it red.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Microsoft.Xna.Framework.Color.White);
            self.SpriteRenderer.shader.LoadEffect();

            // Gravity is fully configured here but toggled per state: on while shocked, off
            // otherwise.
            grav = new Gravity(_spriteHandler, level.collisions);
            grav.DelaySeconds = 0;
            grav.SetDetectors(self.collisionDefinition);
            grav.MaxPull = 0.25f;
            grav.PullDelay = grav.MaxPull;
            self.AddAnimator(grav);

            enemyDamage = 25;
            heroCollisionSoundEffect = "strike2";

            // Starting true with timer at zero makes the first idle update start a lunge at once.
            seenHero = true;
            origPos = new Microsoft.Xna.Framework.Point(self.X, self.Y);

            bulletCollision = BulletCollisionType.Reflect;

            // Registers itself in the shared object list, the same list this class later scans for
            // coils.
            level.interactiveObjectList.Add(this);
        }

        public EnemyChaser(Level level, TextureSprite self, string[] args)
            : this(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            shockers = level.interactiveObjectList.OfType<Coil>().ToList();
        }

        public bool SeenHero
        {
            get { return seenHero; }
            set { seenHero = value; }
        }

        public Sprite Self { get { return self; } }

        /// <summary>
        /// Shocked, dazed and dying chasers cannot be shocked, so repeated coil contact does not
        /// restart the 60-update shock timer.
        /// </summary>
        public bool Shockable
        {
            get
            {
                return self.Animator.CurrentAnimation != 2 &&
                    self.Animator.CurrentAnimation != 3;
            }
        }

        public bool Dazed
        {
            get { return self.Animator.CurrentAnimation == 3; }
        }

        public bool CanDamage
        {
            get
            {
                return self.Animator.CurrentAnimation == 1 ||
                    self.Animator.CurrentAnimation == 0;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            MakeDecisions();
            // Coil overlap is only tested while shockable, so one shock happens per idle or lunge
            // phase.
            if (Shockable)
                CheckForCoilCollision();
            CheckFlashing();
        }

        private void MakeDecisions()
        {
            switch (self.Animator.CurrentAnimation)
            {
                // Idle counts timer down only while seenHero is true, and lunges once it reaches
                // zero or is already below it.
                case 0:
                    if (seenHero)
                    {
                        if (timer > 0)
                            timer--;

                        if (timer <= 0)
                        {
                            EnterLungeState();
                        }
                    }

                    break;
                // Lunge steps pos along angle and undoes the step if the sprite then hits level
                // collision on any side. It returns to idle when the lunge animation finishes.
                case 1:
                    var last = pos;
                    Geometry.MoveInDirection(ref pos, velocity, angle);

                    self.SetPosition(pos);

                    if (level.col.CheckAllSides(self, grav, null))
                    {
                        self.SetPosition(last);
                        pos = last;
                    }

                    if (self.Animator.AnimationFinished)
                        EnterIdleState();

                    // Eases the speed down by 0.1 per update and clamps it, so going from 6 to 3.5
                    // takes about 25 updates.
                    if (velocity > TargetVelocity)
                    {
                        velocity -= .1f;

                        if (velocity < TargetVelocity)
                        {
                            velocity = TargetVelocity;
                        }
                    }
                    break;
                // Shocked turns into dazed after 60 updates.
                case 2:
                    if (timer > 0)
                        timer--;

                    if (timer == 0)
                        EnterDazedState();
                    break;
                // Animation 3 serves both dazed and dying, and the dying flag picks the branch.
                case 3:
                    if (dying)
                    {
                        // Death waits for the shake started in KilledByBullet to end, then removes
                        // the sprite and spawns effects 40 units above its Y.
                        if (!Shaking)
                        {
                            self.destroy();
                            level.effects.CreateExplosionEffect(self.X, self.Y - 40, level.spriteLayer);
                            level.effects.CreateWhiteCircleEffect(self.X, self.Y - 40);
                        }
                    }
                    else
                    {
                        // Dazed recovers to idle after 100 updates.
                        if (timer > 0)
                            timer--;

                        if (timer == 0)
                            EnterIdleState();
                    }
                    break;
            }
        }

        private void CheckFlashing()
        {
            if (flashingDelay > 0)
            {
                self.SpriteRenderer.SetUseEffect(true);
            }
            else
            {
                self.SpriteRenderer.SetUseEffect(false);
            }
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);
            // While dazed, only a bullet whose sprite is the hero itself kills it. Otherwise only
            // a null bullet, or one whose first texture name contains "statueblade", kills it.
            if (Dazed)
            {
                if (bullet != null && 
                    (bullet.self == level.hero))
                {
                    KilledByBullet();
                }
            }
            else
            {
                if (bullet == null ||
                    bullet.self.TexRenderer.textureName[0].Contains("statueblade"))
                    KilledByBullet();
            }
        }

        /// <summary>
        /// Starts a shake of strength 6 that the dying branch waits on through Shaking, and spawns
        /// a cut-in-half effect that destroys itself after its 10 frames. It then enters the dying
        /// state and tints the shader red.
        /// </summary>
        private void KilledByBullet()
        {
            SetShakeAmount(6f, 0, true);

            Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyChaserKilledByBullet", "sndEnemyDeath");
            var effect = TextureSprite.CreateSprite(level, @"Effects\sprCutInHalfEffect_48x33_strip10", 48, 33, self.X, self.Y - 20);
            effect.zOrder = 100;
            effect.setOriginBottom();

            var anim = AnimationCreator.CreateOneAnimation(level.sprites,
                effect, 10, 0, 0, 0.12f);

            var seq = new Movements.DestroyAfterAnimation(_spriteHandler, anim);
            effect.AddAnimator(seq);

            EnterDyingState();

            var sh = (FullColorShader)self.SpriteRenderer.shader;
            sh.SetColor(Microsoft.Xna.Framework.Color.Red);
        }

        /// <summary>
        /// Idle lasts 20 updates before the next lunge.
        /// </summary>
        private void EnterIdleState()
        {
            self.Animator.PlayAnimation(0);
            timer = 20;

            grav.active = false;
        }

        /// <summary>
        /// The direction is chosen once here and held for the whole lunge.
        /// </summary>
        private void EnterLungeState()
        {
            self.Animator.PlayAnimation(1);
            pos = new Vector2(self.X, self.Y);

            // With a defined rectangle, it chases only when the hero's collision rectangle
            // overlaps the first rectangle, and otherwise heads back to origPos.
            if (self.definedRectangles != null
                && self.definedRectangles.Count > 0)
            {
                //Chase hero
                if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    angle = Geometry.PointDirection(self.X, self.Y, level.hero.X, level.hero.Y);
                }
                else //Go back to starting point
                {
                    angle = Geometry.PointDirection(self.Position, origPos);
                }
            }
            else //Chase wherever
            {
                angle = Geometry.PointDirection(self.X, self.Y, level.hero.X, level.hero.Y);
            }

            // Faces the hero; when both X values are equal, the previous facing is kept.
            if (level.hero.X > self.X)
                self.flipped = 0;
            else if (level.hero.X < self.X)
                self.flipped = SpriteEffects.FlipHorizontally;

            // Visual-only orb at the centre, destroyed after its 13-frame animation.
            var orb = TextureSprite.CreateSprite(level, @"Enemies\Chaser\sprChaserOrb_46x55_strip13", 46, 55, self.CenterX, self.CenterY);
            orb.setOriginMiddle();
            orb.Alpha = 0.6f;
            var seq = AnimationCreator.CreateOneAnimation(_spriteHandler,
                orb, 13, 0, 0, 0.04f);
            orb.AddAnimator(new DestroyAfterAnimation(_spriteHandler, seq));

            velocity = MaxVelocity;

            grav.active = false;
        }

        /// <summary>
        /// Gravity is enabled with force reset to zero for the 60 shocked updates.
        /// </summary>
        private void EnterShockedState()
        {
            self.Animator.PlayAnimation(2);
            timer = 60;

            grav.active = true;
            grav.force = 0;
        }

        private void EnterDazedState()
        {
            self.Animator.PlayAnimation(3);
            timer = 100;

            grav.active = false;
        }

        /// <summary>
        /// Reuses animation 3 but sets dying, so MakeDecisions waits for the shake instead of the
        /// daze timer; timer is not touched here.
        /// </summary>
        private void EnterDyingState()
        {
            self.Animator.PlayAnimation(3);
            dying = true;
        }

        /// <summary>
        /// Every overlapping coil calls GiveShock, which re-checks Shockable each time.
        /// </summary>
        private void CheckForCoilCollision()
        {
            if (shockers != null)
            {
                foreach (var shocker in shockers)
                {

                    if (shocker.self.collisionRect.Intersects(self.collisionRect))
                    {
                        GiveShock();
                    }
                }
            }
        }

        public void GiveShock()
        {
            if (Shockable)
            {
                EnterShockedState();
            }
        }
    }
}
