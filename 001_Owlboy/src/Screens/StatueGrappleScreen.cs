/*
 * Runs a popup scene that stages two statues from the level, then draws them with the hero, both
 * blades and the camera sprite on its own sprite handler, using the level's camera. The
 * constructor moves the statues into place and switches off their gravity. Initialize then builds
 * the layers and the crosshair, and LoadGraphicsContent loads textures and sets the camera. Update
 * advances the sprites only while the screen is uncovered and has focus. When the screen closes,
 * the camera sprite is put back on its original layer.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.Screens
{
    public class StatueGrappleScreen : GameScreen
    {
        Room currentRoom;
        ContentManager content;
        SpriteHandler sprites;
        Level level;
        SpriteList layer1;
        CameraMovement cameraMovement;
        TextureSprite hero;
        readonly TextureSprite heroStatue;
        readonly TextureSprite enemyStatue;
        readonly TextureSprite heroBlade;
        readonly TextureSprite enemyBlade;
        Sprite sprCamera;
        SpriteList origCamLayer;

        public StatueGrappleScreen(Level level, TextureSprite heroStatue, TextureSprite heroBlade, TextureSprite enemyStatue, TextureSprite enemyBlade) : base(level.sprites.LoadHandle)
        {
            this.level = level;
            this.heroStatue = heroStatue;
            this.enemyStatue = enemyStatue;
            this.heroBlade = heroBlade;
            this.enemyBlade = enemyBlade;

            // Midpoint of the two statues' X values; for example, X values of 300 and 100 give
            // 200.
            int center = (heroStatue.X + enemyStatue.X) / 2;

            // "left" is the statue with the greater X. When both X values are equal, left and
            // right are both the enemy statue.
            TextureSprite left = heroStatue.X > enemyStatue.X ? heroStatue : enemyStatue;
            TextureSprite right = heroStatue.X < enemyStatue.X ? heroStatue : enemyStatue;
            Gravity leftGravity = left.GetAnimator<Gravity>();
            Gravity rightGravity = right.GetAnimator<Gravity>();
            while (level.col.CheckBottom(left, leftGravity, null)) left.Y -= 1;
            while (level.col.CheckBottom(right, rightGravity, null)) right.Y -= 1;

            while (left.X < center + 50 && !level.col.CheckRight(left, leftGravity, null)) left.X += 1;
            while (right.X > left.X - 100 && !level.col.CheckLeft(right, rightGravity, null)) right.X -= 1;

            // Gravity is switched off after placement so the statues stay where they were moved.
            leftGravity.active = false;
            rightGravity.active = false;

            base.IsPopup = true;
        }

        /// <summary>
        /// Uses the sprites and cameraMovement fields, which Initialize sets, so Initialize must
        /// have run first. The content manager is only created when none exists yet.
        /// </summary>
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            base.LoadGraphicsContent(loadAllContent);
            if (content == null)
                content = ScreenManager.GenContentManager();

            sprites.LoadTextures();
            //render the screen's elements to the screen manager's spritebatch
            ScreenManager.SpriteBatch.Camera = cameraMovement;

            this.StealsFocus = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            //the room of all sprites
            sprites = new SpriteHandler(this);
            currentRoom = new Room();
            // Room bounds are the map size rounded down to whole units.
            currentRoom.maxX = Utility.Floor(GameInfo.mapSize.X);
            currentRoom.maxY = Utility.Floor(GameInfo.mapSize.Y);

            // The level's own camera is reused and made the input camera, so both screens share
            // its position.
            cameraMovement = level.cam;
            Input.camera = cameraMovement;
            cameraMovement.currentRoom = currentRoom;

            SpriteList background = new SpriteList(sprites, 0f, 0f);
            // The layers are registered under the keys "0", "5" and "z".
            sprites.SetSpriteList("0", background);

            SpriteList layer1 = new SpriteList(sprites, 1.0f, 1.0f);
            sprites.SetSpriteList("5", layer1);
            this.layer1 = layer1;

            SpriteList foreground = new SpriteList(sprites, 0f, 0f);
            sprites.SetSpriteList("z", foreground);

            hero = level.hero;
            level.heroMove.PlayIdleAnimation();
            hero.UpdateOffscreen = true;
            cameraMovement.setCurrentLayer(this.layer1);

            this.layer1.AddSprite(hero);
            this.layer1.AddSprite(heroBlade);
            this.layer1.AddSprite(enemyBlade);
            this.layer1.AddSprite(heroStatue);
            this.layer1.AddSprite(enemyStatue);

            // The camera sprite's current layer is saved before AddSprite, so it can be restored
            // when the screen closes.
            origCamLayer = level.CameraSprite.Layer;
            sprCamera = level.CameraSprite;
            this.layer1.AddSprite(sprCamera);

            // The crosshair uses a 14 by 14 region at the texture's top-left, with matching
            // destination size.
            var cameraCrosshair = new TextureSprite(sprites, "arrow")
            {
                Height = 14
            };
            TextureSpriteRenderer cameraCrosshairRenderer = cameraCrosshair.SpriteRenderer as TextureSpriteRenderer;
            cameraCrosshairRenderer.SetSourceRectX(0);
            cameraCrosshairRenderer.SetSourceRectY(0);
            cameraCrosshairRenderer.Width = 14;
            cameraCrosshairRenderer.Height = 14;
            cameraCrosshair.SetDestinationRectWidth(14);
            cameraCrosshair.SetDestinationRectHeight(14);
            cameraMovement.CrossHairSprite = cameraCrosshair;

            // All four animation slots, 0 to 3, get identical one-frame settings.
            TextureSpriteAnimator cameraCrosshairAnimator = new TextureSpriteAnimator(sprites, 4);
            cameraCrosshairAnimator.setAnimationDetails(0, 1, -1, 0, 0f, -1, "", 0, null);
            cameraCrosshairAnimator.setAnimationDetails(1, 1, -1, 0, 0f, -1, "", 0, null);
            cameraCrosshairAnimator.setAnimationDetails(2, 1, -1, 0, 0f, -1, "", 0, null);
            cameraCrosshairAnimator.setAnimationDetails(3, 1, -1, 0, 0f, -1, "", 0, null);
            cameraCrosshair.AddAnimator(cameraCrosshairAnimator);

            this.OnClose += () => sprCamera.Layer = origCamLayer;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // While another screen covers this one or has focus, nothing moves.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                sprites.Update(gameTime);
                level.cam.x = cameraMovement.x;
                level.cam.y = cameraMovement.y;
                level.CameraSprite.X = sprCamera.X;
                level.CameraSprite.Y = sprCamera.Y;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Camera = cameraMovement;
            ScreenManager.SpriteBatch.fixRoomSize(false);
            // Non-premultiplied alpha blending and point-clamp sampling are used. addSides runs
            // after the sprites and before End, so it draws on top of them.
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();
        }
    }
}
