/*
 * A platform that shakes and tips over once the hero stands on it, letting them fall through until
 * its flip animation ends. Frozen variants, detected by their texture, take three bullet hits or
 * one fire hit to thaw before they behave like the normal kind. The level constructor chains to
 * the sprite-handler constructor for animation setup, then adds origin, collision and obstacle
 * registration. Update drives a 40-step countdown that shakes the platform, starts the flip
 * animation at 20 and removes the obstacle at 0.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FlippingPlatformMovement : SpriteAnimator
    {
        TextureSpriteAnimator anims;
        /// <summary>
        /// Steps left in the current flip; 0 means idle, and Flip only starts a new flip from 0.
        /// </summary>
        int _flipCountdown;
        Rectangle _checkRect;
        /// <summary>
        /// Hits still needed to thaw; 0 means the platform already works.
        /// </summary>
        int frozenAmount;

        public FlippingPlatformMovement(Level level, TextureSprite self)
            : this(level.sprites, self)
        {
            Vector2 oldOrigin = self.origin;
            self.setOriginBottom();
            // Moving by the change in origin keeps the sprite drawn where it was after switching
            // to a bottom origin.
            Vector2 offsetMove = self.origin - oldOrigin;
            self.SetPosition(self.Pos + offsetMove);

            // A 30 by 30 box centred horizontally on the bottom origin and extending 30 pixels up.
            self.SetCollisionDefinition(-15, -30, 30, 30);
            self.ObstacleEnabled = true;
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            self.collisionRect.Width = self.collisionDefinition.Width;
            self.collisionRect.Height = self.collisionDefinition.Height;
            self.UpdateOffscreen = false;
            self.spriteID = GameInfo.UniqueSpriteId;
            level.AddToObstacleList(self);
        }

        public FlippingPlatformMovement(SpriteHandler sprHandler, TextureSprite self)
            : base(sprHandler, self)
        {
            string texture = self.TexRenderer.textureName[0].ToLowerInvariant();
            // A case-insensitive compare against the frozen texture picks the frozen variant.
            if (texture == (@"Levels\Dungeon3\flippingplatformfrozen_34x36".ToLowerInvariant()))
            {
                frozenAmount = 3;
                self.SetNewTexture(34, 36, "levels\\dungeon3\\flippingPlatform_34x36_strip9", "levels\\dungeon3\\flippingPlatformFrozen_34x36");
            }

            if (frozenAmount == 0)
            {
                anims = new TextureSpriteAnimator(sprHandler, 1);

                anims.setAnimationDetails(0, 9, 0, 0, 0.1f, -1, "");

                self.AddAnimator(anims);
            }
            else
            {
                anims = new TextureSpriteAnimator(sprHandler, 2);
                anims.setAnimationDetails(0, 9, 0, 0, 0.1f, -1, "");
                // Animation 1 is the single frozen frame, shown until the platform thaws.
                anims.setAnimationDetails(1, 1, -1, 0, 0.1f, -1, "");
                self.AddAnimator(anims);
                anims.setAnimation(1);
            }

            _checkRect = new Rectangle(self.X - 15, self.Y - 38, 30, 4);
            self.IsPlatform = true;
        }

        public void Flip()
        {
            if (_flipCountdown == 0)
            {
                _flipCountdown = 40;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active && level.GravityEnabled)
            {
                if (frozenAmount > 0)
                {
                    foreach (var bullet in level.bulletList.Values)
                    {
                        // Each touching bullet costs one thaw point and is removed;
                        // HitByBulletEffect may thaw the platform at once for fire.
                        if (bullet.CollidesWith(self))
                        {
                            --frozenAmount;
                            HitByBulletEffect(bullet);
                            bullet.destroy();
                        }
                    }
                }
                else
                {
                    Gravity otusGravity = level.heroMove.PlayerGravity;

                    // A new flip begins only when the platform rests at frame 0 with its animation
                    // stopped and the hero standing on it.
                    if (_flipCountdown <= 0 && anims.CurrentFrame == 0 && !anims.active && Collisions.StandingOn(level.hero, otusGravity, parent))
                    {
                        Flip();
                    }
                    if (_flipCountdown > 0)
                    {
                        if (level.ticks % 1 == 0)
                            _flipCountdown--;

                        // From 39 down, the platform shakes by alternating offsetX between 2 and
                        // -2, except at 20, where the flip animation starts; the shake goes on
                        // until 0.
                        if (_flipCountdown == 20)
                        {
                            anims.setAnimation(0);
                            anims.active = true;
                        }
                        else if (_flipCountdown % 2 == 0)
                            parent.offsetX = 2;
                        else
                            parent.offsetX = -2;

                        if (_flipCountdown == 0)
                        {
                            // At 0 the platform stops blocking, so the hero drops through.
                            parent.offsetX = 0;
                            parent.ObstacleEnabled = false;
                        }
                    }
                    // Once the animation ends, the platform blocks again and rests at frame 0,
                    // ready for the next flip.
                    if (anims.AnimationFinished)
                    {
                        parent.ObstacleEnabled = true;
                        anims.active = false;
                        anims.CurrentFrame = 0;
                    }
                }
            }
        }

        private void HitByBulletEffect(Sprite bullet)
        {
            Option<BulletMovements.BulletMovement> regularBullet = bullet.TryGetAnimator<BulletMovements.BulletMovement>();
            Option<LightweightBullet> lightweightBullet = bullet.TryGetAnimator<LightweightBullet>();
            // Lightweight bullets are read through their BulletMovement view; otherwise the
            // regular animator is used.
            BulletMovements.BulletMovement bulletMovement = lightweightBullet.HasValue ? lightweightBullet.Value.AsBulletMovement : regularBullet.Value;

            float angle = bulletMovement.Angle;
            int damage = bulletMovement.fireDamage;
            // Non-fire hits make a small white spray along the bullet's angle, plus a full burst
            // if this hit finished the thaw; fire thaws the platform at once with steam.
            if (damage == 0)
            {
                level.effects.CreatePixelParticleEffect(self.X, self.Y, 5, angle, 20, 10, Color.White, 2, 3, 0.02f, 0.025f, 0.08f);
                if (frozenAmount == 0)
                {
                    level.effects.CreatePixelParticleEffect(self.Center.X, self.Center.Y, 20, 0, 360, 10, Color.White, 3, 4, 0.02f, 0.025f, 0.08f);
                }
            }
            else
            {
                level.effects.CreateSteamSpreadingEffect(self.X, self.Y, (NonNull<SpriteList>)self.Layer, 1, 1, 2);
                frozenAmount = 0;
            }
            // Only one stir is added at a time, so rapid hits do not stack shakes.
            if (!self.HasAnimator<StirMovement>())
            {
                StirMovement stir = new StirMovement(level, self, 2);
                stir.Timer = 15;
                self.AddAnimator(stir);
            }

            if (frozenAmount == 0)
            {
                // A thawed platform shows the first flip frame with its animator stopped, which is
                // the state Update waits for before flipping.
                anims.setAnimation(0);
                anims.active = false;
            }
        }
    }
}
