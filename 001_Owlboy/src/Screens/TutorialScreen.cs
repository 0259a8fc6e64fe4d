/*
 * Shows a tutorial popup over a dimmed back buffer. Initialize builds a camera over a single room
 * with maxX 640 and maxY 360. It also builds a main layer holding an invisible anchor sprite
 * driven by TutorialButtonManager, and a front layer holding the arrow crosshair.
 * LoadGraphicsContent, ResizeAndReload, Update and Draw all use the SpriteHandler and camera made
 * there, so Initialize must run before any of them, because sprites is null until then.
 */
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy;
namespace Owlboy.Screens {
    public class TutorialScreen : GameScreen {
        Room currentRoom;
        ContentManager content;
        SpriteHandler sprites;
        SpriteList layer1;
        CameraMovement camera;
        Level level;

        /// <summary>
        /// Only the level's load handle is used here; everything else is built in Initialize.
        /// </summary>
        public TutorialScreen(Level level) : base(level.sprites.LoadHandle) {
            this.level = level;
            TransitionOnTime = TimeSpan.FromSeconds(0.35);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            IsPopup = true;
        }

        public override void LoadGraphicsContent(bool loadAllContent) {
            // The content manager is created on the first load and reused afterwards.
            if(content == null) {
                content = ScreenManager.GenContentManager();
            }

            sprites.LoadTextures();

            ScreenManager.SpriteBatch.Camera = camera;
            base.LoadGraphicsContent(loadAllContent);
        }

        public override void ResizeAndReload(GraphicsDevice device) {
            sprites.ResizeAndReload(device);
            base.ResizeAndReload(device);
        }

        public override void Initialize() {
            base.Initialize();
            sprites = new SpriteHandler(this);
            currentRoom = new Room { maxX = 640, maxY = 360 };
            camera = new CameraMovement(sprites);
            // The tile map is sized from the room: rows from maxY and columns from maxX. With
            // 16-pixel tiles that is 22 rows (360/16 truncated) by 40 columns.
            var map = new Tile[(currentRoom.maxY / Tile.tileHeight), (currentRoom.maxX / Tile.tileWidth)];
            camera.setMap(map);
            Input.camera = camera;
            camera.currentRoom = currentRoom;
            var layerMain = new SpriteList(sprites, 1f, 1f);

            // The main layer, with coefficients 1,1, goes under key "5"; the front layer, with
            // 0,0, goes under key "z".
            sprites.SetSpriteList("5", layerMain);
            layerMain.ZoomWithoutPerspective = false;
            layer1 = layerMain;
            var layerFront = new SpriteList(sprites, 0f, 0f);
            sprites.SetSpriteList("z", layerFront);
            layerFront.ZoomWithoutPerspective = true;

            // An invisible anchor sprite at (320, 150) carries the TutorialButtonManager and
            // becomes the camera's fixed target.
            var sprite = TextureSprite.CreateSprite(level, "sprite", 320, 150, layer1, true);
            sprite.Visible = false;
            sprite.AddAnimator(new TutorialButtonManager(level, sprites, sprite, layer1, this));
            camera.setCurrentLayer(layer1);
            camera.setTarget(sprite);
            camera.fixTarget();
            camera.ySpeed = 0.1f;
            // As in MenuScreen, the camera runs as an animator of a plain sprite in the main
            // layer.
            Sprite cameraSprite = new Sprite();
            cameraSprite.AddAnimator(camera);
            layer1.AddSprite(cameraSprite);
            sprites.Camera = camera;
            // Arrow crosshair on the front layer, with four identically set up animations.
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "arrow", 14, 14, 0, 0, layerFront, true);
            camera.CrossHairSprite = textureSprite;
            TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(sprites, 4);
            textureSpriteAnimator.setAnimationDetails(0, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSpriteAnimator.setAnimationDetails(1, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSpriteAnimator.setAnimationDetails(2, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSpriteAnimator.setAnimationDetails(3, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSprite.AddAnimator(textureSpriteAnimator);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Sprites advance only while this screen has focus and is uncovered.
            if(!coveredByOtherScreen && !otherScreenHasFocus) {
                sprites.Update(gameTime);
            }
        }
        public override void CreateRenderTargets(GameTime gameTime) {
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime) {
            // Always dims the back buffer by five sixths of TransitionAlpha, without clearing,
            // then draws with this screen's camera.
            ScreenManager.FadeBackBufferToBlack((TransitionAlpha * 5) / 6);
            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);

            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();
        }
    }
}
