/*
 * Runs a popup that lasts a set number of its own updates and then closes. Initialize takes the
 * level's camera and camera sprite and puts the camera sprite on this screen's top layer. It also
 * adds an invisible sprite carrying a StopTimeManager on a hidden layer. This screen's Update
 * advances only its own sprite handler, so those sprites keep moving until the manager's countdown
 * exits the screen. OnClose then returns the camera sprite to its original layer.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;

using Owlboy.ScreenManagement;

namespace Owlboy.Screens
{
    class StopTimeScreen : GameScreen
    {
        private Room currentRoom;
        private ContentManager content;

        private SpriteHandler sprites;
        private Level level;
        private CameraMovement cameraMovement;

        private Sprite sprCamera;
        SpriteList origCamLayer;

        private int stepsTillContinue;

        TextureSprite sprManager;

        public StopTimeScreen(Level level, int stepsTillContinue = 3) : base(level.sprites.LoadHandle)
        {
            this.level = level;
            this.stepsTillContinue = stepsTillContinue;
            // A count below 1 would never be decremented by StopTimeManager, so it is raised to 1
            // and the screen always closes.
            if (this.stepsTillContinue < 1)
                this.stepsTillContinue = 1;

            // No transition either way, so the popup starts and ends without a fade.
            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0);

            IsPopup = true;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (content == null)
            {
                content = ScreenManager.GenContentManager();
            }

            // sprites is created in Initialize, so Initialize has to run first.
            sprites.LoadTextures();

            ScreenManager.SpriteBatch.Camera = cameraMovement;

            StealsFocus = true;
            base.LoadGraphicsContent(loadAllContent);
        }

        public override void ResizeAndReload(GraphicsDevice device)
        {
            sprites.ResizeAndReload(device);

            base.ResizeAndReload(device);
        }

        public override void Initialize()
        {
            base.Initialize();

            sprites = new SpriteHandler(this);

            // The camera gets a fresh room covering the whole map size, floored to whole numbers.
            currentRoom = new Room();
            currentRoom.maxX = Utility.Floor(GameInfo.mapSize.X);
            currentRoom.maxY = Utility.Floor(GameInfo.mapSize.Y);

            cameraMovement = level.cam;
            Input.camera = cameraMovement;

            cameraMovement.currentRoom = currentRoom;


            // The base list, a top layer for the camera sprite, and a hidden list for the manager
            // sprite.
            SpriteList spriteList = new SpriteList(sprites, 0, 0);
            SpriteList topLayer = new SpriteList(sprites, 1, 1);
            SpriteList hidden = new SpriteList(sprites, 0, 0);

            sprites.SetSpriteList("0", spriteList);
            sprites.SetSpriteList("5", topLayer);
            sprites.SetSpriteList("z", hidden);


            sprites.Camera = cameraMovement;

            //Create manager to hold UpdateAfterCamera for stoptime
            sprManager = TextureSprite.CreateSprite(level, "sprite", 32, 32, 0, 0, hidden);
            // Alpha 0 keeps the manager sprite invisible; it is there only to run the
            // StopTimeManager with the other sprites.
            sprManager.Alpha = 0f;

            //Move the camera sprite just here so we can update it multiple times <3
            sprCamera = level.CameraSprite;
            // Read before AddSprite moves the sprite, so OnClose restores the level's layer.
            origCamLayer = sprCamera.Layer;
            topLayer.AddSprite(sprCamera);

            // The countdown advances once per sprite update; with the default of 3, the third
            // focused update exits the screen.
            sprManager.AddAnimator(new StopTimeManager(level, sprManager, stepsTillContinue, this));

            OnClose += () =>
            {
                sprCamera.Layer = origCamLayer;
            };
            
        }


        /// <summary>
        /// allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The countdown advances only while this screen is uncovered and has focus.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                sprites.Update(gameTime);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        public override void CreateRenderTargets(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin(
                    ScaledSpriteBatch.SpriteSortMode,
                    BlendState.NonPremultiplied,
                    SamplerState.PointClamp,
                    DepthStencilState.Default,
                    RasterizerState.CullNone);

            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(ScreenManager.SpriteBatch);

            ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            // The camera is set on the shared SpriteBatch on every draw, not only at load.
            ScreenManager.SpriteBatch.Camera = cameraMovement;
            ScreenManager.SpriteBatch.fixRoomSize(false);

            ScreenManager.SpriteBatch.Begin(
                ScaledSpriteBatch.SpriteSortMode,
                BlendState.NonPremultiplied,
                SamplerState.PointClamp,
                DepthStencilState.Default,
                RasterizerState.CullNone);

            sprites.Draw(ScreenManager.SpriteBatch);

            ScreenManager.SpriteBatch.addSides();

            ScreenManager.SpriteBatch.End();
        }

    }

}
