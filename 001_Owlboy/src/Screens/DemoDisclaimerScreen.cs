/*
 * Displays a demo disclaimer image centered on black, then hands off through a loading screen to
 * the logo screen, DalraTec. The hand-off happens after three seconds or on a button press.
 * Initialize builds a single sprite layer with a camera locked on the image. LoadGraphicsContent
 * loads the textures and binds the shared sprite batch to that camera. Update handles quitting,
 * skipping and the timeout only while the screen is uncovered and focused, and Draw renders the
 * layer with a transition fade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Owlboy.Screens
{
    class DemoDisclaimerScreen : GameScreen
    {
        ContentManager content;

        Color backdropColor = Color.Black;

        SpriteHandler sprites;
        SpriteList layer1;

        CameraMovement camera;

        /// <summary>
        /// Compared as secondsWait * 60, so 3 means 180 counted updates after the fade-in has
        /// finished.
        /// </summary>
        int secondsWait = 3;
        int countDown = 0;

        /// <summary>
        /// Keeps the hand-off to a single call, since the skip or timeout condition can hold across
        /// several updates.
        /// </summary>
        bool exitOnce = true;


        public DemoDisclaimerScreen() : base(TextureHandler.CreateAssetCache("intro"))
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.5);
        }

        public override void Initialize()
        {
            base.Initialize();
            sprites = new SpriteHandler(this);

            // The room and tile grid are sized from the game resolution, which gives the camera an
            // empty map one screen in size.
            Room room = new Room();
            int width = (int)GameInfo.GameResolution.X;
            int height = (int)GameInfo.GameResolution.Y;
            room.maxX = width;
            room.maxY = height;

            camera = new CameraMovement(sprites);
            Tile[,] extraTiles = new Tile[height / Tile.tileWidth, width / Tile.tileHeight];
            camera.setMap(extraTiles);
            camera.LayerScale = .5f;
            // Input.camera is shared static state, so input now resolves against this screen's
            // camera.
            Input.camera = camera;
            camera.currentRoom = room;

            layer1 = new SpriteList(sprites, 1, 1);

            sprites.SetSpriteList("layer1", layer1);

            sprites.Camera = camera;

            // The 400 by 300 disclaimer texture is loaded immediately. With its middle origin set,
            // it is centered at half the width and height.
            TextureSprite mainTextSprite = new TextureSprite(sprites, "TitleScreen\\Disclaimer\\demoDisclaimer", 400, 300);
            mainTextSprite.SpriteRenderer.loadTexture();
            mainTextSprite.setOriginMiddle();

            mainTextSprite.X = width / 2;
            mainTextSprite.Y = height / 2;

            camera.setTarget(mainTextSprite);
            camera.fixTarget();
            camera.setCurrentLayer(layer1);

            // The camera rides on a bare sprite in the layer, so it is updated together with the
            // rest of the layer.
            Sprite cameraSprite = new Sprite();
            cameraSprite.AddAnimator(camera);
            layer1.Add(cameraSprite);

            layer1.AddSprite(mainTextSprite);





        }


        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created once, and later reloads keep it.
            if (content == null)
            {
                content = ScreenManager.GenContentManager();
            }
            sprites.LoadTextures();

            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.resize(ScreenManager);

            base.LoadGraphicsContent(loadAllContent);
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                Input input = Owlboy.GameMovements.Input.State;
                // A new PlayerIndex has the enum's default value, PlayerIndex.One, so the Back
                // check below reads the first gamepad.
                PlayerIndex pdx = new PlayerIndex();
                bool skip = false;

                // The gamepad's Back button quits the game outright instead of skipping.
                if (Owlboy.GameMovements.Input.GetGamePadState(pdx).Buttons.Back == ButtonState.Pressed) { ScreenManager.Game.Exit(); }

                // Pressing any of B, X, A or Start skips the rest of the wait.
                if (input.BPressed || input.XPressed || input.APressed || input.StartPressed)
                {
                    skip = true;
                }

                // Counting starts only once the screen has fully transitioned on.
                if (TransitionPosition == 0)
                    countDown++;

                if ((countDown >= secondsWait * 60 && exitOnce) || (skip && exitOnce))
                {
                    exitOnce = false;
                    // LoadingScreen.Load is given two extra flags, and it calls LoadNextScreen
                    // when loading proceeds.
                    LoadingScreen.Load(ScreenManager, LoadNextScreen, false, true);
                }

                sprites.Update(gameTime);
            }

        }


        public override void Draw(GameTime gameTime)
        {
            // Only the camera is rebound here. The screen is then cleared to black and the layer
            // is drawn in a single Begin/End.
            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.GraphicsDevice.Clear(backdropColor);

            
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();

            // While transitioning, the back buffer is darkened by the complement of
            // TransitionAlpha.
            if (TransitionPosition > 0.0f)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Adds the logo screen next, with -1 as the second argument.
        /// </summary>
        void LoadNextScreen(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new DalraTec(), -1);
        }


    }
}
