/*
 * Shows the hero eating the item he carries, as a popup screen drawn over the level. Initialize
 * builds its own sprite layers on the level's camera and creates a copy of the hero with eating
 * frames and a copy of the carried item. It hands both to a ConsumeItemManager attached to the
 * hero copy. Each frame the manager runs through this screen's sprites: it moves the item along a
 * fixed throw path, switches to chewing, and after a short delay shows the real hero again, heals
 * the player and exits the screen. While the screen is open, the level's camera sprite sits in
 * this screen's layer, and it goes back to its old layer on close.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.Screens
{
    class ConsumeItemScreen : GameScreen
    {
        private Level level;
        private Room currentRoom;
        private Sprite sprCamera;
        private TextureSprite hero;
        private SpriteHandler sprites = null;
        private SpriteList originalCameraLayer;
        private ContentManager content;
        private CameraMovement cameraMovement;
        private TextureSpriteAnimator heroAnims;

        public ConsumeItemScreen(Level level) : base(level.sprites.LoadHandle)
        {
            this.level = level;
            IsPopup = true;
            // Both transition times are zero, so the screen appears and leaves without fading.
            TransitionOnTime = TimeSpan.FromSeconds(0.0 / 60.0F);
            TransitionOffTime = TimeSpan.FromSeconds(0.0 / 60.0F);
        }

        public override void Initialize()
        {
            base.Initialize();
            sprites = new SpriteHandler(this);
            currentRoom = new Room();
            // The room spans the whole map and becomes the camera's room while this screen is
            // open.
            currentRoom.maxX = GameInfo.mapSize.X.Floor();
            currentRoom.maxY = GameInfo.mapSize.Y.Floor();
            cameraMovement = level.cam;
            Input.camera = cameraMovement;
            cameraMovement.currentRoom = currentRoom;
            SpriteList layerBack = new SpriteList(sprites, 0f, 0f);
            sprites.SetSpriteList("0", layerBack);
            SpriteList spriteList = new SpriteList(sprites, 1f, 1f);
            sprites.SetSpriteList("5", spriteList);
            sprites.Camera = cameraMovement;
            SpriteList heroLayer = new SpriteList(sprites, 0f, 0f);
            sprites.SetSpriteList("z", heroLayer);
            var origHero = level.hero;

            hero = new TextureSprite(sprites);
            hero.SetNewTexture("Characters\\Otus\\Consume\\",
            112, 96, "throw_strip7", "chomp_strip3", "swallow_strip4");
            // The copy is placed 9 pixels from the original hero: to the right when the original
            // is flipped and to the left otherwise. It also takes the original's flip, offset and
            // origin.
            if (origHero.IsFlipped) hero.X = origHero.X + 9;
            else hero.X = origHero.X - 9;
            hero.Y = origHero.Y;
            hero.SpriteRenderer.loadTexture();
            hero.flipped = origHero.flipped;
            hero.Offset = origHero.Offset;
            hero.origin = origHero.origin;
            hero.UpdateOffscreen = true;
            spriteList.AddSprite(hero);
            // The hero must be carrying a TextureSprite. Otherwise the as-cast yields null, and
            // reading its Texture on the next line throws.
            var origCarry = level.heroMove.CarryingSprite as TextureSprite;
            string origCarryName = origCarry.Texture;
            TextureSprite fruitCopy = TextureSprite.CreateSprite(level, origCarryName, origCarry.Width,
            origCarry.Height, origCarry.Pos, spriteList);
            fruitCopy.flipped = origCarry.flipped;
            fruitCopy.Offset = origCarry.Offset;
            fruitCopy.origin = origCarry.origin;
            // Copying the source rectangle keeps the same region of the item's texture that the
            // carried sprite shows.
            fruitCopy.SetSourceRect(origCarry.TexRenderer.SourceRect);
            fruitCopy.zOrder = 10000;
            // The manager drives the whole sequence and calls ExitScreen on this screen when it
            // finishes.
            hero.AddAnimator(new ConsumeItemManager(level, hero,
            sprites, fruitCopy, layerBack, currentScreen: this));
            sprCamera = level.CameraSprite;
            // The camera sprite's layer is recorded before the sprite is added here, and the
            // OnClose handler puts it back when the screen closes.
            originalCameraLayer = sprCamera.Layer;
            spriteList.AddSprite(sprCamera);
            OnClose += () => sprCamera.Layer = originalCameraLayer;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created once and reused on later reloads.
            if (content == null)
                content = ScreenManager.GenContentManager();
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

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Sprites, including the manager's state machine, only advance while this screen is
            // uncovered and focused, so the sequence pauses under another screen.
            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                sprites.Update(gameTime);
                level.CameraSprite.X = sprCamera.X;
                level.CameraSprite.Y = sprCamera.Y;
            }
        }

        public override void CreateRenderTargets(GameTime gameTime)
        {
            // The render-target pass gets its own Begin/End pair, using the same blend, sampler
            // and rasterizer states as Draw.
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied,
            SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Camera = cameraMovement;
            ScreenManager.SpriteBatch.fixRoomSize(false);
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied,
            SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();
        }
    }
    /// <summary>
    /// Runs the eating sequence for the hero copy: the item is thrown up and eaten, then control
    /// returns to the real hero.
    /// </summary>
    public class ConsumeItemManager : SpriteAnimator
    {
        private Status status;
        private TextureSprite sprFruit;
        private TextureSprite sprBackground;

        public ConsumeItemManager(Level level, TextureSprite self,
        SpriteHandler spriteHandler, TextureSprite sprFruit,
        SpriteList layerBack, GameScreen currentScreen) : base(level, self)
        {
            this.sprFruit = sprFruit;
            this.currentScreen = currentScreen;
            status = Status.Throwing;
            // Three animations are defined: throw with 7 frames, chomp with 3 and swallow with 2.
            // The animator starts inactive, so UpdateSwallowVersion2 picks the throw frames by
            // hand from throwFrame. It is switched on when the chomp begins.
            anims = new TextureSpriteAnimator(spriteHandler, 3);
            anims.setAnimationDetails(0, 7, 0, 0, 0.12f, "throw");
            anims.setAnimationDetails(1, 3, 0, 0, 0.1f, "chomp");
            anims.setAnimationDetails(2, 2, 0, 0, 0.1f, "swallow");
            anims.active = false;
            self.AddAnimator(anims);
            sprBackground = new TextureSprite(_spriteHandler, "black", 32, 32);
            sprBackground.SpriteRenderer.loadTexture();
            sprBackground.spriteID = "frontBlack";
            sprBackground.X = 0;
            sprBackground.Y = 0;
            sprBackground.SetDestinationRectWidth(1280);
            sprBackground.SetDestinationRectHeight(800);
            sprBackground.Alpha = 0;
            layerBack.AddSprite(sprBackground);
            // Hides the real hero and blocks its input under the "eat" request, which the chomp
            // step cancels. Horizontal speed is zeroed as well.
            level.hero.Visible = false;
            level.heroMove.InputDisabled.AddRequest("eat");
            level.heroMove.horizontalSpeed = 0.0f;
            shakeMove = new ShakerMovement(level, self);
            // Shaking starts at zero and is raised to 2 when the item is eaten.
            shakeMove.SetShakeAmount(0.0f, 3);
            self.AddAnimator(shakeMove);
            AudioManager.PlaySound("ConsumeItemManagerStart", "turn1");
        }

        private enum Status
        {
            Throwing,
            Chomping,
            Swallowing
        }

        public override void Update(Sprite parent)
        {
            // The hero and hat are hidden again on every update while active. They stay hidden
            // until the chomp step shows them and clears active.
            if (active)
            {
                level.hero.Visible = false;
                level.heroMove.hat.sprHat.Visible = false;
                UpdateSwallowVersion2();
            }
            base.Update(parent);
        }
        private ShakerMovement shakeMove;
        private GameScreen currentScreen;
        private TextureSpriteAnimator anims;

        /// <summary>
        /// delay counts Update calls in the chomp state. throwFrame grows by 0.3 per call, and its
        /// whole part picks the throw step.
        /// </summary>
        private int delay;
        private int shakeTimer;
        private float throwFrame;
        private float throwFactor;

        private void UpdateSwallowVersion2()
        {
            switch (status)
            {
            case Status.Throwing:
                // frm reaches 11 after 37 calls (0.3 x 37 = 11.1), so the throw lasts about 37
                // updates. Steps 7 to 10 leave animation frame 6 on screen while the item keeps
                // moving.
                throwFrame += 0.3f;
                int frm = (int) throwFrame;
                if (frm < 7)
                    anims.CurrentFrame = frm;
                Vector2 mid1 = new Vector2(62f, 77f);
                int dx = 0;
                int dy = 0;
                // Gives the item's position in frame pixels for each throw step. The default case
                // sets a far-off value for step 11 and above.
                switch (frm)
                {
                case 0:
                dx = 62;
                dy = 77;
                break;
                case 1:
                dx = 63;
                dy = 76;
                break;
                case 2:
                dx = 65;
                dy = 73;
                break;
                case 3:
                dx = 69;
                dy = 36;
                break;
                case 4:
                dx = 65;
                dy = 11;
                break;
                case 5:
                dx = 63;
                dy = 6;
                break;
                case 6:
                dx = 61;
                dy = 4;
                break;
                case 7:
                dx = 60;
                dy = 5;
                break;
                case 8:
                dx = 59;
                dy = 10;
                break;
                case 9:
                dx = 58;
                dy = 27;
                break;
                case 10:
                dx = 58;
                dy = 40;
                break;
                default:
                dx = -1000;
                dy = -1000;
                break;
                }
                Vector2 mid2 = new Vector2(14f, -28f);
                // The offset is measured from the step-0 point mid1 and shifted by mid2. Step 3:
                // (69-62, 36-77) + (14, -28) = (21, -69). A flipped hero mirrors the X offset.
                Vector2 t = mid2 + new Vector2(dx - mid1.X, dy - mid1.Y);
                if (self.IsFlipped)
                {
                    t.X = -t.X;
                }
                sprFruit.SetPosition(self.Pos + t);
                // When step 11 is reached, the item is destroyed and the chomp starts in the same
                // call, with sounds, a shake of the hero and a camera shake.
                if (frm >= 11)
                {
                    anims.setAnimation(1);
                    anims.active = true;
                    delay = 25;
                    sprFruit.destroy();
                    status = Status.Chomping;
                    AudioManager.PlayRandomSound("ConsumeItemManagerSwallow", "eat1","eat2");
                    AudioManager.PlaySound("ConsumeItemManagerSwallow", "sndHit2");
                    AudioManager.PlaySound("ConsumeItemManagerSwallow", "sndPickupItem");
                    shakeMove.SetShakeAmount(2f, 2f);
                    level.cam.SetWildShake(4, 0.2f, 3);
                }
                break;

            case Status.Chomping:
                // After 25 calls the real hero returns with animation 2 and its input is released.
                // The screen exits and the player heals by 25. Clearing active stops this manager
                // from hiding the hero again.
                delay--;
                if (delay <= 0)
                {
                    level.heroMove.SetAnim(2, true, 0);
                    level.hero.Visible = true;
                    level.heroMove.InputDisabled.CancelRequest("eat");
                    level.heroMove.hat.sprHat.Visible = true;
                    currentScreen.ExitScreen();
                    active = false;
                    level.CurrentPlayerInfo.HealBy(25);
                    level.guiRender.setHealth(25);
                }
                break;
            }
        }
    }
}
