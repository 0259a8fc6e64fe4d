/*
 * Background variant of the red bush that neither blocks movement nor sheds leaves and reacts only
 * to fire. A hot bullet ignites it: health becomes 0, effects and sounds play, a fading light may
 * be added, and the sprite moves to the flame layer. Cold bullets pass through and leave it
 * unchanged. Update destroys the sprite once the ignite animation has finished.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using GamedevUtility;


namespace Owlboy.GameMovements.Movements
{
    public class RedBushBack : ShootableObject
    {
        /// <summary>
        /// The level's "torchFlameLayer" when present, otherwise the bush's own layer;
        /// LoadAdditionalContent must have run before ignition.
        /// </summary>
        private SpriteList moveToLayer;
        public RedBushBack(Level level, TextureSprite self)
            : base(level, self)
        {
            health = 3;
            IgnoreLockOn = true;

            // Two animations: idle at index 0 and ignite at index 1, which Update checks.
            self.CreateAnimations(level, 2, true, null);
            if (self.Texture == "levels\\vegetation\\_bushred\\bushRedBack_63x71_strip6")
            {
                self.AddTextures(level, "levels\\vegetation\\_bushred\\", "bushRedIgnite_strip13");
                self.DefineAnimation(6, -1, 0, 0.12f, -1, "");
                self.DefineAnimation(13, 0, 0, 0.05f, -1, "ignite");
            }
            else
            {
                self.AddTextures(level, "levels\\vegetation\\_bushred\\", "bushRedSmlIgnite_strip6");
                self.DefineAnimation(6, -1, 0, 0.12f, -1, "");
                self.DefineAnimation(6, 0, 0, 0.1f, -1, "ignite");
            }
            self.setOriginMiddle();
            self.X += (int)self.origin.X;
            self.Y += (int)self.origin.Y;

            int width = self.DestinationRect.Width;
            int height = self.DestinationRect.Height;
            Rectangle defRect = new Rectangle(-width / 2, -height / 2, width, height);
            // For 63x71 this gives a 39x39 box at (-19, -19), since integer halving rounds 31.5
            // and 35.5 down.
            defRect.Inflate(-12, -16);
            self.SetCollisionDefinition(defRect);

            knockBackAmount = 0;
            Stationary = true;
        }

        public override void LoadAdditionalContent()
        {
            moveToLayer = level.layerDictionary.GetMaybe("torchFlameLayer").OrElse(self.Layer);
            base.LoadAdditionalContent();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage,
                                bool isProjectile, LightweightBullet newBullet = null)
        {

            // A bush that is already lit skips straight to the base handling.
            if (health > 0)
            {
                bulletCollision = BulletCollisionType.Destroy;
                bool isHot = bullet.fireDamage > 0 || (newBullet != null && newBullet.fireDamage > 0);
                if (isHot)
                {
                    health = 0;
                    AudioManager.PlaySound("RedBushBackIgnite", "sndEnemyDeath");
                    AudioManager.PlaySound("RedBushBackIgnite", "bushes");

                    CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1.0f);
                    // The steam follows the bullet's angle, where the front bush uses 0.
                    CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 5, 8);
                    self.Animator.setAnimation("ignite", false, 0);
                    if (level.darknessControl != null)
                    {
                        TextureSprite lightImg = TextureSprite.CreateSprite(level, "Misc\\Lights\\light_150",
                                                                            150, 150, self.Pos, self.Layer);
                        lightImg.setOriginMiddle();
                        lightImg.Visible = false;
                        lightImg.angle = self.angle;
                        Owlboy.LightSystem.LightSources.FadeLight light
                            = new Owlboy.LightSystem.LightSources.FadeLight(level, lightImg, true,
                                                                    75, 8);
                        light.SetFadeTimer(30);
                        lightImg.AddAnimator(light);
                        lightImg.UpdateOffscreen = true;
                    }

                    bulletCollision = BulletCollisionType.Nothing;
                    self.Layer = moveToLayer;
                }
                else
                {
                    // Cold bullets pass through and do nothing to this bush.
                    bulletCollision = BulletCollisionType.Nothing;
                }
            }
            // The base handling always runs last, with null for the lightweight bullet.
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Destroys the sprite after ignite (index 1) has played to its end.
                if (self.Animator.CurrentAnimation == 1 && self.Animator.AnimationFinished)
                {
                    self.destroy();
                }
            }
            base.Update(parent);
        }
    }
}
