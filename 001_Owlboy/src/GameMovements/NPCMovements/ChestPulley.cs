/*
 * Implements a chest the hero pulls down; it has four pull hit points, rotates while pulled and
 * can take coin speeds from its arguments. Land saves its coin value, sets its save flag and arms
 * the money timer, and Update spawns money on every update after landing. If the save flag is
 * already set, LoadAdditionalContent instead places the chest 96 pixels lower, upright and already
 * landed. Update then moves it to the sprite layer once it touches the ground.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.NPCMovements
{
    public class ChestPulley : ChestBase, IShootable
    {
        #region Properties
        public bool IgnoreAim => false;
        #endregion

        #region Fields
        private bool wasPulled;
        #endregion

        #region Constructor
        public ChestPulley(Level level, TextureSprite self) : base(level, self)
        {
            HeroOffsetY = -14;
            MaxPullHp = 4;
            CurrentPullHp = MaxPullHp;
            RotateOnPull = true;

            grav.ShadowOffsetY = -2;
        }
        /// <summary>
        /// The first argument is the copper coin speed and the second the silver one, both parsed
        /// as floats.
        /// </summary>
        public ChestPulley(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            var copperCoinSpeed = args[0].AsFloat();
            var silverCoinSpeed = args[1].AsFloat();

            SetCoinSpeed(copperCoinSpeed, silverCoinSpeed);
        }
        #endregion

        public override void LoadAdditionalContent()
        {
            // Drawn on top while it still hangs; landing or the saved state drops it to
            // int.MinValue.
            self.zOrder = int.MaxValue;

            if (level.Flags[FlagId] > 0)
            {
                self.Y += 96;
                self.angle = 0;
                IsInteractable = false;

                self.UpdateOffscreen = true;

                self.Visible = true;
                self.Alpha = 1;

                grav.active = true;
                grav.force = 0;
                grav.ActiveOffScreen = true;

                self.zOrder = int.MinValue;
                landed = true;

                // Marks the restored chest so Update moves it to the sprite layer on its first
                // ground contact.
                wasPulled = true;
                anim.setAnimation(5);
            }

            base.LoadAdditionalContent();
        }

        public override void CreatePullEffect()
        {
            for (int i = 0; i < 3; i++)
            {
                // Three dust puffs spread over 64 pixels around X, between 32 and 24 pixels above
                // the chest's original Y.
                TextureSprite effect = level.effects.CreateDustEffect(
                    self.X + 32 - Utility.Randomize(64), 
                    OrigY - 32 + Utility.Randomize(8), 
                    0, (NonNull<SpriteList>)self.Layer,
                    1, 0, -0.5f, 0);

                if (effect != null)
                    effect.zOrder = int.MaxValue; 
            }

            base.CreatePullEffect();
        }

        protected override void Land()
        {
            self.UpdateOffscreen = true;
            // Money spawning in Update starts from this timer value of 50.
            moneyTimer = 50;
            AudioManager.PlaySound("ChestPulleyLand", "click");
            ShakeMove.SetShakeAmount(0, 3, true);
            anim.active = true;
            anim.CurrentFrame = 0;
            self.Layer = level.spriteLayer;
            self.zOrder = int.MinValue;
            self.AddOriginY(3);
            level.effects.CreateLandingDust(self.X, self.Y + 12, self.Layer);
            level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
            level.Flags[FlagId] = 1;
            base.Land();
        }

        public override void Update(Sprite parent)
        {
            if (wasPulled && grav.BottomCollision)
            {
                // Cleared so the layer switch happens only once.
                wasPulled = false;
                self.Layer = level.spriteLayer;
            }

            if (landed)
                UpdateMoneySpawn();
            base.Update(parent);
        }
    }
}
