/*
 * Flies a rocket in a straight line, slowing it until it stops or hits something. It then plays a
 * windup and an explosion that damages nearby enemies and fades the sprite out. Update moves the
 * float position and checks enemy and bullet contacts while speed is positive. It then drives the
 * animator: animation 1 is the windup after a natural stop, and animation 2 is the explosion,
 * whose frame 4 triggers the effects and damage. A contact or a call to Explode jumps straight to
 * animation 2, frame 4, skipping the windup.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.BulletMovements
{
    public class KernelleRocketMovement : BulletMovement
    {
        private TextureSpriteAnimator anim;
        private bool explosionCreated;
        /// <summary>
        /// Float position along the flight path; the sprite receives its truncated copy each
        /// update.
        /// </summary>
        private Vector2 pos;
        private float speed;
        private float angle;
        /// <summary>
        /// Enemy movements already damaged by this blast, so each one is hit at most once however
        /// many updates the blast lasts.
        /// </summary>
        private List<BaseEnemyMovement> enemyHitList;
        public KernelleRocketMovement(Level level, TextureSprite self, TextureSpriteAnimator anim, float speed, float angle) : base(level, self, BulletType.None)
        {
            this.anim = anim;
            this.speed = speed;
            this.angle = angle;
            pos = new Vector2(self.X, self.Y);
            explosiveDamage = 10;
            enemyHitList = new List<BaseEnemyMovement>();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                pos.X += (float)(speed * Math.Cos(angle));
                pos.Y += (float)(speed * Math.Sin(angle));

                self.X = (int)pos.X;
                self.Y = (int)pos.Y;

                if (speed > 0)
                {
                    bool hitSomething = false;
                    // The first visible enemy overlap stops and detonates the rocket. A visible
                    // bullet other than this one is destroyed and also detonates it.
                    foreach (Sprite s in level.enemyList.Values)
                    {
                        if (self.collisionRect.Intersects(s.collisionRect) && s.Visible)
                        {
                            hitSomething = true;
                            speed = 0;
                            anim.setAnimation(2);
                            anim.CurrentFrame = 4;
                            break;
                        }
                    }

                    foreach (Sprite s in level.bulletList.Values)
                    {
                        if (self.collisionRect.Intersects(s.collisionRect) && s.Visible && s.spriteID != self.spriteID)
                        {
                            s.destroy();
                            hitSomething = true;
                            speed = 0;
                            anim.setAnimation(2);
                            anim.CurrentFrame = 4;
                            break;
                        }
                    }

                    if (!hitSomething)
                    {
                        // Without a hit, speed decays by 0.1 per update. A rocket launched at 3
                        // coasts for about 30 updates before switching to the windup animation.
                        speed -= 0.1f;
                        if (speed <= 0)
                        {
                            speed = 0;
                            anim.setAnimation(1);
                        }
                    }
                }

                switch (anim.CurrentAnimation)
                {
                    // The windup hands over to the explosion animation only after it has finished
                    // playing.
                    case 1:
                        if (anim.AnimationFinished)
                        {
                            anim.setAnimation(2);
                        }
                        break;
                    case 2:
                        if (anim.CurrentFrame == 4)
                        {
                            // Dust, sound and camera shake run once, guarded by explosionCreated,
                            // even if frame 4 is seen on several updates.
                            if (!explosionCreated)
                            {
                                explosionCreated = true;
                                for (int i = 0; i < 10; i++)
                                {
                                    level.effects.CreateDustEffect(self.X, self.Y, 32, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
                                }

                                Owlboy.ScreenManagement.AudioManager.PlaySound("KernelleRocketExplode", "explode");
                                level.cam.SetShakeAmount(4, 0.25f);
                            }
                        }

                        if (anim.CurrentFrame >= 4)
                        {
                            // Damage is dealt only while alpha stays above 0.5. Every visible
                            // enemy within 128 px takes explosiveDamage (10) plus the hero's
                            // current attack, once per enemy movement.
                            if (self.Alpha > 0.5f)
                            {
                                foreach (Sprite s in level.enemyList.Values)
                                {
                                    if (s.Visible && Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(s.X, s.Y)) < 128)
                                    {
                                        foreach (SpriteAnimator m in s.SpriteAnimators)
                                        {
                                            if (m is BaseEnemyMovement aMove && !enemyHitList.Contains(aMove))
                                            {
                                                enemyHitList.Add(aMove);
                                                aMove.bulletDamage(this, s, explosiveDamage + level.heroMove.currentAttack);
                                            }
                                        }
                                    }
                                }
                            }

                            // From frame 7 the sprite loses 0.05 alpha per update and is destroyed
                            // at 0. From alpha 1, the damage window above closes after about ten
                            // of these updates.
                            if (anim.CurrentFrame >= 7)
                            {
                                self.Alpha -= 0.05f;
                                if (self.Alpha <= 0)
                                {
                                    self.destroy();
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Detonates the rocket immediately from outside, with the same effect as a contact during
        /// flight.
        /// </summary>
        public void Explode()
        {
            speed = 0;
            anim.setAnimation(2);
            anim.CurrentFrame = 4;
        }
    }
}
