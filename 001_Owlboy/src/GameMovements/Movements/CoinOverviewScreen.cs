/*
 * Shows a popup screen listing, for each map, how many coins the level's flags record against a
 * fixed maximum, with a row greyed out as '---' until that map's coin flag is above zero.
 * CoinOverviewScreen builds its own SpriteHandler, room, camera and crosshair in Initialize, then
 * hands input and drawing to the nested CoinOverviewManager, an animator attached to a sprite the
 * camera follows. The manager renders the page through a GenericRenderer on an overlay sprite, and
 * each CoinOverviewInfo row draws itself 16 pixels below the one before. Initialize must run
 * before LoadGraphicsContent, ResizeAndReload and the isPopup setter, because each of them uses
 * the sprites, camera or manager it creates.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using static GamedevUtility.Geometry;
using static Owlboy.ScreenManagement.DefinedColors;

namespace Owlboy.GameMovements.Movements
{
    public class CoinOverviewScreen : GameScreen
    {
        /// <summary>
        /// Created in Initialize; the isPopup setter writes through to it, so that setter must not
        /// run before Initialize.
        /// </summary>
        private CoinOverviewManager manager;
        private Room currentRoom;
        private ContentManager content;
        private SpriteHandler sprites;
        private CameraMovement camera;
        /// <summary>
        /// Separate from the base IsPopup property: Update reads this field, while the constructor
        /// and Draw use IsPopup.
        /// </summary>
        private bool m_isPopup;
        private Level level;

        /// <summary>
        /// Loads through the level's sprite load handle and sets the base IsPopup, which Draw later
        /// checks before fading the back buffer; the screen fades in over 0.35 s and out over 0.2
        /// s.
        /// </summary>
        public CoinOverviewScreen(Level level) : base(level.sprites.LoadHandle)
        {
            this.level = level;
            TransitionOnTime = TimeSpan.FromSeconds(0.35);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            IsPopup = true;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created only on the first call, so later reloads keep the
            // existing one.
            if (content == null) content = ScreenManager.GenContentManager();
            sprites.LoadTextures();
            // Points the shared sprite batch at this screen's camera; Draw sets it again before
            // every frame as well.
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
            base.Initialize();
            // The handler must exist before the camera and sprite lists below, which are all built
            // from it.
            sprites = new SpriteHandler(this);

            #region Create Room
            // Bounds span x from -500 to 1500 and y from -720 to 300; the camera is attached to
            // this room below, though SetIgnoreRooms(true) is also set on it.
            currentRoom = new Room();
            currentRoom.maxX = 1500;
            currentRoom.maxY = 300;
            currentRoom.minX = -500;
            currentRoom.minY = -720;
            #endregion

            camera = new CameraMovement(sprites);
            // Makes this camera the one the static Input refers to while this screen is set up.
            Input.camera = camera;
            camera.currentRoom = currentRoom;

            #region Create SpriteLists
            // List "5" holds the manager sprite, the camera sprite and the page sprites, because
            // the manager receives this list as its layer.
            var spriteList5 = new SpriteList(sprites, 1, 1);
            sprites.SetSpriteList("5", spriteList5);

            sprites.Camera = camera;

            #region Create Camera zOrder sprites
            // List "z" zooms without perspective and holds only the crosshair.
            var guiLayer = new SpriteList(sprites, 0, 0);
            guiLayer.ZoomWithoutPerspective = true;
            sprites.SetSpriteList("z", guiLayer);
            #endregion
            #endregion

            #region Create Manager
            // The manager is attached to this sprite at (266, 200), which the camera then targets
            // and fixes on.
            var sprManager = new Sprite();
            sprManager.X = 266;
            sprManager.Y = 200;
            manager = new CoinOverviewManager(sprites, level, this, currentRoom, spriteList5, camera);
            sprManager.AddAnimator(manager);
            #endregion

            #region Create Camera Movement Script
            camera.setCurrentLayer(spriteList5);
            spriteList5.AddSprite(sprManager);
            camera.setTarget(sprManager);
            // Room bounds are switched off, the target is fixed and the vertical follow speed is
            // lowered to 0.1.
            camera.SetIgnoreRooms(true);
            camera.fixTarget();
            camera.ySpeed = 0.1f;
            // The camera is itself an animator, so it runs by being attached to its own sprite on
            // list "5" and is updated along with the other sprites.
            var cam = new Sprite();
            camera.y = 0;
            cam.Y = 0;
            cam.AddAnimator(camera);
            spriteList5.AddSprite(cam);
            #endregion

            #region Create CrossHair
            // The 14x14 arrow crosshair gets four animations of one frame each at 0.12 s, and
            // Update sets its alpha on every tick.
            var crossHair = new TextureSprite(sprites, "arrow", 14, 14);
            camera.CrossHairSprite = crossHair;
            crossHair.spriteID = "arrow";
            var ch = new TextureSpriteAnimator(sprites, 4);
            ch.setAnimationDetails(0, 1, -1, 0, 0.12f);
            ch.setAnimationDetails(1, 1, -1, 0, 0.12f);
            ch.setAnimationDetails(2, 1, -1, 0, 0.12f);
            ch.setAnimationDetails(3, 1, -1, 0, 0.12f);
            crossHair.AddAnimator(ch);
            guiLayer.AddSprite(crossHair);
            #endregion
        }

        /// <summary>
        /// The camera belonging to this screen.
        /// </summary>
        public CameraMovement Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// Setting this also copies the value into the manager, whose Update only allows quitting
        /// while it is false.
        /// </summary>
        public bool isPopup
        {
            get { return m_isPopup; }
            set { m_isPopup = value; manager.isPopup = value; }
        }

        /// <summary>
        /// Updates the sprites contained within this screen's <see cref="SpriteHandler"/>.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // This runs even when the sprite update below is skipped, so the crosshair alpha keeps
            // changing while the screen is covered.
            camera.CrossHairSprite.Alpha = Utility.StepTowards(camera.CrossHairSprite.Alpha, 0.05f, 1.0f);

            // Update if it's a popup, OR it's not covered and no other screen has the focus, (e.g.) the game is the top layer.
            if (isPopup || (!coveredByOtherScreen && !otherScreenHasFocus))
            {
                sprites.Update(gameTime);
            }
        }

        /// <summary>
        /// Creates the render targets of this screen's sprites.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void CreateRenderTargets(GameTime gameTime)
        {
            // Begin the sprite batch before creating the render targets.
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone);
            // Render targets are created between Begin and End, so the sprites draw into them with
            // the batch states set here.
            base.CreateRenderTargets(gameTime);
            sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Draws the overview.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // With IsPopup left as the constructor sets it, no fade is drawn; a non-popup darkens
            // the back buffer by 5/6 of the transition alpha, e.g. 0.5 gives about 0.42.
            if (!IsPopup) ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5 / 6);

            ScreenManager.SpriteBatch.Camera = camera;
            // fixRoomSize is set before Begin, and addSides is issued after the sprites and before
            // End, inside the same batch.
            ScreenManager.SpriteBatch.fixRoomSize(false);
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone);

            sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Owns the coin rows and the page sprites: Update polls input to close the screen, and
        /// Draw renders the rows through the overlay sprite's renderer.
        /// </summary>
        private class CoinOverviewManager : SpriteAnimator
        {
            public bool isPopup;
            private CoinOverviewScreen screen;
            /// <summary>
            /// Counts updates since the manager was created; no button press closes the screen
            /// until this passes 30.
            /// </summary>
            private int quitDelay;
            private Font font;
            private TextureSprite sprMap;
            private List<CoinOverviewInfo> coinList;
            private Level theLevel;

            /// <summary>
            /// The layer passed in as guiLayer is the screen's list "5", not its "z" list.
            /// </summary>
            public CoinOverviewManager(SpriteHandler spriteHandler, Level level, CoinOverviewScreen screen,
                Room currentRoom, SpriteList guiLayer, CameraMovement camera) : base(spriteHandler)
            {                
                theLevel = level;
                this.screen = screen;
                font = TextureHandler.GetFont("SpriteFont1", spriteHandler.GameScreen.LoadHandle);

                // Page sprite of 355x250 at (90, 50); with its origin set to (0, 0), its Pos is
                // the anchor that every text position in Draw is offset from.
                sprMap = TextureSprite.CreateSprite(level, "Menus\\blankPage_355x250", 355, 250, 90, 50, guiLayer, true);                
                sprMap.SetOrigin(0, 0);

                // This sprite only serves to get Draw called: its renderer is replaced by a
                // GenericRenderer that calls the manager's Draw.
                var overlayDrawer = TextureSprite.CreateSprite(level, "white", 32, 32, guiLayer);
                overlayDrawer.SpriteRenderer = new GenericRenderer(overlayDrawer, Draw);

                coinList = new List<CoinOverviewInfo>();
                // Rows are drawn in this order, and the third argument is the maximum shown after
                // 'of'.
                AddLocation("Dungeon Vellie", "DungeonVellie", 300);
                AddLocation("Vellie", "Vellie", 300);
                AddLocation("Tropos", "StratosSkies", 570);
                AddLocation("Owl Temple Entrance", "dungeon1_entrance", 100);
                AddLocation("Owl Temple", "dungeon1", 400);
                AddLocation("Floating Continent Jungle", "dungeon2_jungle", 300);
                AddLocation("Floating Continent Molten", "dungeon2_lava", 300);
                AddLocation("Mesos", "mesosVillage", 60);
                AddLocation("Mesos Passage", "MesosCorridor", 30);
            }

            /// <summary>
            /// Reads the flag CoinsIn_{mapName}: above zero it adds a found row with that count,
            /// otherwise a greyed '---' row, so a map with zero coins collected shows as unfound.
            /// E.g. CoinsIn_Vellie = 120 gives 'Vellie 120 of 300'.
            /// </summary>
            private void AddLocation(string name, string mapName, int coinsMax)
            {
                int count;

                if (theLevel.Flags[$"CoinsIn_{mapName}"] > 0)
                {
                    count = 0;
                    if (theLevel.Flags[$"CoinsIn_{mapName}"] > 0) count = theLevel.Flags[$"CoinsIn_{mapName}"];
                    var inf = new CoinOverviewInfo(name, count.ToString(), coinsMax.ToString(), true);
                    coinList.Add(inf);
                    return;
                }

                var info = new CoinOverviewInfo("---", "---", "---", false);
                coinList.Add(info);
            }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
            }

            public override void Update(Sprite parent)
            {
                Input input = Input.State;
                // Counted on every update, whether or not a button is pressed.
                quitDelay++;

                // Any one of these seven buttons counts as a request to close.
                var quit = input.BackPressed;
                quit |= input.APressed;
                quit |= input.BPressed;
                quit |= input.XPressed;
                quit |= input.YPressed;
                quit |= input.StartPressed;
                quit |= input.DodgeBtnPressed;

                // The screen never exits while isPopup is true; otherwise it exits on a press from
                // the 31st update on.
                if (!isPopup && quit && quitDelay > 30)
                {                    
                    screen.ExitScreen();
                }
            }

            /// <summary>
            /// The title sits 30 right and 22 down from the page corner; rows start 54 down and
            /// step 16, so the ninth row lands at 54 + 8*16 = 182.
            /// </summary>
            private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
            {
                sb.DrawString(font, "Coin Overview - Under Development", sprMap.Pos + new Vector2(30, 22), new Color(1.0f, 0, 0, 0.5f));

                int length = 54;
                for (var i = 0; i < coinList.Count; i++)
                {
                    var coinOverviewInfo = coinList[i];
                    coinOverviewInfo.Draw(sb, theLevel, font, sprMap.Pos + new Vector2(0, length));
                    length += 16;
                }
            }

            /// <summary>
            /// One row of pre-formatted strings; isFound picks between the coloured layout and the
            /// greyed layout.
            /// </summary>
            private class CoinOverviewInfo
            {
                private string location;
                private string coins;
                private string coinsMax;
                private bool isFound;
                /// <summary>
                /// Advances 0.1 per draw and drives the green pulse on completed rows; it resets to
                /// 0 once past one million.
                /// </summary>
                private float sinStep;

                public CoinOverviewInfo(string location, string coins, string coinsMax, bool isFound)
                {
                    this.location = location;
                    this.coins = coins;
                    this.coinsMax = coinsMax;
                    this.isFound = isFound;
                }

                public void Draw(ScaledSpriteBatch sb, Level level, Font font, Vector2 pos)
                {
                    sinStep += 0.1f;
                    if (sinStep > 1000000) sinStep = 0;

                    if (isFound)
                    {
                        var loc = bubbleText;
                        // This compares strings, so "300" == "300" marks a complete map, whose
                        // colour then swings between Green and DarkGreen by Sin(sinStep).
                        if (coins == coinsMax)
                        {
                            loc = Tween.ByFunction(Color.Green, Color.DarkGreen, Geometry.Sin(sinStep), Tween.LinearTween);
                        }

                        // Columns sit at x offsets 30 for the name, 236 for the count, 270 for
                        // 'of' and 296 for the maximum.
                        sb.DrawString(font, location, pos + new Vector2(30, 0), loc);
                        sb.DrawString(font, coins, pos + new Vector2(236, 0), loc);
                        sb.DrawString(font, "of", pos + new Vector2(270, 0), loc);
                        sb.DrawString(font, coinsMax, pos + new Vector2(296, 0), loc);
                        return;
                    }

                    // Unfound rows use half-alpha grey and draw no 'of', so only the three '---'
                    // placeholders appear.
                    var colorNotFound = new Color(0.5f, 0.5f, 0.5f, 0.5f);

                    sb.DrawString(font, location, pos + new Vector2(30, 0), colorNotFound);
                    sb.DrawString(font, coins, pos + new Vector2(236, 0), colorNotFound);
                    sb.DrawString(font, coinsMax, pos + new Vector2(296, 0), colorNotFound);
                }
            }
        }
    }
}
