/*
 * Runs a short popup that shakes one sprite in place and then hands control back. Initialize takes
 * the level's camera and camera sprite and moves both the target sprite and the camera sprite into
 * this screen's own object layer. It then attaches a ShakeObjectManager to the target and spawns
 * three line effects around it. This screen's Update advances only its own sprite handler, so the
 * shake plays out there. When the shake decays to nothing, the manager restores the sprite's
 * layer, re-enables the paused movement, runs the end action and exits the screen. OnClose then
 * puts the camera sprite back on its original layer.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.Screens
{
    class ShakeObjectScreen : GameScreen
    {
        private readonly Sprite spriteToShake;
        /// <summary>
        /// Animator switched off in the constructor and switched back on by ShakeObjectManager when
        /// the shake ends; null means nothing is paused.
        /// </summary>
        private readonly SpriteAnimator deactivatedMovement;
        private readonly Action actionOnEnd;

        private readonly Level level;

        private Room currentRoom;
        private ContentManager content;

        private SpriteHandler sprites;
        private CameraMovement cameraMovement;

        private Sprite sprCamera;
        private SpriteList origSpriteLayer;
        /// <summary>
        /// Camera sprite's layer from before Initialize adds it to objectList, restored in OnClose.
        /// </summary>
        private SpriteList origCamLayer;

        /// <summary>
        /// Starting horizontal and vertical amplitudes and the horizontal drop per shaking step,
        /// all passed straight to ShakeObjectManager.
        /// </summary>
        private float shakeX;
        private float shakeY;
        private float shakePerStep;

        public ShakeObjectScreen(Level level, Sprite spriteToShake, float shakeX = 3f, float shakeY = 0f, float shakePerStep = 0.5f, SpriteAnimator deactivatedMovement = null, Action actionOnEnd = null) : base(level.sprites.LoadHandle)
        {
            this.shakeX = shakeX;
            this.shakeY = shakeY;
            this.shakePerStep = shakePerStep;
            this.level = level;
            this.spriteToShake = spriteToShake;
            this.deactivatedMovement = deactivatedMovement;
            this.actionOnEnd = actionOnEnd;

            // No transition either way, so the shake neither fades in nor out.
            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0);

            IsPopup = true;

            // Read here, before Initialize adds the sprite to objectList, so the layer the manager
            // restores is the one the sprite had before this screen touched it.
            origSpriteLayer = spriteToShake.Layer;
            if (deactivatedMovement != null)
                deactivatedMovement.active = false;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // Made only once; later reloads reuse the same content manager.
            if (content == null)
            {
                content = ScreenManager.GenContentManager();
            }

            // sprites is created in Initialize, so Initialize has to run before this.
            sprites.LoadTextures();

            ScreenManager.SpriteBatch.Camera = cameraMovement;

            StealsFocus = true;
            base.LoadGraphicsContent(loadAllContent);
        }

        public override void ResizeAndReload(GraphicsDevice device)
        {
            // Reloads this screen's own sprite textures for the new device before the base screen
            // reloads.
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
            // Input and this screen's sprites both use the level's camera, now pointed at that
            // room.
            Input.camera = cameraMovement;

            cameraMovement.currentRoom = currentRoom;


            // Three named layers: a base list, the object list that takes the shaken sprite, the
            // camera sprite and the line effects, and a hidden list.
            SpriteList spriteList = new SpriteList(sprites, 0, 0);
            SpriteList objectList = new SpriteList(sprites, 1, 1);
            SpriteList hidden = new SpriteList(sprites, 0, 0);

            sprites.SetSpriteList("0", spriteList);
            sprites.SetSpriteList("5", objectList);
            sprites.SetSpriteList("z", hidden);

            // Saved before the camera sprite is added to objectList so OnClose can put it back on
            // the level's layer.
            origCamLayer = level.CameraSprite.Layer;
            sprites.Camera = cameraMovement;

            objectList.AddSprite(spriteToShake);

            sprCamera = level.CameraSprite;
            objectList.AddSprite(sprCamera);

            // The manager gets everything it needs to finish on its own: the screen to exit, the
            // movement to re-enable, the end action and the original layer.
            spriteToShake.AddAnimator(new ShakeObjectManager(sprites, spriteToShake, shakeX, shakeY, shakePerStep, this, deactivatedMovement, actionOnEnd, origSpriteLayer));

            //Create the deaths door effect
            float rot = Utility.ToRadians(Utility.Randomize(360));
            // Three lines spaced 120 degrees apart from a random start angle; a start of 30
            // degrees gives line angles of 30, 150 and 270.
            for (int i = 0; i < 3; i++)
            {
                TextureSprite death = new TextureSprite(sprites);

                // Rounds a random value so either texture can be picked; any result other than 0
                // uses the second one.
                int type = Utility.Round(Utility.Randomize(1));
                if (type == 0)
                {
                    death = TextureSprite.CreateSprite(level, "Effects\\deathLine_4x250", 4, 250, spriteToShake.CenterX, spriteToShake.CenterY, objectList);
                    // Origin at the bottom of the line, so rotating it turns it about the end that
                    // sits on the sprite's center.
                    death.origin = new Vector2(2, 250);
                }
                else
                {
                    death = TextureSprite.CreateSprite(level, "Effects\\deathLine_5x142", 5, 142, spriteToShake.CenterX, spriteToShake.CenterY, objectList);
                    death.origin = new Vector2(2, 142);
                }

                death.angle = rot;
                rot += Utility.ToRadians(120);
                Vector2 v = new Vector2(death.X, death.Y);
                // rot has already been advanced here, so each line is moved 12 units from the
                // center in the direction of the advanced angle.
                Geometry.MoveInDirection(ref v, 12, rot);
                death.SetPosition(v);

                // Each line gets a DestroyAfterTicks animator with a count of 2.
                death.AddAnimator(new DestroyAfterTicks(level, 2));
            }

            // Only the camera sprite's layer is restored here; ShakeObjectManager restores the
            // shaken sprite's layer itself.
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

            // Sprites, including the shake animator, advance only while this screen is uncovered
            // and has focus, so the shake pauses under another screen.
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
            // One batch is opened around both the base pass and the sprites' render-target pass.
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

    /// <summary>
    /// Animator that drives the decaying shake on one sprite and, once both amplitudes are zero,
    /// finishes the owning screen.
    /// </summary>
    public class ShakeObjectManager : SpriteAnimator
    {
        Sprite spriteToShake;
        GameScreen currentScreen;
        /// <summary>
        /// Counts updates; shaking steps happen only on even counts, so the offset changes every
        /// second update.
        /// </summary>
        int shakeTimer;

        /// <summary>
        /// Remaining amplitude on each axis; the constructor overwrites these defaults.
        /// </summary>
        Vector2 shakeAmount = new Vector2(3, 0);
        float shakePerStep = 0.5f;

        SpriteAnimator movementToActivate;
        Action actionOnEnd;

        SpriteList origSpriteLayer;



        public ShakeObjectManager(SpriteHandler sprHandler, Sprite spriteToShake, float shakeX, float shakeY, float shakePerStep, GameScreen currentScreen, SpriteAnimator movementToActivate, Action actionOnEnd, SpriteList origSpriteLayer) : base(sprHandler)
        {
            this.currentScreen = currentScreen;
            this.spriteToShake = spriteToShake;
            this.movementToActivate = movementToActivate;
            this.actionOnEnd = actionOnEnd;
            this.origSpriteLayer = origSpriteLayer;

            shakeAmount.X = shakeX;
            shakeAmount.Y = shakeY;
            this.shakePerStep = shakePerStep;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                base.Update(parent);

                if (shakeAmount != Vector2.Zero)
                {
                    shakeTimer++;
                    if (shakeTimer % 2 == 0)
                    {
                        // Offsets alternate sign and are truncated by int casts. With X 3, step
                        // 0.5 and a starting offset of 0, the offsets go +2, -2, +1, -1, 0 and
                        // then 0 at the clamp: six steps, twelve updates.
                        if (shakeAmount.X > 0)
                        {
                            shakeAmount.X -= shakePerStep;
                            // An offset of 0 counts as not positive, so after a truncated 0 the
                            // next offset is positive again.
                            if (spriteToShake.offsetX > 0)
                                spriteToShake.offsetX = (int)(-shakeAmount.X);
                            else
                                spriteToShake.offsetX = (int)(shakeAmount.X);

                            if (shakeAmount.X <= 0)
                            {
                                // Clamped to exactly 0 so the vector can equal Vector2.Zero, which
                                // is the end condition.
                                shakeAmount.X = 0;
                                spriteToShake.offsetX = 0;
                            }
                        }
                        if (shakeAmount.Y > 0)
                        {
                            // The vertical branch mirrors the horizontal one but always decays by
                            // 0.5 per step.
                            shakeAmount.Y -= 0.5f;
                            if (spriteToShake.offsetY > 0)
                                spriteToShake.offsetY = (int)(-shakeAmount.Y);
                            else
                                spriteToShake.offsetY = (int)(shakeAmount.Y);

                            if (shakeAmount.Y <= 0)
                            {
                                shakeAmount.Y = 0;
                                spriteToShake.offsetY = 0;
                            }
                        }
                    }
                }
                else
                {
                    // Runs once: the movement is switched back on, the layer restored, the end
                    // action run and the screen exited, and setting active to false stops all of
                    // this from repeating.
                    if (movementToActivate != null)
                        movementToActivate.active = true;
                    spriteToShake.Layer = origSpriteLayer;
                    if (actionOnEnd != null)
                        actionOnEnd();
                    currentScreen.ExitScreen();
                    active = false;
                }
            }
        }
    }
}
