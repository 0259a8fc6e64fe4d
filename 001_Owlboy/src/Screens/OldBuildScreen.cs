/*
 * Shows an old-build notice centered on black beside an animated, flipped character, and quits the
 * game when Start, Back, Escape or the first gamepad's Back button is pressed. Initialize builds a
 * single sprite layer with a camera locked on the notice. LoadGraphicsContent loads the textures
 * and points the shared sprite batch at that camera. Update checks the quit inputs and animates
 * the sprites while the screen is uncovered and focused, and Draw renders the layer with a
 * transition fade. Its Update never hands off to another screen; quitting is the only way out it
 * offers.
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
    class OldBuildScreen : GameScreen
    {
        ContentManager content;

        Color backdropColor = Color.Black;

        SpriteHandler sprites;
        SpriteList layer1;
        CameraMovement camera;

        int secondsWait = 3;
        int countDown = 0;

        bool exitOnce = true;


        public OldBuildScreen() : base(TextureHandler.CreateAssetCache("intro"))
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.5);
        }

        public override void Initialize()
        {
            base.Initialize();
            sprites = new SpriteHandler(this);

            // The room and an empty tile grid are sized from the game resolution, which gives the
            // camera a one-screen map with no terrain.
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

            // The 640 by 240 notice is loaded immediately and centered on screen by its middle
            // origin.
            TextureSprite mainTextSprite = new TextureSprite(sprites, "TitleScreen\\Disclaimer\\oldBuild", 640, 240);
            mainTextSprite.SpriteRenderer.loadTexture();
            mainTextSprite.setOriginMiddle();

            mainTextSprite.X = width / 2;
            mainTextSprite.Y = height / 2;

            camera.setTarget(mainTextSprite);
            camera.fixTarget();
            camera.setCurrentLayer(layer1);

            // The character uses 96 by 96 frames from its strip texture and is loaded here rather
            // than waiting for LoadTextures.
            TextureSprite geddy = new TextureSprite(sprites, "Characters\\Geddy\\sprFlailLoop_strip8", 96, 96);
            geddy.SpriteRenderer.loadTexture();

            // With a bottom origin, (1160, 710) is where the character's feet rest. At scale 3,
            // the 96-pixel frame reaches about 288 pixels upward from there.
            geddy.setOriginBottom();
            geddy.X = 1160;
            geddy.Y = 710;
            geddy.SetScale(3f);

            geddy.IsFlipped = true;

            // Animation slot 0 is configured, selected and activated before the animator is
            // attached, so the loop plays from the first sprite update.
            const int rightId = 0;
            TextureSpriteAnimator geddyAnimator = new TextureSpriteAnimator(sprites, geddy, 1);
            geddyAnimator.setAnimationDetails(rightId, 8, -1, 0, 0.12f, -1,
                "flail", 0);
            geddyAnimator.setAnimation(0);
            geddyAnimator.active = true;


            geddy.AddAnimator(geddyAnimator);


            layer1.AddSprite(geddy);

            // A bare sprite carries the camera as its animator, so the camera is advanced with the
            // layer.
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

                // Back on the first gamepad quits the game, checked directly on the pad before the
                // mapped input below.
                if (Owlboy.GameMovements.Input.GetGamePadState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) { ScreenManager.Game.Exit(); }

                // Start, the mapped Back input, or the Escape key also quit the game; this screen
                // has no skip to a following screen.
                if (input.StartPressed || input.BackPressed || input.KeyPressed(Keys.Escape))
                {
                    ScreenManager.Game.Exit();
                }

                sprites.Update(gameTime);
            }

        }


        public override void Draw(GameTime gameTime)
        {
            // The screen is cleared first, then the camera and room sizing are rebound on the
            // shared sprite batch every frame, because other screens change them.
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

        void LoadNextScreen(object sender, EventArgs e)
        {

        }
    }
}
