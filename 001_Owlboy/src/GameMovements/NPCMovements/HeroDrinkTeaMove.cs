/*
 * Plays the tea-drinking action on the hero. The constructor shifts the sprite 6 pixels, starts
 * "drinkTea", keeps the hero's current speed and gravity force as its own velocity, and takes
 * control away under the "eat" key. Each Update lets that velocity die out with pixel-wise
 * collision and heals when the animation changes to frame 11. When the animation finishes, it
 * gives control and the leftover velocity back.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public class HeroDrinkTeaMove : SpriteAnimator
    {
        protected readonly PlatformMovement heroMove;
        /// <summary>
        /// Set by Heal when health or bonus health was raised. RestoreHeroControl then starts a
        /// 60-update green flash.
        /// </summary>
        private bool setHealEffect = false;
        private readonly Gravity grav;

        /// <summary>
        /// Starts as the hero's horizontal speed and gravity force, and is handed back to them in
        /// RestoreHeroControl.
        /// </summary>
        private Vector2 velocity;
        private readonly Pool<ReuseSprite> hpEffectPool;

        public HeroDrinkTeaMove(Level level, PlatformMovement heroMove) : base(level, heroMove.self)
        {

            this.heroMove = heroMove;
            this.grav = heroMove.gravity;
            // Flipped sprites get an offset of +6 and unflipped ones -6. Update resets it to 0
            // once the animation has finished.
            if (self.IsFlipped)
            {
                self.offsetX = 6;
            }
            else
            {
                self.offsetX = -6;
            }
            self.Animator.setAnimation("drinkTea", false);
            velocity = new Vector2(heroMove.horizontalSpeed, heroMove.gravity.force);
            RemoveHeroControl();
            hpEffectPool = Pool.SharedSprites<HpEffect>("hpEffect", level, 10, "Effects\\hpEffect_13x16_strip8", 13, 16);

        }

        public override void Update(Sprite parent)
        {
            heroMove.UpdateFlashing();
            heroMove.UpdateHat(level.hero);

            UpdateMove();

            // Heal, its sounds and the hero and camera shakes are all tied to the animator
            // reporting a change to frame 11.
            if (self.Animator.ChangedFrameTo(11))
            {
                AudioManager.PlayRandomSound("HeroEatMoveEat", "eat1", "eat2");
                AudioManager.PlaySound("HeroEatMoveEat2", "sndHit2");
                AudioManager.PlaySound("HeroEatMoveEat3", "sndPickupItem");
                heroMove.SetShakeAmount(0f, 2f);
                level.cam.SetWildShake(4, 0.2f, 3);
                Heal();
            }

            if (self.Animator.IsFinished)
            {
                level.heroMove.SetAnim(2, true);
                RestoreHeroControl();
                self.offsetX = 0;
            }
            base.Update(parent);
        }

        /// <summary>
        /// Both targets stay 0, so the inherited velocity only decays: by 0.1 per update
        /// horizontally and 0.075 vertically. A speed of 2 and a force of 1.5 both stop after 20
        /// updates.
        /// </summary>
        private void UpdateMove()
        {
            Input input = Input.State;

            float targetHorizontal = 0;
            float targetVertical = 0;

            float stepHorizontal = 0.1f;
            float stepVertical = 0.075f;


            velocity.X = Utility.StepTowards(velocity.X, stepHorizontal, targetHorizontal);
            velocity.Y = Utility.StepTowards(velocity.Y, stepVertical, targetVertical);

            // The cast truncates toward zero, so a velocity under one pixel, such as 0.9, moves
            // nothing while it keeps decaying. Each pixel is checked alone; a hit undoes the pixel
            // and zeroes that axis of velocity.
            int amount = (int)(velocity.X);
            while (amount > 0)
            {
                amount--;
                self.X++;
                if (grav.CheckRight(self))
                {
                    velocity.X = 0;
                    self.X--;
                }
            }

            //inverted goes left
            while (amount < 0)
            {
                amount++;
                self.X--;
                if (grav.CheckLeft(self))
                {
                    velocity.X = 0;
                    self.X++;
                }
            }

            int verticalAmount = (int)(velocity.Y);
            while (verticalAmount > 0)
            {
                verticalAmount--;
                self.Y++;
                if (grav.CheckBottom(self))
                {
                    velocity.Y = 0;
                    self.Y--;
                }
            }

            while (verticalAmount < 0)
            {
                verticalAmount++;
                self.Y--;
                if (grav.CheckTop(self))
                {
                    velocity.Y = 0;
                    self.Y++;
                }
            }
        }

        /// <summary>
        /// Same takeover as HeroCarryMove, but under the "eat" key and with the "drinkTea"
        /// animation. RestoreHeroControl releases the key through EnableMovement.
        /// </summary>
        protected void RemoveHeroControl()
        {

            this.heroMove.active = false;

            this.heroMove.InputDisabled.AddRequest("eat");

            this.heroMove.gravity.active = false;
            this.heroMove.horizontalSpeed = 0;
            this.heroMove.useCustomAnimation = true;
            heroMove.IsFlying = true;
            this.heroMove.SetAnim("drinkTea", false);
        }

        /// <summary>
        /// Hands the leftover velocity back as horizontal speed and gravity force, so the hero
        /// keeps drifting. It lets DetermineFlightAnim choose the animation, then removes this
        /// animator from the sprite.
        /// </summary>
        public void RestoreHeroControl()
        {
            this.active = false;
            this.heroMove.active = true;
            this.heroMove.EnableMovement("eat", false);
            this.heroMove.IsFlying = true;
            this.heroMove.gravity.active = true;
            this.heroMove.horizontalSpeed = this.velocity.X;
            this.heroMove.gravity.force = velocity.Y;
            this.heroMove.DetermineFlightAnim();
            this.heroMove.useCustomAnimation = false;
            if (this.setHealEffect)
            {
                heroMove.flashingDelay = 60;
                heroMove.SetFlashType(PlatformMovement.FlashType.Green);
            }
            this.active = false;
            self.SpriteAnimators.Remove(this);
        }
        /// <summary>
        /// At or above MaxHealth, addedMaxHealth rises by 25, capped at MaxBonusHealth: with a cap
        /// of 100 and 90 already added, 115 is clamped to 100. At the cap it only gives error
        /// feedback on the health bar, and setHealEffect stays false. Below MaxHealth it heals by
        /// 9999 and passes 9999 to the GUI.
        /// </summary>
        private void Heal()
        {
            if (level.CurrentPlayerInfo.currentHealth >= level.CurrentPlayerInfo.MaxHealth)
            {
                if (level.CurrentPlayerInfo.addedMaxHealth < level.Unlocks.MaxBonusHealth)
                {
                    level.CurrentPlayerInfo.addedMaxHealth += 25;
                    if (level.CurrentPlayerInfo.addedMaxHealth > level.Unlocks.MaxBonusHealth)
                        level.CurrentPlayerInfo.addedMaxHealth = level.Unlocks.MaxBonusHealth;
                    setHealEffect = true;
                    AudioManager.PlaySound("HeroEatMoveHeal", "sndOtusHeal");

                    for (var i = 0; i < 5; i++)
                    {
                        // Five particles go at random angles around the sprite's center. This
                        // branch passes 16 to Randomize for the extra distance; the healing branch
                        // passes 8.
                        var position = self.CenterPos + Geometry.ToVector(8 + Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360)));
                        hpEffectPool.PlaceParticle(position, self.Layer);
                    }
                }
                else
                {
                    AudioManager.PlaySound("error", "sndError");
                    level.guiUpdater.healthBar.Shake();
                    level.guiUpdater.healthBar.BlinkOnce();
                }
            }
            else
            {
                setHealEffect = true;
                AudioManager.PlaySound("HeroEatMoveHealHero", "sndOtusHeal");

                for (var i = 0; i < 5; i++)
                {
                    var position = self.CenterPos + Geometry.ToVector(8 + Utility.Randomize(8), Geometry.Rad(Utility.Randomize(360)));
                    hpEffectPool.PlaceParticle(position, self.Layer);
                }

                level.CurrentPlayerInfo.HealBy(9999);

                level.guiRender.setHealth(9999);
            }
        }
    }
}
