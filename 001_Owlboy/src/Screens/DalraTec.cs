/*
 * Shows a centered logo on black, plays a logo sound shortly after it appears, and after a few
 * seconds hands off through a loading screen to the first menu. Initialize builds a one-layer
 * sprite scene whose camera is locked on the logo. LoadGraphicsContent loads the textures and
 * points the shared sprite batch at that camera. Update runs the sound timer, countdown and sprite
 * animation only while this screen is uncovered and focused, and Draw renders the layer with a
 * transition fade. LoadNextScreen is the callback given to LoadingScreen.Load and chooses which
 * menu to add.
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
    class DalraTec : GameScreen
    {
        ContentManager content;

        Color backdropColor = Color.Black;

        SpriteHandler sprites;
        SpriteList layer1;
        CameraMovement camera;

        /// <summary>
        /// Used as secondsWait * 60 against countDown, which grows by one per qualifying update, so
        /// the value 3 waits 180 updates.
        /// </summary>
        int secondsWait = 3;
        int countDown = 0;

        /// <summary>
        /// Drops by one per focused update; when it reaches zero the logo sound plays, and because
        /// it then stays at zero the sound is not played again. With 30, the sound plays on the
        /// 30th focused update.
        /// </summary>
        int soundCooldown = 30;

        /// <summary>
        /// Cleared on the first hand-off so LoadingScreen.Load is called once, even though the
        /// timeout condition stays true on every later update.
        /// </summary>
        bool exitOnce = true;


        /// <summary>
        /// Fades in over one second and out over one and a half. It asks for the asset cache named
        /// "intro", the same name the other intro screens in this folder pass.
        /// </summary>
        public DalraTec() : base(TextureHandler.CreateAssetCache("intro"))
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.5);
        }

        public override void Initialize()
        {
            base.Initialize();
            sprites = new SpriteHandler(this);

            // The room is sized to the game resolution, so the camera's room covers exactly one
            // screen of space.
            Room room = new Room();
            int width = (int)GameInfo.GameResolution.X;
            int height = (int)GameInfo.GameResolution.Y;
            room.maxX = width;
            room.maxY = height;

            camera = new CameraMovement(sprites);
            // An empty tile grid with rows from the height and columns from the width. For
            // example, 1280 by 720 with square 16-pixel tiles gives 45 rows by 80 columns. It
            // holds only default entries, so the camera gets a map with no terrain in it.
            Tile[,] extraTiles = new Tile[height / Tile.tileWidth, width / Tile.tileHeight];
            camera.setMap(extraTiles);
            camera.LayerScale = .5f;
            // Input.camera is static and shared across screens, so this assignment makes input
            // resolve against this screen's camera.
            Input.camera = camera;
            camera.currentRoom = room;

            layer1 = new SpriteList(sprites, 1, 1);

            sprites.SetSpriteList("layer1", layer1);

            sprites.Camera = camera;

            // Five strip textures are combined into one 335 by 320 sprite, and its texture is
            // loaded here instead of waiting for LoadTextures.
            TextureSprite mainTextSprite = new TextureSprite(sprites, new string[]{"sprLogoPart1_335x320_strip3", "sprLogoPart2_335x320_strip3", "sprLogoPart3_335x320_strip3", "sprLogoPart4_335x320_strip6", "sprLogoPart5_335x320_strip5" },335,320);
            mainTextSprite.SpriteRenderer.loadTexture();
            mainTextSprite.setOriginMiddle();

            // Because the middle origin is set first, these coordinates put the logo's center at
            // the center of the screen.
            mainTextSprite.X = width / 2;
            mainTextSprite.Y = height / 2;

            // The camera is aimed at the logo and fixed on it, so the view stays on the logo.
            camera.setTarget(mainTextSprite);
            camera.fixTarget();
            camera.setCurrentLayer(layer1);


            // The logo movement is attached as an animator, so it runs as part of the sprite
            // updates in Update.
            DPadLogoMovement dpadMove = new DPadLogoMovement(sprites, mainTextSprite);
            mainTextSprite.AddAnimator(dpadMove);

            // A bare sprite carries the camera as its animator, so the camera is advanced along
            // with the layer during sprites.Update.
            Sprite cameraSprite = new Sprite();
            cameraSprite.AddAnimator(camera);
            layer1.Add(cameraSprite);



            layer1.AddSprite(mainTextSprite);

        }


        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created only once, so reloading graphics keeps the same
            // manager.
            if (content == null)
            {
                content = ScreenManager.GenContentManager();
            }
            sprites.LoadTextures();

            // The shared sprite batch is bound to this screen's camera and resized before the base
            // load runs, because other screens set it too.
            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.resize(ScreenManager);

            base.LoadGraphicsContent(loadAllContent);
        }
        


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Sound, countdown and animation pause while another screen covers this one or has
            // focus.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                Input input = Owlboy.GameMovements.Input.State;
                
                bool skip = false;

                if(soundCooldown > 0)
                {
                    soundCooldown--;
                    if (soundCooldown == 0)
                    {
                        AudioManager.PlaySound("DpadLogoSound", "sndDPadLogo");
                    }
                }

                // The countdown only advances once the fade-in has finished, so the wait starts
                // after the logo is fully shown.
                if (TransitionPosition == 0)
                    countDown++;
                

                // LoadingScreen.Load later calls LoadNextScreen to add the next screen.
                if ((countDown >= secondsWait * 60 && exitOnce) || (skip && exitOnce))
                {
                    exitOnce = false;
                    LoadingScreen.Load(ScreenManager, LoadNextScreen);
                }

                sprites.Update(gameTime);
            }

        }


        public override void Draw(GameTime gameTime)
        {
            // The camera and room sizing are set again on every frame because the sprite batch is
            // shared with other screens.
            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);
            ScreenManager.SpriteBatch.resize(ScreenManager);
            ScreenManager.GraphicsDevice.Clear(backdropColor);

            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();

            // While fading in or out, the back buffer is darkened by the complement of
            // TransitionAlpha.
            if (TransitionPosition > 0.0f)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// The language prompt comes first until it has been cleared. After that, non-beta builds
        /// go to the title screen and beta builds go to the beta disclaimer. Each menu is added
        /// with -1 as the second argument.
        /// </summary>
        void LoadNextScreen(object sender, EventArgs e)
        {
            if (!GameInfo.Options.FirstLanguagePromptCleared)
            {
                GameInfo.ScreenManager.AddScreen(new MenuScreen("Menus/languagePrompt", LoadHandle), -1);
            }
            else if (!GameInfo.IsBeta)
            {
                GameInfo.ScreenManager.AddScreen(new MenuScreen("Menus/titleScreen", LoadHandle), -1);
            }
            else
            {
                GameInfo.ScreenManager.AddScreen(new MenuScreen("Menus/betaDisclaimer", LoadHandle), -1);
            }
        }


    }
}
