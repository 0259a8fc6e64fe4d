/*
 * Builds a popup menu screen with its own sprite handler, a 533 by 300 room and a camera. It uses
 * two sprite lists: a room layer holding the menu controller, the pause menu controller and the
 * sprite that carries the camera, and an overlay holding the cross hair. Initialize must run
 * before LoadGraphicsContent, which loads textures for the sprites made there. Update ticks the
 * sprites only while this screen is on top and focused, and Draw darkens whatever lies beneath
 * before drawing them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;

namespace Owlboy.Screens
{
    // Meant to be a substitute for the pause menu.
    class OptionScreen : GameScreen
    {
        private MenuControl menuControl;
        private Room currentRoom;
        private ContentManager content;

        SpriteHandler sprites;
        SpriteList layer1;

        CameraMovement camera;

        public OptionScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.35);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            // As a popup it is drawn over the screen beneath, which Draw darkens.
            IsPopup = true;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is made only once, so reloading graphics reuses it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services);
            }

            sprites.LoadTextures();

            // The sprite batch belongs to the ScreenManager, so it is given this screen's camera
            // here and again in every Draw.
            ScreenManager.SpriteBatch.Camera = camera;

            base.LoadGraphicsContent(loadAllContent);
        }

        public override void ResizeAndReload(GraphicsDevice device)
        {
            sprites.ResizeAndReload(device);
            base.ResizeAndReload(device);
        }

        public override void Initialize()
        {
            sprites = new SpriteHandler(this);
            currentRoom = new Room();
            currentRoom.maxX = 533;
            currentRoom.maxY = 300;

            camera = new CameraMovement(sprites);
            // The tile map is sized as rows then columns: the room size divided by the tile size.
            Tile[,] map = new Tile[currentRoom.maxY / Tile.tileHeight, currentRoom.maxX / Tile.tileWidth];
            camera.setMap(map);
            // The input handler is pointed at this screen's camera through a static field.
            InputHandler.camera = camera;

            camera.currentRoom = currentRoom;

            // background
            // room rendering/movement
            SpriteList back1 = new SpriteList(sprites, 1f, 1f);
            sprites.SetSpriteList("5", back1);

            layer1 = back1;

            // overlay stuff
            SpriteList middle = new SpriteList(sprites, 0f, 0f);
            sprites.SetSpriteList("z", middle);


            // Placed at 266, 150, the centre of the 533 by 300 room, and fixed as the camera's
            // target.
            Sprite controller = new Sprite();
            controller.X = 266;
            controller.Y = 150;

            menuControl = new MenuControl(sprites);
            controller.SpriteAnimators.Add(menuControl);
            camera.setCurrentLayer(layer1);
            layer1.AddSprite(controller);
            camera.setTarget(controller);
            camera.fixTarget();
            camera.ySpeed = .1f;

            addMenuItems(menuControl);

            Sprite pauseControl = new Sprite();
            camera.y = 0;
            pauseControl.Y = 0;
            // The camera is itself an animator, so a sprite on the room layer carries it and it
            // updates with that layer.
            pauseControl.SpriteAnimators.Add(camera);
            layer1.AddSprite(pauseControl);

            // The cross hair
            TextureSprite crossHairSprite = new TextureSprite(sprites, "arrow");
            // The cross hair shows a 14 by 14 cell from the top-left of the "arrow" texture, has
            // four single-frame animations, and goes on the overlay list.
            crossHairSprite.Height = 14;
            TextureSpriteRenderer tr = crossHairSprite.SpriteRenderer as TextureSpriteRenderer;
            tr.SetSourceRectX(0);
            tr.SetSourceRectY(0);
            tr.Width = 14;
            tr.Height = 14;
            crossHairSprite.SetDestinationRectWidth(14);
            crossHairSprite.SetDestinationRectHeight(14);
            camera.CrossHairSprite = crossHairSprite;

            TextureSpriteAnimator crossHairAnimator = new TextureSpriteAnimator(sprites, 4);
            crossHairAnimator.setAnimationDetails(0, 1, -1, 0, 0f);
            crossHairAnimator.setAnimationDetails(1, 1, -1, 0, 0f);
            crossHairAnimator.setAnimationDetails(2, 1, -1, 0, 0f);
            crossHairAnimator.setAnimationDetails(3, 1, -1, 0, 0f);
            crossHairSprite.SpriteAnimators.Add(crossHairAnimator);

            middle.AddSprite(crossHairSprite);
        }

        private void addMenuItems(MenuControl menuControl)
        {
            Sprite pauseController = new Sprite();
            PauseMenuController pmc = new PauseMenuController(sprites, this, layer1);
            pauseController.SpriteAnimators.Add(pmc);
            layer1.AddSprite(pauseController);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Sprites stay frozen while another screen covers this one or has focus.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                sprites.Update(gameTime);
            }
        }

        public override void CreateRenderTargets(GameTime gameTime)
        {
            // The base pass and the sprite handler's render targets share this one Begin/End pair.
            ScreenManager.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            // The multiply runs before the divide, so a full alpha of 255 darkens by 1275/6, about
            // 212, roughly five sixths of full black.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5/ 6);

            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);
            ScreenManager.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();
        }
    }
}
