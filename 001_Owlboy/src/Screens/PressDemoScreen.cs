/*
 * Shows a press-demo notice centered on black beside an animated, flipped character. On a button
 * press it hands off through a loading screen to the demo disclaimer screen, which leads on to the
 * logo screen. Initialize builds a single sprite layer with a camera locked on the notice.
 * LoadGraphicsContent loads the textures and binds the shared sprite batch to that camera. Update
 * handles quitting, skipping and the hand-off while the screen is uncovered and focused, and Draw
 * renders the layer with a transition fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.Screens
{
    class PressDemoScreen: GameScreen
    {
        LoadHandle introCacheHandle;

        ContentManager content;

        Color backdropColor = Color.Black;

        SpriteHandler sprites;
        SpriteList layer1;
        CameraMovement camera;

        int secondsWait = 3;
        int countDown = 0;

        /// <summary>
        /// Cleared on the first hand-off so LoadingScreen.Load is called only once.
        /// </summary>
        bool exitOnce = true;


        /// <summary>
        /// Fades in over one second and out over one and a half, using the asset cache named
        /// "intro" like the other intro screens here.
        /// </summary>
        public PressDemoScreen() : base(TextureHandler.CreateAssetCache("intro"))
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.5);
        }

        public override void Initialize()
        {
            base.Initialize();
            sprites = new SpriteHandler(this);

            // The room and an empty tile grid are sized from the game resolution, which gives the
            // camera a one-screen map.
            Room room = new Room();
            int width = (int)GameInfo.GameResolution.X;
            int height = (int)GameInfo.GameResolution.Y;
            room.maxX = width;
            room.maxY = height;

            camera = new CameraMovement(sprites);
            Tile[,] extraTiles = new Tile[height / Tile.tileWidth, width / Tile.tileHeight];
            camera.setMap(extraTiles);
            camera.LayerScale = .5f;
            // Input.camera is static and shared, so input now resolves against this screen's
            // camera.
            Input.camera = camera;
            camera.currentRoom = room;

            layer1 = new SpriteList(sprites, 1, 1);

            sprites.SetSpriteList("layer1", layer1);

            sprites.Camera = camera;

            // The 760 by 240 notice is loaded immediately and centered on screen by its middle
            // origin.
            TextureSprite mainTextSprite = new TextureSprite(sprites, "TitleScreen\\Disclaimer\\pressdemo", 760, 240);
            mainTextSprite.SpriteRenderer.loadTexture();
            mainTextSprite.setOriginMiddle();

            mainTextSprite.X = width / 2;
            mainTextSprite.Y = height / 2;

            // The camera is aimed at the notice and fixed on it, so the view stays centered.
            camera.setTarget(mainTextSprite);
            camera.fixTarget();
            camera.setCurrentLayer(layer1);

            // The character uses 96 by 96 frames from its strip texture and is loaded here rather
            // than waiting for LoadTextures.
            TextureSprite geddy = new TextureSprite(sprites, "Characters\\Geddy\\sprFlailLoop_strip8", 96, 96);
            geddy.SpriteRenderer.loadTexture();

            // With a bottom origin, (1160, 710) is where the character's feet rest. At scale 3,
            // the 96-pixel frame reaches about 288 pixels upward.
            geddy.setOriginBottom();
            geddy.X = 1160;
            geddy.Y = 710;
            geddy.SetScale(3f);

            geddy.IsFlipped = true;

            // Animation slot 0 is configured, selected and activated before the animator is
            // attached, so the loop runs from the first sprite update.
            const int rightId = 0;
            TextureSpriteAnimator geddyAnimator = new TextureSpriteAnimator(sprites, geddy, 1);
            geddyAnimator.setAnimationDetails(rightId, 8, -1, 0, 0.12f, -1,
                "flail", 0);
            geddyAnimator.setAnimation(0);
            geddyAnimator.active = true;

            geddy.AddAnimator(geddyAnimator);


            layer1.AddSprite(geddy);

            // A bare sprite carries the camera as its animator, so the camera is advanced with the
            // layer during sprites.Update.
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

            // The shared sprite batch is bound to this screen's camera and resized before the base
            // load runs.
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
                // check reads the first gamepad.
                PlayerIndex pdx = new PlayerIndex();
                bool skip = false;

                // The gamepad's Back button quits the game instead of moving on.
                if (Owlboy.GameMovements.Input.GetGamePadState(pdx).Buttons.Back == ButtonState.Pressed) { ScreenManager.Game.Exit(); }

                // Pressing any of B, X, A or Start requests the hand-off.
                if (input.BPressed || input.XPressed || input.APressed || input.StartPressed)
                {
                    skip = true;
                }

                // exitOnce limits the hand-off to one call even if the button stays down across
                // updates. LoadingScreen.Load later calls LoadNextScreen.
                if ((countDown >= secondsWait * 60 && exitOnce) || (skip && exitOnce))
                {
                    exitOnce = false;
                    LoadingScreen.Load(ScreenManager, LoadNextScreen,false, true);
                }

                sprites.Update(gameTime);
            }

        }


        public override void Draw(GameTime gameTime)
        {
            // The screen is cleared first, then the camera and room sizing are rebound on the
            // shared sprite batch every frame.
            ScreenManager.GraphicsDevice.Clear(backdropColor);
            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);
            ScreenManager.SpriteBatch.resize(ScreenManager);

            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();

            // While transitioning, the back buffer is darkened by the complement of
            // TransitionAlpha.
            if (TransitionPosition > 0.0f)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Adds the demo disclaimer screen, with -1 as the second argument; its own hand-off then
        /// adds the logo screen.
        /// </summary>
        void LoadNextScreen(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new DemoDisclaimerScreen(), -1);
        }
    }
}
