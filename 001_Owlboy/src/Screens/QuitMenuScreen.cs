/*
 * Shows a popup menu with two choices, "Quit" and "Continue" (or "Avslutt" and "Fortsett" when
 * GameInfo.NorwegianLanguage is set), drawn over a darkened background. Initialize builds the
 * sprite handler, a bounded room, a camera fixed on a hidden menu sprite, two speech-bubble items
 * registered with one MenuControl, and a 14x14 arrow crosshair on a second layer.
 * LoadGraphicsContent relies on Initialize having already created the sprites and camera. Update
 * advances the sprites only while this screen has focus and is uncovered, and Draw renders them
 * through this screen's camera.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Content;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.MenuMovements;

namespace Owlboy.Screens
{
    public class QuitMenuScreen : GameScreen
    {
        private MenuControl menuControl;
        private Room currentRoom;
        private Microsoft.Xna.Framework.Content.ContentManager content;
        private SpriteHandler sprites;
        private SpriteList layer1;
        private CameraMovement camera;
        private List<MenuItem> menuItemList;


        public QuitMenuScreen()
        {
            // The transition in takes 0.35 seconds and the transition out takes 0.2 seconds; the
            // screen is also marked as a popup.
            TransitionOnTime = TimeSpan.FromSeconds(0.35);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            IsPopup = true;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created only on the first load and kept for later reloads.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services);
            }
            sprites.LoadTextures();
            // The SpriteBatch is shared with other screens, so this screen's camera is attached to
            // it on every load.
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
            
            this.currentRoom = new Room();
            // The room spans x from -500 to 600 and y from -300 to 300, and the camera is given it
            // as its current room.
            currentRoom.maxX = 600;
            currentRoom.maxY = 300;
            currentRoom.minX = -500;
            currentRoom.minY = -300;

            this.camera = new CameraMovement(sprites);

            // InputHandler.camera is a static field, so this screen replaces whatever camera
            // another screen set there.
            InputHandler.camera = camera;
            camera.currentRoom = currentRoom;

            SpriteList layer1 = new SpriteList(sprites, 1, 1);
            sprites.SetSpriteList("5", layer1);
            this.layer1 = layer1;

            SpriteList layer2 = new SpriteList(sprites, 0, 0);
            sprites.SetSpriteList("z", layer2);
            // This sprite shows nothing itself. It carries the MenuControl and the
            // QuitMenuController, and the camera is fixed on it as its target.
            Sprite menu = new Sprite();
            menu.X = 266;
            menu.Y = 400;
            this.menuControl = new MenuControl(sprites);

            menu.SpriteAnimators.Add(this.menuControl);
            // QuitMenuController receives this screen and the same MenuControl that owns the items
            // added below.
            menu.SpriteAnimators.Add(new QuitMenuController(sprites, this, this.menuControl));

            camera.setCurrentLayer(layer1);
            layer1.AddSprite(menu);

            camera.setTarget(menu);
            camera.fixTarget();
            camera.ySpeed = 0.1f;

            SpeechBubbleSprite t1 = new SpeechBubbleSprite(sprites, "speechBubble", "SpriteFont3");

            if (!GameInfo.NorwegianLanguage)
                t1.displayText = "Quit";
            else
                t1.displayText = "Avslutt";

            t1.textColor = new Color(69, 41, 43);
            SpeechBubbleRenderer spr = (SpeechBubbleRenderer)t1.SpriteRenderer;
            spr.showArrow = false;
            spr.SpeechBubbleTileHeight = 13;
            spr.SpeechBubbleTileWidth = 6;
            spr.CenterText = true;

            t1.X = 175;
            t1.Y = 150;
            layer1.AddSprite(t1);
            this.menuItemList = new List<MenuItem>();

            // Quit is item 1 at x 175 and Continue is item 2 at x 275, so the two bubbles sit 100
            // units apart on the same row.
            MenuItem t1m = new MenuItem(sprites, spr, 1, currentRoom, menuControl, t1.X, t1);

            // Both items use a target and current y of 150, so they start in place with nothing to
            // move.
            t1m.targetY = 150;
            t1m.yPos = t1.Y;
            this.menuItemList.Add(t1m);
            t1.SpriteAnimators.Add(t1m);

            SpeechBubbleSprite t2 = new SpeechBubbleSprite(sprites, "speechBubble", "SpriteFont3");
            if (!GameInfo.NorwegianLanguage)
                t2.displayText = "Continue";
            else
                t2.displayText = "Fortsett";

            t2.textColor = new Color(69, 41, 43);
            SpeechBubbleRenderer spr1 = (SpeechBubbleRenderer)t2.SpriteRenderer;
            spr1.showArrow = false;
            spr1.SpeechBubbleTileHeight = 13;
            spr1.SpeechBubbleTileWidth = 6;
            spr1.CenterText = true;
            t2.X = 275;
            t2.Y = 150;
            layer1.AddSprite(t2);

            MenuItem t2m = new MenuItem(sprites, spr1, 2, currentRoom, menuControl, t2.X, t2);
            t2m.targetY = 150;
            t2m.yPos = t1.Y;
            this.menuItemList.Add(t2m);
            t2.SpriteAnimators.Add(t2m);

            // The items are added to the MenuControl in this order, Quit first and Continue
            // second.
            this.menuControl.MenuItems.Add(t1m);
            this.menuControl.MenuItems.Add(t2m);

            // The camera runs as an animator on a plain sprite in layer1, so it updates in the
            // same pass as the menu sprites. Its y starts at 0.
            Sprite cameraSprite = new Sprite();
            camera.y = 0;
            cameraSprite.Y = 0;
            cameraSprite.SpriteAnimators.Add(camera);
            layer1.AddSprite(cameraSprite);

            TextureSprite ts = new TextureSprite(sprites, "arrow");
            ts.Height = 14;
            TextureSpriteRenderer tsr = (TextureSpriteRenderer)ts.SpriteRenderer;
            // The arrow takes its 14x14 source region from the top-left of the "arrow" texture,
            // and its destination is also 14x14.
            tsr.SetSourceRectX(0);
            tsr.SetSourceRectY(0);
            tsr.Width = 14;
            tsr.Height = 14;
            ts.SetDestinationRectWidth(14);
            ts.SetDestinationRectHeight(14);
            camera.CrossHairSprite = ts;

            TextureSpriteAnimator tsa = new TextureSpriteAnimator(sprites, 4);
            // All four animation slots are given identical details.
            tsa.setAnimationDetails(0, 1, -1, 0, 0);
            tsa.setAnimationDetails(1, 1, -1, 0, 0);
            tsa.setAnimationDetails(2, 1, -1, 0, 0);
            tsa.setAnimationDetails(3, 1, -1, 0, 0);
            ts.SpriteAnimators.Add(tsa);

            layer2.AddSprite(ts);
        
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first so the transition keeps moving even while the sprites are
            // paused.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Only run if we are not covered by another
            // Screen and no other screen has focus

            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                this.sprites.Update(gameTime);                
            }
        }


        public override void CreateRenderTargets(GameTime gameTime)
        {
            // The render-target pass uses its own Begin/End pair with immediate sorting,
            // non-premultiplied blending and point-clamp sampling, the same states that Draw uses.
            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                     SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(this.ScreenManager.SpriteBatch);
            this.ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            // darken down the background when popup in focus
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5 / 6);
                        
            // The camera is set again on every frame because another screen may have replaced it
            // on the shared SpriteBatch.
            ScreenManager.SpriteBatch.Camera = this.camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);
            
            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);


            this.sprites.Draw(this.ScreenManager.SpriteBatch);

            // addSides runs inside the same batch, after the sprites and before End.
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();

        }
    }
}
