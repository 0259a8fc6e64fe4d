/*
 * Runs a level's speech bubble, GUI and mouse sprite layers as a separate popup screen that draws
 * over the level without taking focus. It reuses the level's camera and load handle, so the
 * level's sprites and camera must already exist. Update advances the layers only while this screen
 * is uncovered and focused and records that state in a flag, which Draw reads to decide whether to
 * draw. Any exception during the layer update is logged and passed to the screen manager's error
 * display rather than propagating.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.Screens
{
    public class GuiScreen : GameScreen
    {
        /// <summary>
        /// Contains only the three layers passed to the constructor. The lists themselves are
        /// shared with whoever created them.
        /// </summary>
        public readonly SpriteHandler sprites;
        readonly CameraMovement camera;
        /// <summary>
        /// Set on every Update call: true while the screen is covered or unfocused, false
        /// otherwise.
        /// </summary>
        bool currentlyInactive;

        public GuiScreen(Level level, SpriteList speechBubbleLayer, SpriteList mouseLayer, SpriteList guiLayer)
            : base(level.sprites.LoadHandle)
        {
            InterruptsTimedMusic = false;

            sprites = new SpriteHandler(this);
            camera = level.cam;

            // The speech bubble layer starts inactive, while the GUI and mouse layers keep
            // whatever state they were given.
            speechBubbleLayer.Active = false;

            // Each layer is registered under its own key, and all three are updated and drawn
            // through this screen's sprite handler.
            sprites.SetSpriteList("zzzz_SpeechLayer", speechBubbleLayer);
            sprites.SetSpriteList("zzz_GuiLayer", guiLayer);
            sprites.SetSpriteList("zzzzz_MouseLayer", mouseLayer);

            sprites.Camera = camera;
            // Marked as a popup that does not steal focus, so it sits over the level instead of
            // replacing it.
            IsPopup = true;
            StealsFocus = false;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            sprites.LoadTextures();
            base.LoadGraphicsContent(loadAllContent);
        }

        public override void CreateRenderTargets(GameTime gameTime)
        {
            // The base and the sprite handler prepare their render targets inside one Begin/End
            // pair, so the sprite batch is open while they do.
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            // Skipped while another screen covers this one or has focus (the flag is set by the
            // last Update call), and once it is leaving: the level's frame may have freed the
            // cache this screen draws from in the same update.
            if (!currentlyInactive && !IsExiting)
            {
                ScreenManager.SpriteBatch.Camera = camera;
                ScreenManager.SpriteBatch.fixRoomSize(false);
                ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                sprites.Draw(ScreenManager.SpriteBatch);
                ScreenManager.SpriteBatch.addSides();
                ScreenManager.SpriteBatch.End();
            }
        }

        public override void ResizeAndReload(GraphicsDevice device)
        {
            // Resizing and reloading are delegated to the sprite handler that owns the three
            // layers.
            sprites.ResizeAndReload(device);
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                try
                {
                    // Input.camera is static and other screens assign it as well, so it is pointed
                    // back at the level's camera before every layer update.
                    Input.camera = camera;
                    sprites.Update(gameTime);

                }
                catch (Exception e)
                {
                    // The full exception text is logged and then reported along with the sprite
                    // handler's level. Because the exception is caught, the screen keeps updating
                    // afterwards.
                    GameInfo.AddLog("Crash in GUI Screen: \n" + e.ToString());
                    GameInfo.ScreenManager.ShowError(e, sprites.level);
                }

                currentlyInactive = false;
            }
            else
            {
                currentlyInactive = true;
            }



        }
    }
}
