/*
 * Provides a popup screen that updates and draws only a chosen set of sprites, through its own
 * sprite handler and the level camera. It closes after a given number of updates or once a
 * supplied condition returns true. Either check runs after each update of its sprites.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SelectiveUpdateScreen : GameScreen
    {
        public SpriteHandler sprites;
        public bool fadeToGrey;
        Level level;
        int activeFor;
        /// <summary>
        /// When set, this condition replaces the countdown; the first constructor leaves it null.
        /// </summary>
        readonly Func<bool> closeWhenTrue;

        public SelectiveUpdateScreen(Level level, int activeFor, params Sprite[] toUpdate) : base(level.sprites.LoadHandle)
        {
            this.activeFor = activeFor;
            Init(level, toUpdate);
        }
        public SelectiveUpdateScreen(Level level, Func<bool> closeWhenTrue, params Sprite[] toUpdate) : base(level.sprites.LoadHandle)
        {
            this.closeWhenTrue = closeWhenTrue;
            Init(level, toUpdate);
        }
        void Init(Level level, Sprite[] toUpdate)
        {
            this.level = level;
            IsPopup = true;
            // The chosen sprites go into a fresh list named "creeperlayer", so only they are
            // updated and drawn here.
            var list = new SpriteList(level.sprites);
            foreach (var item in toUpdate)
            {
                list.AddSprite(item);
            }
            sprites = new SpriteHandler(this);
            sprites.Camera = this.level.cam;
            sprites.SetSpriteList("creeperlayer", list);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            sprites.Update(gameTime);
            // With no condition, an activeFor of zero or less exits on the first update.
            if (closeWhenTrue != null)
            {
                if (closeWhenTrue())
                {
                    ExitScreen();
                }
            }
            else
            {
                activeFor--;
                if (activeFor <= 0)
                {
                    ExitScreen();
                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
            // fadeToGrey darkens what is already drawn by five sixths of the transition alpha
            // before these sprites are drawn on top.
            if (fadeToGrey)
            {
                this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5 / 6);
            }

            this.ScreenManager.SpriteBatch.Camera = this.level.cam;
            this.ScreenManager.SpriteBatch.fixRoomSize(false);
            // Point sampling keeps the sprites' pixels unfiltered, and the camera is set before
            // Begin so the sprites line up with the level view.
            this.ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied,
                                                                SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(this.ScreenManager.SpriteBatch);
            this.ScreenManager.SpriteBatch.addSides();
            this.ScreenManager.SpriteBatch.End();
        }
    }
}
