/*
 * Runs a scripted three-hit target that fades in, hovers, and flies horizontally toward a stop
 * column. The static targetCount decides the side: an even count gives stop column 584 with id 1,
 * and an odd count gives 210 with id 2. Each non-spin bullet hit removes one health, bursts five
 * fragments, raises flying speed by one and teleports the target to x 750 or 0 with a new hover
 * row. The hit also zeroes alpha, so Update fades it back in before it moves again. At zero
 * health, the next Update lowers targetCount and destroys the sprite.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// This movement is a scripted movement and not active in the overworld.
    /// Do not place it in the tiled overworld.
    /// </summary>
    public class FlyingTargetMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Column the target stops at. When a step overshoots, it is reset to the current X so the
        /// target halts there.
        /// </summary>
        int targetX;

        int targetId;
        int yOriginal;

        /// <summary>
        /// Shared by all instances. It rises per construction and falls on destruction, so
        /// consecutive targets alternate sides.
        /// </summary>
        static int targetCount;
        private SpriteList currentLayer;

        /// <summary>
        /// Pixels moved per frame. It starts at 1 and rises by one with each hit.
        /// </summary>
        int flyingSpeed;

        public FlyingTargetMovement(SpriteHandler sprites, Sprite hero, SpriteList currentLayer) : base( sprites)
        {
            this.currentLayer = currentLayer;
            flyingSpeed = 1;
            if (targetCount % 2 == 0)
            {
                targetX = 584;
                targetId = 1;
            }
            else
            {
                targetX = 210;
                targetId = 2;
            }
            
            // Base hover row. Y is set to this plus the hover offset each frame while alive.
            yOriginal = 1900;
            health = 3;
            InvulnerableToPunch = true;
            active = true;
            targetCount++;
            
        }

        /// <summary>
        /// Same bob as a five-frame-per-step cycle of offsets within 2 pixels, about 50 frames
        /// long.
        /// </summary>
        float hoverStep = 0;
        int drawY = 0;

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);

            if (bullet.bulletType != BulletType.HeroSpinAttack)
            {
                health--;
                parent.Alpha = 0;
                AudioManager.PlaySound("FlyingTargetExplode", "explode");

                for (int i = 0; i < 5; i++)
                {
                    TextureSprite target = new TextureSprite(_spriteHandler, "levels\\level1\\target", 54, 54);
                    target.setOriginMiddle();
                    target.X = parent.X;
                    target.Y = parent.Y + 28;
                    target.SpriteRenderer.loadTexture();

                    var anim = AnimationCreator.CreateTargetAnims(_spriteHandler, target);
                    anim.setAnimation(1 + GameInfo.random.Next(3), true);

                    ParticleMovement particle = new ParticleMovement(_spriteHandler, target);

                    if (bullet.self.X < parent.X)
                    {
                        particle.rotateSpeed = 2 + GameInfo.random.Next(3);
                        particle.vspeed = -2 + i;
                        particle.hspeed = 1 + GameInfo.random.Next(4);
                    }

                    else
                    {
                        particle.rotateSpeed = -(3 + GameInfo.random.Next(3));
                        particle.vspeed = -2 + i;
                        particle.hspeed = -(1 + GameInfo.random.Next(4));
                    }

                    target.AddAnimator(particle);
                    target.SendToFront = true;
                    target.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.08f, target));
                    currentLayer.AddSprite(target);
                }


                // Health transitions for id 1: at 2, it jumps to x 750 and 64 pixels higher; at 1,
                // 128 lower than that. Id 2 mirrors this from x 0. Because targetX is unchanged,
                // the target flies back toward the same stop column at the increased speed.
                flyingSpeed++;
                if (targetId == 1)
                {
                    switch (health)
                    {
                        case 1:
                            parent.X = 750;
                            yOriginal += 128;
                            break;
                        case 2:
                            parent.X = 750;
                            yOriginal -= 64;
                            break;
                    }
                }
                else
                {
                    switch (health)
                    {
                        case 1:
                            parent.X = 0;
                            yOriginal -= 128;
                            break;
                        case 2:
                            parent.X = 0;
                            yOriginal += 64;
                            break;

                    }
                }

            }
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Fades in by 0.1 per frame, taking about ten frames after a hit zeroes alpha, and
                // horizontal flight waits until fully opaque.
                if (parent.Alpha < 1)
                {
                    parent.Alpha += 0.1f;
                }
                hoverStep += 0.2f;

                switch ((int)Math.Floor(hoverStep))
                {
                    case 0:
                        drawY = 1;
                        break;
                    case 1:
                    case 2:
                        drawY = 2;
                        break;
                    case 3:
                        drawY = 1;
                        break;
                    case 4:
                        drawY = 0;
                        break;
                    case 5:
                        drawY = -1;
                        break;
                    case 6:
                    case 7:
                        drawY = -2;
                        break;
                    case 8:
                        drawY = -1;
                        break;
                    case 9:
                        drawY = 0;
                        break;
                    case 10:
                        drawY = 1;
                        hoverStep = 0.1f;
                        break;
                }


                if (health > 0)
                {
                    if (parent.Alpha >= 1)
                    {
                        // For example, from x 600 toward 584 at speed 3, the steps run 597 down to
                        // 585, then 582. That overshoots, so targetX becomes 582 and movement
                        // stops. Facing is unflipped when moving left and flipped when moving
                        // right.
                        if (targetX < parent.X)
                        {
                            parent.X-= flyingSpeed;
                            parent.flipped = SpriteEffects.None;
                            if (parent.X < targetX)
                            {
                                targetX = parent.X;
                            }
                        }

                        if (targetX > parent.X)
                        {
                            parent.X+= flyingSpeed;
                            parent.flipped = SpriteEffects.FlipHorizontally;
                            if (parent.X > targetX)
                            {
                                targetX = parent.X;
                            }
                        }
                    }

                    parent.Y = yOriginal + drawY;
                }
                else
                {
                    // Releases this target's slot so the next constructed target's side follows
                    // the remaining count.
                    targetCount--;
                    parent.destroy();
                }
            }
            else
            {
                // While inactive the target stays fully transparent, so activation starts with a
                // fade-in.
                parent.Alpha = 0;
            }
        }
    }
}
