/*
 * Builds and runs the title screen. It lays out a parallax scene of spinning cloud rings, islands
 * and a house, pans a camera target up from Y 1700 to 850, then fades in a logo and a menu of save
 * slots. When a slot is chosen, it fades to black and starts a loading screen. Initialize must run
 * first, because LoadGraphicsContent, Update and Draw all use the sprite handler, camera and menu
 * it creates. Update starts a background thread, once per process, that preloads shared sounds and
 * textures. After a saved game is picked, a second thread preloads its level. The choice is stored
 * in saveToLoad, mapToLoad, fullPath and loadedFromDebugMenu, either by the menu or by the Tab/F8
 * file dialog. LoadGameScreen, the callback handed to LoadingScreen.Load, reads those fields.
 */
using System;
using System.IO;
using System.Linq;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;
using Owlboy.SavedGames;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.MenuMovements;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Owlboy.GameMovements.PlayerMovements;
using GamedevUtility;
using System.Threading;


namespace Owlboy.Screens
{
	public class TitleScreen : GameScreen
	{
        /// <summary>
        /// Draw clears the screen to this colour before drawing any sprite; the values match the
        /// sprite handler's background colour set in Initialize.
        /// </summary>
        Color backdropColor = new Color( 189, 169, 127 );

        /// <summary>
        /// Counted down by one on each focused Update; at zero the logo animation restarts from
        /// frame 0 and the count goes back to 600.
        /// </summary>
        int owlboyLogoAnimCooldown = 600; // 10s
        /// <summary>
        /// Frames to hold still before the upward pan starts; it only counts down while the camera
        /// target is still below Y 850.
        /// </summary>
        int cameraPanCooldown = 180; // 3s
        /// <summary>
        /// The title music starts on the frame this reaches exactly zero, so it is started once, 20
        /// focused frames after the screen appears.
        /// </summary>
        int soundDelay = 20;

        //pan towards - anim owlboy logo
        float cameraPosY = 1700;
        /// <summary>
        /// Pixels subtracted from cameraPosY each pan frame. Every frame it shrinks by 0.009447
        /// while it is above 0.1. Starting at 4, it falls below 0.1 after about 413 frames, by
        /// which time roughly 848 of the 850 pixels between 1700 and 850 are covered, so the pan
        /// creeps the last stretch. It is set to 0 once the target arrives.
        /// </summary>
        float cameraTargetSpeed = 4;


        /// <summary>
        /// Holds the menu items, the selected index and the selected/show flags. It is also
        /// attached as an animator to the camera target, so it updates along with that sprite.
        /// </summary>
        SaveMenuControl menuControl;
        /// <summary>
        /// Room bounds of 2000 by 2000, given to the camera and to every MenuItem.
        /// </summary>
        private Room currentRoom;

        /// <summary>
        /// Created on the first LoadGraphicsContent call and kept for later calls.
        /// </summary>
        private ContentManager content;

        /// <summary>
        /// Owns every sprite layer; Update, CreateRenderTargets and Draw all go through it.
        /// </summary>
        SpriteHandler sprites;
        /// <summary>
        /// Registered under the key "z01". It holds the camera target and the sprite that carries
        /// the camera, and the camera is set to follow it.
        /// </summary>
        SpriteList layer1;
        /// <summary>
        /// Registered under the key "z04"; every save-slot bubble is added here.
        /// </summary>
        SpriteList menuLayer;
        CameraMovement camera;

        /// <summary>
        /// Zero until a menu choice is taken. If item 0 is chosen it stays 0, so fadeOwlboyLogo is
        /// what keeps the selection block from running a second time.
        /// </summary>
        int selectedSlot;

        TextureSprite owlboyLogo;
        TextureSpriteAnimator owlboyLogoAnims;
        /// <summary>
        /// Once true, the logo fades out, fadeAlpha climbs and the loading screen is started. The
        /// menu selection or the file dialog sets it.
        /// </summary>
        bool fadeOwlboyLogo;
        /// <summary>
        /// An invisible sprite the camera is fixed to; changing its Y is what pans the view.
        /// </summary>
        Sprite cameraTarget;
        int currentItemSlide = 0;
        int itemSlideCooldown = 0;
        /// <summary>
        /// Centred at a quarter of the game resolution. Update lowers its alpha by 0.01 a frame
        /// once the camera target rises above Y 1550.
        /// </summary>
        TextureSprite sprDPapPresents;
        bool fadeDPadPresents = false;

        /// <summary>
        /// Given to the camera as its crosshair sprite; it fades in together with the menu.
        /// </summary>
        TextureSprite arrow;

        // Scenery
        TextureSprite sprHouseTop;
        /// <summary>
        /// The three house pieces are moved together during the pan, at offsets of 0, +130 and +383
        /// from houseY.
        /// </summary>
        TextureSprite sprHouseMiddle;
        TextureSprite sprHouseBottom;

        /// <summary>
        /// Set to 750 - (targetY - 850), so the house moves down in world space as the target
        /// rises. At target 1200 it is 400, and at 850 it reaches 750.
        /// </summary>
        float houseY;

        /// <summary>
        /// currentInputKeyboard is refreshed only on focused frames, but it is copied into
        /// lastInputKeyboard at the end of every Update.
        /// </summary>
        KeyboardState currentInputKeyboard;
        KeyboardState lastInputKeyboard;

        /// <summary>
        /// Starts fully transparent, and its animator starts inactive.
        /// </summary>
        TextureSprite sprFlag;
        TextureSpriteAnimator animFlag;

        TextureSprite optionsIcon;
        TextureSpriteAnimator optionsAnims;

        /// <summary>
        /// The sine phase used by PulsateStretchButton; it grows by 0.12 per call and
        /// ResetStretchButton sets it back to zero.
        /// </summary>
        float stepTimer = 0f;
        /// <summary>
        /// Drives the black overlay in Draw as fadeAlpha * 255, clamped to 0–255. It rises 0.05 per
        /// frame during the exit fade, so the screen is fully black after 20 frames and loading
        /// starts at 2, after about 40 frames.
        /// </summary>
        float fadeAlpha = 0;
        /// <summary>
        /// Makes sure LoadingScreen.Load is called only once, even though the fade keeps running
        /// afterwards.
        /// </summary>
        bool alreadyLoading;

        /// <summary>
        /// A step from 0 to 3 that PressStretchButton sets or advances.
        /// </summary>
        int buttonStep = 0;

        /// <summary>
        /// Lets the logo fade in once the pan ends. It is set in Initialize unless filming; while
        /// filming, any button press sets it.
        /// </summary>
        bool fadeInOwlboyLogo = false;

        //Dev Stuff
        TextureSprite levelMenu;
        //Dev Stuff End

        private Thread assetPreloadThread;

