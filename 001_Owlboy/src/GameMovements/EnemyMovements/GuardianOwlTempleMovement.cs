using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Owlboy.Screens;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Boss movement for the temple guardian: plays the transformation on sprTransform, then drives
    /// sprBattle through idle, run, croak, turn and jump states, smashes listed obstacles and
    /// collapses the bridge once the guardian_disable flag is 1.
    /// </summary>
    public class GuardianOwlTempleMovement : BaseEnemyMovement
    {
        //Gravity for the physics
        private Movements.Gravity gravity;

        //Controls the transformation animation
        public Owlboy.ScreenManagement.Animators.TextureSpriteAnimator transformAnims;
        //controls the action animations
        public Owlboy.ScreenManagement.Animators.TextureSpriteAnimator battleAnims;

        //Transformation sprite sheet
        public TextureSprite sprTransform;
        //Action sprite sheet
        public TextureSprite sprBattle;

        //Did it landed after transformation
        private bool landedAfterTransform;

        //Velocity that the enemy has
        private float velocityX,
            posX,
            posY;

        //To keep track of when the robot should make the sound and shake
        private bool stepShake;

        //Cooldown to return to chasing the hero
        private int chaseCooldown;

        //The audio cooldown on crock
        private int croackCooldown = 120;

        //Mas velocity allowed for the guardian to keep catching up the hero
        private float maxVelocityX = 3,
            accel = 0.25f;

        /* Jump verification rectangles, there will be a rectangle to each platform the guardian can get to. When the
         * Player is in that area the enemy will prepare a jump*/
        private Rectangle[] jumpCheckRectangles;

        /* As the jumps were very difficult to tweak since I use a position the derivative did reach first, I added
         * a place to jump to at the end, this way I was able to correct the jumps to reach those nodes that I 
         * Could derivate and finally be sure that the jump would have the proper heights */
        private Vector2[] jumpLocations;

        //Nodes that will be used to generate the jump, will be recalculated each time the enemy jumps
        private Vector2[] jumpNodes;

        //One jump activated in a jump instance
        private int currentJumpNode,
            currentRectIndex,
            currentRectHeroIndex;

        //Determines if the enemy will jump, also a backup just in case the hero is not found in any rectangle
        private bool willJump;

        /// <summary>
        /// Target X of the pending jump; -1 until the first jump is chosen. While willJump is set,
        /// running within 16 pixels of it stops the guardian so the jump can start.
        /// </summary>
        private int destinationX = -1;

        //List of obstacles that the guardian will need to destroy to keep moving
        public List<Sprite> guardianObstacleList;

        /* After the player opens the hidden passage, the guardian will be disabled, the bridge the disable beam does
         * are the bridge parts and the cooldown to destroy is the last effect*/
        private TextureSprite[] bridgeParts;

        /// <summary>
        /// Never set to true in this class, so the bridge countdown in the else branch of Update
        /// only runs if something else sets it.
        /// </summary>
        private bool disabled;

        /// <summary>
        /// Frames to wait after disabling before all five bridge parts are destroyed; 120 frames is
        /// two seconds at 60 updates per second.
        /// </summary>
        private int destroyBridgeCooldown = 120;

        //Index for the rubble effect
        private int currentRubbleIndex;

        //Once finished, the dialogue will trigger a different ending
        private bool dialogueOver;

        //To keep track in how many times the player has shot to the guardian
        private int shotsOnGuardian;

        /// <summary>
        /// Full-screen black overlay and teaser image, both created with alpha 0 so they stay
        /// invisible until something raises their alpha.
        /// </summary>
        private TextureSprite frontBlack,
            demoTeaser;

        //Constructor
        public GuardianOwlTempleMovement(SpriteHandler spriteHandler, TextureSprite self, Movements.Gravity gravity)
            : base(spriteHandler)
        {
            // Bullets that touch the guardian are destroyed rather than passing through.
            this.bulletCollision = BulletCollisionType.Destroy;
            this.gravity = gravity;
            // Gravity ignores ceilings, so the tall sprite is not stopped by low platforms
            // overhead.
            this.gravity.IgnoreTop = true;
            active = true;
            health = 300;
            enemyDamage = 1;
            heroCollisionSoundEffect = "strike2";
            AlwaysPush = false;
            InvulnerableToPunch = true;
            this.self = self;
            this.currentRubbleIndex = 0;

            // Registers the dialogue event here so bulletDamage can later look it up by name in
            // availableEvents.
            spriteHandler.AddCustomEvent("guardian1_gunner_dialogue");

            //Initialization of the jump check rectangles and their jump destinations
            guardianObstacleList = new List<Sprite>();
            // Both arrays must have the same length, because setJumpRect writes the same index
            // into each and Update reads them in parallel.
            this.jumpCheckRectangles = new Rectangle[6];
            this.jumpLocations = new Vector2[6];

            // Arguments are the corners of the trigger area, then the landing point. For index 0
            // the rectangle is (88, 4050) with width 1750 - 88 = 1662 and height 4300 - 4050 =
            // 250, and the guardian lands at (1450, 4264).
            setJumpRect(0, 88, 4050, 600 + 1150, 4050 + 250, 1450, 4300 - 36);
            setJumpRect(1, 1230, 3750, 810 + 1230, (4050 - 3750) + 3750, 1450, 4050 - 60);
            // Index 2 lands on the same X as index 3, but their tops differ (3750 and 3440), so
            // moving between them still triggers a jump.
            setJumpRect(2, 2040, 3750, 1520 + 2040, (4060 - 3750) + 3750, 3320, 4060 - 70);
            setJumpRect(3, 2200, 3440, 1360 + 2200, (3750 - 3440) + 3440, 3320, 3750 - 70);
            setJumpRect(4, 1250, 3440, 950 + 1250, (3750 - 3440) + 3440, 1530, 3750 - 70);
            setJumpRect(5, 1250, 3200, 1750 + 1250, (3440 - 3200) + 3200, 1530, 3440 - 50);
            // Placeholder only; CheckAnimationEnd replaces it with 30 nodes before any jump is
            // read.
            jumpNodes = new Vector2[60];

            //Initialization of the base sprites, positions and animations
            sprTransform = new TextureSprite(new string[] { "sprGuardianTransformPart01_277x277", "sprGuardianTransPart1_strip4", "sprGuardianTransPart2_strip4", "sprGuardianTransPart3_strip6" }, 277, 277);
            // Textures are loaded now so the first draw does not stall on loading.
            sprTransform.SpriteRenderer.loadTexture();

            sprBattle = new TextureSprite(new string[] { "sprGuardianIdlePart1_strip4", "sprGuardianIdlePart2_strip4", "sprGuardianRunPart1_strip4", "sprGuardianRunPart2_strip4", "sprGuardianReadyCroack_strip2", "sprGuardianCroack_strip2", "sprGuardianReadyJump_strip4", "sprGuardianJumpUp", "sprGuardianLand_strip4", "sprGuardianTurn_strip4", "sprGuardianJumpDown_strip2" }, 380, 232);
            sprBattle.SpriteRenderer.loadTexture();


            sprTransform.spriteID = "guardianSprite";
            sprTransform.setOriginBottom();
            // Nudges the transform sheet 8 pixels so its feet line up with the battle sheet that
            // shares the same position.
            sprTransform.origin.X += 8;
            sprTransform.origin.Y += 8;
            MainGameFrame.spriteLayer.AddSprite(sprTransform);

            sprBattle.spriteID = "guardianBattle";
            sprBattle.setOriginBottom();
            MainGameFrame.spriteLayer.AddSprite(sprBattle);

            transformAnims = new Owlboy.ScreenManagement.Animators.TextureSpriteAnimator(spriteHandler, 7);
            // The first transform animation has only 2 frames but repeats from frame 18 with a
            // slow 0.05 speed; the -1 for animation 1 is a different repeat setting from the 0
            // used by the others.
            transformAnims.setAnimationDetails(0, 2, 18, 0, 0.05f);
            transformAnims.setAnimationDetails(1, 2, -1, 0, 0.12f);
            transformAnims.setAnimationDetails(2, 2, 0, 0, 0.12f);
            transformAnims.setAnimationDetails(3, 2, 0, 0, 0.12f);
            transformAnims.setAnimationDetails(4, 4, 0, 0, 0.08f);
            transformAnims.setAnimationDetails(5, 4, 0, 0, 0.12f);
            transformAnims.setAnimationDetails(6, 6, 0, 0, 0.12f);
            transformAnims.active = true;

            sprTransform.SpriteAnimators.Add(transformAnims);

            //0- Idle, 1- Idle, 2- Walk, 3- Walk, 4- Ready to roar, 5- Roar, 6- Ready to jump, 7- Jump Up,
            //8- Land, 9- Turn, 10- Jump Down
            battleAnims = new Owlboy.ScreenManagement.Animators.TextureSpriteAnimator(spriteHandler, 11);
            battleAnims.setAnimationDetails(0, 4, 0, 0, 0.12f);
            battleAnims.setAnimationDetails(1, 4, 0, 0, 0.12f);
            battleAnims.setAnimationDetails(2, 4, 0, 0, 0.1f);
            battleAnims.setAnimationDetails(3, 4, 0, 0, 0.1f);
            battleAnims.setAnimationDetails(4, 2, 0, 0, 0.12f);
            // The roar animation uses a repeat value of 4 where the others use 0, matching how
            // CheckAnimationEnd goes from roar straight to running.
            battleAnims.setAnimationDetails(5, 2, 4, 0, 0.08f);
            battleAnims.setAnimationDetails(6, 4, 0, 0, 0.12f);
            battleAnims.setAnimationDetails(7, 1, 0, 0, 0.12f);
            battleAnims.setAnimationDetails(8, 4, 0, 0, 0.12f);
            battleAnims.setAnimationDetails(9, 4, 0, 0, 0.12f);
            battleAnims.setAnimationDetails(10, 2, 0, 0, 0.12f);
            battleAnims.active = true;
            sprBattle.SpriteAnimators.Add(battleAnims);

            //Initial positions
            sprTransform.X = self.X;
            sprTransform.Y = self.Y;

            sprBattle.X = self.X;
            sprBattle.Y = self.Y;

            posX = self.X;
            posY = self.Y;

            // The battle sheet stays hidden until the transformation ends, and Update uses its
            // visibility as the signal that the fight has begun.
            sprBattle.Visible = false;



            // Both sheets are registered as enemies under fixed IDs, so only one guardian can
            // exist at a time without a duplicate key in the dictionary.
            MainGameFrame.enemyList.Add(sprTransform.spriteID, sprTransform);
            MainGameFrame.enemyList.Add(sprBattle.spriteID, sprBattle);

            //Initialize each bridge part
            bridgeParts = new TextureSprite[5];

            for (int i = 0; i < 5; i++)
            {
                // Each section is 42x16. The X positions set below are 38 pixels apart (29 for the
                // last one), so neighbouring sections overlap a little.
                TextureSprite bridgePart = new TextureSprite("Levels\\Level2\\imgRockBridgeMidSection", 42, 16);
                bridgePart.SpriteRenderer.loadTexture();

                bridgeParts[i] = bridgePart;

                bridgePart.spriteID = "bridgepart" + i;

                // All sections share one Y, which forms a flat walkway that blocks movement
                // through obstacleList until they are destroyed.
                bridgePart.Y = 3414;

                MainGameFrame.layerDictionary["bg"].AddSprite(bridgePart);
                MainGameFrame.spriteLayer.AddSprite(bridgePart);

                // The depth animator with int.MinValue keeps the bridge drawn behind other
                // sprites.
                bridgePart.SpriteAnimators.Add(new Movements.DepthMovement(MainGameFrame.sprites, int.MinValue));


                MainGameFrame.obstacleList.Add(bridgePart.spriteID, bridgePart);

                // The collision box starts 8 pixels down, so standing height is 8 pixels below the
                // sprite top.
                bridgePart.collisionDefinition = new Rectangle(0, 8, 42, 16);
                bridgePart.ObstacleCollisionList = new Rectangle[1];
                bridgePart.ObstacleCollisionList[0] = bridgePart.collisionDefinition;
            }

            bridgeParts[0].X = 5573;
            bridgeParts[1].X = 5611;
            bridgeParts[2].X = 5649;
            bridgeParts[3].X = 5687;
            bridgeParts[4].X = 5716;


            movementType = "GuardianMovement";
            self.Visible = true;

            // Creates the end-of-demo overlays now so they are already in npcList when an event
            // needs them.
            AddExitScreen();
        }

        private void AddExitScreen()
        {
            frontBlack = new TextureSprite("black", 32, 32);
            frontBlack.SpriteRenderer.loadTexture();
            frontBlack.spriteID="frontBlack";

            frontBlack.X = 0;
            frontBlack.Y = 0;
            // Stretches the 32x32 black texture to cover an 800x600 screen.
            frontBlack.DestinationRect.Width = 800;
            frontBlack.DestinationRect.Height = 600;

            frontBlack.Alpha = 0;

            MainGameFrame.guiLayer.AddSprite(frontBlack);

            MainGameFrame.npcList.Add(frontBlack.spriteID, frontBlack);
            // The subscription lets the sprite remove itself from npcList when it is destroyed.
            frontBlack.addListSubscription(MainGameFrame.npcList);

            //Initialize the end teaser message until the demo is finished
            demoTeaser = new TextureSprite("levels\\level2\\demoteaser", 340, 202);
            demoTeaser.SpriteRenderer.loadTexture();
            demoTeaser.spriteID = "demoTeaser";
            demoTeaser.setOriginMiddle();
            // Centred on the real screen size, not the 800x600 assumed above, because the origin
            // is the middle of the image.
            demoTeaser.X = MainGameFrame.cameraMain.getRealScreenWidth() / 2;
            demoTeaser.Y = MainGameFrame.cameraMain.getRealScreenHeight() / 2;
            demoTeaser.Alpha = 0;

            MainGameFrame.guiLayer.AddSprite(demoTeaser);

            MainGameFrame.npcList.Add(demoTeaser.spriteID, demoTeaser);
            demoTeaser.addListSubscription(MainGameFrame.npcList);
        }


        /* The rectangles were manually placed, the y represent the top of the platform so the hero will have a proper
         * hitbox to activate the jumps. The jumpX and jumpY are the ending position the guardian would get to in a jump. */
        public void setJumpRect(int index, int xMin, int yMin, int xMax, int yMax, float jumpX, float jumpY)
        {
            // The rectangle is built from corners, so xMax must be at least xMin and yMax at least
            // yMin, or the width or height goes negative and Intersects never matches.
            this.jumpCheckRectangles[index] = new Rectangle(xMin, yMin, xMax - xMin, yMax - yMin);
            this.jumpLocations[index] = new Vector2(jumpX, jumpY);
        }

        public override void Update(Sprite parent)
        {
            TextureSprite self = parent as TextureSprite;
            // Base update runs first so the effects of damage and the active flag are applied
            // before this frame's logic.
            base.Update(parent);

            //Sync positions for the bases
            sprTransform.X = parent.X;
            // Both sheets follow the hidden parent sprite every frame; the parent alone carries
            // position and collision.
            sprTransform.Y = parent.Y;
            sprBattle.X = parent.X;
            sprBattle.Y = parent.Y;
            // Resetting zOrder every frame keeps both sheets drawn behind everything, even if
            // something else changes their order.
            sprTransform.zOrder = int.MinValue;
            sprBattle.zOrder = int.MinValue;

            //the fight is over when the hero goes trough
            if (parent.collisionRect.Intersects(MainGameFrame.heroSprite.collisionRect))
            {
                // Touching the guardian is meant to kill outright: 10000 damage is far above any
                // normal health.
                MainGameFrame.heroMovement.HurtPlayer(10000, true);
            }
            if (MainGameFrame.sprGunner != null && parent.collisionRect.Intersects(MainGameFrame.sprGunner.collisionRect))
            {
                // The companion is moved away instead of hurt, so the guardian cannot kill it.
                MainGameFrame.currentGunnerMovement.TeleportOutOfDanger();
            }

            //Check if the game disabled the guardian
            if (!disabled)
            {
              
                // ContainsKey is checked first because reading a missing key from the dictionary
                // would throw.
                if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("guardian_disable"))
                {
                    
                    int MyTestInt = MainGameFrame.CurrentPlayerInfo.gameFlags["guardian_disable"];
                    if (MyTestInt == 1)
                    {
                        // Walks right 3 pixels per frame until it reaches X 5625, then switches to
                        // idle once on the first frame at or past that point.
                        if (self.X < 5625)
                        {
                            self.X += 3;
                            if (self.X >= 5625)
                            {
                                battleAnims.setAnimation(0, true);
                            }
                        }
                        //Disable animation
                        if (battleAnims.AnimationFinished)
                        {
                            // Only the idle and walk loops keep cycling here; any other animation
                            // freezes on its last frame while disabled.
                            switch (battleAnims.CurrentAnimation)
                            {
                                case 0:
                                    battleAnims.setAnimation(1, true);
                                    break;
                                case 1:
                                    battleAnims.setAnimation(0, true);
                                    break;
                                case 2:
                                    battleAnims.setAnimation(3, true);
                                    break;
                                case 3:
                                    battleAnims.setAnimation(2, true);
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Turning off active stops all chase and jump logic below for every frame
                        // while the flag stays 1.
                        active = false;
                    }

                }
            }
            //If disabled, after some time the bridge will be destroyed
            else
            {
                // The cooldown stops at 0, so the bridge parts are destroyed only once.
                if (destroyBridgeCooldown > 0)
                {
                    destroyBridgeCooldown--;
                    if (destroyBridgeCooldown <= 0)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            bridgeParts[i].destroy();
                        }
                    }
                }
            }
            if (active)
            {
                //When transformation animation is over call the dust effect
                if (!this.landedAfterTransform && transformAnims.CurrentAnimation == 6 && transformAnims.CurrentFrame == 2)
                {
                    this.landedAfterTransform = true;
                    MainGameFrame.cameraMain.SetShakeAmount(8, .5f);
                    CreateDustCloud(self.X - 64, self.Y - 48, 15, 48);
                    CreateDustCloud(self.X, self.Y - 48, 15, 48);
                    CreateDustCloud(self.X + 64, self.Y - 48, 15, 48);

                }

                //Once transformation is done, the battle part of the movement starts
                if (this.sprBattle.Visible)
                {
                    //Check if hero is inside a rectangle
                    if (!willJump)
                    {
                        // Takes the first matching rectangle. If the hero is in none, the index
                        // from the previous frame is kept.
                        for (int i = 0; i < this.jumpCheckRectangles.Length; i++)
                        {
                            if (MainGameFrame.heroSprite.collisionRect.Intersects(this.jumpCheckRectangles[i]))
                            {
                                currentRectHeroIndex = i;
                                break;
                            }
                        }


                        //If the hero changed to any rectangle and the y values are different prepare to jump
                        if (this.currentRectHeroIndex != this.currentRectIndex && this.jumpCheckRectangles[currentRectHeroIndex].Y != this.jumpCheckRectangles[currentRectIndex].Y)
                        {
                            currentRectIndex = currentRectHeroIndex;
                            destinationX = (int)this.jumpLocations[currentRectIndex].X;
                            this.willJump = true;
                        }

                    }

                    //Activates croack sound when cooldown is over
                    if (this.croackCooldown > 0)
                    {
                        // Runs once per fight: after 120 frames it plays the roar, and
                        // CheckAnimationEnd then goes from roar to running.
                        this.croackCooldown--;
                        if (this.croackCooldown <= 0)
                        {
                            AudioManager.playSound("sndGuardianCharge");
                            battleAnims.setAnimation(4, true);
                        }
                    }

                    //Handle's the rotation of the character
                    if (this.chaseCooldown > 0)
                    {
                        chaseCooldown--;

                        //Once cooldown is over the autochase is triggered
                        if (chaseCooldown <= 0)
                        {
                            // Flipped means facing left. A hero on the facing side leads to a jump
                            // or a run, and a hero behind leads to a turn.
                            if (sprBattle.flipped != SpriteEffects.None)
                            {
                                if (MainGameFrame.heroSprite.X < self.X)
                                {
                                    // A queued jump has priority over running and is consumed as
                                    // it starts.
                                    if (willJump)
                                    {
                                        this.willJump = false;
                                        battleAnims.setAnimation(6, true);
                                    }
                                    else
                                    {
                                        //Check if will find a wall but only on the direction that should be facing.
                                        Movements.CollisionHandler.CheckLeft(parent, this.gravity);

                                        //If no wall is in the facing direction part is scapable
                                        if (!this.gravity.collision[2])
                                        {
                                            battleAnims.setAnimation(2, true);
                                        }
                                        else
                                        {
                                            this.chaseCooldown = 5;
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    AudioManager.playSound("sndGuardianTurn");
                                    battleAnims.setAnimation(9, true);
                                }
                            }
                            else
                            {
                                if (MainGameFrame.heroSprite.X > self.X)
                                {
                                    if (willJump)
                                    {
                                        this.willJump = false;
                                        battleAnims.setAnimation(6, true);
                                    }
                                    else
                                    {
                                        Movements.CollisionHandler.CheckRight(parent, this.gravity);
                                        // collision[0] is the right side, as filled by CheckRight.
                                        if (!this.gravity.collision[0])
                                        {
                                            battleAnims.setAnimation(2, true);
                                        }
                                        else
                                        {
                                            this.chaseCooldown = 5;
                                        }
                                    }
                                        
                                }
                                else
                                {
                                    AudioManager.playSound("sndGuardianTurn");
                                    battleAnims.setAnimation(9, true);
                                }
                            }
                        }
                    }

                    //Check for animation changes and in air/ground positions
                    CheckAnimationEnd(self);
                    CheckInAir(self);
                    CheckCurrentAnimation(parent);
                }
            }
            
        }

        public void CheckInAir(TextureSprite p)
        {
            //If the guardian is jumping the position updates per step instead of using direct positions
            if (battleAnims.CurrentAnimation == 7 || battleAnims.CurrentAnimation == 10)
            {
                // Follows the precomputed nodes one per frame, so each jump takes exactly 30
                // frames, then gravity and collisions come back on.
                if (currentJumpNode < jumpNodes.Length)
                {
                    posX = jumpNodes[currentJumpNode].X;
                    posY = jumpNodes[currentJumpNode].Y;
                    p.X = (int)posX;
                    p.Y = (int)posY;

                    currentJumpNode++;
                    if (currentJumpNode >= jumpNodes.Length)
                    {
                        gravity.IgnoreCollisions = false;
                        gravity.active = true;
                    }
                }
                //When jump animation starts the gravity is ignored, the following code restarts collisions and gives velocity to
                //simulate the gravity effect
                else
                {
                    // After the path ends, falls under gravity until the ground is hit, then plays
                    // the landing. While nothing is below, it simply keeps falling.
                    Movements.CollisionHandler.CheckBottom(p, this.gravity);
                    if (this.gravity.collision[3])
                    {
                        battleAnims.setAnimation(8, true);
                        CreateDustCloud(p.X + 70, p.Y, 10, 32);
                        CreateDustCloud(p.X - 70, p.Y, 10, 32);

                        AudioManager.playSound("sndBoulderLand");
                    }
                }

            }
        }

        public void CheckCurrentAnimation(Sprite parent)
        {
            TextureSprite p = parent as TextureSprite;
            switch (battleAnims.CurrentAnimation)
            {
                //Slow down while idle
                case 0:
                case 1:
                    if (velocityX > 0)
                    {
                        // Slows down at half acceleration, 0.125 per frame, so stopping from 8
                        // takes 64 frames. A short wait before chasing again begins only when the
                        // speed reaches zero.
                        velocityX -= accel / 2;
                        if (velocityX <= 0)
                        {
                            velocityX = 0;
                            this.chaseCooldown = 5;
                        }
                    }

                    if (velocityX < 0)
                    {
                        velocityX += accel / 2;
                        if (velocityX >= 0)
                        {
                            velocityX = 0;
                            this.chaseCooldown = 5;
                        }
                    }

                    // Casting to int drops the fraction, so speeds between -1 and 1 do not move
                    // the guardian at all.
                    horizontalMovement((int)velocityX, parent);
                    break;

                //Simulate walk or run with velocity
                case 2:
                case 3:

                    // Frame 3 of the second walk animation is the footfall. stepShake makes its
                    // effects play once per footfall, not on every frame spent on that frame.
                    if (battleAnims.CurrentAnimation == 3 && battleAnims.CurrentFrame == 3)
                    {
                        if (!stepShake)
                        {
                            stepShake = true;
                            AudioManager.playSound("sndGuardianMove");
                            MainGameFrame.cameraMain.SetShakeAmount(3, .5f);
                            CreateDustCloud(p.X + 70, p.Y, 10, 32);
                            CreateDustCloud(p.X - 70, p.Y, 10, 32);
                        }
                    }
                    else
                    {
                        stepShake = false;
                    }

                    //Calculate the distance to the hero and change velocity according to the distance, more velocity
                    //when too far, less velocity when near
                    float distanceToHero = MainGameFrame.heroSprite.X - p.X;

                    // The band from 340 to 360 pixels keeps the speed from flip-flopping. Beyond
                    // 360 the top speed jumps to 8; inside 340 it eases down to 3; in between it
                    // eases down to 4.
                    if (Math.Abs(distanceToHero) > 360)
                    {
                        this.maxVelocityX = 8f;
                    }
                    else if (Math.Abs(distanceToHero) < 340)
                    {
                        if (this.maxVelocityX > 3)
                        {
                            this.maxVelocityX -= .2f;
                        }
                    }
                    else
                    {
                        if (this.maxVelocityX > 4)
                        {
                            this.maxVelocityX -= .2f;
                        }
                    }

                    // Not flipped means facing right. If the hero has passed behind, the guardian
                    // goes idle only on frame 3, so the stop lines up with a step.
                    if (sprBattle.flipped == SpriteEffects.None)
                    {
                        //Try to catch the hero
                        if (p.X < MainGameFrame.heroSprite.X)
                        {
                            if (velocityX < this.maxVelocityX)
                            {
                                velocityX += this.accel;
                            }
                        }
                        else if (battleAnims.CurrentFrame == 3)
                        {
                            battleAnims.setAnimation(0, true);
                        }
                    }
                    else
                    {
                        if (p.X > MainGameFrame.heroSprite.X)
                        {
                            if (velocityX > -(this.maxVelocityX))
                            {
                                velocityX -= this.accel;
                            }
                        }
                        else if (battleAnims.CurrentFrame == 3)
                        {
                            battleAnims.setAnimation(0, true);
                        }
                    }

                    //Just in case, make sure the velocity never goes over the max set
                    if (velocityX > this.maxVelocityX)
                    {
                        velocityX -= this.accel;
                    }

                    if (velocityX < -(this.maxVelocityX))
                    {
                        velocityX += this.accel;
                    }

                    //When the guardian is near the jump target, it stops to get ready for the jump
                    if (willJump && (int)Math.Abs(p.X - destinationX) <= 16)
                    {
                        battleAnims.setAnimation(0, true);
                    }

                    //Animation speed will depend on the velocity, why? Why not!
                    battleAnims.setAnimationSpeed(7, (float)(0.05f + .05 * (Math.Abs(velocityX) / maxVelocityX)));
                    horizontalMovement((int)velocityX, parent);

                    //Search if the guardian has found an obstacle he needs to destroy
                    for (int i = 0; i < guardianObstacleList.Count; i++)
                    {
                        Vector2 guard = new Vector2(p.X, p.Y);
                        Vector2 obstacle = new Vector2(guardianObstacleList[i].X, guardianObstacleList[i].Y);
                        // Obstacles within 225 pixels of the guardian's position are smashed.
                        if (Vector2.Distance(guard, obstacle) < 225)
                        {
                            //Create the effects once the obstacle is found, first activate the dust
                            CreateDustCloud((int)obstacle.X, (int)obstacle.Y - 64, 35, 64);

                            //Destruction rubble is actually small sprites with animators, the guardian should stop and animate when
                            //destroying the obstacle
                            for (int j = 0; j < 3; j++)
                            {
                                TextureSprite Rubble = new TextureSprite("Levels\\Level2\\sprRockRubble_36x33_strip3", 36, 33);
                                Rubble.SpriteRenderer.loadTexture();
                                Rubble.setOriginMiddle();
                                ((Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer)Rubble.SpriteRenderer).SourceRect.X = MainGameFrame.random.Next(3) * 36; //frames in the sprite
                                Rubble.collisionDefinition = new Rectangle(-10, -10, 20, 20);
                                Rubble.ObstacleCollisionList = new Rectangle[1];
                                Rubble.ObstacleCollisionList[0] = Rubble.collisionDefinition;
                                RubbleMovement RubbleMovement = new RubbleMovement(_spriteHandler, Rubble);
                                if (velocityX > 0)
                                {
                                    Rubble.X = (int)(obstacle.X - MainGameFrame.random.Next(100)); //init spawn depending on the direction
                                    // j / 3 is integer division and is always 0 for j under 3, so
                                    // every piece gets a horizontal speed of exactly 5.
                                    RubbleMovement.hspeed = 5 + j / 3; //continuing speed
                                }
                                else
                                {
                                    Rubble.X = (int)(obstacle.X + MainGameFrame.random.Next(100)); //init spawn depending on the direction
                                    RubbleMovement.hspeed = -(5 + j / 3); //continuing speed
                                }
                                // Obstacles flipped vertically hang from above, so their rubble
                                // starts higher and is thrown upward harder.
                                if (guardianObstacleList[i].flipped == SpriteEffects.FlipVertically)
                                {
                                    Rubble.Y = (int)(obstacle.Y - 140 + MainGameFrame.random.Next(75)); //init spawn depending on the direction
                                    RubbleMovement.vspeed = -(4f + (float)j * 1f); //continuing speed
                                }
                                else
                                {
                                    Rubble.Y = (int)(obstacle.Y - 16 - MainGameFrame.random.Next(64)); //init spawn depending on the direction
                                    RubbleMovement.vspeed = -((float)j * .5f); //continuing speed
                                }

                                //Origin location
                                RubbleMovement.pos.X = Rubble.X;
                                RubbleMovement.pos.Y = Rubble.Y;
                                Rubble.SpriteAnimators.Add(RubbleMovement);
                                MainGameFrame.spriteLayer.AddSprite(Rubble);
                                // The running counter keeps rubble IDs unique across every smash,
                                // because enemyList would reject a duplicate key.
                                Rubble.spriteID = "rubble" + currentRubbleIndex;
                                MainGameFrame.enemyList.Add(Rubble.spriteID, Rubble);
                                Rubble.addListSubscription(MainGameFrame.enemyList);
                                currentRubbleIndex++;
                            }

                            //Kill the obstacle
                            guardianObstacleList[i].destroy();
                            guardianObstacleList.RemoveAt(i);

                            //A little shake effect with sound and make the guardian stop to simulate the animation of the rubble fall
                            MainGameFrame.cameraMain.SetShakeAmount(12, 2f);
                            AudioManager.playSound("sndBoulderLand");
                            // Setting the speed to zero makes the guardian build up speed again
                            // after each smash.
                            velocityX = 0;
                            break;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        //Everytime the player shoots one of their bullets I used this flags to count the times the guardian has been shot,
        //more than 2 shots trigger the end dialogue
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage,Boolean isProjectille, BulletMovements.LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage,isProjectille);
            // Shots count only after the battle flag exists, and the count is capped at 4. The
            // dialogue starts on the third counted shot.
            if (shotsOnGuardian < 4 && MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("guardian_battle_started"))
            {
                shotsOnGuardian++;
            }
            if (!this.dialogueOver)
            {
                // The dialogue waits until no other event is running and fires only once.
                if (shotsOnGuardian > 2 && MainGameFrame.gameEvents.isEmpty())
                {
                    MainGameFrame.availableEvents["guardian1_gunner_dialogue"].AddNextEvent(null, null);
                    this.dialogueOver = true;
                }
            }
        }

        //Battle animations looping and checks
        public void CheckAnimationEnd(TextureSprite p)
        {
            if (battleAnims.AnimationFinished)
            {

                switch (battleAnims.CurrentAnimation)
                {
                    case 0:
                        battleAnims.setAnimation(1, true);
                        break;
                    case 1:
                        battleAnims.setAnimation(0, true);
                        break;
                    case 2:
                        battleAnims.setAnimation(3, true);
                        break;
                    case 3:
                        battleAnims.setAnimation(2, true);
                        break;
                    case 4:
                        battleAnims.setAnimation(5, true);
                        break;
                    case 5:
                        battleAnims.setAnimation(2, true);
                        break;
                    // The turn flips the facing only when the animation ends, so the sprite stays
                    // drawn facing the old way while turning.
                    case 9:
                        if (sprBattle.flipped == SpriteEffects.FlipHorizontally)
                        {
                            sprBattle.flipped = SpriteEffects.None;
                        }
                        else
                        {
                            sprBattle.flipped = SpriteEffects.FlipHorizontally;
                        }
                        if (willJump)
                        {
                            this.willJump = false;
                            battleAnims.setAnimation(6, true);
                        }
                        else
                        {
                            battleAnims.setAnimation(0, true);
                            this.chaseCooldown = 15;
                        }
                        break;
                    case 6: //start the jump animation
                        AudioManager.playSound("sndGuardianJump");
                        MainGameFrame.cameraMain.SetShakeAmount(12, 1f);
                        // Collisions and gravity are switched off so the fixed node path can pass
                        // through platforms. CheckInAir switches them back on at the end of the
                        // path.
                        gravity.IgnoreCollisions = true;
                        gravity.active = false;
                        posX = p.X;
                        posY = p.Y;

                        // This local hides the destinationX field, so the field is not changed
                        // here.
                        float destinationX = 0f;
                        float destinationY = 0f;
                        currentJumpNode = 0;

                        destinationX = this.jumpLocations[currentRectIndex].X;
                        destinationY = this.jumpLocations[currentRectIndex].Y;
                        
                        float distanceX = destinationX - posX;
                        // The extra 18 pixels aim the path a little below the stored landing
                        // point, so the final fall to the ground is short.
                        float distanceY = (destinationY - posY) + 18;

                        float tempx = posX;
                        float tempy = posY;

                        // Above the start uses the jump-up animation, level or below uses
                        // jump-down. The path is the same straight line in 30 equal steps, for
                        // example a 300-pixel gap becomes 10 pixels per frame.
                        if (destinationY < posY)
                        {
                            battleAnims.setAnimation(7, true);
                            jumpNodes = new Vector2[30];
                            for (int i = 0; i < jumpNodes.Length; i++)
                            {
                                jumpNodes[i] = new Vector2(tempx, tempy);
                                tempx += distanceX / jumpNodes.Length;
                                tempy += distanceY / jumpNodes.Length;
                            }

                        }
                        else
                        {                         
                            battleAnims.setAnimation(10, true);
                            jumpNodes = new Vector2[30];
                            for (int i = 0; i < jumpNodes.Length; i++)
                            {
                                jumpNodes[i] = new Vector2(tempx, tempy);
                                tempx += distanceX / jumpNodes.Length;
                                tempy += distanceY / jumpNodes.Length;
                            }
                        }
                        break;

                    case 8: //returns to normal when landing
                        battleAnims.setAnimation(0, true);
                        chaseCooldown = 5;
                        break;

                    default:
                        break;
                }
            }
        }

        //Moves and handle collisions to the side
        private void horizontalMovement(int steps, Sprite parent)
        {
            // Both sides are checked before moving, so the flags match the current position.
            Movements.CollisionHandler.CheckLeft(parent, gravity);
            Movements.CollisionHandler.CheckRight(parent, gravity);

            // Moves one pixel at a time, checking the ground and slopes after each step, so the
            // guardian follows slopes and stops flush against a wall.
            while (steps != 0)
            {
                if (steps > 0)
                {
                    if (!gravity.collision[0])
                    {
                        parent.X += 1;
                        Movements.CollisionHandler.CheckBottom(parent, gravity);

                        if (gravity.collision[3])
                        {
                            Movements.CollisionHandler.CheckSlope(parent, gravity, true);
                        }
                        Movements.CollisionHandler.CheckRight(parent, gravity);
                        steps--;
                        continue;
                    }
                    else
                    {
                        //if hit wall, reset position and stop horizontal movement
                        posX = parent.X;
                        steps = 0;
                        // Hitting a wall drops the guardian to idle, which then slows it down and
                        // sets a short wait before chasing again.
                        battleAnims.setAnimation(0, true);
                        break;
                    }
                }
                else
                {
                    if (!gravity.collision[2])
                    {
                        parent.X -= 1;
                        Movements.CollisionHandler.CheckBottom(parent, gravity);

                        if (gravity.collision[3])
                        {
                            Movements.CollisionHandler.CheckSlope(parent, gravity, true);
                        }
                        Movements.CollisionHandler.CheckLeft(parent, gravity);
                        steps++;
                        continue;
                    }
                    else
                    {
                        //if hit wall, reset position and stop horizontal movement
                        posX = parent.X;
                        steps = 0;
                        battleAnims.setAnimation(0, true);
                        break;
                    }
                }
            }
        }

        //Dust cloud effect not that simple creates a set a particles and each one with its own animator, movements and fading
        //which if we multiply it to 15 is actually a very heavy game load
        private void CreateDustCloud(int x, int y, int amount, int radius)
        {
            for (int i = 0; i < amount; i++)
            {
                TextureSprite part = new TextureSprite("sprSmoke_37x25", 37, 25);
                part.SpriteRenderer.loadTexture();
                part.setOriginBottom();

                MainGameFrame.spriteLayer.AddSprite(part);
                // Random.Next(radius*2) returns 0 to 2*radius-1, so each particle lands within
                // radius pixels of (x, y) in each direction.
                part.X = x + radius - MainGameFrame.random.Next(radius * 2);
                part.Y = y + radius - MainGameFrame.random.Next(radius * 2);
                // The scale is between 1 and 2, so particles range from 37x25 up to about 74x50.
                float randScale = 1 + (float)MainGameFrame.random.NextDouble();
                float tempX = 37 * randScale;
                float tempY = 25 * randScale;
                part.DestinationRect.Width = (int)tempX;
                part.DestinationRect.Height = (int)tempY;

                Owlboy.ScreenManagement.Animators.TextureSpriteAnimator animator = new Owlboy.ScreenManagement.Animators.TextureSpriteAnimator(_spriteHandler, 1);
                // Seven smoke frames, each particle starting on a random one so the cloud does not
                // animate in step.
                animator.setAnimationDetails(0, 7, -1, 0, 0.12f);
                animator.active = true;
                animator.setAnimation(0, true);
                animator.CurrentFrame = MainGameFrame.random.Next(7);
                part.SpriteAnimators.Add(animator);

                // Fades by 0.01 to 0.03 per frame, so each particle lasts roughly 33 to 100 frames
                // before it destroys itself.
                float tempFade = .01f + (float)(0.02f * MainGameFrame.random.NextDouble());
                Movements.FadeOutAndDestroy alphaFader = new Movements.FadeOutAndDestroy(_spriteHandler, tempFade, part);

                part.SpriteAnimators.Add(alphaFader);


                Movements.ParticleMovement Pmovement = new Owlboy.GameMovements.Movements.ParticleMovement(_spriteHandler, part);

                Pmovement.gravity = .005f;
                Pmovement.vspeed = -(float)(1 + MainGameFrame.random.NextDouble() * 1);
                Pmovement.friction = .05f;
                Pmovement.hspeed = (float)(2 - MainGameFrame.random.NextDouble() * 4);
                part.SpriteAnimators.Add(Pmovement);

            }
        }

    }
}
