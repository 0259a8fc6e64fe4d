/*
 * A popup screen that stages a charged attack over the level. It builds its own sprite handler
 * with three layers and adds the level's camera sprite and the given enemies to the middle layer,
 * noting their previous layers. An invisible sprite carries an animator that closes the screen.
 * While shown, the screen dims what lies beneath, updates its sprites only while it has focus and
 * draws them through the level's camera. On close, each moved sprite gets its original layer back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;


namespace Owlboy.Screens
{
    class TwigChargedAttackScreen : GameScreen
    {
        private readonly List<TextureSprite> enemyList;

        #region Fields
        private Room currentRoom;
        private ContentManager content;
        private SpriteHandler sprites;
        private CameraMovement cameraMovement;
        private Sprite sprCamera;
        private TextureSprite sprManager;
        private TextureSprite twig;
        private SpriteList origCamLayer;
        #endregion



        public TwigChargedAttackScreen(Level level, List<TextureSprite> enemyList, TextureSprite twig)
            : base(level.sprites.LoadHandle)
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(0.35);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.2);
            this.IsPopup = true;
            this.enemyList = enemyList;
        }


        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The sprites and cameraMovement fields are set in Initialize, so Initialize must run
            // before this method.
            if (content == null)
                content = ScreenManager.GenContentManager();

            sprites.LoadTextures();
            ScreenManager.SpriteBatch.Camera = cameraMovement;
            this.StealsFocus = true;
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

            // A room covering the whole map size, rounded down, is handed to the camera.
            currentRoom = new Room();
            currentRoom.maxX = GameInfo.mapSize.X.Floor();
            currentRoom.maxY = GameInfo.mapSize.Y.Floor();

            Level level = sprites.level;

            cameraMovement = level.cam;
            Input.camera = cameraMovement;
            cameraMovement.currentRoom = currentRoom;

            SpriteList layer0 = new SpriteList(sprites, 0, 0);
            SpriteList layer1 = new SpriteList(sprites, 1, 1);
            SpriteList layer2 = new SpriteList(sprites, 0, 0);

            // Layers are registered under the keys "0", "1" and "2"; the camera sprite and enemies
            // go in "1" and the manager sprite in "2".
            sprites.SetSpriteList("0", layer0);
            sprites.SetSpriteList("1", layer1);
            sprites.SetSpriteList("2", layer2);
            sprites.Camera = cameraMovement;

            sprManager = TextureSprite.CreateSprite(level, "sprite", 32, 32, 0, 0, layer2);
            sprManager.Alpha = 0f;
            sprCamera = level.CameraSprite;
            // Saved before the camera sprite is added to layer1, so the close handler can return
            // it to its layer.
            origCamLayer = sprCamera.Layer;


            layer1.AddSprite(sprCamera);

            // Each enemy's layer is noted before it joins layer1, and the close handler uses this
            // dictionary to restore them.
            var origEnemyLayers = new Dictionary<TextureSprite, SpriteList>();
            foreach (var spr in enemyList)
            {
                origEnemyLayers[spr] = spr.Layer;
                layer1.AddSprite(spr);
            }

            sprManager.AddAnimator(new TwigChargedAttackManager(level, sprManager, this, enemyList));
            // Runs when the screen closes and undoes the layer moves made above.
            OnClose += () =>
            {
                sprCamera.Layer = origCamLayer;
                foreach (var pair in origEnemyLayers)
                    pair.Key.Layer = pair.Value;
            };
        }

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Sprites, and with them the manager animator, advance only while this screen is
            // neither covered nor unfocused.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                sprites.Update(gameTime);
            }
        }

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
            // Dims whatever is behind to five sixths of the transition alpha before the attack
            // layers are drawn.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5 / 6);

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

        #endregion
    }

    /// <summary>
    /// Animator on the hidden manager sprite; on each update while active, it runs the base update
    /// and then asks the screen to exit.
    /// </summary>
    public class TwigChargedAttackManager : SpriteAnimator
    {
        private GameScreen screen;
        private List<TextureSprite> enemyList;

        public TwigChargedAttackManager(Level level, TextureSprite self, GameScreen screen, List<TextureSprite> enemyList)
            : base(level, self)
        {
            this.screen = screen;
            this.enemyList = enemyList;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                base.Update(parent);
                
                screen.ExitScreen();
            }
        }
    }
}
