/*
 * Runs a firing-range target that bobs in place and optionally slides in one direction each frame.
 * It keeps FiringRangeManager.targetsRemaining in step with live targets by adding one at
 * construction, when the "firingRangeActivated" flag is 1, and removing one on destruction.
 * Otherwise the target is hidden. A hit from any bullet except the hero spin attack destroys it,
 * scatters five fading fragments away from the shooter, and on a one-in-five roll queues the
 * "GunnerFiringRangeNiceHit" event registered in the constructor.
 */
using System;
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
    public class FiringRangeTargetMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Direction of the per-frame slide by speed pixels. Still only bobs.
        /// </summary>
        public enum Movement { Still, RightLeft, LeftRight, TopDown, DownUp };
        private int speed;
        /// <summary>
        /// Y the bob is measured from. Bob rewrites Y from it every frame.
        /// </summary>
        private int origY;
        Movement movement;
        /// <summary>
        /// Advances 0.2 per frame, so each whole value lasts five frames.
        /// </summary>
        float bobStep;

        public FiringRangeTargetMovement(Level level, TextureSprite parent, int speed, Movement movement) : base(level.sprites, parent)
        {
            this.speed = speed;
            this.movement = movement;
            this.origY = parent.Y;
            bobStep = 0;
            // A single hit destroys the target.
            this.health = 1;
            if (level.CurrentPlayerInfo.gameFlags.ContainsKey("firingRangeActivated") && level.CurrentPlayerInfo.gameFlags["firingRangeActivated"] == 1)
            {
                FiringRangeManager.targetsRemaining++;
            }
            else
            {
                self.Visible = false;
            }
            // Registers the event that a lucky hit later queues through level.availableEvents.
            _spriteHandler.AddCustomEvent("GunnerFiringRangeNiceHit");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Bob runs before the slide, so the slide is applied on top of the freshly bobbed
                // position.
                Bob(parent);
                
                switch (movement)
                {
                    case Movement.Still:
                        break;
                    case Movement.RightLeft:
                        parent.X -= speed;
                        break;
                    case Movement.LeftRight:
                        parent.X += speed;
                        break;
                    case Movement.TopDown:
                        parent.Y += speed;
                        break;
                    case Movement.DownUp:
                        parent.Y -= speed;
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);
            // Spin attacks call the base handler but do no damage here.
            if (bullet.bulletType != BulletType.HeroSpinAttack)
            {
                if (health > 0)
                {
                    health--;
                    parent.Alpha = 0;
                    AudioManager.PlaySound("FiringRangetargetExplode", "explode", -10f);

                    // Next(5) returns 0 to 4, so one hit in five qualifies, and the event is
                    // queued only when no game event is pending.
                    int rand = GameInfo.random.Next(5);
                    if(rand == 0)
                    {
                        if (level.gameEvents.isEmpty())
                            level.availableEvents["GunnerFiringRangeNiceHit"].AddNextEvent(null, null);                        
                    }

                    // Five fragments start 28 pixels below the target's position, each with a
                    // random animation from 1 to 3. Vertical speed spreads from -2 to 2 by index.
                    // Horizontal speed and spin point away from the bullet: a shot from the left
                    // gives hspeed 1 to 4 and spin 2 to 4, otherwise hspeed -1 to -4 and spin -3
                    // to -5.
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
                        level.spriteLayer.AddSprite(target);
                        
                    }

                    self.destroy();
                    // Balances the increment made in the constructor.
                    FiringRangeManager.targetsRemaining--;

                }
            }
        }

        /// <summary>
        /// Offsets Y from origY along a repeating curve 1, 2, 2, 1, 0, -1, -2, -2, -1, 0 over
        /// roughly 50 frames, staying within 2 pixels of the origin.
        /// </summary>
        private void Bob(Sprite parent)
        {
            int drawY = 0;
            bobStep += 0.2f;

            switch ((int)Math.Floor(bobStep))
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
                    // Restarting at 0.1 rather than 0 keeps step 0 at five frames: 0.1, 0.3, 0.5,
                    // 0.7 and 0.9 all floor to 0.
                    bobStep = 0.1f;
                    break;
            }

            parent.Y = origY + drawY;
        }
    }
}
