/*
 * Plays the hero eating a Consumable in two stages. In Throwing, Update advances a fractional
 * frame counter, shows the first seven frames of "eatThrow", and places the consumable from a
 * fixed per-frame table relative to the hero. At frame 11 it switches to "eatChomp", runs Heal,
 * consumes and destroys the item, and moves to Chomping. Chomping waits 20 updates and then
 * returns control with the remaining velocity. Throughout, UpdateMove lets the player steer a slow
 * drift with collision, and Stop can end the move early and destroy the item.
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
    public class HeroEatMove : SpriteAnimator
    {
        /// <summary>
        /// Throwing lasts until the counter reaches frame 11, then Chomping lasts until the delay
        /// runs out. Throwing is the enum's default, and the constructor relies on it as the
        /// starting stage.
        /// </summary>
        private enum Status
        {
            Throwing,
            Chomping
        }

        protected readonly PlatformMovement heroMove;
        private Status status;
        /// <summary>
        /// Updates left in Chomping, set to 20 when chomping starts.
        /// </summary>
        private int delay;
        /// <summary>
        /// Grows by 0.3 per update; its truncated value is the throw frame, so frame 11 is reached
        /// after about 37 updates.
        /// </summary>
        private float throwFrame;
        private string fruitTexture;
        private bool setHealEffect = false;
        /// <summary>
        /// Positioned by this move during the throw, then consumed and destroyed at frame 11. Stop
        /// destroys it if the move ends early.
        /// </summary>
        private readonly Consumable consumable;
        private readonly Gravity grav;

        /// <summary>
        /// Starts as the hero's horizontal speed and gravity force, is steered by UpdateMove, and
        /// is handed back in RestoreHeroControl.
        /// </summary>
        private Vector2 velocity;
        private readonly Pool<ReuseSprite> hpEffectPool;

        public HeroEatMove(Level level, PlatformMovement heroMove, Consumable consumable) : base(level, heroMove.self)
        {

            this.heroMove = heroMove;
            this.consumable = consumable;
            this.grav = heroMove.gravity;
            // Flipped sprites get +9 and unflipped ones -9. Chomping resets it to 0 before control
            // returns.
            if (self.IsFlipped)
            {
                self.offsetX = 9;
            }
            else
            {
                self.offsetX = -9;
            }
            // The item's own animators are removed before Update starts setting its position every
            // update.
            consumable.RemoveAnimators();
            fruitTexture = consumable.self.Texture;
            self.Animator.setAnimation("eatThrow", false);
            velocity = new Vector2(heroMove.horizontalSpeed, heroMove.gravity.force);
            RemoveHeroControl();
            hpEffectPool = Pool.SharedSprites<HpEffect>("hpEffect", level, 10, "Effects\\hpEffect_13x16_strip8", 13, 16);

        }

        public override void Update(Sprite parent)
        {
            heroMove.UpdateFlashing();
            heroMove.UpdateHat(level.hero);
            UpdateMove();
            switch (this.status)
            {
                case Status.Throwing:
                    throwFrame += 0.3f;
                    var frame = (int)throwFrame;
                    // Only frames 0 to 6 go to the animator. Frames 7 to 10 still move the item
                    // along the table while the animation stays on frame 6.
                    if (frame < 7)
                    {
                        self.Animator.CurrentFrame = frame;
                    }

                    // Table points are measured from (62, 77), so frame 0 adds nothing to the
                    // fixed offset (14, -28). Frame 3 gives (69-62, 36-77) = (7, -41), a total
                    // shift of (21, -69) from the hero's position.
                    var posDiff = new Vector2(62, 77);
                    int x;
                    int y;
                    switch (frame)
                    {
                        case 0:
                            x = 62;
                            y = 77;
                            break;
                        case 1:
                            x = 63;
                            y = 76;
                            break;
                        case 2:
                            x = 65;
                            y = 73;
                            break;
                        case 3:
                            x = 69;
                            y = 36;
                            break;
                        case 4:
                            x = 65;
                            y = 11;
                            break;
                        case 5:
                            x = 63;
                            y = 6;
                            break;
                        case 6:
                            x = 61;
                            y = 4;
                            break;
                        case 7:
                            x = 60;
                            y = 5;
                            break;
                        case 8:
                            x = 59;
                            y = 10;
                            break;
                        case 9:
                            x = 58;
                            y = 27;
                            break;
                        case 10:
                            x = 58;
                            y = 40;
                            break;
                        // Any frame outside 0 to 10 uses -1000 for both coordinates. This happens
                        // on the update that reaches frame 11, just before the item is destroyed.
                        default:
                            x = -1000;
                            y = -1000;
                            break;
                    }
                    var offset = new Vector2(14, -28);
                    var shift = offset + new Vector2(x - posDiff.X, y - posDiff.Y);
                    // Only the horizontal part of the shift is mirrored for flipped sprites; the
                    // vertical arc stays the same.
                    if (self.IsFlipped)
                    {
                        shift.X = -shift.X;
                    }
                    this.consumable.self.SetPosition(this.self.Pos + shift);

                    // Heal runs before OnConsume and destroy, so it still reads the item's
                    // HpToRecover, HpToAdd and AddLight.
                    if (frame >= 11)
                    {
                        self.Animator.setAnimation("eatChomp", false);
                        delay = 20;
                        status = Status.Chomping;
                        AudioManager.PlayRandomSound("HeroEatMoveEat", "eat1", "eat2");
                        AudioManager.PlaySound("HeroEatMoveEat2", "sndHit2");
                        AudioManager.PlaySound("HeroEatMoveEat3", "sndPickupItem");
                        heroMove.SetShakeAmount(0f, 2f);
                        level.cam.SetWildShake(4, 0.2f, 3);
                        Heal();

                        this.consumable.OnConsume();
                        this.consumable.self.destroy();
                    }
                    break;
                // Counts the 20-update delay down, then sets hero animation 2 and restores
                // control, which removes this animator from the sprite.
                case Status.Chomping:
                    delay--;
                    if (delay <= 0)
                    {
                        level.heroMove.SetAnim(2, true);
                        RestoreHeroControl();
                        self.offsetX = 0;
                    }
                    break;
            }

            base.Update(parent);
        }
        /// <summary>
        /// Ends the move from outside at any stage: control comes back as in RestoreHeroControl,
        /// and the item is destroyed without OnConsume being called.
        /// </summary>
        public void Stop()
        {
            RestoreHeroControl();
            this.active = false;
            this.heroMove.active = true;
            heroMove.EnableMovement("eat", false);
            heroMove.useCustomAnimation = false;
            this.active = false;
            self.SpriteAnimators.Remove(this);
            if (consumable != null)
            {
                this.consumable.self.destroy();
            }
        }
        /// <summary>
        /// Input picks a target of -1 or 1 per axis; Right wins over Left and Down over Up when
        /// both are held. With no input the target is 0, at steps of 0.1 and 0.075. Pushing the way
        /// already moving accelerates gently (0.06, or 0.04 vertically), while reversing or
        /// starting from rest uses 0.25 or 0.15, so turning round is quicker than speeding up.
        /// </summary>
        private void UpdateMove()
        {
            Input input = Input.State;

            float targetHorizontal = 0;
            float targetVertical = 0;

            float stepHorizontal = 0.1f;
            float stepVertical = 0.075f;

            if (input.Left)
            {
                if (velocity.X < 0)
                {
                    stepHorizontal = 0.06f;
                }
                else
                {
                    stepHorizontal = 0.25f;
                }
                targetHorizontal = -1;
            }
            if (input.Right)
            {
                if (velocity.X > 0)
                {
                    stepHorizontal = 0.06f;
                }
                else
                {
                    stepHorizontal = 0.25f;
                }
                targetHorizontal = 1;
            }

            if (input.Up)
            {
                if (velocity.Y < 0)
                {
                    stepVertical = 0.04f;
                }
                else
                {
                    stepVertical = 0.15f;
                }
                targetVertical = -1;
            }
            if (input.Down)
            {
                if (velocity.Y > 0)
                {
                    stepVertical = 0.04f;
                }
                else
                {
                    stepVertical = 0.15f;
                }
                targetVertical = 1;
            }
            velocity.X = Utility.StepTowards(velocity.X, stepHorizontal, targetHorizontal);
            velocity.Y = Utility.StepTowards(velocity.Y, stepVertical, targetVertical);

            // Whole pixels come from the truncated velocity. The ±1 targets keep held input at
            // about one pixel per update, though a larger inherited speed moves faster until it
            // decays. A hit on that side undoes the pixel and zeroes that axis.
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
        /// Same takeover as the tea move, but with "eatThrow". The "eat" key is released by
        /// EnableMovement in RestoreHeroControl and in Stop.
        /// </summary>
        protected void RemoveHeroControl()
        {

            this.heroMove.active = false;

            this.heroMove.InputDisabled.AddRequest("eat");

            this.heroMove.gravity.active = false;
            this.heroMove.horizontalSpeed = 0;
            this.heroMove.useCustomAnimation = true;
            heroMove.IsFlying = true;
            this.heroMove.SetAnim("eatThrow", false);
        }

        /// <summary>
        /// Hands the leftover velocity back as speed and gravity force, and starts the green flash
        /// if Heal raised health. Heal calls this itself for harmful items before hurting the hero.
        /// </summary>
        public void RestoreHeroControl()
        {
            this.active = false ;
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
        /// A negative HpToRecover makes the item harmful: control comes back first, the flash timer
        /// is cleared, and the hero is hurt by the positive amount, so -10 becomes 10 damage with
        /// no light effect. Otherwise, a positive HpToAdd at full health raises addedMaxHealth by
        /// HpToAdd up to MaxBonusHealth, or gives error feedback at the cap. Every other case heals
        /// by HpToRecover, including items with HpToAdd of 0 eaten at full health.
        /// </summary>
        private void Heal()
        {
            if (consumable.HpToRecover < 0)
            {
                RestoreHeroControl();
                heroMove.flashingDelay = 0;
                level.heroMove.HurtPlayer(-consumable.HpToRecover, true, true, true, 30, null, 30);
            }
            else
            {
                if (consumable.HpToAdd > 0 && level.CurrentPlayerInfo.currentHealth >= level.CurrentPlayerInfo.MaxHealth)
                {
                    if (level.CurrentPlayerInfo.addedMaxHealth < level.Unlocks.MaxBonusHealth)
                    {
                        level.CurrentPlayerInfo.addedMaxHealth += consumable.HpToAdd;
                        if (level.CurrentPlayerInfo.addedMaxHealth > level.Unlocks.MaxBonusHealth)
                            level.CurrentPlayerInfo.addedMaxHealth = level.Unlocks.MaxBonusHealth;
                        setHealEffect = true;
                        AudioManager.PlaySound("HeroEatMoveHeal", "sndOtusHeal");

                        for (var i = 0; i < 5; i++)
                        {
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

                    level.CurrentPlayerInfo.HealBy(consumable.HpToRecover);

                    level.guiRender.setHealth(consumable.HpToRecover);
                }
                // Light-giving items pass 30*60 = 1800 to the hero light's PowerUp. They also set
                // a hue shader on the hero and spawn a white circle effect at the hero's collision
                // center, 4 pixels up, with zOrder int.MaxValue.
                if (consumable.AddLight)
                {
                    int powerUpDur = 30*60;
                    level.heroMove.heroLight.PowerUp(powerUpDur);
                    level.heroMove.ShaderFlashDelay = 12;
                    level.heroMove.SetShake(0f, 3f);
                    AudioManager.PlaySound("HeroEatMoveAddLight", "sndReflect05", 6f);
                    AudioManager.PlaySound("HeroEatMoveAddLight2", "happy", 6f);

                    var shader = new HueShader(_spriteHandler, 1f, true);
                    shader.Saturation = 0.05f;
                    shader.Hue = 0.1f;
                    shader.Value = 0.2f;
                    shader.rOffset = 0.0f;
                    shader.gOffset = 0.0f;
                    shader.bOffset = 0.3f;
                    level.heroMove.SetEffectShader(shader);
                    var sprite = TextureSprite.CreateSprite(level, "whiteCircle_256x256", 256, 256, level.spriteLayer, true);
                    sprite.X = level.hero.collisionRect.Center.X;
                    sprite.Y = level.hero.collisionRect.Center.Y - 4;
                    sprite.zOrder = int.MaxValue;
                    var circleEffect = new CircleEffect(level, sprite);
                    circleEffect.AddTo(sprite);

                    // The three extra light sprites appear only when the level has darkness
                    // control. They sit 32 pixels from the hero's center at 0, 120 and 240
                    // degrees, rotated to that angle and flipped opposite to the hero. Each is
                    // removed by DestroyAfterAnimation when its animation ends.
                    if (level.darknessControl != null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            float angle = Geometry.Rad(120 * i);
                            Vector2 position = level.hero.CenterPos + Geometry.ToVector(32, angle);
                            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Misc\\Lights\\alphonseShotgun_200x289_strip9", 200, 289, position, level.spriteLayer);
                            textureSprite.setOriginMiddle();
                            textureSprite.Visible = false;
                            textureSprite.angle = angle;
                            textureSprite.CreateAnimations(level);
                            textureSprite.DefineAnimation(9, 0, 0, 0.08f);
                            textureSprite.IsFlipped = !self.IsFlipped;
                            LightAnimated lightSource = new LightAnimated(level, textureSprite, true);
                            textureSprite.AddAnimator(lightSource);
                            textureSprite.AddAnimator(new DestroyAfterAnimation(_spriteHandler, textureSprite.Animator));
                            textureSprite.UpdateOffscreen = true;
                        }
                    }
                }
            }
        }

        private void CheckPowerup()
        {
            if (fruitTexture.Contains("spr_fruityellow_33x39"))
            {
                level.heroMove.RemovePowerups();
                level.heroMove.maxRunningSpeed = 4f;
                level.heroMove.maxFlyingSpeed = 4f;
                level.hero.Tint = new Color(1f, 1f, 0.25f);
                level.heroMove.powerUpCooldown = 300;
                level.guiRender.SetCooldownIcon("boot", 300);
            }
            if (fruitTexture.Contains("spr_fruitprickly_33x39"))
            {
                level.heroMove.RemovePowerups();
                level.heroMove.currentAttack += 3;
                level.hero.Tint = new Color(1f, 0.75f, 0.5f);
                level.heroMove.powerUpCooldown = 300;
                level.guiRender.SetCooldownIcon("sword", 300);
            }
        }
    }
}
