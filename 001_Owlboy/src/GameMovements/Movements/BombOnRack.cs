/*
 * A bomb that slides along a rack with a slowing horizontal speed, waits, and then falls under
 * gravity while tilting toward vertical. It explodes on touching the hero or on any damaging hit.
 * While it falls, a "twigSwish" or "twigWeb" action can catch it, throwing it upward with spin and
 * giving it a short fuse. It opens a BombOnRackGate when it passes through the gate's first
 * rectangle, and removes itself once it drops below the camera. Destroy takes it out of the
 * interactive object list that BombrackMovement added it to.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A bomb that slides off a rack and falls.
    /// </summary>
    public class BombOnRack : BaseEnemyMovement
    {
        /// <summary>
        /// The position is kept here as a float vector and pushed to the sprite with SetPosition.
        /// </summary>
        private Vector2 pos;
        private Vector2 velocity;
        /// <summary>
        /// The number of updates to wait after sliding stops before falling. Hero contact damage
        /// and both web actions apply only once it reaches 0.
        /// </summary>
        private int dropTimer = 45;
        /// <summary>
        /// Updates left before a webbed bomb explodes.
        /// </summary>
        private int explodeTimer;
        private int flashTimer;
        private float oldAngle;
        private BombOnRackGate bombGate;
        private ShakerMovement shakeMove;
        private float rotateSpeed;
        private bool isWebbed;

        public float VelocityY { get { return velocity.Y; } }

        /// <summary>
        /// velocityX is the starting slide speed, with its sign already set by the rack for flipped
        /// textures. bombGate may be null.
        /// </summary>
        public BombOnRack(Level level, TextureSprite self, float velocityX, BombOnRackGate bombGate = null)
            : base(level, self)
        {
            velocity.X = velocityX;
            this.pos = self.Pos;
            self.UpdateOffscreen = true;

            self.CreateAnimations(level, 1);

            self.DefineAnimation(2, -1, 0, 0.12f, -1);//idle

            self.SetCollisionDefinition(-32, -32, 64, 64);

            this.flashEffect = new FullColorShader(_spriteHandler);
            this.flashEffect.LoadEffect();

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            this.bombGate = bombGate;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            // Any hit with positive damage explodes the bomb before the base handling runs.
            if (damage > 0)
            {
                Explode();
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            UpdateFlashEffect();

            if (active)
            {
                // Webbed movement: the vertical speed steps by 0.3 toward 12, and the position
                // moves by the velocity twice per update, with a SetPosition after each move.
                if (isWebbed)
                {
                    velocity.Y = velocity.Y.StepTowards(0.3f, 12);
                    pos += velocity;

                    self.angle += rotateSpeed;
                    self.SetPosition(pos);

                    pos += velocity;
                    self.SetPosition(pos);

                    // Webbed bombs are removed once they are 64 pixels below the bottom of the
                    // camera view.
                    if (pos.Y > level.cam.ViewRect.Bottom + 64)
                    {
                        Destroy();
                    }

                    if (explodeTimer > 0)
                    {
                        explodeTimer--;

                        // Starts a 3-update flash on every sixth fuse tick. From 15 the flashes
                        // start at 12, 6 and 0, and the bomb explodes at 0.
                        if (explodeTimer % 6 == 0)
                        {
                            flashDelay = 3;
                        }
                        if (explodeTimer <= 0)
                        {
                            Explode();
                        }
                    }

                    return;
                }
                // Contact damage begins only once the drop has started, so the hero can touch a
                // bomb that is still sliding or waiting on the rack.
                if (dropTimer <= 0 && self.collisionRect.Intersects(level.hero.collisionRect))
                {
                    level.heroMove.HurtPlayer(50, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit", false);
                    Explode();//die upon hitting hero
                }

                // Each update the slide speed moves 0.18 toward 0 and snaps to 0 once within 0.18,
                // so a start of -7.2 takes about 40 updates. The stop shake and sound happen only
                // when the bomb is on screen.
                if (velocity.X.Abs() > 0)
                {
                    velocity.X = velocity.X.StepTowards(0.18f, 0);
                    if (velocity.X.Abs() <= 0.18f)
                    {
                        velocity.X = 0;

                        if (self.IsInsideView(level))
                        {
                            shakeMove.SetShakeAmount(0, 3);
                            AudioManager.PlaySound("bombOnRackSlide", "sndHit2");
                        }
                    }
                }
                else
                {
                    // After sliding stops, dropTimer counts down from 45, and only then does
                    // gravity apply: 0.16 per update, capped at 12.
                    dropTimer--;

                    if (dropTimer <= 0)
                    {
                        velocity.Y += 0.16f;
                        if (velocity.Y > 12)
                        {
                            velocity.Y = 12;
                        }

                        // The tilt grows with fall speed as 90 degrees times vy/6, giving 45
                        // degrees at vy 3 and the clamped 90 at 6 or more. Taking the max (or min
                        // when unflipped) with oldAngle means the tilt never swings back. Flipped
                        // bombs tilt positive and unflipped ones negative.
                        if (self.IsFlipped)
                        {
                            float dropAngle = (90 * (velocity.Y / 6)).ToRadians();

                            self.angle = Math.Max(dropAngle, oldAngle);
                            self.angle = self.angle.Clamp(0, 90f.ToRadians());
                        }
                        else
                        {
                            float dropAngle = -(90 * (velocity.Y / 6)).ToRadians();
                            self.angle = Math.Min(dropAngle, oldAngle);
                            self.angle = self.angle.Clamp(-90f.ToRadians(), 0);
                        }
                        oldAngle = self.angle;
                    }
                }

                pos += velocity;
                self.SetPosition(pos);

                // The bomb calls Open on every update it overlaps the gate's first rectangle, and
                // the gate ignores the call unless it is idle.
                if (bombGate != null && self.collisionRect.Intersects(bombGate.self.definedRectangles[0]))
                {
                    bombGate.Open(this);
                }

                // The bomb is removed only when it is both outside the camera's close view and
                // below the bottom of the screen.
                if (!level.cam.IsCloseWithinView(self.X, self.Y) && self.Y > level.cam.getBottomScreenY())
                {//if offscreen
                    Destroy();
                }
            }
        }

        private void Destroy()
        {
            // The removal from interactiveObjectList matches BombrackMovement adding the bomb
            // there.
            level.interactiveObjectList.Remove(this);
            self.destroy();
        }

        public void Explode()
        {
            // Six small explosions are placed at random angles, 16 plus Utility.Randomize(16) from
            // the centre. Then shootable sprites within 128 pixels get 1000 "explode" damage.
            for (int i = 0; i < 6; i++)
            {
                Vector2 pos = self.Pos + Geometry.ToVector(16f + Utility.Randomize(16f), Geometry.Rad(Utility.Randomize(360)));
                level.effects.CreateSmallExplosion(pos, self.Layer);
            }

            //hurt enemies
            FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);

            foreach (Sprite s in closeSprites)
            {
                if (s != self && self.DistanceTo(s) < 128)
                {
                    Option<IShootable> colEnemy = s.TryGetAnimator<IShootable>();
                    if (colEnemy.HasValue)
                    {
                        colEnemy.Value.HurtEnemy(1000, "explode", this);
                    }
                }
            }
            AudioManager.PlaySound("bombOnRackExplode", "sndExplodeBig");
            level.cam.SetWildShake(12, 0.5f);
            Destroy();
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Both web actions need a falling bomb that is not yet webbed. "twigSwish" gives a
            // 15-update fuse, a sideways speed of 1 plus Utility.Randomize(3) in a random
            // direction, and an upward speed of 3 plus Utility.Randomize(3). "twigWeb" gives a
            // 30-update fuse, shows frame 1 and sets only an upward speed. Both spin 9 degrees per
            // update in a random direction and set contact damage to zero.
            if (action == "twigSwish" && !isWebbed && dropTimer <= 0)
            {
                isWebbed = true;
                explodeTimer = 15;
                enemyDamage = 0;
                AudioManager.PlaySound("LeviagteChainedWebbed2", "hitWall1");
                SetShakeAmount(3, 3);
                CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3);
                level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                velocity.X = 1 + Utility.Randomize(3f);

                if (Utility.Randomize(100) < 50)
                {
                    velocity.X = -velocity.X;
                }

                rotateSpeed = Geometry.Rad(9);

                if (Utility.Randomize(100) < 50)
                {
                    rotateSpeed = -Geometry.Rad(9);
                }
                velocity.Y = -3 - Utility.Randomize(3f);
                return true;
            }

            if (action == "twigWeb" && !isWebbed && dropTimer <= 0)
            {
                isWebbed = true;
                self.Animator.CurrentFrame = 1;
                enemyDamage = 0;
                explodeTimer = 30;
                AudioManager.PlaySound("LeviagteChainedWebbed2", "hitWall1");
                SetShakeAmount(3, 3);
                CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3);
                level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                velocity.Y = -(3 + Utility.Randomize(1f));

                rotateSpeed = Geometry.Rad(9);

                if (Utility.Randomize(100) < 50)
                {
                    rotateSpeed = -Geometry.Rad(9);
                }
                return true;
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }
    }
}
