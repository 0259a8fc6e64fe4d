/*
 * Runs the intro dream scene as an AnimationController. The constructor builds the scene's sprites
 * (sky, Asio's face, background rocks and clouds, shades, island, fish, full-screen overlays),
 * registers them with MainGameFrame's layers and lookup lists, and starts the music. Update then
 * runs each frame, reading game flags and the hero's current animation number to drive the scene:
 * it queues the insult, escape and rock-cleared events, tints the filter red while Asio's face
 * plays animation 5, recycles the background rocks and clouds, and scrolls the sky by
 * backgroundVelocityY. Once the spawnDreamRocks flag is set it spawns throwable rocks into
 * rockList, a list it shares with the island's movement, and the otus_fall_to_earth flag switches
 * it into a phase where it moves the parent sprite down itself.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.Screens;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class ManagerIntroDream : AnimationController
    {
        TextureSprite asioFace;
        TextureSprite keyTutorial;
        TextureSprite background;
        /// <summary>
        /// Per-frame upward scroll of the sky, in pixels. Update subtracts it from backPosY each
        /// frame, adds 0.005 per frame while falling to earth, and bleeds it back toward 0 when the
        /// hero leaves animations 28 and 33.
        /// </summary>
        public float backgroundVelocityY = 0.25f;
        /// <summary>
        /// Float copy of the sky's Y, so fractional velocities build up before being truncated into
        /// background.Y.
        /// </summary>
        float backPosY = 0;

        TextureSprite speechBubbleLocator;
        TextureSprite[] insultBubbles;
        /// <summary>
        /// Frames until the next speed line spawns. The first line waits 30 frames of falling; each
        /// later one waits 2.
        /// </summary>
        int speedLineCooldown = 30;

        /// <summary>
        /// Same list instance handed to DreamIslandMovment in the constructor, so rocks added or
        /// removed here are seen by the island's movement too.
        /// </summary>
        List<ThrowableRockMovement> rockList;
        /// <summary>
        /// Set once, when spawnDreamRocks first appears, so AddPickupableRocks runs a single time.
        /// </summary>
        bool rocksAreActive = false;

        /// <summary>
        /// Holds the VelocityMovement of each near and far background rock, not the sprites; the
        /// sprites are reached through each mover's self.
        /// </summary>
        public List<VelocityMovement> backrockList;
        public List<VelocityMovement> cloudList;

        TextureSprite border;

        AsioFaceMovement asioFaceMove;

        TextureSprite island;
        List<TextureSprite> fishList;

        /// <summary>
        /// Index into insultBubbles. It starts at 1 so the first toggle in Update picks bubble 0.
        /// </summary>
        int currentInsult = 1;

        TextureSprite cameraLocatorFinal;
        /// <summary>
        /// Falling speed added to heroPos.Y each frame during the fall to earth. It grows by 0.01
        /// until it reaches 0.3.
        /// </summary>
        float heroVelocityY;
        /// <summary>
        /// Float position of the parent sprite during the fall. Vector2.Zero means it has not been
        /// captured yet, so it is read from the parent on the first falling frame.
        /// </summary>
        Vector2 heroPos = Vector2.Zero;

        TextureSpriteAnimator asioFaceAnims;

        TextureSprite dreamFilter;

        DreamFishMovement dreamFish1;
        DreamFishMovement dreamFish2;
        DreamFishMovement dreamFish3;

        /// <summary>
        /// True from when rocks spawn until intro_got_rid_of_rocks is queued, so that event is
        /// queued once.
        /// </summary>
        bool checkOnRocks = false;

        /// <summary>
        /// Frame countdown between insult events while the queueInsults flag is 1.
        /// </summary>
        int timer = 0; 

        /// <summary>
        /// Registers the three custom events first, because Update later queues them by name
        /// through MainGameFrame.availableEvents. Then it builds the scene's sprites, sets the
        /// camera on Asio's face and starts the music.
        /// </summary>
        public ManagerIntroDream(SpriteHandler spriteHandler) : base(spriteHandler)
        {
            //ADD CUSTOM EVENTS
            this._spriteHandler.AddCustomEvent("intro_got_rid_of_rocks");
            this._spriteHandler.AddCustomEvent("intro_otus_try_to_escape");
            this._spriteHandler.AddCustomEvent("intro_insults");
            

            //SET UP LIGHT
            TextureSprite coreLight = new TextureSprite("levels\\dream\\coreLight01", 135, 67);
            // Fixed scene coordinates on the 800x600 playfield.
            coreLight.X = 412;
            coreLight.Y = 438;
            coreLight.setOriginMiddle();
            coreLight.SpriteAnimators.Add(new SunGlareMovement(spriteHandler));
            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(coreLight);

            
            //Set up camera to eventually watch for when the hero gets to last location
            cameraLocatorFinal = new TextureSprite("black", 32, 32);
            cameraLocatorFinal.SpriteRenderer.loadTexture();
            cameraLocatorFinal.Visible = false;
            cameraLocatorFinal.X = 400;
            cameraLocatorFinal.Y = 500;
            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(cameraLocatorFinal);

            //SET UP BACKGROUND
            background = new TextureSprite("levels\\dream\\sky", 820, 600);
            background.SpriteRenderer.loadTexture();
            background.X = 0;
            background.Y = 0;
            // Top-left origin, so background.Y is the sky's top edge and the Y that Update writes
            // scrolls it directly.
            background.origin = new Vector2(0, 0);
            // The sky goes on listOfLayers[0], not on spriteLayer like most of the other sprites
            // here.
            Owlboy.Screens.MainGameFrame.listOfLayers[0].AddSprite(background);

            // Six textures. Their order matches the six animation slots set up on asioFaceAnims
            // below, and slot 5 (the seven-frame strip) is the one Update checks for.
            asioFace = new TextureSprite(new string[] { "levels\\dream\\asioFace_107x207", "levels\\dream\\asioTalk01_107x207_strip5", "levels\\dream\\asioTalk02_107x207_strip5",
                "levels\\dream\\asioTalk03_107x207_strip5", "levels\\dream\\asioTalk04_107x207_strip5", "levels\\dream\\asioAngry_107x207_strip7"}, 107, 207);
            asioFace.SpriteRenderer.loadTexture();
            asioFace.X = 400;
            asioFace.Y = 100;
            // Starts faint. Update clamps the alpha at 0.5 and stops any FadeInSprite animator
            // once it gets there.
            asioFace.Alpha = .25f;
            asioFace.setOriginMiddle();
            asioFace.spriteID = "Asio";
            // Another DepthMovement with -1000 is added to this sprite further down, so the face
            // ends up carrying two.
            asioFace.SpriteAnimators.Add(new DepthMovement(_spriteHandler, 0));

            //ADDING BACKGROUND ROCKS AND CLOUDS
            backrockList = new List<VelocityMovement>();
            cloudList = new List<VelocityMovement>();
            AddBackgroundRocks();
            AddBackgroundClouds();

            //END OF SETTING UP BACKGROUND
            MainGameFrame.npcList.Add(asioFace.spriteID, asioFace);
            asioFace.addListSubscription(MainGameFrame.npcList);

            // Kept at the camera's position plus 300 in Y by Update each frame, under the ID
            // "SpeechLocation".
            speechBubbleLocator = new TextureSprite("sprite", 32, 32);
            speechBubbleLocator.SpriteRenderer.loadTexture();
            speechBubbleLocator.X = 400;
            speechBubbleLocator.Y = 400;
            speechBubbleLocator.setOriginMiddle();
            speechBubbleLocator.spriteID = "SpeechLocation";
            MainGameFrame.npcList.Add(speechBubbleLocator.spriteID, speechBubbleLocator);
            speechBubbleLocator.addListSubscription(MainGameFrame.npcList);

            // Two hidden locators, "InsultLocation1" and "InsultLocation2". Update moves one of
            // them each time an insult event is queued, bubble 0 to X 0 and bubble 1 to X 2000.
            insultBubbles = new TextureSprite[2];
            for (int i = 0; i < insultBubbles.Length; i++)
            {
                insultBubbles[i] = new TextureSprite("sprite", 32, 32);
                insultBubbles[i].SpriteRenderer.loadTexture();
                insultBubbles[i].setOriginMiddle();
                insultBubbles[i].X = 0;
                insultBubbles[i].Y = 150;
                insultBubbles[i].Visible = false;
                insultBubbles[i].spriteID = "InsultLocation" + (i + 1);
                MainGameFrame.spriteLayer.AddSprite(insultBubbles[i]);
                MainGameFrame.npcList.Add(insultBubbles[i].spriteID, insultBubbles[i]);
                insultBubbles[i].addListSubscription(MainGameFrame.npcList);
            }

            //SET UP ASIO FACE 
            MainGameFrame.cameraMain.setTarget(asioFace);

            // Six animation slots. The second argument matches each texture's frame count (1, 5,
            // 5, 5, 5, 7), and slot 5 is the angry strip that Update watches to switch the dream
            // filter's tint.
            asioFaceAnims = new TextureSpriteAnimator(spriteHandler, 6);
            asioFaceAnims.setAnimationDetails(0, 1, 0, 0, .12f);
            asioFaceAnims.setAnimationDetails(1, 5, -1, 0, .12f);
            asioFaceAnims.setAnimationDetails(2, 5, -1, 0, .12f);
            asioFaceAnims.setAnimationDetails(3, 5, -1, 0, .12f);
            asioFaceAnims.setAnimationDetails(4, 5, -1, 0, .12f);
            asioFaceAnims.setAnimationDetails(5, 7, -1, 4, .12f);
            asioFaceAnims.active = true;
            asioFaceAnims.Loop = true;

            asioFace.SpriteAnimators.Add(asioFaceAnims);

            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(asioFace);
            asioFace.SpriteAnimators.Add(new DepthMovement(_spriteHandler, -1000));

            asioFaceMove = new AsioFaceMovement(_spriteHandler, asioFace);
            asioFace.SpriteAnimators.Add(asioFaceMove);

            //ADD SHADOW FINGERS
            AddShades();
            //END OF FINGER SHADOWS

            keyTutorial = new TextureSprite(new string[] { "sprKeyboardKey_20x23_strip2", "sprTrigger_20x23_strip2" }, 20, 23);
            keyTutorial.SpriteRenderer.loadTexture();
            keyTutorial.X = 402;
            keyTutorial.Y = 160;
            keyTutorial.Alpha = 0;
            keyTutorial.spriteID = "tutorialKey";
            keyTutorial.setOriginMiddle();
            TextureSpriteAnimator tutorial = new TextureSpriteAnimator(spriteHandler, 2);
            tutorial.setAnimationDetails(0, 2, -1, 0, .3f);
            tutorial.setAnimationDetails(1, 2, -1, 0, .3f);
            DepthMovement highDepth = new DepthMovement(spriteHandler, 2147483646);
            keyTutorial.SpriteAnimators.Add(highDepth);

            //READY ROCK CLEARING
            rockList = new List<ThrowableRockMovement>();


            AudioManager.playMusic("musicDreamPart1", "musicDreamPart1");
            AudioManager.playMusic("sndGustyWindLoop", "sndGustyWindLoop");
            // Lowers the wind loop through the cue's "Volume" variable, right after starting it,
            // so the cue is found playing.
            AudioManager.getPlayingCue("sndGustyWindLoop").SetVariable("Volume", -8);

            //ADD BORDER AND FRONT SHADER EFFECTS
            border = new TextureSprite("Levels\\Dream\\dreamBorder_408x306_strip4", 408, 306);
            border.SpriteRenderer.loadTexture();
            border.origin.X = 0;
            border.origin.Y = 0;
            // The border is 408x306 with a top-left origin. Subtracting 204 and 153, half of each
            // side, puts its centre on the camera's x and y. Update repeats this every frame to
            // keep it following the camera.
            border.X = (int)Owlboy.Screens.MainGameFrame.cameraMain.x - 204;
            border.Y = (int)Owlboy.Screens.MainGameFrame.cameraMain.y - 153;
            TextureSpriteAnimator borderAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            borderAnim.setAnimationDetails(0, 4, -1, 0, .12f);
            borderAnim.active = true;
            borderAnim.Loop = true;
            border.SpriteAnimators.Add(borderAnim);
            // The border, the filter (70000) and the two overlays (110000) get large DepthMovement
            // values, while the sky elements get negative ones.
            border.SpriteAnimators.Add(new DepthMovement(_spriteHandler, 100000));

            MainGameFrame.spriteLayer.AddSprite(border);

            // Update checks this sprite's Tint each frame to turn it red while Asio is angry and
            // back to white afterwards.
            dreamFilter = new TextureSprite("Levels\\Dream\\frontShader", 800, 600);
            dreamFilter.SpriteRenderer.loadTexture();
            dreamFilter.X = 0;
            dreamFilter.Y = 0;
            dreamFilter.SpriteAnimators.Add(new DepthMovement(_spriteHandler, 70000));

            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(dreamFilter);

            // Full-screen 800x600 black overlay, registered as "frontBlack" so scripted events can
            // reach it by ID. It starts opaque.
            TextureSprite frontBlack = new TextureSprite("black", 32, 32);
            frontBlack.SpriteRenderer.loadTexture();
            frontBlack.spriteID = "frontBlack";
            frontBlack.X = 0;
            frontBlack.Y = 0;
            frontBlack.DestinationRect.Width = 800;
            frontBlack.DestinationRect.Height = 600;
            frontBlack.SpriteAnimators.Add(new DepthMovement(_spriteHandler, 110000));
            MainGameFrame.spriteLayer.AddSprite(frontBlack);
            MainGameFrame.npcList.Add(frontBlack.spriteID, frontBlack);
            frontBlack.addListSubscription(MainGameFrame.npcList);

            // White counterpart of frontBlack, registered as "frontWhite". It starts at alpha 0.
            TextureSprite frontWhite = new TextureSprite("white", 32, 32);
            frontWhite.SpriteRenderer.loadTexture();
            frontWhite.spriteID = "frontWhite";
            frontWhite.X = 0;
            frontWhite.Y = 0;
            frontWhite.DestinationRect.Width = 800;
            frontWhite.DestinationRect.Height = 600;
            frontWhite.Alpha = 0;
            frontWhite.SpriteAnimators.Add(new DepthMovement(_spriteHandler, 110000));
            MainGameFrame.spriteLayer.AddSprite(frontWhite);
            MainGameFrame.npcList.Add(frontWhite.spriteID, frontWhite);
            frontWhite.addListSubscription(MainGameFrame.npcList);
            
            island = new TextureSprite("Levels\\Dream\\sprDreamIsland_208x65", 208, 65);
            island.SpriteRenderer.loadTexture();
            island.X = 400;
            island.Y = 250;
            island.spriteID = "island";
            island.setOriginMiddle();
            // Centres X, then overrides the origin's Y to 20, so the platform's anchor sits 20
            // pixels down from the top of the 65-pixel texture.
            island.origin.Y = 20;
            island.SpriteAnimators.Add(new DepthMovement(_spriteHandler, -1000));
            TextureSpriteAnimator islandAnim = new TextureSpriteAnimator(_spriteHandler, 3);
            islandAnim.active = true;
            islandAnim.setAnimationDetails(0,1, 0, 0, 0);
            islandAnim.setAnimationDetails(1, 7, 0, 0, .05f);
            islandAnim.setAnimationDetails(2, 7, 0, 0, .05f);
            island.SpriteAnimators.Add(islandAnim);
            // The collision box is 150x16, offset by (-75, -8), so it spans 75 pixels each side of
            // the anchor and 8 above and below. The same rectangle is also the island's only
            // obstacle rectangle.
            island.collisionDefinition = new Rectangle(-75,-8,150,16);
            island.ObstacleCollisionList = new Rectangle[1];
            island.ObstacleCollisionList[0] = island.collisionDefinition;
            island.collisionRect.Width = island.collisionDefinition.Width;
            island.collisionRect.Height = island.collisionDefinition.Height;
            island.IsPlatform = true;
            // The island's movement gets the shared rockList and the island animator.
            island.SpriteAnimators.Add(new DreamIslandMovment(_spriteHandler, rockList, islandAnim));
            // Registered both as an obstacle, which IsPlatform marks as standable, and in npcList
            // as "island". It starts at alpha 0.
            MainGameFrame.obstacleList.Add(island.spriteID, island);
            island.addListSubscription(MainGameFrame.obstacleList);
            MainGameFrame.npcList.Add(island.spriteID, island);
            island.addListSubscription(MainGameFrame.npcList);
            island.Alpha = 0;
            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(island);

            fishList = new List<TextureSprite>();

            // Three fish, "dreamFish1" to "dreamFish3", built the same way and all starting at
            // alpha 0. Their DreamFishMovement instances are kept in fields so Update can call
            // setSpeed on them when Asio turns angry.
            TextureSprite newFish = new TextureSprite("fish_nobowl", 64,64);
            newFish.SpriteRenderer.loadTexture();
            newFish.setOriginMiddle();
            newFish.X = 520;
            newFish.Y = 175;
            newFish.Alpha = 0;
            newFish.spriteID = "dreamFish1";
            TextureSpriteAnimator swimAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            swimAnim.setAnimationDetails(0, 6, -1, 0, .12f);
            swimAnim.setAnimation(0, true);
            swimAnim.active = true;
            newFish.SpriteAnimators.Add(swimAnim);
            // Initial values -0.5, 0.5 and -0.5 for the three fish.
            dreamFish1 = new DreamFishMovement(_spriteHandler, newFish, -.5f);
            newFish.SpriteAnimators.Add(dreamFish1);
            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(newFish);
            Owlboy.Screens.MainGameFrame.AddToNpcList(newFish);

            newFish = new TextureSprite("fish_nobowl", 64, 64);
            newFish.SpriteRenderer.loadTexture();
            newFish.setOriginMiddle();
            newFish.X = 552;
            newFish.Y = 159;
            newFish.Alpha = 0;
            newFish.spriteID = "dreamFish2";
            swimAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            swimAnim.setAnimationDetails(0, 6, -1, 0, .12f);
            swimAnim.setAnimation(0, true);
            swimAnim.active = true;
            newFish.SpriteAnimators.Add(swimAnim);
            dreamFish2 = new DreamFishMovement(_spriteHandler, newFish, .5f);
            newFish.SpriteAnimators.Add(dreamFish2);
            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(newFish);
            Owlboy.Screens.MainGameFrame.AddToNpcList(newFish);

            newFish = new TextureSprite("fish_nobowl", 64, 64);
            newFish.SpriteRenderer.loadTexture();
            newFish.setOriginMiddle();
            newFish.X = 584;
            newFish.Y = 191;
            newFish.Alpha = 0;
            newFish.spriteID = "dreamFish3";
            swimAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            swimAnim.setAnimationDetails(0, 6, -1, 0, .12f);
            swimAnim.setAnimation(0, true);
            swimAnim.active = true;
            newFish.SpriteAnimators.Add(swimAnim);
            dreamFish3 = new DreamFishMovement(_spriteHandler, newFish, -.5f);
            newFish.SpriteAnimators.Add(dreamFish3);
            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(newFish);
            Owlboy.Screens.MainGameFrame.AddToNpcList(newFish);

        }

        /// <summary>
        /// Called once per frame with the sprite this controller is attached to. The steps run in a
        /// fixed order: insult queueing, filter tint, hero escape checks, camera-bound sprites,
        /// background recycling, throwable rocks, camera locator, then the falling or slowing
        /// phase. The sky scroll is applied last, using the backgroundVelocityY that the earlier
        /// steps adjusted this frame.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // ContainsKey is checked first so a missing flag is skipped.
            if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("queueInsults") && MainGameFrame.CurrentPlayerInfo.gameFlags["queueInsults"] == 1)
            {
                // Trace: the first frame with the flag set finds timer at 0, queues an insult and
                // sets timer to 90, and the decrement below makes it 89. It counts down to 0 on
                // the 90th frame and fires again on the next one, so insults come every 90 frames,
                // alternating between the two bubbles.
                if (timer == 0)
                {
                    if (currentInsult == 0)
                    {
                        currentInsult = 1;
                    }
                    else
                    {
                        currentInsult = 0;
                    }

                    // The insult event is queued before its bubble is moved, but both happen in
                    // the same frame.
                    MainGameFrame.availableEvents["intro_insults"].AddNextEvent(null,null);
                    timer = 90;

                    if (currentInsult == 0)
                    {
                       insultBubbles[currentInsult].X = 0;
                    }
                    else
                    {
                        insultBubbles[currentInsult].X = 2000;
                    }

                    // Random.Next(300) gives a Y from 0 to 299.
                    insultBubbles[currentInsult].Y = MainGameFrame.random.Next(300);

                }

                timer--;
            }

            // The tint acts as a state flag. The red branch runs once when Asio's animation first
            // becomes 5, so the fish speeds are set only on that change, not every frame. The tint
            // goes back to white when the animation changes, but the fish speeds are not reset
            // here.
            if (dreamFilter.Tint == Color.White)
            {
                if (asioFaceAnims.CurrentAnimation == 5)
                {
                    dreamFilter.Tint = Color.Red;
                    dreamFish1.setSpeed(-4, -5);
                    dreamFish2.setSpeed(-7, 0);
                    dreamFish3.setSpeed(-4, 5);
                }
            }
            else
            {
                if (asioFaceAnims.CurrentAnimation != 5)
                {
                    dreamFilter.Tint = Color.White;
                }
            }

            //Check if sitting angry and trying to get away
            if (Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation == 36 && Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentFrame == 8)
            {
                // When hero animation 36 reaches frame 8, the hero is switched to animation 28.
                // Each background rock's yPos is then set between 500 and 1099 so they rise back
                // into view from below.
                Owlboy.Screens.MainGameFrame.heroMovement.animator.setAnimation(28, true);
                foreach (VelocityMovement vm in backrockList)
                {
                    vm.yPos = 500 + MainGameFrame.random.Next(600);
                }
            }

            // If the hero leaves the camera's view, the hero is put back at (400, 190) with 64
            // dust effects there. randomAsioQuote is set to a random 1, 2 or 3 and
            // intro_otus_try_to_escape is queued. Add is used only when the flag is absent, and
            // the indexer otherwise.
            if (!Owlboy.Screens.MainGameFrame.cameraMain.IsInCurrentView(Owlboy.Screens.MainGameFrame.heroSprite.X, Owlboy.Screens.MainGameFrame.heroSprite.Y))
            {
                Owlboy.Screens.MainGameFrame.heroSprite.X = 400;
                Owlboy.Screens.MainGameFrame.heroSprite.Y = 190;

                for (int i = 0; i < 64; i++)
                {
                    MovementCreator.CreateDustEffect(400, 190, 48, MainGameFrame.spriteLayer);
                }

                if (!MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("randomAsioQuote"))
                {
                    MainGameFrame.CurrentPlayerInfo.gameFlags.Add("randomAsioQuote", 1 + MainGameFrame.random.Next(3));
                }
                else
                {
                    MainGameFrame.CurrentPlayerInfo.gameFlags["randomAsioQuote"] = 1 + MainGameFrame.random.Next(3);
                }
                MainGameFrame.availableEvents["intro_otus_try_to_escape"].AddNextEvent(null, null);
            }

            // The same offsets as in the constructor keep the border centred on the camera's x and
            // y every frame.
            border.X = (int)Owlboy.Screens.MainGameFrame.cameraMain.x - 204;
            border.Y = (int)Owlboy.Screens.MainGameFrame.cameraMain.y - 153;
            speechBubbleLocator.X = (int)Math.Round( Owlboy.Screens.MainGameFrame.cameraMain.x);
            speechBubbleLocator.Y = (int)Math.Round(Owlboy.Screens.MainGameFrame.cameraMain.y+300);

            //Stop Asio from fading in
            if (asioFace.Alpha >= .5f)
            {
                asioFace.Alpha = 0.5f;
                foreach (SpriteAnimator sa in asioFace.SpriteAnimators)
                {
                    FadeInSprite fs = sa as FadeInSprite;
                    if (fs != null)
                    {
                        fs.active = false;
                    }
                }
                
            }

            //Update background rocks
            foreach (VelocityMovement vm in backrockList)
            {
                //Check if M is falling or on ground
                if (Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation == 28 ||
                    Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation == 33 || Owlboy.Screens.MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("otus_fall_to_earth"))
                {
                    vm.self.Visible = true;
                    //check if rock is off screen for the top
                    if (vm.yPos < -100)
                    {
                        vm.yPos = 500;
                        vm.xPos = 200 + MainGameFrame.random.Next(400);
                    }
                }
                else
                {
                    if (vm.yPos > 800)
                    {
                        vm.self.Visible = false;
                        vm.velocityY = 0;
                        // The break ends the loop for this frame, so rocks later in the list are
                        // not updated until the next frame.
                        break;
                    }
                    vm.self.Visible = true;
                    vm.velocityY += .2f;
                }
            }

            //Update background clouds
            foreach (VelocityMovement vm in cloudList)
            {
                if (vm.yPos < -200)
                {
                    //check if cloud is off screen for the top
                    if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("otus_fall_to_earth"))
                    {
                        vm.yPos = 600;
                        vm.xPos = 200 + MainGameFrame.random.Next(400);
                        vm.self.Visible = true;
                    }
                    else
                    {
                        //Check if M is falling or on ground
                        if (Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation == 2)
                        {
                            vm.self.Visible = false;
                            break;
                        }
                        else
                        {
                            vm.yPos = 600;
                            vm.xPos = 200 + MainGameFrame.random.Next(400);
                            vm.self.Visible = true;
                        }
                    }
                   
                }
            }

            //Check for throwable rocks
            if (rocksAreActive == false)
            {
                if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("spawnDreamRocks"))
                {
                    rocksAreActive = true;
                    checkOnRocks = true;
                    // Runs once, because rocksAreActive stays true from here on.
                    AddPickupableRocks();
                }
            }
            else
            {
                //check if a rock is out of bounds
                for (int i = 0; i < rockList.Count; i++)
                {
                    ThrowableRockMovement movement = rockList[i];
                    if (movement.self.X < 0 || movement.self.X > 800 || movement.self.Y < 0 || movement.self.Y >= 600)
                    {
                        rockList.RemoveAt(i);
                        movement.self.destroy();
                        break;
                    }
                }

                // The event is queued only when no rocks remain and MainGameFrame.gameEvents is
                // empty. Until then the check repeats every frame, and clearing checkOnRocks makes
                // sure the event is queued once.
                if (checkOnRocks == true)
                {
                    if (rockList.Count <= 0)
                    {
                        //Call Events
                        if (MainGameFrame.gameEvents.isEmpty())
                        {
                            checkOnRocks = false;

                            MainGameFrame.guiRender.HideTutorialSprite();

                            MainGameFrame.availableEvents["intro_got_rid_of_rocks"].AddNextEvent(null, null);

                        }
                    }
                }
            }

            //Camera Locator 
            if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("wake_up_from_dream"))
            {
                if (Owlboy.Screens.MainGameFrame.heroSprite.Y >= cameraLocatorFinal.Y)
                {
                    Owlboy.Screens.MainGameFrame.cameraMain.setTarget(cameraLocatorFinal);
                }
                else
                {
                    Owlboy.Screens.MainGameFrame.cameraMain.setTarget(Owlboy.Screens.MainGameFrame.heroSprite);
                }
            }

            // Falling phase. The sky speeds up by 0.005 per frame with no cap, and the parent
            // sprite is moved from a float copy so its sub-pixel speed is not lost to integer
            // positions.
            if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("otus_fall_to_earth"))
            {
                backgroundVelocityY += .005f;
                //UPDATE OFF CLOUDS
                if (heroPos == Vector2.Zero)
                {
                    heroPos = new Vector2(parent.X, parent.Y);
                }
                
                // Starting from 0, about 30 frames of +0.01 bring the fall speed to 0.3, where it
                // stops growing.
                if (heroVelocityY < .3f)
                {
                    heroVelocityY += .01f;
                }

                // Descent stops once heroPos.Y reaches 500. The last step can go up to 0.3 past
                // it.
                if (heroPos.Y < 500)
                {
                    heroPos.Y += heroVelocityY;
                }
               

                // Overwrites the parent's position every frame, so any other movement of the
                // parent is undone for as long as the flag is set.
                parent.X = (int)heroPos.X;
                parent.Y = (int)heroPos.Y;

                // Rocks and clouds are forced visible and their upward speed grows each frame
                // (0.05 for rocks, 0.01 for clouds). This makes them stream past the falling hero,
                // and the recycling loops above send them back below once they leave the top.
                foreach (VelocityMovement vm in backrockList)
                {
                    vm.self.Visible = true;
                    vm.velocityY -= .05f;
                }

                foreach (VelocityMovement vm in cloudList)
                {
                    vm.self.Visible = true;
                    vm.velocityY -= .01f;
                    // Clouds fade in by 0.001 per frame up to 0.5, roughly 500 frames from fully
                    // transparent.
                    if (vm.self.Alpha < .5f)
                    {
                        vm.self.Alpha += .001f;
                    }
                }
            }
            else
            {
                //SpeedLines
                if (Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation == 28 || Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation == 33)
                {
                    if (speedLineCooldown > 0)
                    {
                        speedLineCooldown--;
                        if (speedLineCooldown <= 0)
                        {
                            TextureSprite speedLines = new TextureSprite("levels\\dream\\speedLines_22x182", 22, 182);
                            speedLines.SpriteRenderer.loadTexture();
                            SpeedlineMovement movement = new SpeedlineMovement(_spriteHandler, speedLines);
                            speedLines.SpriteAnimators.Add(movement);
                            Owlboy.Screens.MainGameFrame.spriteLayer.AddSprite(speedLines);

                            // 800 - Next(800) gives an X from 1 to 800, with Y fixed at 400.
                            speedLines.X = 800 - MainGameFrame.random.Next(800);
                            speedLines.Y = 400;
                            
                            // Next(2) picks 0 or 1, so each speed line has an even chance of being
                            // flipped.
                            int hold = MainGameFrame.random.Next(2);
                            if (hold == 1)
                            {
                                speedLines.flipped = SpriteEffects.FlipHorizontally;
                            }
                            else
                            {
                                speedLines.flipped = SpriteEffects.None;
                            }

                            speedLineCooldown = 2;
                        }
                    }
                }

                // Outside animations 28 and 33 the scene slows down. Asio's face is marked
                // slowedDown, clouds moving up lose speed toward 0, and the sky's scroll speed
                // bleeds off by 0.005 per frame, clamped at 0.
                if (Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation != 28 && Owlboy.Screens.MainGameFrame.heroMovement.animator.CurrentAnimation != 33)
                {
                    if (!asioFaceMove.slowedDown)
                    {
                        asioFaceMove.slowedDown = true;
                    }
                    
                    // Each rising cloud loses 0.01 of upward speed per frame and is clamped at 0
                    // so it never starts moving down.
                    foreach (VelocityMovement vm in cloudList)
                    {
                        if (vm.velocityY < 0)
                        {
                            vm.velocityY += .01f;
                            if (vm.velocityY >= 0)
                            {
                                vm.velocityY = 0;
                            }
                        }
                    }

                    // Partly transparent clouds (alpha above 0 and below 1) fade out by 0.05 per
                    // frame to 0. Fully opaque clouds slow down instead, and since the previous
                    // loop already slowed them, they lose 0.02 per frame in total.
                    foreach (VelocityMovement vm in cloudList)
                    {
                        if (vm.self.Alpha < 1)
                        {
                            if (vm.self.Alpha > 0)
                            {
                                vm.self.Alpha -= .05f;
                                if (vm.self.Alpha <= 0)
                                {
                                    vm.self.Alpha = 0;
                                }
                            }
                        }
                        else
                        {

                            if (vm.velocityY < 0)
                            {
                                vm.velocityY += .01f;
                                if (vm.velocityY >= 0)
                                {
                                    vm.velocityY = 0;
                                }
                            }
                        }
                    }

                    // Starting from 0.25, 50 frames of -0.005 bring the sky to a stop.
                    if (backgroundVelocityY > 0)
                    {
                        backgroundVelocityY -= .005f;
                        if (backgroundVelocityY <= 0)
                        {
                            backgroundVelocityY = 0;
                        }
                    }
                }
            }

            //UPDATE REGULAR BACKGROUND
            
            backPosY -= backgroundVelocityY;
            background.Y = (int)backPosY;
        }

        /// <summary>
        /// Places four rocks above the island at five evenly spaced slots, skipping the middle one
        /// (i == 2). With a 208-wide destination, 208 / 6 is 34 in integer division, so the rocks
        /// sit 34, 68, 136 and 170 pixels right of the island's left edge. With the island at its
        /// starting Y of 250, each rock starts 180 above it, minus up to 31 more.
        /// </summary>
        public void AddPickupableRocks()
        {
            for (int i = 0; i < 5; i++)
            {
                if (i != 2)
                {
                    TextureSprite rock = new TextureSprite("Rock", 23, 21);
                    rock.SpriteRenderer.loadTexture();
                    TextureSpriteAnimator anim = MovementCreator.rockAnimations(_spriteHandler, rock);
                    MovementCreator.createRockMovement(rock, anim, false, false, MainGameFrame.shadowRender);
                    rock.X = island.X - (int)island.origin.X + ((island.DestinationRect.Width / 6)*(i+1));
                    rock.Y = (int)(island.Y - 180 - MainGameFrame.random.Next(32));
                    rock.setOriginMiddle();
                    rock.spriteID = "dreamrock" + i;
                    // Registered under "dreamrock" plus the loop index in the pick-up list, so the
                    // player can pick it up.
                    MainGameFrame.pickUpObjectList.Add(rock.spriteID, rock);
                    rock.addListSubscription(MainGameFrame.pickUpObjectList);
                    MainGameFrame.spriteLayer.AddSprite(rock);
                    rock.angle = MathHelper.ToRadians(MainGameFrame.random.Next(360));

                    // Looks for any ThrowableRockMovement among the rock's animators. Each one
                    // found joins the shared rockList and is switched on with gravity active,
                    // including off screen, so a dropped or thrown rock keeps falling until
                    // Update's bounds check removes it.
                    foreach (SpriteAnimator sam in rock.SpriteAnimators)
                    {
                        ThrowableRockMovement movement = sam as ThrowableRockMovement;
                        if (movement != null)
                        {
                            rockList.Add(movement);
                            movement.active = true;
                            movement.gravity.Active = true;
                            movement.gravity.ActiveOffScreen = true;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Creates ten clouds at a random X from 200 to 599 and Y from 0 to 399, each with a random
        /// texture and a random horizontal flip. The first five get depths from -100000 to -109999
        /// and slow upward speeds from 0.25 to 0.5. The last five get depths from 1000 to 1999,
        /// half opacity and fast upward speeds from 12 to 32. All ten movers go into cloudList.
        /// </summary>
        public void AddBackgroundClouds()
        {
            for (int i = 0; i < 10; i++)
           {
               TextureSprite temp = new TextureSprite();
               
               // Random.Next(3) returns 0 to 2, so one of the three cases always replaces the
               // placeholder sprite.
               int rock = MainGameFrame.random.Next(3);
               switch (rock)
               {
                   case 0:
                       temp = new TextureSprite("Levels\\Level1\\cloud01", 345, 301);
                       break;
                   case 1:
                       temp = new TextureSprite("Levels\\Level1\\cloud02", 424, 133);
                       break;
                   case 2:
                       temp = new TextureSprite("Levels\\Level1\\cloud03", 190, 106);
                       break;
               }

               rock = MainGameFrame.random.Next(2);
               if (rock == 1)
               {
                   temp.flipped = SpriteEffects.FlipHorizontally;
               }

               temp.SpriteRenderer.loadTexture();
               temp.setOriginMiddle();
               // UpdateOffscreen is set because clouds spend time outside the view, and Update
               // recycles them by position there.
               temp.UpdateOffscreen = true;
               MainGameFrame.spriteLayer.AddSprite(temp);
               temp.X = 200 + MainGameFrame.random.Next(400);
               temp.Y = MainGameFrame.random.Next(400);

               if (i < 5)
               {
                   DepthMovement dm = new DepthMovement(_spriteHandler, -100000 - MainGameFrame.random.Next(10000));
                   temp.SpriteAnimators.Add(dm);
                   VelocityMovement mover = new VelocityMovement(_spriteHandler, temp, 0, (float)-(.25 + (MainGameFrame.random.NextDouble() * .25)));
                   temp.SpriteAnimators.Add(mover);
                   cloudList.Add(mover);
               }
               else
               {
                   DepthMovement dm = new DepthMovement(_spriteHandler, 1000 + MainGameFrame.random.Next(1000));
                   temp.SpriteAnimators.Add(dm);
                   VelocityMovement mover = new VelocityMovement(_spriteHandler, temp, 0, (float)-(12 + (MainGameFrame.random.NextDouble() * 20)));
                   temp.SpriteAnimators.Add(mover);
                   cloudList.Add(mover);
                   temp.Alpha = .5f;
               }
               
               
           }
        }

        /// <summary>
        /// Adds five pairs of rocks, ten movers in all in backrockList. Each pair is a near rock
        /// (depth -100 to -10099, rising 1 to 2 per frame) and a far rock (depth -10000 to -19999,
        /// rising 0.5 to 1). Each rock also gets a random spin rate from -1 to 1, a random texture
        /// and a random horizontal flip.
        /// </summary>
        public void AddBackgroundRocks()
        {
            for (int i = 0; i < 5; i++)
            {
                //Normal background rock
                TextureSprite temp = new TextureSprite();
                int rock = MainGameFrame.random.Next(3);
                switch (rock)
                {
                    case 0:
                        temp = new TextureSprite("Levels\\Level1\\back_rock1", 97, 86);
                        break;
                    case 1:
                        temp = new TextureSprite("Levels\\Level1\\back_rock2", 110, 122);
                        break;
                    case 2:
                        temp = new TextureSprite("Levels\\Level1\\back_rock3", 85, 96);
                        break;
                }

                rock = MainGameFrame.random.Next(2);
                if (rock == 1)
                {
                    temp.flipped = SpriteEffects.FlipHorizontally;
                }

                temp.SpriteRenderer.loadTexture();
                temp.setOriginMiddle();
                temp.UpdateOffscreen = true;
                MainGameFrame.spriteLayer.AddSprite(temp);
                temp.X = 200 + MainGameFrame.random.Next(400);
                temp.Y = MainGameFrame.random.Next(400);
                DepthMovement dm = new DepthMovement(_spriteHandler, -100 - MainGameFrame.random.Next(10000));
                // NextDouble gives a value from 0 up to but not including 1, so this speed is
                // between -1 and -2. The negative Y speed moves the rock up.
                VelocityMovement mover = new VelocityMovement(_spriteHandler, temp, 0, (float)-(1 + (MainGameFrame.random.NextDouble() * 1)));
                RotatorMovement rotato = new RotatorMovement(_spriteHandler, (float) (1 - (MainGameFrame.random.NextDouble()*2)));
                temp.SpriteAnimators.Add(dm);
                temp.SpriteAnimators.Add(mover);
                temp.SpriteAnimators.Add(rotato);
                backrockList.Add(mover);

                //Far background rock
              rock = MainGameFrame.random.Next(3);
               switch (rock)
               {
                   case 0:
                       temp = new TextureSprite("Levels\\Level1\\back_rock_far1", 41, 46);
                       break;
                   case 1:
                       temp = new TextureSprite("Levels\\Level1\\back_rock_far2", 48, 60);
                       break;
                   case 2:
                       temp = new TextureSprite("Levels\\Level1\\back_rock_far3", 45, 41);
                       break;
               }

               rock = MainGameFrame.random.Next(2);
               if (rock == 1)
               {
                   temp.flipped = SpriteEffects.FlipHorizontally;
               }

               temp.SpriteRenderer.loadTexture();
               temp.setOriginMiddle();
               temp.UpdateOffscreen = true;
               MainGameFrame.spriteLayer.AddSprite(temp);
               temp.X = 200 + MainGameFrame.random.Next(400);
               temp.Y = MainGameFrame.random.Next(400);
               dm = new DepthMovement(_spriteHandler, -10000 - MainGameFrame.random.Next(10000));
               mover = new VelocityMovement(_spriteHandler, temp, 0, (float)-(.5 + (MainGameFrame.random.NextDouble() * .5)));
               rotato = new RotatorMovement(_spriteHandler, (float) (1 - (MainGameFrame.random.NextDouble()*2)));
               temp.SpriteAnimators.Add(dm);
                temp.SpriteAnimators.Add(mover);
                temp.SpriteAnimators.Add(rotato);
                backrockList.Add(mover);
                
            }
        }

        /// <summary>
        /// Adds four faint (alpha 0.25) shade sprites: "MandolynShade", "BomboShade",
        /// "ProfessorShade" and "SpiderShade". Each has a two-frame looping animator and a
        /// DreamShadeMovement with its own numeric arguments. The spider uses a three-argument form
        /// of the constructor, and the animators are built on MainGameFrame.sprites rather than
        /// _spriteHandler.
        /// </summary>
        private void AddShades()
        {
            TextureSprite mandolyn = new TextureSprite("Levels\\Dream\\sprMandolynShade_48x122_strip2", 48, 122);
            // UpdateOffscreen keeps each shade's movement running while it is out of view.
            mandolyn.UpdateOffscreen = true;
            mandolyn.SpriteRenderer.loadTexture();
            mandolyn.X = 280;
            mandolyn.Y = 220;
            mandolyn.Alpha = .25f;
            mandolyn.setOriginMiddle();
            mandolyn.spriteID = "MandolynShade";
            mandolyn.SpriteAnimators.Add(new DreamShadeMovement(mandolyn, 0, 0, .02));
            TextureSpriteAnimator mandoShade = new TextureSpriteAnimator(MainGameFrame.sprites, 1);
            mandoShade.setAnimationDetails(0, 2, -1, 0, .12f);
            mandoShade.Loop = true;
            mandoShade.active = true;
            mandolyn.SpriteAnimators.Add(mandoShade);
            MainGameFrame.spriteLayer.AddSprite(mandolyn);

            TextureSprite bombo = new TextureSprite("Levels\\Dream\\sprBomboShade_60x97_strip2", 60, 97);
            bombo.UpdateOffscreen = true;
            bombo.X = 320;
            bombo.Y = 260;
            bombo.Alpha = .25f;
            bombo.setOriginMiddle();
            bombo.spriteID = "BomboShade";
            bombo.SpriteAnimators.Add(new DreamShadeMovement(bombo, 1.57, 1.57, .014));
            TextureSpriteAnimator bomboShade = new TextureSpriteAnimator(MainGameFrame.sprites, 1);
            bomboShade.setAnimationDetails(0, 2, -1, 0, .12f);
            bomboShade.Loop = true;
            bomboShade.active = true;
            bombo.SpriteAnimators.Add(bomboShade);
            MainGameFrame.spriteLayer.AddSprite(bombo);

            TextureSprite prof = new TextureSprite("Levels\\Dream\\sprProfessorShade_43x70_strip2", 43, 70);
            prof.UpdateOffscreen = true;
            prof.X = 540;
            prof.Y = 230;
            prof.Alpha = .25f;
            prof.setOriginMiddle();
            prof.spriteID = "ProfessorShade";
            prof.SpriteAnimators.Add(new DreamShadeMovement(prof, 3.14, 3.14, .025));
            TextureSpriteAnimator profShade = new TextureSpriteAnimator(MainGameFrame.sprites, 1);
            profShade.setAnimationDetails(0, 2, -1, 0, .12f);
            profShade.Loop = true;
            profShade.active = true;
            prof.SpriteAnimators.Add(profShade);
            MainGameFrame.spriteLayer.AddSprite(prof);

            TextureSprite spider = new TextureSprite("Levels\\Dream\\sprSpiderShade_69x136_strip2", 69, 136);
            spider.UpdateOffscreen = true;
            spider.X = 510;
            spider.Y = 260;
            spider.Alpha = .25f;
            spider.setOriginMiddle();
            spider.spriteID = "SpiderShade";
            spider.SpriteAnimators.Add(new DreamShadeMovement(spider, 4.71, .15));
            TextureSpriteAnimator spiderShade = new TextureSpriteAnimator(MainGameFrame.sprites, 1);
            spiderShade.setAnimationDetails(0, 2, -1, 0, .12f);
            spiderShade.Loop = true;
            spiderShade.active = true;
            spider.SpriteAnimators.Add(spiderShade);
            MainGameFrame.spriteLayer.AddSprite(spider);
        }
    }
}
