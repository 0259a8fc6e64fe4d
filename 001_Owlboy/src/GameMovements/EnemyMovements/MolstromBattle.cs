/*
 * Runs a two-form boss fight as a per-frame state machine. Once StartBattle has been called,
 * Update calls CheckStatus, which switches on a Status value. actionCooldown serves as that
 * state's tick counter, and form and stage pick which branch runs. SetJumpPosition prepares a
 * scripted jump that later ticks tween, and the Gravity animator's collision flag detects
 * landings. The anchor sprite and its AnchorMovement share a RoomMolstrom built in the
 * constructor, and a returning anchor ends each throw. LoadAdditionalContent must run before the
 * first update because it sets anims, sprAnchor and the door animator. MolstromRage and
 * WindowSceneAdder are small animators that shake the camera and attach a movement to a stored
 * sprite.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Owlboy;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Boss controller animator: the constructor wires room, gravity, collision wall and camera
    /// target; the battle advances only inside CheckStatus, and the outside world drives it through
    /// StartBattle, StartForm2, StartFocus and Hurt.
    /// </summary>
    public class MolstromBattle : BaseEnemyMovement
    {
        private TextureSprite sprAnchor, sprDoor;
        private TextureSpriteAnimator anims, animsDoor;
        private Gravity grav;
        private AnchorMovement anchorMove;

        /*--- Action variables ---*/
        private Status status = Status.Idle;
        /// <summary>
        /// Tick counter whose meaning depends on the current status; most states decrement it once
        /// per CheckStatus call and act when it reaches zero or below. The initial 60 makes Idle
        /// wait 60 ticks after StartBattle before the first throw.
        /// </summary>
        private int actionCooldown = 60;
        private bool battleActive = false;
        /// <summary>
        /// Set while in the Hurt state and consumed in GrabFloor, where it cuts the PullRoom wait
        /// from 30 ticks to 1.
        /// </summary>
        private bool isAngry = false;

        /// <summary>
        /// Running spawn count used to build unique minion ids; it is never reset, so a second wave
        /// continues at MolstromMinion26.
        /// </summary>
        private int pirateSpawned = 0;
        /// <summary>
        /// Animation frame from the previous tick; comparing it with CurrentFrame catches the
        /// single tick on which a frame boundary is crossed, for example 2 to 3 in GrabFloor.
        /// </summary>
        private int oldAnimationFrame = 0;

        /// <summary>
        /// Minions left in the current summon wave; SummonMinions restores it to 25 once the wave
        /// is done.
        /// </summary>
        private int piratesToSpawn = 25;

        /*--- Movement variables ---*/
        private int stage = 0;
        /// <summary>
        /// 1 for the first phase, 2 after StartForm2; most states branch on it.
        /// </summary>
        private int form = 1;
        /// <summary>
        /// A throw phase ends only when timesTossed reaches timesToToss and minionList is empty;
        /// form 2 sets timesToToss on landing, 3 or 1 depending on stage.
        /// </summary>
        private int timesToToss = 1;
        private int timesTossed = 0;
        /// <summary>
        /// Bounce count handed to AnchorMovement.Throw; Throw lowers it to 2 when the boss stands
        /// below Y 650.
        /// </summary>
        private int anchorBounces = 3;

        /*--- Additional elements ---*/
        private RoomMolstrom molstromRoom;
        /// <summary>
        /// Invisible camera target at (400, 410); StartFocus points the camera at it.
        /// </summary>
        public TextureSprite sprCam;
        /// <summary>
        /// roomFocus2 is switched on whenever the camera is sent to camPoint and off when it
        /// returns to the hero.
        /// </summary>
        private RoomFocus roomFocus2, roomFocus3;
        /// <summary>
        /// Fixed camera point used while the room is rotated into the stages that keep the camera
        /// off the hero.
        /// </summary>
        private CameraPoint camPoint;

        /// <summary>
        /// Invisible obstacle that the level treats as solid; RecoverStomp sets its Y.
        /// </summary>
        public TextureSprite sprCollisionWall;

        /// <summary>
        /// Live minions; Update prunes deleted ones, and the throw phase cannot finish while any
        /// remain.
        /// </summary>
        private List<PirateMinionMolstrom> minionList;

        /*--- Stage 2 Variables ---*/
        private float jumpTopY = 0.0f;
        /// <summary>
        /// Jump progress from 0 to 1; JumpToPosition adds 0.015 per tick (about 67 ticks) and
        /// JumpStraight adds 0.03 (about 34 ticks).
        /// </summary>
        private float jumpFactor = 0.0f;

        /// <summary>
        /// origJumpPos is the start captured by SetJumpPosition, targetJumpPos the landing point,
        /// and pos the position written to the sprite each jump tick.
        /// </summary>
        private Vector2 origJumpPos, pos, targetJumpPos;

        /*--- Audio ---*/
        private Sound hurtSound1, hurtSound2;

        public MolstromBattle(Level level, TextureSprite self) : base(level, self)
        {
            // Very high z order so the boss draws above the room sprites.
            self.zOrder = 10000000;

            // 64 by 96 box spanning -32..32 horizontally and -96..0 vertically, so the sprite
            // position sits at the feet, bottom centre.
            self.SetCollisionDefinition(-32, -96, 64, 96);

            // The base class draws the hit flash with this shader; Hurt triggers it by setting
            // flashDelay to 12.
            flashEffect = new FullColorShader(_spriteHandler);
            flashEffect.LoadEffect();

            /*--- Collision wall ---*/
            sprCollisionWall = TextureSprite.CreateSprite(level, "sprite", 32, 32, 400, 0, self.Layer);
            // Box spans -170..170 horizontally and -80..0 vertically around the wall sprite's
            // position, which starts at (400, 0).
            sprCollisionWall.SetCollisionDefinition(-170, -80, 340, 80);
            sprCollisionWall.ObstacleCollisionList = new Rectangle[1];
            // The obstacle rectangle is the collision rectangle, so hits and blocking use the same
            // area.
            sprCollisionWall.ObstacleCollisionList[0] = sprCollisionWall.collisionDefinition;
            // Keeps the wall updating while it is off screen, so it stays solid wherever the
            // camera is.
            sprCollisionWall.UpdateOffscreen = true;
            sprCollisionWall.spriteID = "collisionWall";
            sprCollisionWall.Visible = false;
            // Registering it as an obstacle is what makes the invisible wall block movement.
            level.AddToObstacleList(sprCollisionWall);

            /*--- Audio ---*/
            hurtSound1 = AudioManager.GetCue("sndEnemyDeath");
            hurtSound2 = AudioManager.GetCue("sndEnemyDeath2");

            // Prevents the boss from being tangled like ordinary enemies.
            canBeTangled = false;

            // Adds the boss animations that LoadAdditionalContent later fetches with
            // MustGetAnimator.
            AnimationCreator.CreateMolstromAnims(_spriteHandler, self);
            // Events are registered here so the later StartEvent calls for defeat, hurt and form 2
            // can find them.
            AddEvent("DungeonPirate\\MolstromBattle\\molstrom_defeat");
            AddEvent("DungeonPirate\\MolstromBattle\\molstrom_hurt");

            sprCam = TextureSprite.CreateSprite(level, "sprite", 32, 32, 400, 410, level.spriteLayer);
            sprCam.spriteID = "CamTarget";
            sprCam.Visible = false;
            // Placing the camera target in the NPC list makes it a level sprite that setTarget can
            // follow.
            level.AddToNpcList(sprCam);

            // Gravity is switched off during scripted jumps and back on for falls; its collision
            // flags tell the Jump state when the boss has landed.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.MaxPull = 0.3f;
            grav.PullDelay = 0.3f;
            self.AddAnimator(grav);

            // Three calls to Hurt bring health to 0, after which the next landing goes to
            // Defeated.
            health = 3;
            form = 1;
            enemyDamage = 50;
            KnockOutHero = true;

            oldAnimationFrame = 0;

            // Bullets bounce off the boss; GrabCeiling switches this to Destroy once the anchor is
            // thrown from the ceiling.
            bulletCollision = BulletCollisionType.Reflect;

            AddEvent("DungeonPirate\\MolstromBattle\\molstrom_form2");

            // Requires an NPC named Room that is a TextureSprite; the room animator gets a back
            // reference to this boss.
            TextureSprite che = level.npcList["Room"] as TextureSprite;
            molstromRoom = new RoomMolstrom(level, che, this);
            che.AddAnimator(molstromRoom);

            camPoint = new CameraPoint(406, 544);

            minionList = new List<PirateMinionMolstrom>();

            // Default bounce count for anchor throws until a landing or a throw sets it again.
            anchorBounces = 3;
        }

        public override void LoadAdditionalContent()
        {
            // Must run after the constructor's CreateMolstromAnims, since MustGetAnimator expects
            // that animator to exist.
            anims = self.MustGetAnimator<TextureSpriteAnimator>();

            // The anchor starts 32 pixels above the boss's feet; AnchorMovement shares the room
            // and this boss, so the throw states can watch its active, goingBack and jumpFactor.
            sprAnchor = TextureSprite.CreateSprite(level, "Levels//DungeonPirate//spr_Anchor_94x94_strip8", 94, 94, self.X, self.Y - 32, self.Layer);
            anchorMove = new AnchorMovement(level, sprAnchor, molstromRoom, this);
            sprAnchor.AddAnimator(anchorMove);
            // A unique id keeps the anchor apart from any other sprite the level holds.
            sprAnchor.spriteID = "anchor" + GameInfo.UniqueSpriteId;
            level.AddToEnemyList(sprAnchor);

            // Requires an NPC named DoorMolstrom; its five texture strips line up with the five
            // door animations set up below.
            sprDoor = level.npcList["DoorMolstrom"] as TextureSprite;
            sprDoor.SetNewTexture("Levels//DungeonPirate//MolstromDoor//",
                70,
                147,
                new string[]
                {
                    "spr_DoorMolstrom_70x147",
                    "sprDoorMolstrom_open_strip2",
                    "sprDoorMolstrom_close_70x147",
                    "sprDoorMolstrom_pirateswarm_70x147_strip5",
                    "sprDoorMolstrom_pirateclose_70x147",
                });
            // Animation index n uses the nth strip above: 0 closed, 1 open, 2 close, 3 the
            // five-frame pirate swarm, 4 the closing after the swarm.
            animsDoor = new TextureSpriteAnimator(_spriteHandler, 5);
            animsDoor.setAnimationDetails(0, 1, 0, 0, 0.0f, -1, "", 0, null);
            animsDoor.setAnimationDetails(1, 2, 0, 0, 0.12f, -1, "", 0, null);
            animsDoor.setAnimationDetails(2, 1, 0, 0, 0.12f, -1, "", 0, null);
            animsDoor.setAnimationDetails(3, 5, -1, 1, 0.12f, -1, "", 0, null);
            animsDoor.setAnimationDetails(4, 1, 0, 0, 0.12f, -1, "", 0, null);
            animsDoor.active = true;
            sprDoor.AddAnimator(animsDoor);

            // Starts switched off; PullRoom turns it on whenever the camera moves to camPoint.
            roomFocus2 = level.npcList["RoomFocus2"].MustGetAnimator<RoomFocus>();
            roomFocus2.active = false;

            // The base load runs after the anchor and door are set up.
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // The base update runs first, so shake, flash and health handling from the base class
            // happen before this tick's state logic.
            base.Update(parent);

            UpdateFlashEffect();

            if (animsDoor != null)
            {
                // When the post-swarm close (4) finishes, the door returns to its closed idle
                // animation (0).
                if (animsDoor.AnimationFinished && animsDoor.CurrentAnimation == 4)
                {
                    animsDoor.setAnimation(0, false);
                }
            }

            if (minionList.Count > 0)
            {
                // Removes at most one deleted minion per tick; the break is needed because
                // changing a List during foreach makes the next enumeration step throw.
                foreach (PirateMinionMolstrom minion in minionList)
                {
                    if (minion.self.ShouldDelete())
                    {
                        minionList.Remove(minion);
                        break;
                    }
                }
            }

            // Nothing happens in the fight until StartBattle sets this flag.
            if (battleActive == true)
            {
                CheckStatus();
            }

            // Stored even while the battle is inactive, so the first frame-edge test after
            // StartBattle compares against a current value.
            oldAnimationFrame = anims.CurrentFrame;
        }

        public void StartBattle()
        {
            // Nothing in this class clears the flag once it is set.
            battleActive = true;
        }

        /// <summary>
        /// Restarting stage at 0 makes the form-2 PullRoom sequence begin at stage 1. Form 1 ends
        /// in Idle at stage 5, which no form-1 case handles, so the boss waits there until this is
        /// called. After that, Idle counts down 10 ticks before grabbing the floor.
        /// </summary>
        public void StartForm2()
        {
            form = 2;
            stage = 0;
            actionCooldown = 10;
        }

        public void StartFocus()
        {
            level.cam.setTarget(sprCam);
        }

        /// <summary>
        /// Checks for the Molstrom status and proceeds to take the required action
        /// </summary>
        private void CheckStatus()
        {
            // Each state waits on either actionCooldown or the animation state before moving on;
            // each branch also sets the cooldown the next state expects.
            switch (status)
            {
                // Form 1 cycle: stage 0 throws, a caught anchor raises stage to 1, ChargeJump goes
                // to (210, 515) and raises it to 2, that landing summons minions and throws, then
                // stage 3 jumps to (512, 537), and the stage-4 landing throws once more before
                // form 2 starts.
                case Status.Idle:
                    actionCooldown--;

                    if (actionCooldown <= 0)
                    {
                        if (form == 1)
                        {
                            switch (stage)
                            {
                                case 0:
                                case 4:
                                    anims.setAnimation(0, false);
                                    status = Status.Throw;
                                    // A cooldown of 1 lets Throw's first decrement reach 0 at
                                    // once, so the throw animation starts on the next tick.
                                    actionCooldown = 1;
                                    break;
                                case 1:
                                case 2:
                                case 3:
                                    anims.setAnimation(5, false);
                                    // The jump itself starts only after charge animation 5
                                    // finishes.
                                    AudioManager.PlaySound("MolstromChargeJump", "sndMolstromChargeJump");
                                    status = Status.ChargeJump;
                                    break;
                            }
                        }
                        else
                        {
                            // Form 2 always grabs the floor from Idle, turning to face the other
                            // way each time and holding the grab for 15 ticks once its animation
                            // ends.
                            actionCooldown = 15;
                            status = Status.GrabFloor;
                            anims.setAnimation(18);
                            self.IsFlipped = !self.IsFlipped;
                        }
                    }
                    break;
                case Status.ChargeJump:
                    // Because the check needs both the finish and index 5, a charge interrupted by
                    // another animation never jumps.
                    if (anims.AnimationFinished && anims.CurrentAnimation == 5)
                    {
                        if (form == 1)
                        {
                            anims.setAnimation(6, false);
                            anims.active = true;
                            status = Status.JumpToPosition;
                            level.cam.SetWildShake(12, 0.2f, 3);

                            // Only stages 1 and 3 set a new target; the arc peaks at Y 325 in
                            // both.
                            switch (stage)
                            {
                                case 1:
                                    SetJumpPosition(210, 515, 325);
                                    break;
                                case 3:
                                    SetJumpPosition(512, 537, 325);
                                    break;
                            }
                        }
                        else
                        {
                            status = Status.JumpToPosition;
                            grav.active = false;
                            // Gravity is off during the scripted arc; JumpToPosition turns it back
                            // on at the end and hands over the last vertical speed.
                            SetJumpPosition(648, 191, 77);
                            anims.setAnimation(6, false);
                            level.cam.SetWildShake(12, 0.25f, 3);
                            AudioManager.PlaySound("MolstromJump", "sndGuardianJump");
                        }
                        // Stage goes up before landing, so Land and Jump see the new value; stage
                        // 1's jump lands with stage 2, which triggers the summon.
                        stage++;
                    }
                    break;
                case Status.Stomp:
                    if (anims.CurrentAnimation == 23)
                    {
                        actionCooldown--;

                        if (actionCooldown <= 0)
                        {
                            anims.setAnimation(24);
                            grav.active = false;
                            AudioManager.PlaySound("MolstromStomp", "sndGuardianJump");
                            AudioManager.PlaySound("MolstromStomp2", "sndExplodeBig");

                            if (form == 2)
                            {
                                if (stage == 1)
                                {
                                    molstromRoom.spikeIndexLeft = 8;
                                    molstromRoom.spikeIndexRight = 7;
                                }
                                if (stage == 2)
                                {
                                    molstromRoom.spikeIndexLeft = 27;
                                    molstromRoom.spikeIndexRight = 28;
                                }
                                if (stage == 4)
                                {
                                    molstromRoom.spikeIndexLeft = 47;
                                    molstromRoom.spikeIndexRight = 48;
                                }
                            }
                        }
                    }
                    break;
                case Status.GrabFloor:
                    if (anims.CurrentAnimation == 18)
                    {
                        // The previous-frame test makes the grab effect and dust fire once per
                        // play of the animation, on the tick frame 3 first shows.
                        if (anims.CurrentFrame == 3 && oldAnimationFrame == 2)
                        {
                            molstromRoom.GrabEffect();
                            ReuseSprite effe = level.effects.CreateLandingDust(self.X + 16, self.Y + 12, self.Layer);
                            if (effe != null)
                                effe.zOrder = 99999999;
                        }

                        // Once the grab finishes, the cooldown set on entry (15 from Idle, 1 from
                        // RecoverStomp) must run out before pulling.
                        if (anims.AnimationFinished == true)
                        {
                            actionCooldown--;

                            if (actionCooldown <= 0)
                            {
                                anims.setAnimation(19);
                                // Animation 19 is frozen while PullRoom counts down; PullRoom
                                // restarts it from frame 1 when the room turns.
                                anims.active = false;
                                status = Status.PullRoom;
                                actionCooldown = 30;

                                // After a hit, the pull fires one tick later instead of after 30.
                                if (isAngry == true)
                                {
                                    isAngry = false;
                                    actionCooldown = 1;
                                }

                                grav.active = false;
                                AudioManager.PlaySound("MolstromChargeToss", "sndMolstromChargeToss");
                            }
                        }
                    }
                    break;
                case Status.PullRoom:
                    actionCooldown--;

                    if (actionCooldown <= 0)
                    {
                        // stage goes up before the switch, so the first pull after StartForm2 runs
                        // case 1.
                        stage++;

                        // With no health left, the room still turns (90 at stage 2, -90 otherwise)
                        // and the boss jumps to (512, 537); landing from that jump moves into
                        // Defeated.
                        if (health <= 0)
                        {
                            anims.active = true;
                            anims.CurrentFrame = 1;
                            // Land counts down this 5 after touchdown, so it can act before the
                            // landing animation ends.
                            actionCooldown = 5;

                            if (stage == 2)
                            {
                                molstromRoom.SetNewAngle(90);

                                roomFocus2.active = true;
                                level.cam.setTarget(camPoint);
                            }
                            else
                            {
                                molstromRoom.SetNewAngle(-90);

                                roomFocus2.active = true;
                                level.cam.setTarget(camPoint);
                            }

                            SetJumpPosition(512, 537, 325);
                            status = Status.JumpToPosition;
                            level.cam.SetWildShake(12, 0.25f, 3);
                            AudioManager.PlaySound("MolstromJump", "sndGuardianJump");
                            AudioManager.PlaySound("MolstromJump2", "sndExplodeBig");
                        }
                        else
                        {
                            anims.active = true;
                            anims.CurrentFrame = 1;
                            actionCooldown = 5;
                            // Form 2 order: 1 jumps to (383, 647), 2 leaps straight up to the
                            // ceiling, 3 jumps to (210, 515) for the summon, 4 jumps to (386,
                            // 581), and 5 leaps to the ceiling again and resets stage to 2, so
                            // later pulls loop through stages 3, 4 and 5.
                            switch (stage)
                            {
                                case 1:
                                    molstromRoom.SetNewAngle(-90);

                                    SetJumpPosition(383, 647, 354);
                                    status = Status.JumpToPosition;

                                    roomFocus2.active = true;
                                    level.cam.setTarget(camPoint);
                                    break;
                                case 2:
                                    molstromRoom.SetNewAngle(-90);

                                    // Same X as now, so the leap is purely vertical up to Y 380.
                                    SetJumpPosition(self.X, 380, 380);
                                    status = Status.JumpStraight;

                                    roomFocus2.active = false;
                                    // The camera follows the hero during ceiling phases and the
                                    // summon stage.
                                    level.cam.setTarget(level.hero);
                                    break;
                                case 3:
                                    molstromRoom.SetNewAngle(-180);

                                    SetJumpPosition(210, 515, 325);
                                    status = Status.JumpToPosition;

                                    roomFocus2.active = false;
                                    level.cam.setTarget(level.hero);
                                    break;
                                case 4:
                                    molstromRoom.SetNewAngle(90);

                                    SetJumpPosition(386, 581, 400);
                                    status = Status.JumpToPosition;

                                    roomFocus2.active = true;
                                    level.cam.setTarget(camPoint);
                                    break;
                                case 5:
                                    molstromRoom.SetNewAngle(90);

                                    SetJumpPosition(self.X, 380, 380);
                                    status = Status.JumpStraight;
                                    // Setting 2 here means the next pull raises stage to 3 again,
                                    // repeating the summon, side-jump and ceiling cycle.
                                    stage = 2;

                                    roomFocus2.active = false;
                                    level.cam.setTarget(level.hero);
                                    break;
                            }
                            level.cam.SetWildShake(12, 0.25f, 3);
                            AudioManager.PlaySound("MolstromJump", "sndGuardianJump");
                            AudioManager.PlaySound("MolstromJump2", "sndExplodeBig");
                        }
                    }
                    break;
                case Status.JumpToPosition:
                    // Two-half arc through a peak at jumpTopY, horizontally midway between start
                    // and target. Example: from X 400 to target (210, 515) with top 325, the peak
                    // is (305, 325). X moves linearly, and Y eases out on the way up and eases in
                    // on the way down.
                    if (jumpFactor < 1.0f)
                    {
                        jumpFactor += 0.015f;

                        Vector2 middlePos = new Vector2(targetJumpPos.X + (origJumpPos.X - targetJumpPos.X) / 2, jumpTopY);

                        if (jumpFactor <= 0.50f)
                        {
                            pos.X = Tween.ByFunction(origJumpPos.X, middlePos.X, jumpFactor * 2, Tween.LinearTween);
                            pos.Y = Tween.ByFunction(origJumpPos.Y, middlePos.Y, jumpFactor * 2, Tween.EaseOutSine);

                            // After about three ticks, the rising animation is restarted unless 6
                            // or its follow-ups 16 or 17 already play.
                            if (anims.IsAnimationPlaying(6, 16, 17) == false && jumpFactor >= 0.04f)
                            {
                                anims.setAnimation(6, false);
                            }
                        }
                        else
                        {
                            float prevY = pos.Y;

                            pos.X = Tween.ByFunction(middlePos.X, targetJumpPos.X, jumpFactor * 2 - 1, Tween.LinearTween);
                            pos.Y = Tween.ByFunction(middlePos.Y, targetJumpPos.Y, jumpFactor * 2 - 1, Tween.EaseInSine);

                            // In the descent, 16 gives way to 17, and anything else other than 7
                            // or 17 is replaced by the falling animation 7.
                            if (anims.CurrentAnimation == 16)
                            {
                                anims.setAnimation(17, false);
                            }
                            else if (anims.IsAnimationPlaying(7, 17) == false)
                            {
                                anims.setAnimation(7, false);
                            }

                            // Handing the final per-tick Y change to gravity as its force lets the
                            // fall carry on at the speed the tween reached.
                            if (jumpFactor >= 1.0f)
                            {
                                status = Status.Jump;
                                grav.active = true;
                                grav.force = pos.Y - prevY;
                            }
                        }
                    }

                    // Written every tick in this state, including after the tween ends, when pos
                    // no longer changes.
                    self.SetPosition(pos);

                    break;
                case Status.JumpStraight:
                    if (jumpFactor < 1.0f)
                    {
                        // A linear climb at twice the side jump's rate, about 34 ticks from floor
                        // to ceiling.
                        jumpFactor += 0.03f;

                        if (jumpFactor <= 1.0f)
                        {
                            pos = Tween.ByFunction(origJumpPos, targetJumpPos, jumpFactor, Tween.LinearTween);

                            if (anims.CurrentAnimation != 6 && jumpFactor >= 0.04f)
                            {
                                anims.setAnimation(6, false);
                            }
                        }

                        // On arrival the boss holds the ceiling for 30 ticks with animation 20
                        // before charging the anchor.
                        if (jumpFactor >= 1.0f)
                        {
                            status = Status.GrabCeiling;
                            anims.setAnimation(20);
                            actionCooldown = 30;
                        }
                    }
                    self.SetPosition(pos);
                    break;
                case Status.GrabCeiling:
                    // Ceiling sequence: 20 waits 30 ticks and becomes 21 (charge); 21 finishing
                    // throws the anchor and shows 25; the caught anchor shows 22 for 30 ticks;
                    // then 7 drops the boss with gravity starting from zero force.
                    if (actionCooldown > 0)
                    {
                        actionCooldown--;
                        if (actionCooldown <= 0)
                        {
                            switch (anims.CurrentAnimation)
                            {
                                case 20:
                                    anims.setAnimation(21);
                                    AudioManager.PlaySound("MolstromChargeAnchor", "sndMolstromChargeToss");
                                    break;
                                case 22:
                                    anims.setAnimation(7);
                                    status = Status.Jump;
                                    grav.active = true;
                                    grav.force = 0.0f;
                                    break;
                            }
                        }
                    }

                    if (anims.CurrentAnimation == 21 && anims.AnimationFinished == true)
                    {
                        anims.setAnimation(25);
                        AudioManager.PlaySound("MolstromThrowAnchor", "sndMolstromToss");
                        sprAnchor.SetPosition(self.X, self.Y - 48);
                        anchorMove.Throw(3);

                        // While hanging from the ceiling after the throw, bullets are destroyed on
                        // contact instead of reflected.
                        bulletCollision = BulletCollisionType.Destroy;
                    }
                    else if (anims.CurrentAnimation == 25 && self.collisionRect.Intersects(sprAnchor.collisionRect))
                    {
                        if (anchorMove.active == true &&
                            anchorMove.goingBack == true)
                        {
                            // A catch counts only once the returning anchor is at least three
                            // quarters along its way back, as in the Throw state.
                            if (anchorMove.jumpFactor >= 0.75f)
                            {
                                anchorMove.active = false;
                                sprAnchor.Visible = false;
                                anims.setAnimation(22, false);
                                actionCooldown = 30;
                            }                            
                        }
                    }
                    break;
                case Status.Jump:
                    // Landing is only checked during the falling animations 7 and 17.
                    if (anims.CurrentAnimation == 7 || anims.CurrentAnimation == 17)
                    {
                        // Entry 3 of the gravity collision flags ends the fall.
                        if (grav.collision[3] == true)
                        {
                            status = Status.Land;
                            anims.setAnimation(8, false);
                            AudioManager.PlaySound("MolstromLand", "sndMolstromLand");
                            AudioManager.PlaySound("MolstromLand2", "sndBoulderLand");
                            level.cam.SetWildShake(24, 0.5f, 3);

                            // With no health left, Defeated replaces the Land state just set, and
                            // the defeat event starts 60 ticks later.
                            if (health <= 0 && status != Status.Defeated)
                            {
                               status = Status.Defeated;
                               actionCooldown = 60;
                            }

                            // Landings in form 2 set up the next throw phase: three tosses at
                            // stages 1 and 4, and one toss at stage 2 with new spike indexes.
                            if (form == 2 && health > 0)
                            {
                                if (stage == 1)
                                {
                                    timesToToss = 3;
                                    anchorBounces = 3;
                                }
                                if (stage == 2)
                                {
                                    molstromRoom.spikeIndexLeft = 27;
                                    molstromRoom.spikeIndexRight = 28;
                                    timesToToss = 1;
                                    anchorBounces = 3;
                                }
                                if (stage == 4)
                                {
                                    timesToToss = 3;
                                    anchorBounces = 3;
                                }
                            }
                        }
                    }
                    break;
                case Status.Land:
                    // The finished landing animation sets the cooldown to 1, which the block below
                    // brings to 0 on the same tick. A cooldown left over from PullRoom can run out
                    // first.
                    if (anims.CurrentAnimation == 8 && anims.AnimationFinished == true)
                    {
                        actionCooldown = 1;
                    }

                    if (actionCooldown > 0)
                    {
                        actionCooldown--;
                        if (actionCooldown <= 0)
                        {
                            if (form == 1)
                            {
                                // Form 1 summons only on the landing that carries stage 2 (the
                                // first jump); other landings go straight to a throw.
                                if (stage == 2)
                                {
                                    anims.setAnimation(0, false);
                                    status = Status.SummonMinions;
                                    actionCooldown = 30;
                                    sprDoor.Visible = true;

                                    self.IsFlipped = false;
                                }
                                else
                                {
                                    anims.setAnimation(0, false);
                                    self.IsFlipped = false;
                                    status = Status.Throw;
                                    actionCooldown = 1;
                                }
                            }
                            else
                            {
                                switch (stage)
                                {
                                    case 1:
                                    case 2:
                                    case 4:
                                        anims.setAnimation(0, false);

                                        status = Status.Throw;
                                        // The ceiling drop at stage 2 throws on the next tick;
                                        // stages 1 and 4 wait 180 ticks.
                                        actionCooldown = stage == 2 ? 1 : 180;
                                        break;
                                    case 3:
                                        anims.setAnimation(0, false);
                                        status = Status.SummonMinions;
                                        actionCooldown = 30;
                                        sprDoor.Visible = true;

                                        self.IsFlipped = false;
                                        break;
                                }
                            }
                        }
                    }


                    break;
                case Status.Throw:
                    // Hides the door every tick of the throw phase, so it stays hidden after a
                    // summon.
                    sprDoor.Visible = false;

                    actionCooldown--;

                    if (actionCooldown <= 0)
                    {
                        // Starts a new throw only if no throw animation (13, 14 or 26) is already
                        // playing, turning to face the hero.
                        if (!anims.IsAnimationPlaying(13, 14, 26))
                        {
                            AudioManager.PlaySound("MolstromThrow", "sndMolstromChargeToss");
                            anims.setAnimation(13, false);

                            self.IsFlipped = self.X > level.hero.X ? true : false;
                        }
                    }

                    if (self.collisionRect.Intersects(sprAnchor.collisionRect))
                    {
                        if (anchorMove.active == true &&
                        anchorMove.goingBack == true)
                        {
                            if (anchorMove.jumpFactor >= 0.75f)
                            {

                                anchorMove.active = false;
                                sprAnchor.Visible = false;

                                // Catches keep counting while minions are alive, but the phase
                                // cannot end until the list is empty. For example, with
                                // timesToToss 1 after a summon, each catch raises timesTossed, and
                                // the first catch after the last minion is removed ends the phase.
                                int minionCount = minionList.Count;

                                timesTossed++;
                                if (timesTossed >= timesToToss && minionCount <= 0)
                                {
                                    status = Status.Idle;
                                    // Three-toss phases rest 240 ticks in Idle, single tosses 30.
                                    if (timesToToss > 1)
                                        actionCooldown = 240;
                                    else
                                        actionCooldown = 30;

                                    anims.setAnimation(11, false);
                                    timesTossed = 0;
                                    if (form == 1)
                                    {
                                        // The fourth form-1 stage starts the form-2 event; stage
                                        // then goes to 5, which holds Idle until StartForm2.
                                        if (stage == 4)
                                        {
                                            actionCooldown = 0;
                                            StartEvent("DungeonPirate\\MolstromBattle\\molstrom_form2");
                                        }

                                        stage++;
                                    }
                                }
                                else
                                {
                                    // When more throws are due, animation 11 plays, and its finish
                                    // below sets a 60-tick wait before the next throw.
                                    anims.setAnimation(11, true);
                                    actionCooldown = 45;
                                }

                            }                            
                        }
                    }

                    if (anims.CurrentAnimation == 26 && oldAnimationFrame == 5 && anims.CurrentFrame == 6)
                    {
                        if (sprAnchor.Visible == false)
                        {
                            AudioManager.PlaySound("MolstromThrowAnchor", "sndMolstromToss");
                            sprAnchor.SetPosition(self.X, self.Y - 48);
                            anchorMove.Throw(anchorBounces);
                            anims.setAnimation(14, false);
                        }
                    }

                    if (anims.AnimationFinished)
                    {
                        switch (anims.CurrentAnimation)
                        {
                            case 11:
                                actionCooldown = 60;
                                break;
                            case 13:
                                {
                                    if (sprAnchor.Visible == false)
                                    {
                                        AudioManager.PlaySound("MolstromThrowAnchor", "sndMolstromToss");
                                        sprAnchor.SetPosition(self.X, self.Y - 48);

                                        if (stage == 4)
                                        {
                                            anchorBounces = 3;
                                        }
                                        else
                                            anchorBounces = 3;

                                        // Standing below Y 650 gives the anchor one bounce fewer.
                                        if (self.Y > 650)
                                        {
                                            anchorBounces = 2;
                                        }

                                        // The anchor is thrown on the tick the wind-up animation
                                        // 13 ends, from 48 pixels above the feet, and animation 14
                                        // follows.
                                        anchorMove.Throw(anchorBounces);
                                        anims.setAnimation(14, false);
                                    }
                                    break;
                                }
                        }
                    }
                    break;
                case Status.SummonMinions:
                    // Land leaves animation 0 playing, so the first tick here starts the summon
                    // pose and the door's pirate swarm, then waits 10 ticks.
                    if (anims.CurrentAnimation == 0)
                    {
                        anims.setAnimation(12, false);
                        animsDoor.setAnimation(3, false);
                        actionCooldown = 10;
                        AudioManager.PlaySound("MolstromSummonMinions", "sndGnomeAttack");
                    }
                    else
                    {
                        actionCooldown--;
                        if (actionCooldown <= 0)
                        {
                            // After the first 10 ticks, one minion spawns every 2 ticks; 25
                            // minions take 10 + 24 × 2 = 58 ticks until the last spawn.
                            actionCooldown = 2;
                            piratesToSpawn--;
                            CreatePirateMinion();
                            if (piratesToSpawn <= 0)
                            {
                                // The count is refilled for the next wave; the boss throws after
                                // 180 ticks while the door plays its closing animation, which
                                // Update then returns to closed.
                                piratesToSpawn = 25;
                                actionCooldown = 180;
                                anims.setAnimation(0, false);
                                status = Status.Throw;
                                animsDoor.setAnimation(4, false);
                                AudioManager.stopSound("sndGnomeAttack");
                            }
                        }
                    }
                    break;
                case Status.Hurt:
                    isAngry = true;
                    // Entered through Hurt with a cooldown of 120.
                    StartEvent("DungeonPirate\\MolstromBattle\\molstrom_hurt");

                    if (actionCooldown > 0)
                    {
                        actionCooldown--;
                        if (actionCooldown <= 0)
                        {
                            // Once the 120 ticks run out, the shake decay is set to zero so the
                            // shake holds while the tint builds.
                            shakeDecay = 0.0f;
                        }
                    }

                    if (actionCooldown <= 0)
                    {
                        // Plays a hurt puff when the tick count mod 45 equals floor(shakeX × 3);
                        // for example, at shakeX 2.0 this happens on ticks where ticks % 45 is 6.
                        if ((level.ticks % 45) - (GamedevUtility.Utility.Floor(shakeX * 3)) == 0)
                        {
                            AudioManager.PlaySound("MolstromHurt", "sndBarbDust");
                            CreateHitSteamEffect(self.X, self.CenterY, 0, 360f, 1, 48);
                        }

                        if (shakeX < 6.0f)
                        {
                            // shakeX rises by 0.05 per tick, and green and blue fall by 20 per
                            // unit. At 3.0 they are 195, and near 6.0 they reach 135, so the boss
                            // turns redder.
                            shakeX += 0.05f;

                            self.SetTintG((byte)(255 - shakeX * 20));
                            self.SetTintB((byte)(255 - shakeX * 20));

                            // When the shake reaches 6, the tint is cleared and the recovery stomp
                            // winds up for 60 ticks.
                            if (shakeX >= 6.0f)
                            {
                                anims.setAnimation(23);
                                self.Tint = Color.White;
                                status = Status.RecoverStomp;
                                AudioManager.PlaySound("MolstromRecoverCharge", "sndMolstromChargeToss");

                                actionCooldown = 60;
                            }
                        }

                    }

                    break;
                case Status.RecoverStomp:
                    if (anims.CurrentAnimation == 23)
                    {
                        actionCooldown--;

                        if (actionCooldown <= 0)
                        {
                            anims.setAnimation(24);
                            grav.active = false;
                            AudioManager.PlaySound("MolstromRecoverStomp", "sndGuardianJump");
                            AudioManager.PlaySound("MolstromRecoverStomp2", "sndExplodeBig");

                            // A room angle of 90 or -270 pushes back the left wall spikes; any
                            // other angle pushes back the right ones.
                            switch (molstromRoom.currentAngle)
                            {
                                case 90:
                                case -270:
                                    molstromRoom.wallSpikesL.pushedBack = true;
                                    break;
                                default:
                                    molstromRoom.wallSpikesR.pushedBack = true;
                                    break;
                            }
                            
                            sprCollisionWall.Y = 0;
                            // A nonzero decay lets the held hurt shake die down again.
                            shakeDecay = 0.5f;

                            molstromRoom.wallSpikesR.HideHandles();
                            molstromRoom.wallSpikesL.HideHandles();

                            // In the same tick, the block below sees animation 24 and brings this
                            // to 14, so GrabFloor follows 15 ticks after the stomp.
                            actionCooldown = 15;
                        }
                    }

                    if (anims.CurrentAnimation == 24)
                    {
                        actionCooldown--;

                        if (actionCooldown <= 0)
                        {
                            actionCooldown = 1;
                            // A cooldown of 1 makes the pull follow the grab as soon as the grab
                            // animation ends.
                            status = Status.GrabFloor;
                            anims.setAnimation(18);
                        }
                    }

                    break;
                case Status.Defeated:
                    if (actionCooldown > 0)
                    {
                        // The defeat event starts once Utility.Subtract reports true while
                        // counting down the 60 set on landing.
                        if (GamedevUtility.Utility.Subtract(ref actionCooldown))
                        {
                            StartEvent("DungeonPirate\\MolstromBattle\\molstrom_defeat");
                        }
                    }
                    break;
            }

            // Saved so next tick's frame-edge tests compare against this tick's frame.
            oldAnimationFrame = anims.CurrentFrame;
        }

        /// <summary>
        /// Must be called before entering JumpToPosition or JumpStraight: it takes the current
        /// position as the start, resets progress to 0 and stores the target; topY is used only by
        /// JumpToPosition.
        /// </summary>
        private void SetJumpPosition(int x, int y, int topY)
        {
            pos = GamedevUtility.Utility.AsVector2(self.Position);
            origJumpPos = pos;
            targetJumpPos = new Vector2(x, y);
            jumpFactor = 0.0f;
            jumpTopY = topY;
        }

        /// <summary>
        /// Called from outside the class; each call removes one health point and puts the boss into
        /// the Hurt state with a 120-tick cooldown, whatever it was doing.
        /// </summary>
        public void Hurt()
        {
            health--;

            if (health <= 0)
            {
                // On the killing hit, all other audio stops before the hurt cues play.
                AudioManager.StopAllSounds();
            }

            // A fresh cue is fetched for each hit so repeated hits can each play at volume 6.
            hurtSound1 = AudioManager.GetCue("sndEnemyDeath");
            hurtSound1.SetVariable("Volume", 6f);
            hurtSound1.Play();

            hurtSound2 = AudioManager.GetCue("sndEnemyDeath2");
            hurtSound2.SetVariable("Volume", 6f);
            hurtSound2.Play(6f);

            CreateWhiteCircleEffect(self.X, self.Y - 32);
            CreateHitSteamEffect(self.X, self.CenterY, 0, 360f, 5, 8);

            // Sets the shake up for the Hurt state, which then raises shakeX toward 6.
            SetShakeAmount(0.0f, 6.0f, true);

            flashDelay = 12;
            anims.setAnimation(5);
            status = Status.Hurt;
            anims.active = true;

            actionCooldown = 120;
        }

        private void CreatePirateMinion()
        {
            // Spawns near (210, 510) with a random offset; the bottom origin puts the position at
            // the minion's feet.
            string minionTexture = "Enemies\\PirateMinion\\spr_PirateMinionWorker_100x82";

            int x = 210 + GamedevUtility.Utility.Randomize(20);
            int y = 510 + GamedevUtility.Utility.Randomize(20);

            TextureSprite minion = TextureSprite.CreateSprite(level, minionTexture, 100, 82, x, y, level.spriteLayer);
            minion.setOriginBottom();

            pirateSpawned++;

            // Ids run MolstromMinion1, MolstromMinion2 and so on across every wave.
            minion.spriteID = "MolstromMinion" + pirateSpawned.ToString();

            PirateMinionMolstrom piratemoon = new PirateMinionMolstrom(level, minion);
            piratemoon.AddTo(minion);

            // Tracking the minion keeps the throw phase open until Update sees it deleted.
            minionList.Add(piratemoon);
        }

        private enum Status
        {
            GrabFloor, Idle, Jump, Throw, SummonMinions, Defeated, Land,
            JumpToPosition, PullRoom, Stomp, ChargeJump, JumpStraight,
            GrabCeiling, Hurt, RecoverStomp
        }
    }

    /// <summary>
    /// Camera-shake driver: SetRage sets a target, and each update moves rage 0.2 toward it. For
    /// example, SetRage(10) reaches full strength after 50 updates. The truncated integer value is
    /// the shake strength.
    /// </summary>
    public class MolstromRage : SpriteAnimator
    {
        private float targetRage = 0.0f;
        private float rage = 0.0f;

        public MolstromRage(Level level, TextureSprite self) : base(level, self)
        {

        }

        /// <summary>
        /// Loading this animator sets three unlock flags and deactivates the stored Messenger
        /// sprite.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            level.Unlocks.GeddyUnlocked = true;
            level.Unlocks.AlphonseUnlocked = true;
            level.Unlocks.TwigUnlocked = true;

            this.level.storedSprites["Messenger"].Active = false;
        }

        public void SetRage(float targetRage)
        {
            this.targetRage = targetRage;
        }

        public void Stop()
        {
            // Clearing the target stops Update from issuing further shake calls.
            rage = 0.0f;
            targetRage = 0.0f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // A target of zero skips the block, so a stopped rage no longer resets camera offsets
            // or shakes.
            if (targetRage != 0.0f)
            {
                rage = GamedevUtility.Utility.StepTowards(rage, 0.2f, targetRage);

                int intRage = (int)rage;

                // Offsets are cleared before each shake so only the new shake moves the camera.
                level.cam.offsetX = 0.0f;
                level.cam.offsetY = 0.0f;

                level.cam.SetWildShake(intRage, 0.5f, 3);
            }
        }
    }

    /// <summary>
    /// Adds a GeddySavingOtus movement to the stored Mechanic sprite when this animator loads.
    /// </summary>
    public class WindowSceneAdder : SpriteAnimator
    {
        public WindowSceneAdder(Level level, TextureSprite self) : base(level, self)
        {

        }

        public override void LoadAdditionalContent()
        {
            TextureSprite texSpr = (TextureSprite)level.storedSprites["Mechanic"];
            GeddySavingOtus geddyMove = new GeddySavingOtus(level, texSpr);
            // The movement's content is loaded before it is attached to the sprite.
            geddyMove.LoadAdditionalContent();
            texSpr.AddAnimator(geddyMove);
        }
    }
}
