/*
 * Runs the intro dream cutscene as an animator on a level sprite. The constructor builds the
 * scene: the face with its talk and angry strips, camera and speech locators, two insult markers,
 * drifting clouds and rocks, four shades, a tutorial key, screen overlays, an invisible island
 * platform and three fish. After that, Update is driven by game flags (queueInsults,
 * spawnDreamRocks, wake_up_from_dream, otus_fall_to_earth) and by the hero's current animation,
 * and fires the custom events that the constructor registered. rockList is one list shared three
 * ways: AddPickupableRocks fills it, Update prunes it, and the island's DreamIslandMovment
 * receives it at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
namespace Owlboy.GameMovements
{
    /// <summary>
    /// Attached to a sprite in the level; the parent passed to Update is the sprite that moves
    /// during the otus_fall_to_earth phase.
    /// </summary>
    public class ManagerIntroDream : SpriteAnimator
    {
        /// <summary>
        /// Left edge of the band where debris respawns: new X values are XOffset plus
        /// Random.Next(400), so they land in [200, 600). It is also passed to each shade as its
        /// Width.
        /// </summary>
        const int XOffset = 200;

        TextureSprite asioFace;
        TextureSprite keyTutorial;

        TextureSprite background;
        TextureSprite speechBubbleLocator;
        TextureSprite[] insultBubbles;
        /// <summary>
        /// Not read or written anywhere else in this class.
        /// </summary>
        int speedLineCooldown = 30;
        /// <summary>
        /// Starts at 1 so that the first toggle in Update picks index 0, i.e. the bubble with
        /// spriteID InsultLocation1, placed at X 0.
        /// </summary>
        int currentInsult = 1;
        /// <summary>
        /// Shared with the island's DreamIslandMovment. Entries are added only in
        /// AddPickupableRocks and removed in Update once a rock leaves the 800x600 area.
        /// </summary>
        List<ThrowableRockMovement> rockList;
        /// <summary>
        /// Becomes true on the first update that sees the spawnDreamRocks flag, so the pickup rocks
        /// are spawned only once.
        /// </summary>
        bool rocksAreActive = false;
        public List<DreamDebris> backrockList;
        public List<DreamDebris> cloudList;
        TextureSprite border;
            AsioFaceMovement asioFaceMove;
            TextureSprite island;
            TextureSprite cameraLocatorFinal;
        /// <summary>
        /// Float copy of the sky's Y. It starts at -150 to match background.Y, so sub-pixel
        /// scrolling builds up here before it is truncated into the sprite.
        /// </summary>
        float backPosY = -150;
        /// <summary>
        /// Subtracted from backPosY on every update, so a positive value moves the sky up. It rises
        /// during the fall phase and eases back to 0 otherwise.
        /// </summary>
        public float backgroundVelocityY = 0.25f;

        /// <summary>
        /// Descent speed of the parent during the fall. It ramps up by 0.01 per update until it
        /// reaches about 0.3.
        /// </summary>
        float heroVelocityY = 0;
        /// <summary>
        /// Vector2.Zero means "not yet captured". The first fall update copies the parent's
        /// position into it.
        /// </summary>
        Vector2 heroPos = Vector2.Zero;

        TextureSpriteAnimator asioFaceAnims;
        TextureSprite dreamFilter;
        List<TextureSprite> fishList;
        DreamFishMovement dreamFish1, dreamFish2, dreamFish3;

        /// <summary>
        /// Guards intro_got_rid_of_rocks so the event is queued only once after every rock is gone.
        /// </summary>
        bool checkOnRocks = false;

        /// <summary>
        /// Insult countdown. It starts at 0, so the first queued insult fires at once, and each
        /// later one comes 90 updates after the previous.
        /// </summary>
        int timer;
        int pauseMenuCooldown;

        /// <summary>
        /// Float copy of the hero's Y, used to move the hero down in 0.6-pixel steps during wake-up
        /// even though each step is floored.
        /// </summary>
        float heroY;

        /// <summary>
        /// Builds every sprite of the scene, registers each one with the level's layers and NPC,
        /// obstacle or pickup lists, and starts the dream music and wind loop.
        /// </summary>
        public ManagerIntroDream(Level level, TextureSprite self) : base(level, self)
        {
            // These names match the keys that Update later looks up in level.availableEvents when
            // it queues the rock-cleared and insult events.
            _spriteHandler.AddCustomEvent("intro_got_rid_of_rocks");
            _spriteHandler.AddCustomEvent("intro_otus_try_to_escape");
            _spriteHandler.AddCustomEvent("intro_insults");



            // Must exist before AddShades runs further down, because that method appends to it.
            shadeMoves = new List<DreamShadeMovement>();

            TextureSprite core = new TextureSprite(_spriteHandler, "levels\\dream\\coreLight01", 135, 67);
            core.X = 412;
            core.Y = 438;
            core.setOriginMiddle();
            core.AddAnimator(new SunGlareMovement(level.sprites));
            level.spriteLayer.AddSprite(core);

            // Invisible marker. Its Y of 500 is where the wake-up descent in Update stops moving
            // the hero.
            cameraLocatorFinal = new TextureSprite(_spriteHandler, "black", 32, 32);
            cameraLocatorFinal.SpriteRenderer.loadTexture();
            cameraLocatorFinal.Visible = false;
            cameraLocatorFinal.X = 400;
            cameraLocatorFinal.Y = 500;
            level.spriteLayer.AddSprite(cameraLocatorFinal);

            // Sky backdrop on the first layer with a top-left origin. Update rewrites its Y from
            // backPosY on every update, so -150 here equals the starting backPosY.
            background = new TextureSprite(_spriteHandler, "levels\\dream\\sky", 820, 600);
            background.SpriteRenderer.loadTexture();
            background.X = -416;
            background.Y  = -150;
            background.origin = new Vector2(0, 0);
            level.listOfLayers[0].AddSprite(background);

            // Six textures. Update treats animation index 5, the 7-frame angry strip, as the
            // trigger for the red filter and the fleeing fish.
            asioFace = new TextureSprite(_spriteHandler, 
                                        new string[] {	"levels\\dream\\asioFace_107x207", 
                                                        "levels\\dream\\asioTalk01_107x207_strip5", 
                                                        "levels\\dream\\asioTalk02_107x207_strip5", 
                                                        "levels\\dream\\asioTalk03_107x207_strip5", 
                                                        "levels\\dream\\asioTalk04_107x207_strip5",
                                                        "levels\\dream\\asioAngry_107x207_strip7"}, 
                                        107, 207);
            asioFace.SpriteRenderer.loadTexture();
            asioFace.X = 400;
            asioFace.Y = 100;
            // Starts at a quarter alpha. Update clamps it to 0.5 once it reaches that value.
            asioFace.Alpha = 0.25f;
            asioFace.setOriginMiddle();
            asioFace.spriteID = "Asio";
            asioFace.AddAnimator(new DepthMovement(_spriteHandler, 0));
            backrockList = new List<DreamDebris>();
            cloudList = new List<DreamDebris>();
            // Both debris lists are created first because these two methods add to them.
            AddBackgroundRocks();
            AddBackgroundClouds();

            level.AddToNpcList(asioFace);

            // Registered as an NPC by the ID SpeechLocation. Update pins it to the camera centre
            // plus 300 in Y on every update.
            speechBubbleLocator = new TextureSprite(_spriteHandler, "sprite", 32, 32);
            speechBubbleLocator.SpriteRenderer.loadTexture();
            speechBubbleLocator.X = 400;
            speechBubbleLocator.Y = 400;
            speechBubbleLocator.setOriginMiddle();
            speechBubbleLocator.spriteID = "SpeechLocation";
            level.AddToNpcList(speechBubbleLocator);

            // Two hidden markers with IDs InsultLocation1 and InsultLocation2. Update alternates
            // between them, moving one to X 0 or X 2000 and giving it a random Y for each insult.
            insultBubbles = new TextureSprite[2];
            for (int i = 0; i < insultBubbles.Length; i++)
            {
                insultBubbles[i] = new TextureSprite(_spriteHandler, "sprite", 32, 32);
                insultBubbles[i].SpriteRenderer.loadTexture();
                insultBubbles[i].setOriginMiddle();
                insultBubbles[i].X = 0;
                insultBubbles[i].Y = 150;
                insultBubbles[i].Visible = false;
                insultBubbles[i].spriteID = "InsultLocation" + (i + 1);
                level.spriteLayer.AddSprite(insultBubbles[i]);
                level.AddToNpcList(insultBubbles[i]);
            }


            // The frame counts 1, 5, 5, 5, 5 and 7 in these six entries match the strip suffixes
            // of the six face textures, in the same order.
            asioFaceAnims = new TextureSpriteAnimator(level.sprites, 6);
            asioFaceAnims.setAnimationDetails(0, 1, 0, 0, 0.12f, -1, "", 0, null);
            asioFaceAnims.setAnimationDetails(1, 5, -1, 0, 0.12f, -1, "", 0, null);
            asioFaceAnims.setAnimationDetails(2, 5, -1, 0, 0.12f, -1, "", 0, null);
            asioFaceAnims.setAnimationDetails(3, 5, -1, 0, 0.12f, -1, "", 0, null);
            asioFaceAnims.setAnimationDetails(4, 5, -1, 0, 0.12f, -1, "", 0, null);
            asioFaceAnims.setAnimationDetails(5, 7, -1, 4, 0.12f, -1, "", 0, null);
            asioFaceAnims.active = true;
            asioFaceAnims.Loop = true;
            asioFace.AddAnimator(asioFaceAnims);


            level.spriteLayer.AddSprite(asioFace);
            

            // A second DepthMovement on the face, after the one added with depth 0 above.
            asioFace.AddAnimator(new DepthMovement(_spriteHandler, -1000));
            // Kept in a field because Update sets its slowedDown flag once the hero leaves the
            // soaring animations.
            asioFaceMove = new AsioFaceMovement(_spriteHandler, asioFace);
            asioFace.AddAnimator(asioFaceMove);

            AddShades();

            // Key hint, hidden at alpha 0, with a keyboard strip and a trigger strip. Its depth of
            // Int32.MaxValue - 1 is the largest depth value used in this class.
            keyTutorial = new TextureSprite(_spriteHandler, 
                        new string[] {
                            "sprKeyboardKey_20x23_strip2", 
                            "sprTrigger_20x23_strip2"}, 
                        20, 23);
            keyTutorial.SpriteRenderer.loadTexture();
            keyTutorial.X = 402;
            keyTutorial.Y = 160;
            keyTutorial.Alpha = 0;
            keyTutorial.spriteID = "tutorialKey";
            keyTutorial.setOriginMiddle();
            var keyAnim = new TextureSpriteAnimator(level.sprites, 2);
            keyAnim.setAnimationDetails(0, 2, -1, 0, 0.3f, -1, "", 0, null);
            keyAnim.setAnimationDetails(1, 2, -1, 0, 0.3f, -1, "", 0, null);
            var depthMovement = new DepthMovement(level.sprites, Int32.MaxValue - 1);
            keyTutorial.AddAnimator(depthMovement);
            keyTutorial.AddAnimator(keyAnim);
            level.spriteLayer.AddSprite(keyTutorial);
            level.AddToNpcList(keyTutorial);

            rockList = new List<ThrowableRockMovement>();
            // The dream music and the gusty wind loop start while the scene is being built. The
            // wind loop gets an extra argument of -8.
            AudioManager.PlaySound("DreamMusicPart1", "musicDreamPart1");
            AudioManager.PlaySound("DreamGustyWindLoop", "sndGustyWindLoop", -8);
            CreateDreamBorder(DreamCorner.Corner.TopLeft);
            CreateDreamBorder(DreamCorner.Corner.TopRight);
            CreateDreamBorder(DreamCorner.Corner.BotLeft);
            CreateDreamBorder(DreamCorner.Corner.BotRight);

            // Update uses this overlay's Tint as a two-state switch: White means calm and Red
            // means the face is on its angry animation.
            dreamFilter = new TextureSprite(_spriteHandler, "Levels\\Dream\\frontShader", 800, 600);

            dreamFilter.SpriteRenderer.loadTexture();

            dreamFilter.X = 0;
            dreamFilter.Y = 0;

            level.spriteLayer.AddSprite(dreamFilter);

            // Full-screen black overlay, 800 by 600, reachable by the NPC ID frontBlack. The white
            // overlay built next is the same except that it starts at alpha 0.
            TextureSprite dreamFilterBlack = new TextureSprite(_spriteHandler, "black", 32, 32);
            dreamFilterBlack.SpriteRenderer.loadTexture();
            dreamFilterBlack.spriteID = "frontBlack";
            dreamFilterBlack.X = 0;
            dreamFilterBlack.Y = 0;
            dreamFilterBlack.SetDestinationRectWidth(800);
            dreamFilterBlack.SetDestinationRectHeight(600);
            dreamFilterBlack.AddAnimator(new DepthMovement(_spriteHandler, 110000));

            level.spriteLayer.AddSprite(dreamFilterBlack);
            level.AddToNpcList(dreamFilterBlack);

           TextureSprite dreamFilterWhite = new TextureSprite(_spriteHandler, "white", 32, 32);
            dreamFilterWhite.SpriteRenderer.loadTexture();
            dreamFilterWhite.spriteID = "frontWhite";
            dreamFilterWhite.X = 0;
            dreamFilterWhite.Y = 0;
            dreamFilterWhite.SetDestinationRectWidth(800);
            dreamFilterWhite.SetDestinationRectHeight(600);
            dreamFilterWhite.Alpha = 0;
            dreamFilterWhite.AddAnimator(new DepthMovement(_spriteHandler, 110000));

            level.spriteLayer.AddSprite(dreamFilterWhite);
            level.AddToNpcList(dreamFilterWhite);

            // Floating platform that starts invisible at alpha 0. Its origin is moved to Y 20 so
            // the collision box sits at the top of the art.
            island = new TextureSprite(_spriteHandler, "Levels\\Dream\\sprDreamIsland_208x65", 208, 65);
            island.SpriteRenderer.loadTexture();
            island.X = 400;
            island.Y = 250;
            island.spriteID = "island";
            island.setOriginMiddle();
            island.SetOriginY(20);
            island.AddAnimator(new DepthMovement(_spriteHandler, -1000));

            var animator = new TextureSpriteAnimator(_spriteHandler, 3);
            animator.active = true;
            animator.setAnimationDetails(0, 1, 0, 0, 0, -1, "", 0, null);
            animator.setAnimationDetails(1, 7, 0, 0, .05f, -1, "", 0, null);
            animator.setAnimationDetails(2, 7, 0, 0, .05f, -1, "", 0, null);
            island.AddAnimator(animator);
            // A 150 by 16 box centred on the sprite's X (from -75 to +75). The same rectangle is
            // used as the obstacle shape, and the live collisionRect takes its size.
            island.collisionDefinition = new Rectangle(-75, -8, 150, 16);
            island.ObstacleCollisionList = new Rectangle[1];
            island.ObstacleCollisionList[0] = island.collisionDefinition;
            island.collisionRect.Width = island.collisionDefinition.Width;
            island.collisionRect.Height = island.collisionDefinition.Height;           
            island.IsPlatform = true;
           
            // Gets the shared rockList and the island's three-animation animator, so the island's
            // behaviour can follow the pickup rocks.
            island.AddAnimator(new DreamIslandMovment(_spriteHandler, rockList, animator));
            level.AddToObstacleList(island);
            level.AddToNpcList(island);
            island.Alpha = 0;
            level.spriteLayer.AddSprite(island);

            // Three fish, hidden at alpha 0, with IDs dreamFish1 to dreamFish3 and starting speeds
            // -0.5, 0.5 and -0.5. Update gives them new speeds through setSpeed when the face
            // turns angry.
            fishList = new List<TextureSprite>();
            var fish = new TextureSprite(_spriteHandler, "fish_nobowl", 64, 64);
            fish.SpriteRenderer.loadTexture();
            fish.setOriginMiddle();
            fish.X = 520;
            fish.Y = 175;
            fish.Alpha = 0;
            fish.spriteID = "dreamFish1";
            var fishAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            fishAnim.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "", 0, null);
            fishAnim.setAnimation(0, true, 0);
            fishAnim.active = true;
            fish.AddAnimator(fishAnim);
            dreamFish1 = new DreamFishMovement(_spriteHandler, fish, -.5f);
            fish.AddAnimator(dreamFish1);
            level.spriteLayer.AddSprite(fish);
            level.AddToNpcList(fish);

            fish = new TextureSprite(_spriteHandler, "fish_nobowl", 64, 64);
            fish.SpriteRenderer.loadTexture();
            fish.setOriginMiddle();
            fish.X = 552;
            fish.Y = 159;
            fish.Alpha = 0;
            fish.spriteID = "dreamFish2";
            fishAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            fishAnim.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "", 0, null);
            fishAnim.setAnimation(0, true, 0);
            fishAnim.active = true;
            fish.AddAnimator(fishAnim);
            dreamFish2 = new DreamFishMovement(_spriteHandler, fish, .5f);
            fish.AddAnimator(dreamFish2);
            level.spriteLayer.AddSprite(fish);
            level.AddToNpcList(fish);

            fish = new TextureSprite(_spriteHandler, "fish_nobowl", 64, 64);
            fish.SpriteRenderer.loadTexture();
            fish.setOriginMiddle();
            fish.X = 584;
            fish.Y = 191;
            fish.Alpha = 0;
            fish.spriteID = "dreamFish3";
            fishAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            fishAnim.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "", 0, null);
            fishAnim.setAnimation(0, true, 0);
            fishAnim.active = true;
            fish.AddAnimator(fishAnim);
            dreamFish3 = new DreamFishMovement(_spriteHandler, fish, -.5f);
            fish.AddAnimator(dreamFish3);
            level.spriteLayer.AddSprite(fish);
            level.AddToNpcList(fish);

            // Reads the hero's Y as it is now. If LoadAdditionalContent later moves the hero to Y
            // 240, the gap of more than 2 pixels makes the wake-up code in Update re-sync heroY
            // before it moves anything.
            heroY = level.hero.Y;
        }



         /// <summary>
         /// Adds one corner frame sprite to the sprite layer through CreateSprite and gives it a
         /// DreamCorner animator for the given corner. The constructor calls it once for each of
         /// the four corners.
         /// </summary>
         void CreateDreamBorder(DreamCorner.Corner corner)
         {
            string texture = "Levels\\Dream\\dreamCorner_170x170_strip8";
            TextureSprite border = TextureSprite.CreateSprite(_spriteHandler, texture, 170, 170, 0, 0, level.spriteLayer, true);
            border.AddAnimator(new DreamCorner(level, border, corner));
            border.Alpha = 0.5f;
         }
        /// <summary>
        /// Puts the hero into cutscene state: the camera follows the face, gravity is off, the hero
        /// is placed at (400, 240) in the soar animation, input is blocked by a request named
        /// cutscene, and inDream is set.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            level.cam.setTarget(asioFace);
            level.heroMove.gravity.active = false;
            level.hero.X = 400;
            level.hero.Y = 240;
            level.heroMove.animator.setAnimation((int)HeroAnim.Action.FlyingStartSoar, true, 0);
            level.heroMove.InputDisabled.AddRequest("cutscene");
            level.heroMove.inDream = true;
         }

         List<DreamShadeMovement> shadeMoves;
         /// <summary>
         /// The getter reads only the first shade, so the shades are taken to share one value.
         /// Shades stay in step as long as changes go through this setter, which writes every
         /// shade.
         /// </summary>
         public bool ShowShades
         {
             get
             {
                 return shadeMoves[0].ShowShades;
             }
             set
             {
                 foreach (var shade in shadeMoves)
                     shade.ShowShades = value;
             }
         }

        /// <summary>
        /// One update of the scene. It handles the back button, the insult loop, the angry tint,
        /// debris wrapping and easing, the pickup rocks, the wake-up descent and the fall, and ends
        /// by scrolling the sky.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            Input input = Input.State;
            if (input.BackPressed)
            {
                level.heroMove.OpenQuitScreen();
                pauseMenuCooldown = 30;
            }

            // Runs only while the flag exists and equals 1. Clearing it or setting it to any other
            // value stops new insults.
            if (level.CurrentPlayerInfo.gameFlags.ContainsKey("queueInsults"))
                if (level.CurrentPlayerInfo.gameFlags["queueInsults"] == 1)
                {
                    // Fires every 90 updates. Example: on the first pass currentInsult flips from
                    // 1 to 0, intro_insults is queued, InsultLocation1 moves to X 0 with a random
                    // Y in [0, 300), and timer becomes 90 and then 89 after the decrement below.
                    if (timer == 0)
                    {
                        if (currentInsult == 0)
                            currentInsult = 1;
                        else
                            currentInsult = 0;
                        level.availableEvents["intro_insults"].AddNextEvent(null, null);
                        timer = 90;
                        if (currentInsult == 0)
                            insultBubbles[currentInsult].X = 0;
                        else
                            insultBubbles[currentInsult].X = 2000;
                        insultBubbles[currentInsult].Y = GameInfo.random.Next(300);
                    }
                    timer--;
                }

            // Changes state only on a transition. The first update with the face on animation 5
            // turns the filter red and sends the fish off once; the filter returns to white as
            // soon as the face leaves animation 5.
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

            // When the FlyingLeft animation reaches frame 8, the hero is put back into the soar
            // animation and every background rock is moved to a Y between 500 and 1099, below the
            // screen.
            if (level.heroMove.animator.CurrentAnimation == (int)HeroAnim.Action.FlyingLeft
                && level.heroMove.animator.CurrentFrame == 8)
            {
                level.heroMove.animator.setAnimation((int)HeroAnim.Action.FlyingStartSoar, true, 0);
                foreach (DreamDebris debris in backrockList)
                    debris.yPos = 500 + GameInfo.random.Next(600);
            }
            


            // Keeps the speech locator 300 pixels below the camera position, so speech bubbles
            // follow the view.
            speechBubbleLocator.X = (int)Math.Round(level.cam.x);
            speechBubbleLocator.Y = (int)Math.Round(level.cam.y + 300);

            // Holds the face at half opacity: the alpha is clamped to 0.5 and every FadeInSprite
            // among its animators is deactivated.
            if (asioFace.Alpha >= 0.5f)
            {
                asioFace.Alpha = 0.5f;
                foreach (var animator in asioFace.SpriteAnimators)
                {
                    FadeInSprite fade = animator as FadeInSprite;
                    if (fade != null)
                        fade.active = false;
                }
            }

            // While the hero soars or flies back, or the fall flag is set, the rocks stay visible
            // and any rock that has risen above -100 wraps to Y 650 with a new X in [200, 600). At
            // other times their velocityY grows by 0.2 per update and they are hidden once past Y
            // 800.
            foreach (var backRock in backrockList)
            {
                if (level.heroMove.animator.CurrentAnimation == (int)HeroAnim.Action.FlyingStartSoar ||
                    level.heroMove.animator.CurrentAnimation == (int)HeroAnim.Action.FlyingBack ||
                    level.CurrentPlayerInfo.gameFlags.ContainsKey("otus_fall_to_earth"))
                {
                    backRock.self.Visible = true;
                    if (backRock.yPos < -100)
                    {
                        backRock.yPos = 650;
                        backRock.xPos = XOffset + GameInfo.random.Next(400);
                    }
                }
                else
                {
                    if (backRock.yPos > 800)
                    {
                        backRock.self.Visible = false;
                        backRock.velocityY = 0;
                        break;
                    }
                    backRock.self.Visible = true;
                    backRock.velocityY += 0.2f;
                }

            }

            // Clouds that have risen above -200 wrap to Y 600 with a new X in [200, 600). While
            // the hero is in JumpTransition and the fall flag is not set, they are hidden instead.
            foreach (var cloud in cloudList)
            {
                if (cloud.yPos < -200)
                {
                    if (level.CurrentPlayerInfo.gameFlags.ContainsKey("otus_fall_to_earth"))
                    {
                        cloud.yPos = 600;
                        cloud.xPos = XOffset + GameInfo.random.Next(400);
                        cloud.self.Visible = true;
                    }
                    else
                    {
                        if (level.heroMove.animator.CurrentAnimation == (int)HeroAnim.Action.JumpTransition)
                        {
                            cloud.self.Visible = false;
                            break;
                        }
                        cloud.yPos = 600;
                        cloud.xPos = XOffset + GameInfo.random.Next(400);
                        cloud.self.Visible = true;
                    }
                }
            }

            // The first update that sees spawnDreamRocks spawns the rocks. After that, each update
            // removes out-of-bounds rocks and watches for the list to become empty.
            if (rocksAreActive == false)
            {
                if (level.CurrentPlayerInfo.gameFlags.ContainsKey("spawnDreamRocks"))
                {
                    rocksAreActive = true;
                    checkOnRocks = true;
                    AddPickupableRocks();
                }
            }
            else
            {
                // A rock counts as gone when its X is outside [0, 800] or its Y is outside [0,
                // 600). At most one rock is removed per update; the break ends the loop right
                // after RemoveAt, so the loop never indexes past the shifted list.
                for (int i = 0; i < rockList.Count; i++)
                {
                    var rock = rockList[i];
                    if (rock.self.X < 0 || rock.self.X > 800 || rock.self.Y < 0 || rock.self.Y >= 600)
                    {
                        rockList.RemoveAt(i);
                        rock.self.destroy();
                        break;
                    }
                }


                // Queues intro_got_rid_of_rocks only when no rocks are left and the level's event
                // queue is empty, then clears checkOnRocks so the event is queued just once.
                if (checkOnRocks && rockList.Count <= 0)
                {
                    if (level.gameEvents.isEmpty())
                    {
                        checkOnRocks = false;
                        level.availableEvents["intro_got_rid_of_rocks"].AddNextEvent(null, null);
                    }
                }
            }
            bool wakeUp = level.CurrentPlayerInfo.gameFlags.ContainsKey("wake_up_from_dream");

            // Moves the hero down 0.6 pixels per update until the hero reaches the final camera
            // marker at Y 500. Example: heroY 240.0 becomes 240.6, which floors to 240, and then
            // 241.2, which gives 241. If anything else has moved the hero by more than 2 pixels,
            // heroY is re-synced and the hero is not moved that update.
            if (wakeUp && level.hero.Y < cameraLocatorFinal.Y)
            {
                heroY += 0.6f;
                if (Utility.Abs(level.hero.Y - Utility.Floor(heroY)) > 2)
                {
                    heroY = level.hero.Y;
                }
                else level.hero.Y = Utility.Floor(heroY);
            }
            // Fall phase: the sky keeps speeding up by 0.005 per update with no cap, and the
            // parent sinks from its captured position toward Y 500.
            if (level.CurrentPlayerInfo.gameFlags.ContainsKey("otus_fall_to_earth"))
            {

                backgroundVelocityY += 0.005f;
                
                if (heroPos == Vector2.Zero)
                {
                    heroPos = new Vector2(parent.X, parent.Y);
                }
                
                if (heroVelocityY < 0.3f)
                {
                    heroVelocityY += 0.01f;
                }

                if (heroPos.Y < 500)
                {
                    heroPos.Y += heroVelocityY;
                }

                    // Written back on every update of the fall, so the captured position overrides
                    // any other motion of the parent.
                    parent.X = (int)heroPos.X;
                    parent.Y = (int)heroPos.Y;
                    

                // Every background rock's velocityY drops by 0.05 per update and every cloud's by
                // 0.01, and clouds fade in by 0.001 per update until their alpha reaches 0.5.
                foreach (var backRock in backrockList)
                {
                    backRock.self.Visible = true;
                    backRock.velocityY -= 0.05f;
                }
                foreach (var cloud in cloudList)
                {
                    cloud.self.Visible = true;
                    cloud.velocityY -= 0.01f;
                    if (cloud.self.Alpha < 0.5f)
                    {
                        cloud.self.Alpha += 0.001f;
                    }
                }
            }
            else if (level.heroMove.animator.CurrentAnimation != (int)HeroAnim.Action.FlyingStartSoar
                && level.heroMove.animator.CurrentAnimation != (int)HeroAnim.Action.FlyingBack)
            {

                if (!asioFaceMove.slowedDown)
                {
                    asioFaceMove.slowedDown = true;
                }
                // Every cloud moving up, i.e. with negative velocityY, gets 0.01 added and is
                // clamped at 0.
                foreach (var cloud in cloudList)
                {
                    if (cloud.velocityY < 0)
                    {
                        cloud.velocityY += 0.01f;
                        if (cloud.velocityY >= 0)
                            cloud.velocityY = 0;
                    }
                }
                // Clouds with alpha between 0 and 1 fade out by 0.05 per update down to 0; the ten
                // clouds from AddBackgroundClouds start at alpha 0.5 or at the constructor's
                // default. Clouds at alpha 1 or more keep their alpha and get another 0.01 of
                // easing, so they stop at twice the rate.
                foreach (var cloud in cloudList)
                {
                    if (cloud.self.Alpha < 1)
                    {
                        if (cloud.self.Alpha > 0)
                        {
                            cloud.self.Alpha -= 0.05f;
                            if (cloud.self.Alpha <= 0)
                                cloud.self.Alpha = 0;
                        }
                    }
                    else
                    {
                        if (cloud.velocityY < 0)
                        {
                            cloud.velocityY += 0.01f;
                            if (cloud.velocityY >= 0)
                                cloud.velocityY = 0;
                        }
                    }
                }
                // Example: from the starting 0.25, the sky stops after 50 updates of -0.005.
                if (backgroundVelocityY > 0)
                {
                    backgroundVelocityY -= 0.005f;

                    if (backgroundVelocityY <= 0)
                        backgroundVelocityY = 0;
                }

            }

            // Accumulated in the float and truncated into the sprite, so slow speeds still move
            // the sky over several updates.
            backPosY -= backgroundVelocityY;
            background.Y = (int)backPosY;
            pauseMenuCooldown--;
        }
        /// <summary>
        /// Creates four throwable rocks with IDs dreamrock0, 1, 3 and 4 in slots spaced a sixth of
        /// the island's width apart above it, and adds each one's ThrowableRockMovement to rockList
        /// with gravity on, also when off screen.
        /// </summary>
        public void AddPickupableRocks()
        {


            for (int i = 0; i < 5; i++)
            {
                // Index 2 is skipped, so the middle of the five slots stays empty.
                if (i == 2)
                    continue;
                TextureSprite rock = new TextureSprite(_spriteHandler, "Rock", 23, 21);
                rock.SpriteRenderer.loadTexture();
                
                TextureSpriteAnimator rockAnim = AnimationCreator.CreateRockAnims(_spriteHandler, rock);

                MovementCreator.CreateRockMovement(rock, rockAnim, false, false, level.shadowRender);

                // X is the island's left edge (X minus origin X) plus the slot spacing times (i +
                // 1). Example: with island X 400, origin X 104 and width 208, the spacing is 34
                // after integer division, so rock 0 lands at 330 and rock 4 at 466.
                rock.X = (island.X - (int)island.origin.X) + (island.DestinationRect.Width / 6 ) * (i + 1);
                // From island Y 250, rocks start between Y 39 and Y 70, above the platform, and
                // fall under gravity.
                rock.Y = island.Y - 180 - GameInfo.random.Next(32);
                rock.setOriginMiddle();
                rock.spriteID = "dreamrock" + i;
                // Registered under its spriteID in the level's pickup list, and subscribed to that
                // list as well.
                level.pickUpObjectList.Add(rock.spriteID, rock);

                rock.addListSubscription(level.pickUpObjectList);


                level.spriteLayer.AddSprite(rock);
                rock.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
                // Only animators that are ThrowableRockMovement are added to rockList; the rock's
                // other animators are left as they are.
                foreach (var anim in rock.SpriteAnimators)
                {
                    ThrowableRockMovement move = anim as ThrowableRockMovement;
                    if (move != null)
                    {
                        rockList.Add(move);
                        move.active = true;
                        move.gravity.active = true;
                        move.gravity.ActiveOffScreen = true;
                    }
                }
            }



        }
        /// <summary>
        /// Adds ten clouds, each with a random texture out of three, a 50% chance of a horizontal
        /// flip, and a start position of X in [200, 600) and Y in [0, 400). All of them go into
        /// cloudList.
        /// </summary>
        public void AddBackgroundClouds()
        {
            for (int i = 0; i < 10; i++)
            {
                TextureSprite bgRock = new TextureSprite(_spriteHandler);

                switch (GameInfo.random.Next(3))
                {
                    case 0:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\cloud01", 345, 301);
                        break;

                    case 1:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\cloud02", 424, 133);
                        break;

                    case 2:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\cloud03", 190, 106);
                        break;

                }

                int random = GameInfo.random.Next(2);
                if (random == 1)
                {
                    bgRock.flipped = SpriteEffects.FlipHorizontally;
                }
                bgRock.SpriteRenderer.loadTexture();
                bgRock.setOriginMiddle();
                bgRock.UpdateOffscreen = true;
                level.spriteLayer.AddSprite(bgRock);
                bgRock.X = XOffset + GameInfo.random.Next(400);
                bgRock.Y = GameInfo.random.Next(400);
                // The first five get a depth from -100000 to -109999 and a slow rise between -0.25
                // and -0.5. The last five get a depth from 1000 to 1999, a fast rise between -12
                // and -32, and alpha 0.5.
                if (i < 5)
                {
                    DepthMovement depthMove = new DepthMovement(_spriteHandler, -100000 - GameInfo.random.Next(10000));
                    bgRock.AddAnimator(depthMove);
                    DreamDebris debris = new DreamDebris(_spriteHandler, bgRock, 0, (float)-((.25) + GameInfo.random.NextDouble() * (.25)));
                    bgRock.AddAnimator(debris);
                    cloudList.Add(debris);
                }
                else
                {
                    DepthMovement depthMove = new DepthMovement(_spriteHandler, 1000 + GameInfo.random.Next(1000));
                    bgRock.AddAnimator(depthMove);
                    DreamDebris debris = new DreamDebris(_spriteHandler, bgRock, 0, (float)-((12) + GameInfo.random.NextDouble() * 20));
                    bgRock.AddAnimator(debris);
                    cloudList.Add(debris);
                    bgRock.Alpha = 0.5f;
                }

            }
        }
        /// <summary>
        /// On each of five iterations, adds one near rock and one far rock, ten in all, each with a
        /// random texture and flip, a random start in the same band as the clouds, a DreamDebris in
        /// backrockList, and a RotatorMovement with a spin rate in (-1, 1].
        /// </summary>
        public void AddBackgroundRocks()
        {
            for (int i = 0; i < 5; i++)
            {

                TextureSprite bgRock = new TextureSprite(_spriteHandler);

                switch (GameInfo.random.Next(3))
                {
                    case 0:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock1", 97, 86);
                        break;

                    case 1:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock2", 110, 122);
                        break;

                    case 2:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock3", 85, 96);
                        break;

                }




                int random = GameInfo.random.Next(2);
                if (random == 1)
                {
                    bgRock.flipped = SpriteEffects.FlipHorizontally;
                }
                bgRock.SpriteRenderer.loadTexture();
                bgRock.setOriginMiddle();
                bgRock.UpdateOffscreen = true;
                level.spriteLayer.AddSprite(bgRock);
                bgRock.X = XOffset + GameInfo.random.Next(400);
                bgRock.Y = GameInfo.random.Next(400);

                // Near rock: depth from -100 to -10099 and rise speed between -1 and -2.
                DepthMovement depthMove = new DepthMovement(_spriteHandler, -100 - GameInfo.random.Next(10000));
                DreamDebris debris = new DreamDebris(_spriteHandler, bgRock, 0, (float)-((1) + GameInfo.random.NextDouble() * (1)));
                RotatorMovement rotate = new RotatorMovement(_spriteHandler, (float)(1 - GameInfo.random.NextDouble() * 2));
                bgRock.AddAnimator(depthMove);
                bgRock.AddAnimator(debris);
                bgRock.AddAnimator(rotate);
                backrockList.Add(debris);


                switch (GameInfo.random.Next(3))
                {
                    case 0:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock_far1", 41, 46);
                        break;

                    case 1:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock_far2", 48, 60);
                        break;

                    case 2:
                        bgRock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock_far3", 45, 41);
                        break;

                }

                random = GameInfo.random.Next(2);
                if (random == 1)
                {
                    bgRock.flipped = SpriteEffects.FlipHorizontally;
                }
                bgRock.SpriteRenderer.loadTexture();
                bgRock.setOriginMiddle();
                bgRock.UpdateOffscreen = true;
                level.spriteLayer.AddSprite(bgRock);
                bgRock.X = XOffset + GameInfo.random.Next(400);
                bgRock.Y =  GameInfo.random.Next(400);

                // Far rock: depth from -10000 to -19999, and a slower rise between -0.5 and -1
                // than the near rocks.
                depthMove = new DepthMovement(_spriteHandler, -10000 - GameInfo.random.Next(10000));
                debris = new DreamDebris(_spriteHandler, bgRock, 0, (float)-((.5) + GameInfo.random.NextDouble() * (.5)));
                rotate = new RotatorMovement(_spriteHandler, (float)(1 - GameInfo.random.NextDouble() * 2));
                bgRock.AddAnimator(depthMove);
                bgRock.AddAnimator(debris);
                bgRock.AddAnimator(rotate);

                backrockList.Add(debris);
            }
        }
        /// <summary>
        /// Creates four shade sprites at quarter alpha, each with a looping 2-frame animator and a
        /// DreamShadeMovement. Each movement starts with ShowShades true and Width set to XOffset
        /// and is added to shadeMoves, which the ShowShades property reads and writes.
        /// </summary>
        private void AddShades()
        {
            var shade = new TextureSprite(_spriteHandler, "Levels\\Dream\\sprMandolynShade_48x122_strip2", 48, 122);
            shade.UpdateOffscreen = true;
            shade.SpriteRenderer.loadTexture();
            shade.X = 280;
            shade.Y = 220;
            shade.Alpha = 0.25f;
            shade.setOriginMiddle();
            shade.spriteID = "MandolynShade";
            var shadeMove = new DreamShadeMovement(level, shade, 0, 0, 0.02) { ShowShades = true, Width = XOffset };
            shade.AddAnimator(shadeMove);
            shadeMoves.Add(shadeMove);
            var anim = new TextureSpriteAnimator(level.sprites, 1);
            anim.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "", 0, null);
            anim.Loop = true;
            anim.active = true;
            shade.AddAnimator(anim);
            shade.AddToLayer(level);

            shade = new TextureSprite(_spriteHandler, "Levels\\Dream\\sprBomboShade_60x97_strip2", 60, 97);
            shade.UpdateOffscreen = true;
            shade.X = 320;
            shade.Y = 260;
            shade.Alpha = 0.25f;
            shade.setOriginMiddle();
            shade.spriteID = "BomboShade";
            // The numeric arguments differ for each shade: 0, 1.57, 3.14 and 4.71 as the leading
            // values, and 0.02, 0.014, 0.025 and 0.15 as the last.
            shadeMove = new DreamShadeMovement(level, shade, 1.57, 1.57, 0.014) { ShowShades = true, Width = XOffset };
            shade.AddAnimator(shadeMove);
            shadeMoves.Add(shadeMove);
            anim = new TextureSpriteAnimator(level.sprites, 1);
            anim.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "", 0, null);
            anim.Loop = true;
            anim.active = true;
            shade.AddAnimator(anim);
            shade.AddToLayer(level);

            shade = new TextureSprite(_spriteHandler, "Levels\\Dream\\sprProfessorShade_43x70_strip2", 43, 70);
            shade.UpdateOffscreen = true;
            shade.X = 540;
            shade.Y = 230;
            shade.Alpha = 0.25f;
            shade.setOriginMiddle();
            shade.spriteID = "ProfessorShade";
            shadeMove = new DreamShadeMovement(level, shade, 3.14, 3.14, 0.025) { ShowShades = true, Width = XOffset };
            shade.AddAnimator(shadeMove);
            shadeMoves.Add(shadeMove);
            anim = new TextureSpriteAnimator(level.sprites, 1);
            anim.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "", 0, null);
            anim.Loop = true;
            anim.active = true;
            shade.AddAnimator(anim);
            shade.AddToLayer(level);

            shade = new TextureSprite(_spriteHandler, "Levels\\Dream\\sprSpiderShade_69x136_strip2", 69, 136);
            shade.UpdateOffscreen = true;
            shade.X = 510;
            shade.Y = 260;
            shade.Alpha = 0.25f;
            shade.setOriginMiddle();
            shade.spriteID = "SpiderShade";
            // This shade uses the constructor overload with two numbers instead of three.
            shadeMove = new DreamShadeMovement(level, shade, 4.71, 0.15) { ShowShades = true, Width = XOffset };
            shade.AddAnimator(shadeMove);
            shadeMoves.Add(shadeMove);
            anim = new TextureSpriteAnimator(level.sprites, 1);
            anim.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "", 0, null);
            anim.Loop = true;
            anim.active = true;
            shade.AddAnimator(anim);
            shade.AddToLayer(level);
        }
    }



}
