/*
 * Red bush that blocks movement, shakes and sheds leaves when shot or landed on, and drops a
 * falling leaf on a random timer. Fire, whether from a hot bullet or from HurtEnemy with a
 * fire-type action, calls LightUp. LightUp sets health to 0, plays the ignite animation, may add a
 * fading light, drops the bush's obstacle status, and moves it to the layer chosen in
 * LoadAdditionalContent. LoadAdditionalContent must therefore have run before the bush can be lit.
 * Once health is 0, Update skips all live-bush behaviour and destroys the sprite when the ignite
 * animation ends.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class RedBush : ShootableObject
    {
        #region Fields

        /// <summary>
        /// The level's "torchFlameLayer" when it exists, otherwise the bush's own layer.
        /// </summary>
        private SpriteList moveToLayer;

        /// <summary>
        /// Sprites already counted as standing on the bush, so a landing triggers the impact effect
        /// only once until that sprite leaves.
        /// </summary>
        private List<Sprite> spritesStandingOn;
        /// <summary>
        /// Frames left in the impact animation; Update returns to animation 0 on every frame that
        /// this is zero or below.
        /// </summary>
        private int impactTimer = 0;
        /// <summary>
        /// Frames until the next falling leaf; -1 turns falling leaves off because Update only
        /// counts down values above 0.
        /// </summary>
        private int leafFallTimer;

        #endregion Fields

        #region Constructors

        public RedBush(Level level, TextureSprite self)
            : base(level, self)
        {
            spritesStandingOn = new List<Sprite>();
            IgnoreLockOn = true;
            
            health = 3;
            // Animations are defined in the order idle, ignite, impact; Update relies on ignite
            // being index 1.
            self.CreateAnimations(level, 3, true, null);
            // The large bush texture gets the 13-frame ignite strip; any other texture gets the
            // small 6-frame set.
            if (self.Texture == "levels\\vegetation\\_bushred\\bushred_66x74_strip6")
            {
                self.AddTextures(level, "levels\\vegetation\\_bushred\\", "bushRedIgnite_strip13", "bushRedImpact");
                self.DefineAnimation(6, -1, 0, 0.12f, -1, "");
                self.DefineAnimation(13, 0, 0, 0.05f, -1, "ignite");
                self.DefineAnimation(1, -1, 0, 0.12f, -1, "impact");
            }
            else
            {
                self.AddTextures(level, "levels\\vegetation\\_bushred\\", "bushRedSmlIgnite_strip6", "bushRedSmlImpact");
                self.DefineAnimation(6, -1, 0, 0.12f, -1, "");
                self.DefineAnimation(6, 0, 0, 0.1f, -1, "ignite");
                self.DefineAnimation(1, -1, 0, 0.12f, -1, "impact");
            }

            self.setOriginMiddle();
            // setOriginMiddle moves the draw origin to the centre, so the position is shifted by
            // the same amount to keep the bush where the map placed its top-left corner; for 66x74
            // that shift is (33, 37).
            self.X += (int)self.origin.X;
            self.Y += (int)self.origin.Y;

            int width = self.DestinationRect.Width;
            int height = self.DestinationRect.Height;
            Rectangle defRect = new Rectangle(-width / 2, -height / 2, width, height);
            // Shrinks each side by 12 horizontally and 16 vertically; a 66x74 sprite ends with a
            // 42x42 box at (-21, -21) around the centre.
            defRect.Inflate(-12, -16);
            self.SetCollisionDefinition(defRect);
            
            self.ObstacleCollisionList = new Rectangle[1];
            // The same shrunk box is the single obstacle shape.
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            self.ObstacleEnabled = true;
            knockBackAmount = 0;
            // The first leaf falls after 60 frames plus a random part of up to 120.
            leafFallTimer = 60 + Utility.Randomize(120);
            Stationary = true;
        }

        public RedBush(Level level, TextureSprite self, string[] args)
            : this(level, self)
        {
            IgnoreLockOn = true;
            // Only a first argument of exactly "false" disables leaves; no arguments or any other
            // value keeps them.
            if (args.Length > 0 && args[0] == "false")
            {
                //no leaves
                this.leafFallTimer = -1;
            }
        }

        #endregion Constructors

        #region Methods

        public override void LoadAdditionalContent()
        {
            moveToLayer = level.layerDictionary.GetMaybe("torchFlameLayer").OrElse(self.Layer);
            base.LoadAdditionalContent();
        }

        public override bool HurtEnemy(int damage, string action,
                        SpriteAnimator otherMovement)
        {
            // Once lit, the bush ignores further hurts and reports false.
            if (health > 0)
            {
                // Only these three actions ignite the bush; returning true reports that the hurt
                // was taken.
                if (action == "fireFly" || action == "explode" || action == "fuseFire")
                {
                    LightUp();
                    return true;
                }
            }
            return false;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage,
                                bool isProjectile, LightweightBullet newBullet = null)
        {
            // The base handling runs first and always receives null for the lightweight bullet.
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
            if (health > 0)
            {
                // Counts as hot if either the bullet or the optional lightweight bullet carries
                // fire damage.
                bool isHot = bullet.fireDamage > 0 || (newBullet != null && newBullet.fireDamage > 0);
                if (isHot)
                {
                    LightUp();
                }
                else if (bullet.bulletType == BulletType.HeroSpinAttack)
                {
                    // A spin attack shakes the bush only once the previous horizontal shake has
                    // run out, so a spin touching it over many frames does not restart the shake
                    // every frame.
                    if (shakeX <= 0)
                    {
                        bulletCollision = BulletCollisionType.Destroy;
                        ShakeBush(bullet.self);
                    }
                }
                else
                {
                    // Any other cold bullet is destroyed and shakes the bush.
                    bulletCollision = BulletCollisionType.Destroy;
                    ShakeBush(bullet.self);
                }
            }
        }

        private void LightUp()
        {
            // Zero health marks the bush as lit, which makes the damage methods and Update skip
            // their live-bush logic from then on.
            health = 0;
            AudioManager.PlaySound("RedBushLightUp", "sndEnemyDeath");
            AudioManager.PlaySound("RedBushLightUp", "bushes");
            AudioManager.PlaySound("RedBushLightUp", "flameSpark");
            CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1.0f);
            CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 5, 8);

            self.Animator.setAnimation("ignite", false, 0);
            // A light is added only in levels with darkness control; its sprite is hidden, and a
            // FadeLight animator with a fade timer of 30 lights the area.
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
                // Keeps the light updating while it is off screen.
                lightImg.UpdateOffscreen = true;
            }
            self.ObstacleEnabled = false;
            // After lighting, the bush no longer blocks movement and bullets pass through it.
            level.RemoveFromObstacleList(self);
            bulletCollision = BulletCollisionType.Nothing;
            self.Layer = moveToLayer;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (health > 0)
                {
                    // Counts down every live frame and may go below zero, which just keeps the
                    // idle animation set.
                    impactTimer--;
                    if (impactTimer <= 0)
                    {
                        self.Animator.setAnimation(0);
                    }
                    var spritesStandingOnCheck = new List<Sprite>();
                    // Candidates are the hero, all gunners, and the sprites the pickup searcher
                    // reports as close to the bush.
                    spritesStandingOnCheck.Add(level.hero);

                    Rectangle rect = self.collisionRect;
                    Rectangle checkRect = new Rectangle(rect.X - 50, rect.Y - 50, rect.Width + 100,
                                                        rect.Height + 100);
                    spritesStandingOnCheck.AddRange(level.gunnerList);
                    spritesStandingOnCheck.AddRange(level.pickupSearcher.GetCloseSprites(self));
                    foreach (Sprite sprite in spritesStandingOnCheck)
                    {
                        // A candidate in view that is newly standing on the bush triggers a
                        // vertical shake, sounds, a 12-frame impact animation, and leaves flying
                        // in random directions because no source sprite is given.
                        if (sprite.IsInsideView(level)
                            && !spritesStandingOn.Contains(sprite)
                            && Collisions.StandingOn(sprite, self))
                        {
                            spritesStandingOn.Add(sprite);
                            SetShakeAmount(0, 2);
                            AudioManager.PlaySound("RedBushHit", "sndHit");
                            AudioManager.PlaySound("RedBushHit", "bushes");
                            impactTimer = 12;
                            self.Animator.setAnimation("impact", false, 0);
                            HitEffect(null);
                        }
                    }
                    if (spritesStandingOn.Count > 0)
                    {
                        foreach (Sprite sprite in spritesStandingOn)
                        {
                            if (!Collisions.StandingOn(sprite, self))
                            {
                                // The break follows Remove because continuing a foreach over a
                                // modified List throws; as a result, at most one sprite is dropped
                                // per frame.
                                spritesStandingOn.Remove(sprite);
                                break;
                            }
                        }
                    }
                    if (leafFallTimer > 0)
                    {
                        leafFallTimer--;
                        if (leafFallTimer <= 0)
                        {
                            CreateFallingLeaf();
                            // Later leaves come every 240 frames plus a random part of up to 120.
                            leafFallTimer = 240 + Utility.Randomize(120);
                        }
                    }
                }
                // Runs even at zero health, so the sprite is destroyed once the ignite animation
                // (index 1) has finished.
                if (self.Animator.CurrentAnimation == 1 && self.Animator.AnimationFinished)
                {
                    self.destroy();
                }
            }
            // The base update runs every frame, including when inactive.
            base.Update(parent);
        }

        private void CreateFallingLeaf()
        {
            // A random point inside the collision box is the leaf's start.
            int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
            int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);

            TextureSprite s = TextureSprite.CreateSprite(level, "Effects\\redLeaf_20x19_strip8",
                                            20, 19, x, y, self.Layer);
            s.AddAnimator(new RedLeaf(level, s));
            // Placed one below the bush's zOrder.
            s.zOrder = self.zOrder - 1;
        }

        private void ShakeBush(TextureSprite other)
        {
            // Shots shake with (3, 0), while landings use (0, 2).
            SetShakeAmount(3, 0);
            CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 2, 8);
            AudioManager.PlaySound("RedBushShake", "sndHit");
            AudioManager.PlaySound("RedBushShake", "bushes");
            HitEffect(other);
        }
#endregion Methods

        #region ShootableObject implementions

        /// <summary>
        /// Makes five tries at random points in the collision box and skips points on obstacle
        /// tiles, so fewer than five leaves may appear.
        /// </summary>
        protected override void HitEffect(TextureSprite other)
        {
            //hit effect
            for (int i = 0; i < 5; ++i)
            {
                int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
                int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);
                if (!level.col.IsObstacleTile(x, y))
                {
                    TextureSprite s = TextureSprite.CreateSprite(level, "Effects\\redLeaf_20x19_strip8",
                                                                 20, 19, x, y, self.Layer);
                    s.zOrder = self.zOrder - 1;
                    RedLeaf r = new RedLeaf(level, s);
                    s.AddAnimator(r);
                    // The default angle is 180–220 degrees; when the source is left of the bush it
                    // is 320–360 instead.
                    float rad = Utility.ToRadians(180 + Utility.Randomize(40));
                    if (other != null)
                    {
                        if (other.X < self.X)
                        {
                            rad = Utility.ToRadians(320 + Utility.Randomize(40));
                        }
                    }
                    else
                    {
                        // With no source, rounding a random 0..1 value picks between 180–210 and
                        // 330–360 degrees.
                        if (Utility.Round(Utility.Randomize(1f)) == 0)
                        {
                            rad = Utility.ToRadians(180 + Utility.Randomize(30));
                        }
                        else
                        {
                            rad = Utility.ToRadians(330 + Utility.Randomize(30));
                        }
                    }
                    // Launch speed is between 3 and 4.
                    Vector2 move = Geometry.ToVector(3f + Utility.Randomize(1f), rad);

                    ParticleMovement pm = r.ParticleMove;
                    pm.hspeed = move.X;
                    pm.vspeed = move.Y;
                    pm.bounceFromGround = true;
                    //gravity
                    pm.grav.PullDelay = pm.grav.MaxPull = 0.05f;
                    pm.grav.force = pm.vspeed;
                    pm.grav.FloatingPointPrecision = true;
                    pm.grav.Bounce = false;
                    pm.rotateSpeed = -10f + Utility.Randomize(20f);
                    pm.frictionX = 0.05f;

                    FadeOutAndDestroy fadeOutAndDestroy = s.GetAnimator<FadeOutAndDestroy>();
                    fadeOutAndDestroy.delaySteps = 45;
                    // The leaf waits 45 steps, then fades 0.05 per step, taking 20 steps to vanish
                    // from full alpha.
                    fadeOutAndDestroy.SetFadePerStep(0.05f);
                }
            }
            base.HitEffect(other);
        }

        /// <summary>
        /// The last hit uses the same leaf burst as any other hit.
        /// </summary>
        protected override void LastHitEffect(TextureSprite other)
        {
            HitEffect(other);
        }

        /// <summary>
        /// Unlike HitEffect, this always spawns five leaves, sends them in any direction from 0 to
        /// 360 degrees, skips the obstacle-tile check, and turns gravity bounce on.
        /// </summary>
        protected override void DestroyEffect()
        {
            for (int i = 0; i < 5; ++i)
            {
                int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
                int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);

                TextureSprite s = TextureSprite.CreateSprite(level, "Effects\\redLeaf_20x19_strip8",
                                                             20, 19, x, y, self.Layer);
                s.zOrder = self.zOrder - 1;
                RedLeaf r = new RedLeaf(level, s);
                s.AddAnimator(r);

                Vector2 move = Geometry.ToVector(3f + Utility.Randomize(1f), Utility.ToRadians(Utility.Randomize(360)));

                ParticleMovement pm = r.ParticleMove;
                pm.hspeed = move.X;
                pm.vspeed = move.Y;
                //gravity
                pm.grav.PullDelay = 0.05f;
                pm.grav.MaxPull = pm.grav.PullDelay = 0.05f;
                pm.grav.force = move.Y;
                pm.grav.Bounce = true;
                pm.rotateSpeed = -10f + Utility.Randomize(20f);
                pm.frictionX = 0.05f;

                FadeOutAndDestroy fadeOutAndDestroy = s.GetAnimator<FadeOutAndDestroy>();
                fadeOutAndDestroy.delaySteps = 45;
                fadeOutAndDestroy.SetFadePerStep(0.05f);
            }
            base.DestroyEffect();
        }

        #endregion ShootableObject implementions
    }
}