        /// <summary>
        /// Started at most once, when the menu picks a saved game, and registered with
        /// LevelCreator.
        /// </summary>
        private Thread levelPreloadThread;
        /// <summary>
        /// Set by the preload thread after preloadedLevel has been assigned.
        /// </summary>
        private bool levelPreloadCompleted;
        /// <summary>
        /// Written by the level preload thread. LoadGameScreen passes OrElse(null), so an option
        /// with no level becomes null.
        /// </summary>
        private Option<LevelData> preloadedLevel;

        /// <summary>
        /// True when the choice came from the file dialog. LoadGameScreen then does not treat a
        /// missing saveToLoad as a new game.
        /// </summary>
        bool loadedFromDebugMenu = false;

        /// <summary>
        /// Set by the menu or the dialog when a saved game is chosen. PreloadLevelData reads its
        /// mapfileName.
        /// </summary>
        private SaveGameStructure saveToLoad = null;
        /// <summary>
        /// Either the fixed new-game marker "dreamScene2" from the menu, or a map path picked in
        /// the dialog.
        /// </summary>
        private string mapToLoad = null;
        /// <summary>
        /// True only for a dialog-picked map path, and passed on to CreateNewGame.
        /// </summary>
        private bool fullPath = false;

        /// <summary>
        /// Seven rings centred on a shared point; Update turns each one by a slightly different
        /// amount per frame.
        /// </summary>
        TextureSprite[] circleClouds;
        /// <summary>
        /// Used in Draw for the version string.
        /// </summary>
        SpriteFont font;

        /// <summary>
        /// Both transitions take zero time, and the last checkpoint's level name is cleared
        /// whenever a title screen is constructed.
        /// </summary>
        public TitleScreen()
        {
            // With zero transition time the screen appears and disappears at once; any fading is
            // done by fadeAlpha in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0);
            GameInfo.lastCheckpoint.levelName = null;
        }

        /// <summary>
        /// Builds the whole scene: the layers, the backdrops, the logo and other overlays, the
        /// camera rig and the menu. Later methods depend on everything created here.
        /// </summary>
        public override void Initialize()
        {
            // Forces a full garbage collection before the scene's objects are allocated.
            System.GC.Collect();
            GameInfo.levelName = "TitleScreen";
            // Stops all sound and music, so only this screen's music, started later through
            // soundDelay, plays.
            AudioManager.StopAllSounds();
            AudioManager.StopMusic();

            sprites = new SpriteHandler(this);
            sprites.BackgroundColor = new Color(189, 169, 127);
            currentRoom = new Room();
            currentRoom.maxX = 2000;
            currentRoom.maxY = 2000;
            camera = new CameraMovement(sprites);
            camera.LayerScale = 1f;

            // Rows = maxY / tileHeight and columns = maxX / tileWidth, so the camera gets a grid
            // the size of the 2000 by 2000 room.
            Tile[,] map = new Tile[(currentRoom.maxY / Tile.tileHeight), (currentRoom.maxX / Tile.tileWidth)];
            camera.setMap(map);
            camera.currentRoom = currentRoom;
            // Each SpriteList takes two factors; the parallax layers below vary only the second
            // one, from 0.35 up to 1.2.
            layer1 = new SpriteList(sprites, 1f, 1f);
            SpriteList layer0 = new SpriteList(sprites, 0.0f, 0.0f);

            SpriteList parallax1 = new SpriteList(sprites, 1.0f, 0.35f);
            SpriteList parallax2 = new SpriteList(sprites, 1.0f, 0.4f);
            SpriteList parallax3 = new SpriteList(sprites, 1.0f, 0.6f);
            SpriteList parallax4 = new SpriteList(sprites, 1.0f, 0.8f);
            SpriteList layerz01 = new SpriteList(sprites, 1.0f, 1.2f);
            SpriteList layerz02 = new SpriteList(sprites, 1.0f, 1.0f);
            // Both factors are 0 and zoom ignores perspective; the logo, flag, credit strip and
            // arrow are placed on this layer.
            SpriteList layerzCloud = new SpriteList(sprites, 0.0f, 0.0f);
            layerzCloud.ZoomWithoutPerspective = true;
            menuLayer = new SpriteList(sprites, 1.0f, 1.0f);

            // The keys differ from the variable names: layer1 is "z01", layerz01 is "z02",
            // layerz02 is "z03", menuLayer is "z04" and layerzCloud is "z05".
            sprites.SetSpriteList("0", layer0);
            sprites.SetSpriteList("parallax1", parallax1);
            sprites.SetSpriteList("parallax2", parallax2);
            sprites.SetSpriteList("parallax3", parallax3);
            sprites.SetSpriteList("parallax4", parallax4);
            sprites.SetSpriteList("z01", layer1);
            sprites.SetSpriteList("z02", layerz01);
            sprites.SetSpriteList("z03", layerz02);
            sprites.SetSpriteList("z04", menuLayer);
            sprites.SetSpriteList("z05", layerzCloud);
            // Outside filming mode the logo may fade in as soon as the pan ends. In filming mode
            // it waits for a button press in Update.
            if (!DebugInfo.Filming)
            {
                fadeInOwlboyLogo = true; // zero delay - quit start
            }

            // Every cloud piece is placed at (-70, -64) on layer0 with its origin near its own
            // centre, so they stack around a single point. Only the seven array entries are
            // rotated later; the square and centre pieces stay fixed.
            int circleCloudsY = -64;
            int circleCloudsX = -70;
            circleClouds = new TextureSprite[7];
            TextureSprite squareCloud = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudSquare", 236, 236, circleCloudsX, circleCloudsY, layer0);
            squareCloud.origin = new Vector2(118, 118);
            TextureSprite centerCircleCloud = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCenter", 21, 21, circleCloudsX, circleCloudsY, layer0);
            centerCircleCloud.origin = new Vector2(10, 10);
            // The array runs roughly from the largest ring at index 0 (576 px) to the smallest at
            // index 6 (306 px). The asset numbers do not follow the indices at 1 and 2.
            circleClouds[6] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle7", 306, 306, circleCloudsX, circleCloudsY, layer0);
            circleClouds[6].origin = new Vector2(152, 153);
            circleClouds[5] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle6", 351, 351, circleCloudsX, circleCloudsY, layer0);
            circleClouds[5].origin = new Vector2(175, 175);
            circleClouds[4] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle5", 350, 350, circleCloudsX, circleCloudsY, layer0);
            circleClouds[4].origin = new Vector2(175, 175);
            circleClouds[3] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle4", 440, 446, circleCloudsX, circleCloudsY, layer0);
            circleClouds[3].origin = new Vector2(216, 223);
            circleClouds[2] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle2", 520, 520, circleCloudsX, circleCloudsY, layer0);
            circleClouds[2].origin = new Vector2(260, 260);
            circleClouds[1] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle3", 558, 558, circleCloudsX, circleCloudsY, layer0);
            circleClouds[1].origin = new Vector2(279, 279);
            circleClouds[0] = TextureSprite.CreateSprite(sprites, "TitleScreen\\cloudCircle1", 576, 576, circleCloudsX, circleCloudsY, layer0);
            circleClouds[0].origin = new Vector2(288, 288);

            // Distant islands and ships go on the two slowest parallax layers; addBackdrop
            // positions each one and adds it to its layer.
            addBackdrop("TitleScreen\\sprIslandBack_49x33", 49, 33, 1043, 360, parallax1);
			addBackdrop("TitleScreen\\sprPirateShipBack_24x31", 24, 31, 1180, 255, parallax1);
			addBackdrop("TitleScreen\\sprIslandMiddle_129x110", 129, 110, 915, 580, parallax2);
            addBackdrop("TitleScreen\\sprPirateShipFront_33x48", 33, 48, 1136, 275, parallax2);
			addBackdrop("TitleScreen\\sprIslandFront_182x163", 182, 163, 1066, 330, parallax2);

            // Both side clouds are drawn at three-quarter opacity.
            TextureSprite leftCloudBackdrop = addBackdrop("TitleScreen\\sprCloudLeftSide_325x274", 325, 274, 675, 800, parallax3);
            leftCloudBackdrop.Alpha = 0.75f;
            TextureSprite rightCloudBackdrop = addBackdrop("TitleScreen\\sprCloudRightSide2_228x469", 228, 469, 1103, 700, parallax4);
            rightCloudBackdrop.Alpha = 0.75f;

			// The house top starts at Y 0; the pan later moves it to houseY.
			sprHouseTop = addBackdrop("TitleScreen\\sprOtus_245x137_strip6", 245, 137, 678, 0, layer1);
			TextureSpriteAnimator houseAnimationTop = new TextureSpriteAnimator( sprites, 1 );
            // A six-frame looping animation, which matches the strip6 texture.
            houseAnimationTop.setAnimationDetails(0, 6, -1, 0, 0.14f, -1, "", 0, null);
            houseAnimationTop.active = true;
            houseAnimationTop.Loop = true;
            sprHouseTop.AddAnimator( houseAnimationTop );
            // The pan formula's value for the starting target Y of 1700: 750 - (1700 - 850) =
            // -100. The house sprites are only moved to it once the pan begins.
            houseY = -100;

            // The house middle and bottom start at 137 and 231 but are placed at houseY + 130 and
            // houseY + 383 once panning starts.
            sprHouseMiddle = addBackdrop("TitleScreen\\sprOtusHouseMiddle_281x462", 281, 462, 678, 137, layerz02);
			sprHouseBottom = addBackdrop("TitleScreen\\sprOtusHouseBottom_234x94_strip6", 234, 94, 726, 231, layerz02);
			TextureSpriteAnimator houseAnimationBottom = new TextureSpriteAnimator( sprites, 1 );
            houseAnimationBottom.setAnimationDetails(0, 6, -1, 0, 0.20f, -1, "", 0, null);
            houseAnimationBottom.active = true;
            houseAnimationBottom.Loop = true;
            sprHouseBottom.AddAnimator( houseAnimationBottom );

            addBackdrop("TitleScreen\\sprGrassPathway_340x170", 340, 170, 948, 1135, parallax4);
			addBackdrop("TitleScreen\\sprGrasshillBottom_400x600", 640, 600, 679, 1400, layer1);
			addBackdrop("TitleScreen\\sprLowerBranchLeft_88x86", 88, 86, 852, 1670, layerz01);
			addBackdrop("TitleScreen\\sprLowerBranchRight_136x140", 136, 140, 1075, 1650, layerz01);
            

            // Its texture is loaded here, it is centred at a quarter of the screen width at Y 58,
            // and it starts invisible; Update fades it in after the pan.
            owlboyLogo = new TextureSprite( sprites, "TitleScreen\\owlboyLogoDemo_201x103_strip5", 201, 103 );
            owlboyLogo.SpriteRenderer.loadTexture();
            owlboyLogo.setOriginMiddle();
            owlboyLogo.X = (int)(GameInfo.GameResolution.X / 4f);
            owlboyLogo.Y = 58;
            owlboyLogo.Alpha = 0;

            owlboyLogoAnims = new TextureSpriteAnimator( sprites, 1 );
            // Five frames. Update restarts this animation from frame 0 every 600 frames.
            owlboyLogoAnims.setAnimationDetails(0, 5, 0, 0, 0.1f, -1, "", 0, null);
            owlboyLogoAnims.active = true;

            owlboyLogo.AddAnimator( owlboyLogoAnims );
            layerzCloud.AddSprite( owlboyLogo );

            // Starts hidden, with a two-frame animator left inactive.
            sprFlag = new TextureSprite( sprites, "sprFlagLanguage18x13", 18, 13 );
            sprFlag.SpriteRenderer.loadTexture();
            sprFlag.X = 0;
            sprFlag.Y = 0;
            sprFlag.Alpha = 0;

            animFlag = new TextureSpriteAnimator(sprites, 1);
            animFlag.setAnimationDetails( 0, 2, 0, 0, 0.0f, -1, "", 0, null );
            animFlag.active = false;

            sprFlag.AddAnimator( animFlag );
            layerzCloud.AddSprite( sprFlag );

            sprDPapPresents = new TextureSprite(sprites, "TitleScreen\\sprDPadPresents_290x12", 290, 12);
            sprDPapPresents.SpriteRenderer.loadTexture();
            sprDPapPresents.setOriginMiddle();
            sprDPapPresents.X = (int)(GameInfo.GameResolution.X / 4f);
            sprDPapPresents.Y = (int)(GameInfo.GameResolution.Y / 4f);
            sprDPapPresents.Alpha = 0;
            layerzCloud.AddSprite( sprDPapPresents );
            
            // Starts with item 0 selected. The camera target starts at (1000, 1700), the top of
            // the pan.
            menuControl = new SaveMenuControl( sprites );
            menuControl.selectedItem = 0;
            cameraTarget = new Sprite();
            cameraTarget.X = 1000;
            cameraTarget.Y = (int)cameraPosY;
            // Attaching the menu control as an animator lets it update each frame with the camera
            // target.
            cameraTarget.AddAnimator( menuControl );

            // The camera is fixed onto the target sprite on layer1, so moving cameraTarget.Y moves
            // the view.
            camera.setCurrentLayer( layer1 );
            layer1.AddSprite( cameraTarget );

            camera.setTarget( cameraTarget );
            camera.fixTarget();

            // This must come after menuControl, menuLayer and currentRoom exist, since every
            // bubble uses them.
            addMenuItems( menuControl );

            // A separate sprite carries the camera as its animator, so the camera updates as part
            // of layer1.
            Sprite target = new Sprite();
            target.AddAnimator(camera);
            layer1.AddSprite(target);

            // Both the sprite handler and Input get this camera; Update sets Input.camera again
            // every frame.
            sprites.Camera = camera;
            Input.camera = camera;
            arrow = new TextureSprite( sprites, "arrow", 14, 14 );
            arrow.Alpha = 0;
            arrow.spriteID = "arrow";
            camera.CrossHairSprite = arrow;
            // Four single-frame animations, indexed 0 to 3.
            TextureSpriteAnimator arrowAnims = new TextureSpriteAnimator( sprites, 4 );
            arrowAnims.setAnimationDetails( 0, 1, -1, 0, 0, -1, "", 0, null);
            arrowAnims.setAnimationDetails( 1, 1, -1, 0, 0, -1, "", 0, null);
            arrowAnims.setAnimationDetails( 2, 1, -1, 0, 0, -1, "", 0, null);
            arrowAnims.setAnimationDetails( 3, 1, -1, 0, 0, -1, "", 0, null);
            arrow.AddAnimator( arrowAnims );
            layerzCloud.AddSprite( arrow );

            // Both keyboard states start from the same snapshot.
            currentInputKeyboard = Keyboard.GetState();
            lastInputKeyboard = Keyboard.GetState();

            font = TextureHandler.LoadSharedFont("SpriteFont1");

        }

        /// <summary>
        /// Runs on the background thread started once from Update. It loads step and flap sounds,
        /// named sounds, shared textures, fonts, a shader, the Otus texture set and three character
        /// sheets, then registers tiles. GameInfo.PreloadingDone is set as the last step, so it
        /// only becomes true after every earlier load call has returned.
        /// </summary>
        private void PreloadContent()
        {
            // Loads the sounds step1 through step6.
            for (int i = 0; i < 6; i++)
            {
                string step = "step" + (i + 1);
                AudioManager.PreloadSound(step);
            }
            // Loads the sounds flap1 through flap4.
            for (int i = 0; i < 4; i++)
            {
                string flap = "flap" + (i + 1);
                AudioManager.PreloadSound(flap);
            }

            AudioManager.PreloadSounds("strike2", "sndEnemyDeath", "sndHit", "shootLaser", 
                                       "sndOtusLand", "sndOtusJump", "kickoff", "sndSpinAttack", "sndWingFlapBig02", "sndHeavyFlap01", "sndGunCharge02");
            
            TextureHandler.LoadSharedTexture("speechBubble");
            TextureHandler.LoadSharedTexture("explosion_big");
            TextureHandler.LoadSharedTexture("Emotes");
            TextureHandler.LoadSharedFont("SpriteFont1");
            TextureHandler.LoadSharedFont("buttonFont");
            TextureHandler.LoadSharedShader("solidColor");

            TextureHandler.LoadSharedTexture("Pickups");

            TextureHandler.LoadSharedTexture("explosion_big");
            TextureHandler.LoadSharedTexture("sprite");
            TextureHandler.LoadSharedTexture("white");
            TextureHandler.LoadSharedTexture("Numbers");

            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\btnrt_strip3");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\btnrb_strip3");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\btnlt_strip3");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\btnlb_strip3");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\joyright_35x28_strip4");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\joyup_35x28_strip4");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\joyleft_35x28_strip4");
            TextureHandler.LoadSharedTexture("buttons\\oldbuttons\\joydown_35x28_strip4");

            TextureHandler.LoadSharedTexture("GUI");
            TextureHandler.LoadSharedTexture("sprcooldownicon_28x28_strip47");
            TextureHandler.LoadSharedTexture("imgstatusicons");
            TextureHandler.LoadSharedTexture("sprkeyfly_20x36_strip2");
            TextureHandler.LoadSharedTexture("HUD\\sprgunnerhudcooldown_34x28_strip49");
            TextureHandler.LoadSharedTexture("HUD\\sprgunnerhudflash_34x28_strip6");
            TextureHandler.LoadSharedTexture("HUD\\sprgunnerhudready_34x28");

            TextureHandler.LoadSharedTexture("sprGeddyLegsIdle_64x70");
            TextureHandler.LoadSharedTexture("sprgeddylegsrun_64x70_strip6");
            TextureHandler.LoadSharedTexture("sprgeddylegsbackwards_64x70_strip6");
            TextureHandler.LoadSharedTexture("sprgeddyupperbodyshoot_64x70");
            TextureHandler.LoadSharedTexture("sprgeddyshootair_64x70");
            TextureHandler.LoadSharedTexture("bullets//sprchargeloopgreen_74x74_strip9");
            TextureHandler.LoadSharedTexture("bullets//sprchargefinishedgreen_74x74_strip13");
            TextureHandler.LoadSharedTexture("bullets//sprchargefinishedloopgreen_74x74_strip5");

            TextureHandler.LoadSharedTexture("arrow");

            TextureHandler.LoadSharedTexture("levels\\level2\\alphonsesheet115x110");
            TextureHandler.LoadSharedTexture("levels//level2//spralphuppershootup_115x110_strip7");
            TextureHandler.LoadSharedTexture("levels//level2//spralphuppershootstraight_115x110_strip7");
            TextureHandler.LoadSharedTexture("levels//level2//spralphuppershootdown_115x110_strip7");
            TextureHandler.LoadSharedTexture("levels//level2//spralphjump_115x110");
            TextureHandler.LoadSharedTexture("levels//level2//spralphonsegun90x51");
            TextureHandler.LoadSharedTexture("spiderman");
            TextureHandler.LoadSharedTexture("sprkernelle100x100");
            TextureHandler.LoadSharedTexture("dust");
            TextureHandler.LoadSharedTexture("mechanicBullet");
            TextureHandler.LoadSharedTexture("alphonseBullet_strip4");
            TextureHandler.LoadSharedTexture("levels\\rings\\particle");
            TextureHandler.LoadSharedTexture("heroshadow");
            TextureHandler.LoadSharedTexture("characters\\geddy\\spr_mechanic_96x96");
            TextureHandler.LoadSharedTexture("characters\\geddy\\sprwebbed");
            TextureHandler.LoadSharedTexture("characters\\geddy\\sprwebbedtalk_strip9");
            TextureHandler.LoadSharedTexture("characters\\geddy\\sprthrown");
            TextureHandler.LoadSharedTexture("characters\\geddy\\sprflailstart_strip3");
            TextureHandler.LoadSharedTexture("characters\\geddy\\sprflailloop_strip8");
            TextureHandler.LoadSharedTexture("characters\\geddy\\sprflailend_strip2");
            TextureHandler.LoadSharedTexture("mechanicbullet2");
            TextureHandler.LoadSharedTexture("mechanic_arm");
            TextureHandler.LoadSharedTexture("spr_whitepixel_2x2");

            TextureHandler.LoadSharedTexture("effects\\feetdust_21x12_strip9");
            TextureHandler.LoadSharedTexture("effects\\sprpickupeffect_67x26_strip7");
            TextureHandler.LoadSharedTexture("effects\\sprparticle4_2x2_strip10");
            TextureHandler.LoadSharedTexture("effects\\sprparticle1_2x2_strip13");
            TextureHandler.LoadSharedTexture("effects\\sprparticle2_2x2_strip33");
            TextureHandler.LoadSharedTexture("sprsmoke_37x25");
            TextureHandler.LoadSharedTexture("teleporteffect");
            TextureHandler.LoadSharedTexture("effects\\buckshot_16x14_strip10");
            TextureHandler.LoadSharedTexture("effects\\muzzle2_27x101");
            TextureHandler.LoadSharedTexture("sprhitsteam_37x12_strip8");
            TextureHandler.LoadSharedTexture("sprhitsteam_20x26_strip14");
            TextureHandler.LoadSharedTexture("sprhitsteam_39x12_strip12");
            TextureHandler.LoadSharedTexture("sprwhitecircle_64x64");
            TextureHandler.LoadSharedTexture("sprlandingdust_79x50_strip8");
            TextureHandler.LoadSharedTexture("bullets\\sprroundbullet_8x8_strip8");
            TextureHandler.LoadSharedTexture("effects\\flairgreen_35x37_strip12");
            TextureHandler.LoadSharedTexture("effects\\explosionpart1_110x125_strip10");
            TextureHandler.LoadSharedTexture("effects\\explosionpart2_110x125_strip11");
            TextureHandler.LoadSharedTexture("effects\\spreadcloud_143x78_strip14");

            // Each name is loaded with the "Characters\Otus\" prefix in the loop below.
            string[] otusAssets = {"hero", "hero2", "otusDream_112x96", "sprOtusSpreadWings_112x96_strip9", "sprOtusDive_strip5", "sprOtusFallingEyesOpen_112x96_strip4",
                                   "sprOtusShock_112x96_strip5", "sprOtusShockPart2_112x96", "sprOtusStumble_112x96_strip9", "sprOtusDeathSpin_strip9", 
                                   "sprOtusDie_112x96_strip12", "sprOtusTreasure_strip7", "sprOtusDashSide", "sprOtusDrink_112x96_strip16", "sprOtusPowerup_112x96_strip8",
                                   "sprOtusStand", "sprOtusCower_112x96_strip10", "sprOtusCowerEnd_112x96_strip2", "sprOtusDepressedStart_strip4",
                                   "sprOtusDepressedDown_strip2", "sprOtusDepressedUp_strip2", "sprOtusDepressedRecover_strip2", 
                                   "sprOtusNervousStart_strip4", "sprOtusNervousL_strip2", "sprOtusNervousR_strip2", "sprOtusNervousEnd_strip3", 
                                   "sprOtusSmile_strip4", "sprOtusSubtleNervousBegin_strip4", "sprOtusSubtleNervous_strip6", "sprOtusSubtleNervousEnd_strip1", 
                                   "sprOtusEnterDoor_112x96_strip13", "sprOtusEat_strip5", "sprThrow_strip6", "sprWebbed", "sprGrab_strip2", "sprOtusWalkSerious_strip8",
                                   "sprOtusWalkBlank_strip8", "sprOtusWalkSad_strip8", "startRun_strip5", "turnToRun_strip5", "startToFly_strip8", "turnToFly_strip9", 
                                   "flyUpStart_strip8", "flyDownStart_strip6", "run_strip8", "otusTiredFlight_strip8", "startToFlyCarry_strip8", "turnToFlyCarry_strip9", 
                                   "flyUpStartCarry_strip8", "flyDownStartCarry_strip6", "recoverFromStun_strip4", "recoverSlowly_strip9", "roll_strip8",
                                   "rollGround_strip6", "turnBack_strip9"};
            foreach (string textureName in otusAssets)
            {
                TextureHandler.LoadSharedTexture("Characters\\Otus\\" + textureName);
            }
            // These sprites are built only so their renderers load the textures; the sprites
            // themselves are not kept.
            TextureSprite mechanicSprite = new TextureSprite(sprites, 64, 70, new string[] { "mechanic" });
            mechanicSprite.SpriteRenderer.loadTexture();
            TextureSprite alphonseSprite = new TextureSprite(sprites, 115, 110, new string[] { "Levels\\Level2\\alphonsesheet115x110" });
            alphonseSprite.SpriteRenderer.loadTexture();
            TextureSprite spidermanSprite = new TextureSprite(sprites, 128, 128, new string[] { "spiderman" });
            spidermanSprite.SpriteRenderer.loadTexture();
            // Registers eight tiles with LevelCreator, each with a null final argument.
            LevelCreator.AddNewTile(0, 0, 0, 0, null);
            LevelCreator.AddNewTile(1, 0, 0, 0, null);
            LevelCreator.AddNewTile(6, 2, 0, 0, null);
            LevelCreator.AddNewTile(7, 2, 0, 0, null);
            LevelCreator.AddNewTile(0, 3, 0, 0, null);
            LevelCreator.AddNewTile(1, 3, 0, 0, null);
            LevelCreator.AddNewTile(4, 3, 0, 0, null);
            LevelCreator.AddNewTile(5, 3, 0, 0, null);
            // This signals that preloading has finished; it is written only after all the loads
            // above.
            GameInfo.PreloadingDone = true;
        }

        /// <summary>
        /// Runs on the level preload thread. It takes the path from the chosen saved game, or from
        /// mapToLoad if no save is set, and stores LevelCreator's attempt before marking the
        /// preload complete.
        /// </summary>
        private void PreloadLevelData()
        {
            string levelPath = saveToLoad != null ? saveToLoad.mapfileName : mapToLoad;
            preloadedLevel = LevelCreator.TryPreloadLevelData(levelPath);
            levelPreloadCompleted = true;
        }

		/// <summary>
		/// Creates a sprite from the named texture and size, places it at (x, y), adds it to the
		/// given layer and returns it so the caller can set alpha or attach animators.
		/// </summary>
		private TextureSprite addBackdrop( string sprName, int width, int height, int x, int y, SpriteList layer )
        {
            TextureSprite backdrop = new TextureSprite( sprites, sprName, width, height );
            backdrop.X = x;
            backdrop.Y = y;
            layer.AddSprite( backdrop );
            return backdrop;

        }

        /// <summary>
        /// Builds one bubble per .sav file in the save folder, labelled "File 1", "File 2" and so
        /// on in the order GetFiles returns. Outside GDC mode, a "Continue" bubble is put first if
        /// any file path contains "save0". For example, with two saves including save0, the indices
        /// are Continue 0, File 1 at 1 and File 2 at 2.
        /// </summary>
        private void addMenuItems( SaveMenuControl menuControl )
        {
            
            // A single manager with a null argument is shared by every LoadGameItem made below.
            SaveGameManager tmpsgm = new SaveGameManager(null);

            string saveFolder = SaveGameManager.GetSaveFolder();
            DirectoryInfo directory = new DirectoryInfo(saveFolder);
            FileInfo[] saveFiles = directory.GetFiles("*.sav");

            Option<FileInfo> firstFile = Option.FirstOrDefault(saveFiles, file => file.FullName.Contains("save0"));

            int menuIndex = 0;
            if (!GameInfo.Options.GDCMode)
            {
                if (firstFile.HasValue)
                {
                    // The Continue bubble uses the overload that takes an int, passing 0 instead
                    // of a file name. It also uses the larger font, without the mini font.
                    var continueBubble = CreateLoadGameBubble(tmpsgm, "Continue", 0, menuIndex, false, -1);
                    // This overrides the labels CreateLoadGameBubble just set: Continue shows
                    // displayText, while file bubbles show tabText.
                    continueBubble.tabText = "";
                    continueBubble.displayText = "Continue";
                    menuIndex += 1;
                }
            }

            for (int i = 0; i < saveFiles.Length; i++ )
            {
                string saveDisplayString = "File " + (i + 1);
                var saveFile = saveFiles[i].FullName;
                CreateLoadGameBubble(tmpsgm, saveDisplayString, saveFile, menuIndex);
                menuIndex += 1;
            }
        }

        /// <summary>
        /// Makes a hidden speech bubble at X 500, styled as a menu entry, and registers a MenuItem
        /// animator for it with menuControl. Y is 800, plus 50 in GDC mode, plus 44 per index;
        /// index 2 in GDC mode gives 800 + 50 + 88 = 938. The bubble is not added to a layer here;
        /// both callers do that.
        /// </summary>
        private SpeechBubbleSprite CreateMenuItem(int menuIndex, bool withMiniFont = true, int? absolutePosition = null, int? yOffset = null)
        {
            SpeechBubbleSprite tmpsprite;

            if (withMiniFont)
            {
                tmpsprite = new SpeechBubbleSprite(sprites, "speechBubble", "SpriteFont3", "miniFont");
            }
            else
            {
                tmpsprite = new SpeechBubbleSprite(sprites, "speechbubble", "SpriteFont3");
            }
            
            int extraOffset = GameInfo.Options.GDCMode ? 50 : 0;

            tmpsprite.textColor = new Color(69, 41, 43);
            SpeechBubbleRenderer tmpRenderer = tmpsprite.SpriteRenderer as SpeechBubbleRenderer;
            tmpRenderer.showArrow = false;
            tmpRenderer.SpeechBubbleTileHeight = 13;
            tmpRenderer.SpeechBubbleTileWidth = 6;
            tmpRenderer.CenterText = true;
            tmpsprite.X = 500;
            tmpsprite.Y = 800 + extraOffset + (44 * menuIndex);
            tmpsprite.Visible = false;
            // Keeps the bubble updating while it is off screen, since the menu starts below the
            // view.
            tmpsprite.UpdateOffscreen = true;
            MenuItem tmpmenuitem = new MenuItem(sprites, tmpRenderer, menuIndex, currentRoom, menuControl, tmpsprite);
            tmpsprite.AddAnimator(tmpmenuitem);
            menuControl.AddMenuItem(tmpmenuitem);
            return tmpsprite;
            
        }

        /// <summary>
        /// The Continue variant: it gives its LoadGameItem an int instead of a file name, adds it
        /// to menuControl.LoadedGames and puts the bubble on menuLayer.
        /// </summary>
        private SpeechBubbleSprite CreateLoadGameBubble(SaveGameManager saveGameManager, string label, int yPosition, int menuIndex, bool withMiniFont = true, int? yOffset = null)
        {
            SpeechBubbleSprite tmpMenuItem = CreateMenuItem(menuIndex, withMiniFont, null, yOffset);
            tmpMenuItem.displayText = "";
            tmpMenuItem.tabText = label;
            LoadGameItem tmpLoadGameItem = new LoadGameItem(sprites, saveGameManager, yPosition);
            tmpMenuItem.AddAnimator(tmpLoadGameItem);
            menuControl.LoadedGames.Add(tmpLoadGameItem);
            tmpMenuItem.AddToLayer(menuLayer);
            return tmpMenuItem;
        }

        /// <summary>
        /// The per-file variant: it always uses the mini font, and its LoadGameItem is built from
        /// the save's full path.
        /// </summary>
        private SpeechBubbleSprite CreateLoadGameBubble(SaveGameManager saveGameManager, string label, string fileName, int menuIndex)
        {
            SpeechBubbleSprite tmpMenuItem = CreateMenuItem(menuIndex);
            tmpMenuItem.displayText = "";
            tmpMenuItem.tabText = label;
            LoadGameItem tmpLoadGameItem = new LoadGameItem(sprites, saveGameManager, fileName);
            tmpMenuItem.AddAnimator(tmpLoadGameItem);
            menuControl.LoadedGames.Add(tmpLoadGameItem);
            tmpMenuItem.AddToLayer(menuLayer);
            return tmpMenuItem;
        }

        /// <summary>
        /// The content manager is created only once. Sprite textures are loaded and the sprite
        /// batch is given this screen's camera before the base class runs.
        /// </summary>
        public override void LoadGraphicsContent( bool loadAllContent )
        {
            if(content == null)
                content = new ContentManager( ScreenManager.Game.Services );
            
            sprites.LoadTextures();
            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.resize( ScreenManager );

            base.LoadGraphicsContent( loadAllContent );
        }

        /// <summary>
        /// Passes the new device to the sprite handler before the base class handles it.
        /// </summary>
        public override void ResizeAndReload(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            sprites.ResizeAndReload( device );
            base.ResizeAndReload( device );
        }


        /// <summary>
        /// Each frame: starts asset preloading once, and then, only while uncovered and focused,
        /// runs the music delay, credit fade, pan, logo and menu fade-ins, quit keys, cloud spin,
        /// intro skip, menu selection, the debug file dialog, sprite updates and the exit fade.
        /// </summary>
        public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

            // GameInfo.PreloadingStarted is shared, so PreloadContent runs once per process even
            // if another TitleScreen is created. Background threads do not keep the process alive.
            if (!GameInfo.PreloadingStarted)
            {
                GameInfo.PreloadingStarted = true;
                assetPreloadThread = new Thread(() => PreloadContent());
                assetPreloadThread.IsBackground = true;
                assetPreloadThread.Start();
            }

            // Input.camera is set again each frame, even while the screen is covered.
            Input.camera = camera;

            if (!coveredByOtherScreen && !otherScreenHasFocus)
            {
                currentInputKeyboard = Keyboard.GetState();

                if (soundDelay > 0)
                {
                    soundDelay -= 1;
                    if (soundDelay == 0)
                    {
                        AudioManager.PlayMusicGround("musicTitlescreen", 0, 0, 0.5f, 0.5f, false, true);
                    }
                }

                if (fadeDPadPresents)
                {
                    if (sprDPapPresents.Alpha > 0)
                    {
                        sprDPapPresents.Alpha -= 0.01f;
                    }
                }
                else
                {
                    // Once the target rises above 1550, which is 150 pixels into the pan, the
                    // credit strip starts fading; the flag is never cleared.
                    if (cameraTarget.Y < 1550)
                    {
                        fadeDPadPresents = true;
                    }
                }
                owlboyLogoAnimCooldown -= 1;
                if (owlboyLogoAnimCooldown <= 0)
                {
                    owlboyLogoAnimCooldown = 600;
                    owlboyLogoAnims.setAnimation(0, true, 0);
                }
                // Greater Y means lower. The target keeps panning upward until it reaches 850.
                if (cameraTarget.Y > 850)
                {
                    if (cameraPanCooldown > 0)
                    {
                        cameraPanCooldown -= 1;
                    }
                    else
                    {
                        cameraPosY -= cameraTargetSpeed;
                        if (cameraTargetSpeed > 0.1)
                        {
                            cameraTargetSpeed -= 0.009447f;
                        }
                        // The float position is floored into the sprite's int Y; the house moves
                        // from that rounded value.
                        cameraTarget.Y = (int) Math.Floor(cameraPosY);
                        houseY = 750 - ( cameraTarget.Y - 850 );
                        sprHouseTop.Y = (int)houseY;
                        sprHouseMiddle.Y = (int)houseY + 130;
                        sprHouseBottom.Y = (int)houseY + 383;
                    }
                }
                else
                {
                    // At the stop point the logo fades in by 0.005 a frame, taking 200 frames from
                    // 0 to 1.
                    cameraTargetSpeed = 0;
                    if (fadeInOwlboyLogo)
                    {
                        if (owlboyLogo.Alpha < 1)
                        {
                            owlboyLogo.Alpha += 0.005f;
                        }
                    }

                    if ( !DebugInfo.Filming )
                    {
                        // At half logo alpha, about 100 frames after the stop, the menu is shown
                        // and StartSlide runs once, since showMenuButtons guards it.
                        if (owlboyLogo.Alpha >= 0.5f)
                        {
                            if (!menuControl.showMenuButtons)
                            {
                                menuControl.showMenuButtons = true;
                                menuControl.StartSlide( );
                            }

                            if ( arrow.Alpha < 1 )
                            {
                                arrow.Alpha += 0.01f;
                            }
                        }
                    }
                }

                Input currentInput = Input.State;

                // Back on gamepad one, or Escape, quits the game immediately.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                {
                    ScreenManager.Game.Exit();
                }
                else
                {
                    KeyboardState key = Keyboard.GetState();
                    if (key.IsKeyDown(Keys.Escape))
                    {

                        ScreenManager.Game.Exit();
                    }
                }

                // Ring i turns by Utility.ToRadians(0.01 - 0.001 * i) per frame, and even-indexed
                // rings get an extra 0.01 from the next loop. Ring 0 gets 0.02, ring 1 gets 0.009
                // and ring 6 gets 0.014, so alternate rings counter-pace each other.
                float cloudAngleMod = 0.01f;
                for (int i = 0; i < circleClouds.Length; i++ )
		        {
                    circleClouds[i].angle += Utility.ToRadians(cloudAngleMod);
                    cloudAngleMod -= 0.001f;
		        }
                for (int i = 0; i < circleClouds.Length; i += 2)
                {
                    circleClouds[i].angle += Utility.ToRadians(0.01f);
                }
                
                bool a = currentInput.APressed;
				bool b = currentInput.BPressed;
				bool x = currentInput.XPressed;
				bool y = currentInput.YPressed;
                
				// While filming, any button, key or the exitGame flag only lets the logo start
				// fading in.
				if (DebugInfo.Filming)
                {
                    bool keyboardPressed = Keyboard.GetState().GetPressedKeys().Length > 0;
                    if (a || b || x || y || keyboardPressed || GameInfo.exitGame)
                    {
                        fadeInOwlboyLogo = true;
                    }
                }
                else
                {
                    // While still panning, any button, key or exitGame jumps straight to the end
                    // of the intro. The target snaps to 850, the house to 750 and the logo to 0.5,
                    // so the next frame takes the stopped branch and shows the menu.
                    if (cameraTarget.Y > 850)
                    {
                        bool keyboardPressed = Keyboard.GetState().GetPressedKeys().Length > 0;
                        if (a || b || x || y || keyboardPressed || GameInfo.exitGame)
                        {
                            cameraTarget.Y = 850;
                            houseY = 750;
                            sprHouseTop.Y = (int)houseY;
                            sprHouseMiddle.Y = (int)houseY + 130;
                            sprHouseBottom.Y = (int)houseY + 383;
                            
                            owlboyLogo.Alpha = 0.5f;

                            fadeDPadPresents = true;
                            sprDPapPresents.Alpha = 0;

                            // exitGame is cleared here so the same flag does not also act on the
                            // menu.
                            GameInfo.exitGame = false;
                            AudioManager.PlaySound("TitleScreenSkipMenu", "sndSkipMenu");
                        }
                    }
                }


                // Runs once per screen, when the menu is shown and an item is selected outside
                // delete mode. It records the slot, fades the music and starts the exit fade.
                if (menuControl.showMenuButtons && selectedSlot == 0 && !fadeOwlboyLogo && menuControl.selected && !menuControl.IsDeleteMode)
                {
                    selectedSlot = menuControl.selectedItem;

                    AudioManager.FadeGroundMusic();
                    
                    fadeOwlboyLogo = true;

                    var selectedItem = menuControl.MenuItems[menuControl.selectedItem];
                    // Every menu item is expected to carry a LoadGameItem animator, which supplies
                    // the saved game for its slot.
                    var loadGameItem = selectedItem.Self.MustGetAnimator<LoadGameItem>();
                    var loadedGame = loadGameItem.getLoadedGame();
                    if (loadedGame != null)
                    {
                        saveToLoad = loadedGame;

                        string levelName = loadedGame.mapfileName.Split('\\').LastOrDefault();
                        if (levelName != null)
                        {
                            // Only the first selection starts the preload thread. It stores into
                            // preloadedLevel, which LoadGameScreen reads later.
                            if (levelPreloadThread == null)
                            {
                                levelPreloadThread = new Thread(() => PreloadLevelData());
                                levelPreloadThread.IsBackground = true;
                                levelPreloadThread.Start();

                                LevelCreator.RegisterPreloadThread(levelPreloadThread);
                            }
                        }
                    }
                    else
                    {
                        // No saved game behind the item means a new game; LoadGameScreen turns
                        // this marker into CreateNewGame for the chosen slot.
                        mapToLoad = "dreamScene2";
                    }
                }
                UpdateLevelSelectButton(currentInput);

                //Update stuff
                sprites.Update(gameTime);

                // The logo fades 0.02 a frame and is clamped at 0. Loading starts once fadeAlpha
                // reaches 2, and alreadyLoading stops a second call.
                if (fadeOwlboyLogo)
                {
                    if (owlboyLogo.Alpha >= 0)
                    {
                        owlboyLogo.Alpha -= 0.02f;
                        if (owlboyLogo.Alpha <= 0)
                        {
                            owlboyLogo.Alpha = 0;
                        }
                    }

                    fadeAlpha += 0.05f;
                    if (fadeAlpha >= 2 && !alreadyLoading)
                    {
                        alreadyLoading = true;
                        AudioManager.FadeGroundMusic();
                        AudioManager.FadeFlyingMusic();
                        LoadingScreen.Load(ScreenManager, LoadGameScreen, true, false);
                    }
                }
            }
            lastInputKeyboard = currentInputKeyboard;
		}
        /// <summary>
        /// Called through LoadingScreen.Load. With no mapToLoad it moves to the saved game's map,
        /// or starts a new game when neither a save nor the debug menu supplied one. "dreamScene2"
        /// creates a new game in the selected slot. Any other map path goes to CreateNewGame with
        /// fullPath and any preloaded level.
        /// </summary>
        private void LoadGameScreen(object sender, EventArgs e)
        {
            if (mapToLoad == null)
            {
                bool isNewGame = !loadedFromDebugMenu && saveToLoad == null;
                LevelCreator.MoveToMap(saveToLoad, null, null, isNewGame, null, null, false, preloadedLevel.OrElse(null), Transitions.CircleFade, 1f);
            }
            else
            {
                int fileChosen = menuControl.selectedItem;
                if (mapToLoad == "dreamScene2")
                {
                    LevelCreator.CreateNewGame(fileChosen);
                }
                else
                {
                    LevelCreator.CreateNewGame(mapToLoad, fullPath, fileChosen, preloadedLevel: preloadedLevel.OrElse(null), transitionType: Transitions.ColorFade);
                }
            }
        }
        /// <summary>
        /// Uses the same batch settings as Draw. The base class and then the sprite handler render
        /// their targets inside one Begin/End pair.
        /// </summary>
        public override void CreateRenderTargets( GameTime gameTime )
        {
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            
            base.CreateRenderTargets( gameTime );
            sprites.CreateRenderTargets( ScreenManager.SpriteBatch );
            ScreenManager.SpriteBatch.End();
        }
		/// <summary>
		/// Draws every layer, then the version string unless filming, then the side areas. The
		/// black overlay is drawn last: fadeAlpha 0.5 gives 127 after clamping and the int cast.
		/// </summary>
		public override void Draw( GameTime gameTime )
		{
			ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.GraphicsDevice.Clear( backdropColor );
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            
			sprites.Draw( ScreenManager.SpriteBatch );

            if (!DebugInfo.Filming)
                ScreenManager.SpriteBatch.DrawString(font, GameInfo.Version, new Vector2(320, 2), Color.FromNonPremultiplied(0, 0, 0, 48), 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();

            ScreenManager.FadeBackBufferToBlack((int)Utility.Clamp(fadeAlpha * 255, 0, 255));
        }

        /// <summary>
        /// Tab or F8, or the level menu button when it exists, opens a file dialog. F8 starts in
        /// Content\Saves, and the others start in Content\Maps. If the picked file loads as a saved
        /// game, it goes to slot 0. Otherwise it is treated as a map path with fullPath set. Either
        /// way the exit fade starts.
        /// </summary>
        private void UpdateLevelSelectButton(Input currentInput)
        {
            bool pushedButton = currentInput.KeyPressed(Keys.Tab);
            bool pushedOtusButton = currentInput.KeyPressed(Keys.F8);

            if (levelMenu != null)
            {
                Vector2 mousePos = Input.adjustedMousePos;
                var buttonRect = levelMenu.DestinationRect;
                var mousePointPos = mousePos.AsPoint();

                // With mouse control, X, A or Y counts only while the pointer is inside the
                // button. Without it, LB, RB or Tab counts.
                if (Input.mouseControl)
                {
                    if(buttonRect.Contains(mousePointPos))
                    {
                        if (currentInput.X || currentInput.A || currentInput.Y)
                            pushedButton = true;
                    }
                }
                else
                {
                    if (currentInput.LBPressed || currentInput.RBPressed || currentInput.KeyPressed(Keys.Tab))
                        pushedButton = true;
                }

            }

            if (pushedOtusButton || pushedButton)
            {
                // Leaves full-screen mode before the dialog opens.
                if (ScreenManager.IsFullScreen)
                    ScreenManager.ToggleFullScreen();

                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

                var appStartPath          = System.Windows.Forms.Application.StartupPath;
                dialog.InitialDirectory = appStartPath + ( pushedOtusButton ? "\\Content\\Saves\\" : "\\Content\\Maps\\");

                // ShowDialog is modal, so Update waits here until the dialog closes; cancelling
                // changes nothing.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    fadeOwlboyLogo = true;

                    SaveGameManager saveGameManager = new SaveGameManager(null);
                    string path = dialog.FileName;

                    var savedGame = saveGameManager.GetSavedGame(path);
                    if (savedGame != null)
                    {
                        savedGame.saveSlot = 0;
                        saveToLoad = savedGame;
                    }
                    else
                    {
                        mapToLoad = path;
                        fullPath = true;
                    }
                    // This flag keeps a dialog-chosen map from being treated as a plain new game
                    // in LoadGameScreen.
                    loadedFromDebugMenu = true;

                }
            }
        }

        /// <summary>
        /// Restores the icon to 38 by 27 and resets the pulse phase. It dims the icon to 0.5 only
        /// if its alpha is exactly 1.
        /// </summary>
        private void ResetStretchButton()
        {
            optionsIcon.DestinationRect = new Rectangle(optionsIcon.DestinationRect.X, optionsIcon.DestinationRect.Y, 38, 27);
            stepTimer = 0.0f;

            if (optionsIcon.Alpha == 1.00f)
                optionsIcon.Alpha = 0.5f;
        }

        /// <summary>
        /// Size grows by s = 1 + 5·sin(stepTimer), which ranges from -4 to 6, so the width moves
        /// between 34 and 44 and the height between 23 and 33. A full cycle takes about 52 calls at
        /// 0.12 per call. All menu items are deselected while the icon is active.
        /// </summary>
        private void PulsateStretchButton()
        {
            float s = 1 + ((float)Math.Sin(stepTimer) * 5);
            menuControl.DeselectAll();
            optionsIcon.DestinationRect = new Rectangle(optionsIcon.DestinationRect.X, optionsIcon.DestinationRect.Y, (int)(38 + s), (int)(27 + s));
            optionsIcon.Alpha = 1;

            stepTimer += 0.12f;
        }

        /// <summary>
        /// On A, LT or X: windowed mode sets step 3. Full screen in Toggle stretch mode sets step
        /// 2. Any other full-screen mode cycles 0, 1, 2, 3 and back to 0.
        /// </summary>
        private void PressStretchButton(Input currentInput)
        {
            bool a = currentInput.APressed;
            bool b = currentInput.LTPressed;
            bool x = currentInput.XPressed;

            if (a || b || x)
            {
                if (ScreenManager.Graphics.IsFullScreen)
                {
                    if (ScreenManager.StretchMode == ScreenManagement.ScreenManager.Stretch.Toggle)
                    {
                        buttonStep = 2;
                    }
                    else
                    {
                        if (buttonStep == 3)
                            buttonStep = 0;
                        else
                            buttonStep += 1;
                    }
                }
                else
                {
                    buttonStep = 3;
                }
            }
        }
    }
}
