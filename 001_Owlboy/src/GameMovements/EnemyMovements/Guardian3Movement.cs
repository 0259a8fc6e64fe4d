/*
 * Drives an enemy built from sixteen body-part sprites posed around a hidden anchor sprite, self,
 * as a per-tick state machine: climbing, jumping, three alternating strikes, a charged sweeping
 * beam, reeling from a falling spike, roaring and an explosion sequence on defeat. Update does
 * nothing while active is false, as Hide leaves it, until StartBattle sets it; then it counts down
 * the hit flash, checks spikes and a pending roar, runs the handler for status, syncs the
 * helmetless head and breaks platforms touched by head or hands. States hand over through the
 * shared actionCooldown, each acting in the tick it reaches zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian3Movement : BaseEnemyMovement
    {
        private enum Status
        {
            Idle,
            Spitting,
            HitFall,
            Move,
            Defeated,
            Roar,
            MoveFast,
            Start,
            RecoverIdle,
            ReadyBeam,
            Jump
        }

        /// <summary>
        /// Gap, in ticks, given to defeatedCooldown after each of the first eighteen defeat
        /// explosions; PlayDefeatEffect lowers it by 10 every time it is used, so the gaps run 60,
        /// 50, 40, 30, 20, 10 and then sit at the 10-tick floor that PlayDefeatEffect enforces.
        /// </summary>
        private int defeatedStepsToTake = 60;

        /// <summary>
        /// Ticks left before the next defeat explosion; its starting value of 60 is the delay
        /// between entering Defeated and the first explosion.
        /// </summary>
        private int defeatedCooldown = 60;

        /// <summary>
        /// Current state; Update calls one handler for it per tick. The constructor leaves
        /// ReadyBeam here, but StartBattle replaces it with Start, and Update runs no handler while
        /// active is false, so ReadyBeam is not what the fight opens with.
        /// </summary>
        private Guardian3Movement.Status status;

        /// <summary>
        /// The sixteen body-part sprites, by index: 0 upper body, 1 helmeted head, 2 lower body, 3
        /// butt, then left and right pairs of shoulders (4, 5), arms (6, 7), hands (8, 9), upper
        /// legs (10, 11), lower legs (12, 13) and feet (14, 15). Both the hard-coded pose tables
        /// and the keyframe animator write to these same sprites.
        /// </summary>
        private TextureSprite[] partList;

        /// <summary>
        /// GuardianPart animators created in the constructor, one per part and in part order;
        /// SetUseEffect and the final defeat burst reach the part sprites through their self field.
        /// </summary>
        private List<GuardianPart> partMoveList;

        /// <summary>
        /// Fractional frame position for the hard-coded pose tables (walk, roar, hit-fall);
        /// UpdateFrame adds the speed to it and its integer part picks the switch case. Update and
        /// CheckForSpikes reset it to 0 when they switch to Roar or HitFall, so those tables start
        /// at frame 0.
        /// </summary>
        private float currentFrame;

        /// <summary>
        /// Frames per tick for the walk cycle, 0.15 at first; the first and second spike hits raise
        /// it to 0.3 and 0.4, so one ten-frame cycle takes about 67, then 34, then 25 ticks, plus
        /// the two stomp holds.
        /// </summary>
        private float moveSpeed = 0.15f;

        /// <summary>
        /// Ticks the walk holds on a stomp frame, copied into delay by CauseShake; the first spike
        /// hit lowers it from 30 to 20 and the second to 10.
        /// </summary>
        private int moveDelay = 30;

        /// <summary>
        /// Countdown that freezes UpdateFrame: while it is above zero each call only decrements it
        /// and the frame stays where it is.
        /// </summary>
        private int delay;

        /// <summary>
        /// Latch that lets CauseShake act once per stomp: it is set on walk frames 0 and 5 and
        /// cleared on frames 1 and 6, so a stomp frame shown for many ticks shakes the camera and
        /// starts the hold only once.
        /// </summary>
        private bool shakeFrame;

        /// <summary>
        /// True only for the tick in which UpdateFrame moved to a different integer frame; the walk
        /// uses it so each frame's upward step of self.Y is applied once rather than on every tick
        /// the frame is shown.
        /// </summary>
        private bool frameUpdated;

        /// <summary>
        /// Frame number before the last UpdateFrame call, compared afterwards to decide
        /// frameUpdated.
        /// </summary>
        private int frameOld;

        /// <summary>
        /// Ticks left of the white hit flash; CheckFlash turns the shader effect off when it
        /// reaches zero. While it is above zero CheckForSpikes ignores spikes, so a bullet hit
        /// through Hurt also blocks spike damage for about 12 ticks.
        /// </summary>
        public int flashDelay;

        /// <summary>
        /// Platforms handed in through AddToPlatformList; CheckPlatformCollision removes and
        /// destroys any that the head or either hand overlaps.
        /// </summary>
        private List<Guardian3Platform> platformList;

        /// <summary>
        /// FallingSpike animators gathered from the two spike sprites in the constructor; each one
        /// that hits the anchor is destroyed and removed, so every spike counts at most once.
        /// </summary>
        private List<FallingSpike> fallingSpikeList;

        /// <summary>
        /// File-based animator bound to all sixteen parts through SetParts; the Start, MoveFast,
        /// RecoverIdle, Jump, Spitting and ReadyBeam handlers pose the parts with it and each calls
        /// UpdateRelativeToParent(self) to place them around the anchor.
        /// </summary>
        private KeyframeAnimator keyframeAnim;

        /// <summary>
        /// Starts at 60; the second spike hit sets it to 160.
        /// </summary>
        private int timeTillMoveAfterRoar = 60;

        /// <summary>
        /// Pending-roar countdown, checked in Update before the state handler; in the tick it drops
        /// to zero status becomes Roar. Leaving the walk with Y under 450 and finishing the
        /// hit-fall both arm it with 45.
        /// </summary>
        private int roarCooldown;

        /// <summary>
        /// Defeat explosions so far; the twentieth ends the sequence with the final burst, after
        /// which PlayDefeatEffect does nothing more.
        /// </summary>
        private int numberOfExplosions;

        private bool defeated;

        private FocusPointY focusPointY;

        /// <summary>
        /// Number of spike hits taken; a roar whose last frame runs while it equals 2 switches the
        /// climbing to its fast settings.
        /// </summary>
        private int stage;

        /// <summary>
        /// Shared one-shot timer reused by the Start, MoveFast, Spitting, ReadyBeam and Roar
        /// handlers, each with its own meaning. A state usually sets it when handing over, and the
        /// next state acts in the tick its decrement brings it to zero, so a value of 1 means act
        /// on the very next tick. A spike hit clears it to 0.
        /// </summary>
        private int actionCooldown = 120;

        /// <summary>
        /// Pause, in ticks, between climbs in MoveFast while the anchor is still at Y 750 or more.
        /// Each spike hit subtracts 59 (120, then 61, then 2), and a roar ending at stage 2 sets it
        /// to 1.
        /// </summary>
        private int moveCooldown = 120;

        /// <summary>
        /// Strikes left in the current Spitting round; set back to 3 when the round hands over to
        /// the beam.
        /// </summary>
        private int biteCount = 3;

        /// <summary>
        /// One-frame animator on the helmeted head, created inactive; CheckForSpikes reads and sets
        /// its CurrentFrame (0, then 1, then 2), using it both for the helmet's look and as the
        /// record of which spike hit this is.
        /// </summary>
        private TextureSpriteAnimator animHead;

        /// <summary>
        /// Animator with eight animation slots for the helmetless head, configured in the
        /// constructor.
        /// </summary>
        private TextureSpriteAnimator animHeadNoHelm;

        /// <summary>
        /// Helmetless head, hidden until Hurt brings health to 5, when it replaces the helmeted
        /// head part; Update copies the head part's position and angle onto it every tick so the
        /// swap lines up.
        /// </summary>
        private TextureSprite sprHeadNoHelm;

        private float headRotateSpeed;

        private float targetHeadAngle;

        /// <summary>
        /// Beam body: a 16x32 texture tiled across 512 pixels, with its origin at the left middle
        /// so it pivots at its base.
        /// </summary>
        private TextureSprite sprBeam;

        /// <summary>
        /// Per-tick turn of the beam in degrees; it ramps towards -2 while sweeping and back
        /// towards 0 once the beam has passed 270 degrees.
        /// </summary>
        private float beamRotateSpeed;

        /// <summary>
        /// Sweep side: true starts the beam at 225 degrees and turns it towards 270, false starts
        /// it at 315 and turns it the other way; it is flipped after each beam, so consecutive
        /// beams alternate sides.
        /// </summary>
        private bool beamRight;

        /// <summary>
        /// Cap sprite at the beam's base, placed 8 px from the upper body every Beam tick and given
        /// the beam's alpha, offset and angle.
        /// </summary>
        private TextureSprite sprBeamEnd;

        /// <summary>
        /// Charge clock for readyBeam: drops 0.1 per tick from 20 until it is at or below 3, and
        /// its floor is the period in ticks between charge particles, so they come faster as the
        /// charge builds (every 15 ticks near 15, every 4 near 4). Reset to 20 when the beam fires.
        /// </summary>
        private float beamParticleCount = 20f;

        /// <summary>
        /// Beams left in the current ReadyBeam round; Spitting sets it to 1 before handing over.
        /// </summary>
        private int beamCount = 1;

        /// <summary>
        /// Running angle for the charge streaks; CreateReadyBeam adds a varied step to it before
        /// placing each streak.
        /// </summary>
        private float chargeOffsetAngle;

        /// <summary>
        /// Builds every sprite the fight needs and leaves the enemy hidden and inactive: registers
        /// level events, collects the spikes that can hit it, creates the helmetless head and the
        /// sixteen parts with their hit areas and flash shader, loads the keyframe animations onto
        /// the parts, and creates the beam and beam-cap sprites fully transparent. StartBattle has
        /// to be called to show and activate it.
        /// </summary>
        public Guardian3Movement(Level level, TextureSprite self) : base(level, self)
        {
            this.platformList = new List<Guardian3Platform>();
            this.movementType = "Guardian3Movement";
            // Registers four level events up front; the two spike-hit events and the defeat event
            // are the ones StartEvent starts later in CheckForSpikes and Hurt.
            LevelCreator.AddEvent(level, "Dungeon3\\Guardian3\\guardian_hit_by_spike1");
            LevelCreator.AddEvent(level, "Dungeon3\\Guardian3\\guardian_hit_by_spike2");
            LevelCreator.AddEvent(level, "Dungeon3\\Guardian3\\guardian_defeat");
            LevelCreator.AddEvent(level, "Dungeon3\\Guardian3\\gunner_scream");
            // Each Hurt call removes 1: from 200, the 195th call leaves 5 and swaps in the
            // helmetless head, and the 200th call defeats the enemy.
            this.health = 200;
            // Fixed size of sixteen; every loop over the parts uses 16 directly.
            this.partList = new TextureSprite[16];
            this.partMoveList = new List<GuardianPart>();
            // The anchor is made invisible; it only carries the position, origin and hit area that
            // the parts and spikes are measured against.
            self.Visible = false;
            this.fallingSpikeList = new List<FallingSpike>();
            // Collects the FallingSpike animators from the two spike sprites in the level's enemy
            // list; the type test skips any other animators those sprites carry.
            Sprite item = level.enemyList["ButtonSpike1Spike"];
            foreach (SpriteAnimator current in item.SpriteAnimators)
            {
                if (current is FallingSpike)
                {
                    this.fallingSpikeList.Add(current as FallingSpike);
                }
            }
            item = level.enemyList["ButtonSpike2Spike"];
            foreach (SpriteAnimator current2 in item.SpriteAnimators)
            {
                if (current2 is FallingSpike)
                {
                    this.fallingSpikeList.Add(current2 as FallingSpike);
                }
            }
            // Shared asset folder for the head strips and the body parts created below.
            string str = "Levels\\Dungeon3\\Guardian\\";
            // Helmetless head with 141x136 frames and eight strips, matching the eight animation
            // slots configured next.
            this.sprHeadNoHelm = new TextureSprite(level.sprites, 141, 136, new string[]
            {
                str + "sprHeadNoHelm",
                str + "sprHeadGrowl_141x136_strip4",
                str + "sprHeadEyeSwirl_141x136_strip4",
                str + "sprHeadEyeCyclone_141x136_strip8",
                str + "sprHeadToungeSwirl_141x136_strip10",
                str + "sprHeadRollTongue_141x136_strip4",
                str + "sprHeadToungeRetract_strip2",
                str + "sprHeadChew_141x136_strip6"
            });
            this.animHeadNoHelm = new TextureSpriteAnimator(this._spriteHandler, 8);
            // Slot 0 is the still head at speed 0; slots 1 to 7 run at 0.12 frames per tick with
            // frame counts 4, 4, 8, 10, 4, 2 and 6, the same counts the strip names carry.
            this.animHeadNoHelm.setAnimationDetails(0, 1, 0, 0, 0f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(1, 4, 6, 2, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(2, 4, 0, 0, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(3, 8, -1, 2, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(4, 10, 0, 0, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(5, 4, -1, 1, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(6, 2, 0, 0, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.setAnimationDetails(7, 6, -1, 0, 0.12f, -1, "", 0, null);
            this.animHeadNoHelm.active = true;
            this.sprHeadNoHelm.AddAnimator(this.animHeadNoHelm);
            this.sprHeadNoHelm.SpriteRenderer.loadTexture();
            level.spriteLayer.AddSprite(this.sprHeadNoHelm);
            // Same zOrder as the helmeted head part (9000), so swapping the two keeps the head at
            // the same draw depth.
            this.sprHeadNoHelm.zOrder = 9000;
            // Hidden until Hurt brings health down to 5.
            this.sprHeadNoHelm.Visible = false;
            // Origin at 70,110 of the 141x136 frame; Update copies the head part's angle onto it,
            // so it turns about this point.
            this.sprHeadNoHelm.origin = new Vector2(70f, 110f);
            // Solid white shader, the same kind every part gets; SetUseEffect switches it on and
            // off together for all of them to make the hit flash.
            this.sprHeadNoHelm.SpriteRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            this.sprHeadNoHelm.SpriteRenderer.shader.LoadEffect();
            // Upper body, 155x100, with its origin at the frame centre (77,50) and a collision box
            // centred on that origin.
            this.partList[0] = new TextureSprite(level.sprites, str + "spr_BodyUpper_155x100_strip4", true, 77, 50, 10000, SpriteEffects.None);
            this.partList[0].SetCollisionDefinition(new Rectangle(-77, -50, 155, 100));
            // The anchor takes the same 77,50 origin, and its 200x200 box centred on the anchor is
            // the area CheckForSpikes tests spikes against.
            self.origin = new Vector2(77f, 50f);
            self.collisionDefinition = new Rectangle(-100, -100, 200, 200);
            // Swaps the upper body onto a set of seven strips so it can play the eye and beam
            // animations defined next; Beam selects beam and beamEnd by name.
            this.partList[0].SetNewTexture("Levels\\Dungeon3\\Guardian\\", 155, 100, new string[]
            {
                "spr_BodyUpper_155x100_strip4",
                "BodyUpper\\eyePulse_strip4",
                "BodyUpper\\eyeClose_strip5",
                "BodyUpper\\eyePulseClosed_strip4",
                "BodyUpper\\eyeOpen_strip5",
                "BodyUpper\\beam_strip4",
                "BodyUpper\\beamEnd_strip4"
            });
            this.partList[0].CreateAnimations(level, 7, true);
            this.partList[0].DefineAnimation(1, 0, 0, 0.1f, -1, "idle");
            this.partList[0].DefineAnimation(4, 5, 0, 0.1f, 2, "eyePulse");
            this.partList[0].DefineAnimation(5, 0, 0, 0.1f, 3, "eyeClose");
            this.partList[0].DefineAnimation(4, 5, 0, 0.1f, 4, "eyePulseClosed");
            this.partList[0].DefineAnimation(5, 0, 0, 0.1f, 1, "eyeOpen");
            this.partList[0].DefineAnimation(4, -1, 0, 0.04f, -1, "beam");
            this.partList[0].DefineAnimation(4, 0, 0, 0.04f, 1, "beamEnd");
            // Starts on eyePulse; Beam later switches it to beam when firing and to beamEnd when
            // the beam has faded.
            this.partList[0].Animator.setAnimation("eyePulse", false, 0);
            // Helmeted head with its origin near the bottom of the 151x140 frame (75,121); its
            // 151x170 box runs from 90 px above to 80 px below the origin, past the frame's lower
            // edge.
            this.partList[1] = new TextureSprite(level.sprites, str + "sprHead_151x140_strip3", true, 75, 121, 9000, SpriteEffects.None);
            this.partList[1].SetCollisionDefinition(new Rectangle(-75, -90, 151, 170));
            // The head gets a HurtPart, as do the lower body, butt and hands below; the other
            // parts get none.
            this.partList[1].AddAnimator(new HurtPart(level, this.partList[1]));
            // A single one-frame animation, left inactive; only CheckForSpikes changes its frame.
            this.animHead = new TextureSpriteAnimator(this._spriteHandler, 1);
            this.animHead.setAnimationDetails(0, 1, 0, 0, 0f, -1, "", 0, null);
            this.animHead.active = false;
            this.partList[1].AddAnimator(this.animHead);
            // Remaining parts. Each right-side twin loads the same texture as its left one with
            // FlipHorizontally, and zOrder falls from 10000 on the upper body to 4000 on the feet.
            this.partList[2] = new TextureSprite(level.sprites, str + "sprBodyLower_133x132", true, 66, 66, 8000, SpriteEffects.None);
            this.partList[3] = new TextureSprite(level.sprites, str + "sprButt_113x112", true, 56, 56, 7000, SpriteEffects.None);
            this.partList[4] = new TextureSprite(level.sprites, str + "sprShoulder_86x77", true, 69, 29, 7000, SpriteEffects.None);
            this.partList[5] = new TextureSprite(level.sprites, str + "sprShoulder_86x77", true, 69, 29, 7000, SpriteEffects.FlipHorizontally);
            this.partList[6] = new TextureSprite(level.sprites, str + "sprArm_29x95", true, 14, 79, 6000, SpriteEffects.None);
            this.partList[7] = new TextureSprite(level.sprites, str + "sprArm_29x95", true, 14, 79, 6000, SpriteEffects.FlipHorizontally);
            this.partList[8] = new TextureSprite(level.sprites, str + "sprHand_107x140", true, 46, 104, 7000, SpriteEffects.None);
            this.partList[9] = new TextureSprite(level.sprites, str + "sprHand_107x140", true, 46, 104, 7000, SpriteEffects.FlipHorizontally);
            this.partList[10] = new TextureSprite(level.sprites, str + "sprLegUpper_79x48", true, 71, 31, 7000, SpriteEffects.None);
            this.partList[11] = new TextureSprite(level.sprites, str + "sprLegUpper_79x48", true, 71, 31, 7000, SpriteEffects.FlipHorizontally);
            this.partList[12] = new TextureSprite(level.sprites, str + "sprLegLower_35x68", true, 22, 17, 5000, SpriteEffects.None);
            this.partList[13] = new TextureSprite(level.sprites, str + "sprLegLower_35x68", true, 22, 17, 5000, SpriteEffects.FlipHorizontally);
            this.partList[14] = new TextureSprite(level.sprites, str + "sprFoot_107x120", true, 54, 29, 4000, SpriteEffects.None);
            this.partList[15] = new TextureSprite(level.sprites, str + "sprFoot_107x120", true, 54, 29, 4000, SpriteEffects.FlipHorizontally);
            // The lower body's hit box is 1000 px wide and 130 tall, reaching 500 px to each side
            // of a part whose texture is 133 px wide.
            this.partList[2].SetCollisionDefinition(new Rectangle(-500, -66, 1000, 130));
            this.partList[3].SetCollisionDefinition(new Rectangle(-56, -56, 112, 112));
            this.partList[2].AddAnimator(new HurtPart(level, this.partList[2]));
            this.partList[3].AddAnimator(new HurtPart(level, this.partList[3]));
            // Both hands get a 64x128 box running from 92 px above to 36 px below their origin;
            // these two boxes and the head's are the ones Update hands to CheckPlatformCollision.
            this.partList[8].SetCollisionDefinition(-32, -92, 64, 128);
            this.partList[9].SetCollisionDefinition(-32, -92, 64, 128);
            this.partList[8].AddAnimator(new HurtPart(level, this.partList[8]));
            this.partList[9].AddAnimator(new HurtPart(level, this.partList[9]));
            // Per-part setup in index order, so partMoveList[i] belongs to partList[i]: load the
            // texture, add to the sprite layer, attach a GuardianPart tied to this movement,
            // attach the white shader, name the part Guardian3Part0 to Guardian3Part15, and add it
            // to the level's enemy list.
            for (int i = 0; i < 16; i++)
            {
                this.partList[i].SpriteRenderer.loadTexture();
                level.spriteLayer.AddSprite(this.partList[i]);
                GuardianPart guardianPart = new GuardianPart(level, this.partList[i], this);
                this.partList[i].AddAnimator(guardianPart);
                this.partMoveList.Add(guardianPart);
                this.partList[i].SpriteRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
                this.partList[i].SpriteRenderer.shader.LoadEffect();
                this.partList[i].spriteID = "Guardian3Part" + i.ToString();
                level.AddToEnemyList(this.partList[i]);
            }
            // Lays the parts out in the rest pose around the anchor, then Hide sets active false
            // and hides all sixteen parts until StartBattle.
            this.SetIdleAnimation();
            this.Hide();
            // Loads eleven named keyframe animations for sixteen parts from files under the Gekko
            // folder; SetParts then binds the animator to partList so the animations move these
            // sprites.
            this.keyframeAnim = KeyframeAnimator.CreateFromFiles(16, "Gekko\\", new string[]
            {
                "strikeLeft",
                "strikeRight",
                "climbLeft",
                "climbRight",
                "climbLeftToIdle",
                "climbRightToIdle",
                "readyBeam",
                "beam",
                "idle",
                "readyJump",
                "jump"
            });
            this.keyframeAnim.SetParts(this.partList);
            // Frame counts and speeds per animation: the strikes take 21 frames, the climbs 9, the
            // climb-to-idle landings 8 and readyBeam 14 at 0.2. beam and jump pass -1 and a
            // further value where the others pass 0 and 0.
            this.keyframeAnim.setAnimationDetails("strikeLeft", 21, 0, 0, 0.1f);
            this.keyframeAnim.setAnimationDetails("strikeRight", 21, 0, 0, 0.1f);
            this.keyframeAnim.setAnimationDetails("climbLeft", 9, 0, 0, 0.1f);
            this.keyframeAnim.setAnimationDetails("climbRight", 9, 0, 0, 0.1f);
            this.keyframeAnim.setAnimationDetails("climbLeftToIdle", 8, 0, 0, 0.1f);
            this.keyframeAnim.setAnimationDetails("climbRightToIdle", 8, 0, 0, 0.1f);
            this.keyframeAnim.setAnimationDetails("readyBeam", 14, 0, 0, 0.2f);
            this.keyframeAnim.setAnimationDetails("beam", 5, -1, 3, 0.08f);
            this.keyframeAnim.setAnimationDetails("idle", 1, 0, 0, 0.12f);
            this.keyframeAnim.setAnimationDetails("readyJump", 8, 0, 0, 0.12f);
            this.keyframeAnim.setAnimationDetails("jump", 3, -1, 2, 0.08f);
            // The animator starts on idle and active, so the parts already have a keyframe pose to
            // work from.
            this.keyframeAnim.setAnimation("idle", true);
            this.keyframeAnim.active = true;
            // StartBattle replaces this with Start before the first handler runs.
            this.status = Guardian3Movement.Status.ReadyBeam;
            // Beam sprite created 400 px above the anchor; Beam repositions it on every tick it
            // runs.
            this.sprBeam = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\Guardian\\sprBeam_16x32", 16, 32, self.X, self.Y - 400, null, true);
            this.sprBeam.TexRenderer.Repeat = true;
            // Destination and source widths both 512 with Repeat on, so the 16-px texture is tiled
            // along the beam's length instead of stretched.
            this.sprBeam.SetDestinationRectWidth(512);
            this.sprBeam.TexRenderer.SetSourceRectWidth(512);
            // Origin 0,16 is the left edge at the vertical middle of the 32-px texture, so the
            // beam pivots at its base and its 512 px point along angle.
            this.sprBeam.origin = new Vector2(0f, 16f);
            // Invisible until a charge or a firing beam raises alpha.
            this.sprBeam.Alpha = 0f;
            // zOrder 9999999, one above the fading trail copies at 9999998 that Beam leaves
            // behind.
            this.sprBeam.zOrder = 9999999;
            // Beam cap with the same left-middle origin and zOrder; hidden by alpha 0 until Beam
            // copies the beam's alpha onto it.
            this.sprBeamEnd = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\Guardian\\sprBeamEnd_32x32", 32, 32, self.X, self.Y - 400, null, true);
            this.sprBeamEnd.origin = new Vector2(0f, 16f);
            this.sprBeamEnd.Alpha = 0f;
            this.sprBeamEnd.zOrder = 9999999;
        }

        public void SetFocusPercent(float percentage)
        {
        }

        /// <summary>
        /// Runs once per tick for the anchor. The flash countdown comes before the spike check, so
        /// a spike can register in the tick the flash ends; the state handler runs before the head
        /// sync and platform checks, so those work on parts this tick's handler has just moved.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                base.Update(parent);
                this.CheckFlash();
                this.CheckForSpikes();
                // A pending roar interrupts whatever state is running: when the countdown hits
                // zero, status becomes Roar and the roar table restarts from frame 0 before the
                // switch below runs.
                if (this.roarCooldown > 0)
                {
                    this.roarCooldown--;
                    if (this.roarCooldown <= 0)
                    {
                        this.status = Guardian3Movement.Status.Roar;
                        this.currentFrame = 0f;
                        AudioManager.PlaySound("Guardian3Roar", "sndGuardianRoar");
                    }
                }
                // Idle re-applies the rest pose every tick so the parts follow the anchor;
                // Defeated keeps PlayDefeatEffect running each tick.
                switch (this.status)
                {
                    case Guardian3Movement.Status.Idle:
                        this.SetIdleAnimation();
                        break;
                    case Guardian3Movement.Status.Move:
                        this.PlayMoveAnim(this.moveSpeed);
                        break;
                    // Roar and HitFall both run their tables at 0.2 frames per tick.
                    case Guardian3Movement.Status.Roar:
                        this.PlayRoarAnim(0.2f);
                        break;
                    case Guardian3Movement.Status.HitFall:
                        this.PlayHitFallAnim(0.2f);
                        break;
                    case Guardian3Movement.Status.Defeated:
                        this.PlayDefeatEffect();
                        break;
                    case Guardian3Movement.Status.Spitting:
                        this.PlayWillSpitAnim();
                        break;
                    case Guardian3Movement.Status.MoveFast:
                        this.MoveFast();
                        break;
                    case Guardian3Movement.Status.Start:
                        this.Starting();
                        break;
                    case Guardian3Movement.Status.RecoverIdle:
                        this.RecoveringIdle();
                        break;
                    case Guardian3Movement.Status.ReadyBeam:
                        this.Beam();
                        break;
                    case Guardian3Movement.Status.Jump:
                        this.Jump();
                        break;
                }
                // The helmetless head copies the head part's position and angle, so it is already
                // in place whenever Hurt swaps it in.
                this.sprHeadNoHelm.X = this.partList[1].X;
                this.sprHeadNoHelm.Y = this.partList[1].Y;
                this.sprHeadNoHelm.angle = this.partList[1].angle;
                // Platforms are broken by the head and the two hands only; each call may destroy
                // several.
                this.CheckPlatformCollision(this.partList[1].collisionRect);
                this.CheckPlatformCollision(this.partList[8].collisionRect);
                this.CheckPlatformCollision(this.partList[9].collisionRect);
            }
        }

        /// <summary>
        /// Destroys every registered platform whose collision box intersects checkRect. Removing
        /// from platformList inside the foreach would invalidate its enumerator, so the loop breaks
        /// after each removal and starts a new pass, stopping once a whole pass removes nothing; an
        /// empty list ends after one pass.
        /// </summary>
        private void CheckPlatformCollision(Rectangle checkRect)
        {
            bool platformRemoved = true;
            while (platformRemoved)
            {
                platformRemoved = false;
                foreach (Guardian3Platform current in this.platformList)
                {
                    if (current.self.collisionRect.Intersects(checkRect))
                    {
                        // The platform leaves the list before DestroyPlatform, so a later pass
                        // cannot meet it again.
                        this.platformList.Remove(current);
                        current.DestroyPlatform();
                        platformRemoved = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts flashDelay down once per tick and turns the white shader effect off on the
        /// helmetless head and all parts in the tick it reaches zero; at zero or below it does
        /// nothing.
        /// </summary>
        private void CheckFlash()
        {
            if (this.flashDelay > 0)
            {
                this.flashDelay--;
                if (this.flashDelay <= 0)
                {
                    this.SetUseEffect(false);
                }
            }
        }

        /// <summary>
        /// Checks the remaining falling spikes against the anchor's 200x200 box. A spike counts
        /// only while its gravity animator is active, and only when no hit flash is running.
        /// </summary>
        private void CheckForSpikes()
        {
            if (this.fallingSpikeList.Count > 0)
            {
                foreach (FallingSpike current in this.fallingSpikeList)
                {
                    if (current.gravity.active && current.self.collisionRect.Intersects(this.self.collisionRect) && this.flashDelay <= 0)
                    {
                        // A hit interrupts any state with the hit-fall table from frame 0.
                        this.status = Guardian3Movement.Status.HitFall;
                        this.currentFrame = 0f;
                        AudioManager.PlaySound("Guardia3HitBySpike", "sndExplodeBig");
                        // The spike sprite is destroyed here and removed from the list at the end
                        // of this block, so it cannot count twice.
                        current.self.destroy();
                        // Clearing the shared timer stops any pending countdown of the interrupted
                        // state; the roar that follows does not start a climb until its last frame
                        // sets a fresh value.
                        this.actionCooldown = 0;
                        // stage counts spike hits; PlayRoarAnim checks for 2.
                        this.stage++;
                        // 120 becomes 61 after the first hit and 2 after the second, shortening
                        // the pause between climbs in MoveFast.
                        this.moveCooldown -= 59;
                        // Starts the 12-tick white flash, which also blocks further spike hits
                        // until it ends.
                        this.flashDelay = 12;
                        this.SetUseEffect(true);
                        // The head frame tells which hit this is: frame 0 means the first hit
                        // (walk holds 20 ticks, speed 0.3, head frame 1), frame 1 the second
                        // (holds 10 ticks, speed 0.4, head frame 2, timeTillMoveAfterRoar 160).
                        // With the frame already at 2 none of these change, but the rest of the
                        // hit still applies.
                        if (this.animHead.CurrentFrame == 0)
                        {
                            this.StartEvent("Dungeon3\\Guardian3\\guardian_hit_by_spike1");
                            this.moveDelay = 20;
                            this.moveSpeed = 0.3f;
                            this.animHead.CurrentFrame = 1;
                        }
                        else if (this.animHead.CurrentFrame == 1)
                        {
                            this.StartEvent("Dungeon3\\Guardian3\\guardian_hit_by_spike2");
                            this.moveDelay = 10;
                            this.moveSpeed = 0.4f;
                            this.animHead.CurrentFrame = 2;
                            this.timeTillMoveAfterRoar = 160;
                        }
                        // Fourteen debris pieces, twice the seven a bullet hit throws in Hurt.
                        this.CreateHeadBreakEffect(14);
                        // The break right after leaves the foreach before it can advance over the
                        // changed list, so at most one spike counts per tick.
                        this.fallingSpikeList.Remove(current);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lifts the enemy to Y 380: waits for readyJump to finish, switches to jump, then raises
        /// the anchor 16 px per tick until Y goes under 380, where it snaps to 380, lands with a
        /// shake and hands over to Spitting with a 90-tick wait. Example: from Y 700, after 20
        /// ticks Y is 380, which is not under 380, so the 21st tick reaches 364 and lands.
        /// </summary>
        private void Jump()
        {
            if (this.keyframeAnim.AnimationPlaying == "readyJump" && this.keyframeAnim.AnimationFinished)
            {
                AudioManager.PlaySound("Guardian3Jump", "sndGuardianJump");
                this.keyframeAnim.setAnimation("jump", false);
            }
            // Tested after the switch above, so the rise starts in the same tick jump is set.
            if (this.keyframeAnim.AnimationPlaying != "readyJump")
            {
                this.self.Y -= 16;
                // Clamped to 380 so the landing height does not depend on how far the last 16-px
                // step overshot.
                if (this.self.Y < 380)
                {
                    self.Y = 380;
                    this.keyframeAnim.setAnimation("idle", false);
                    this.status = Guardian3Movement.Status.Spitting;
                    // Spitting waits these 90 ticks before its first strike.
                    this.actionCooldown = 90;
                    // Shake strength 3 for 0.2, the same strength the climbs use for their heavy
                    // steps.
                    level.cam.SetShakeAmount(3f, 0.2f);
                    AudioManager.PlaySound("Guardian3ReadyJump", "sndBoulderLand");
                }
            }
            // The parts are placed from the keyframes after the anchor has moved this tick.
            this.keyframeAnim.UpdateRelativeToParent(self);
        }

        /// <summary>
        /// Runs the ReadyBeam state: a pause in idle, a readyBeam charge with particles and a
        /// flickering guide beam, then a beam that sweeps from 225 or 315 degrees towards 270,
        /// fades out and returns to idle; when no beams are left it hands back to Spitting. The
        /// animation name read at the start of the tick decides both the cooldown action and which
        /// effect branch runs.
        /// </summary>
        private void Beam()
        {
            string animationPlaying = this.keyframeAnim.AnimationPlaying;
            // Each time actionCooldown reaches zero the next step begins, chosen by the animation
            // that was playing at the start of the tick.
            if (this.actionCooldown > 0)
            {
                this.actionCooldown--;
                if (this.actionCooldown <= 0)
                {
                    if (animationPlaying != "idle")
                    {
                        // Charge over, so fire: the charge sound is stopped, beamParticleCount
                        // goes back to 20 for the next charge, and the beam starts at its side's
                        // start angle with no turn speed.
                        if (animationPlaying == "readyBeam")
                        {
                            this.keyframeAnim.setAnimation("beam", false);
                            this.partList[0].Animator.setAnimation("beam", false, 0);
                            AudioManager.PlaySound("Guardian3Beam", "chargedShot");
                            AudioManager.PlaySound("Guardian3Beam2", "guardian3Roar");
                            AudioManager.stopSound("sndChargeShot");
                            this.beamParticleCount = 20f;
                            this.sprBeam.Visible = true;
                            // 225 degrees when beamRight, otherwise 315; the sweep below turns it
                            // towards 270 from either side.
                            this.sprBeam.angle = (this.beamRight ? Utility.ToRadians(225f) : Utility.ToRadians(315f));
                            this.beamRotateSpeed = 0f;
                        }
                    }
                    else if (this.beamCount > 0)
                    {
                        // From idle with a beam left: use it up and start charging. Spitting hands
                        // over with beamCount 1 and actionCooldown 1, so the charge begins on the
                        // first ReadyBeam tick.
                        this.beamCount--;
                        this.keyframeAnim.setAnimation("readyBeam", false);
                        AudioManager.PlaySound("Guardian3ReadyBeam", "sndChargeShot");
                        AudioManager.PlaySound("Guardian3ReadyBeam2", "sndGuardianReadyJump");
                        // The guide beam seen while charging already points along the angle the
                        // sweep will start from.
                        this.sprBeam.angle = (this.beamRight ? Utility.ToRadians(225f) : Utility.ToRadians(315f));
                    }
                    else
                    {
                        // No beams left: back to Spitting, whose first strike starts on the next
                        // tick because actionCooldown is 1.
                        this.actionCooldown = 1;
                        this.status = Guardian3Movement.Status.Spitting;
                        this.beamCount = 0;
                    }
                }
            }
            // The cap sits 8 px from the upper body's position in the direction of the body's
            // angle minus 90 degrees, so it follows the body as the keyframes tilt it.
            Vector2 endPos = Utility.AsVector2(this.partList[0].Position);
            Geometry.MoveInDirection(ref endPos, 8f, this.partList[0].angle - Utility.ToRadians(90f));
            this.sprBeamEnd.SetPosition(endPos);
            // beamEndPos is taken before the switch and used both for the fading trail copies and, after
            // the switch, to offset the beam 30 px along its own angle.
            Vector2 beamEndPos = Utility.AsVector2(this.sprBeamEnd.Position);
            // Effects are chosen from the name captured at the top, so in the tick a cooldown
            // switches animation the previous branch still runs once.
            string text = animationPlaying;
            if (text != null)
            {
                if (!(text == "beam"))
                {
                    if (!(text == "idle"))
                    {
                        if (text == "readyBeam")
                        {
                            // While charging, beamParticleCount falls 0.1 per tick; once it is at
                            // or below 3 (about 170 ticks from 20) the guide beam instead gains
                            // 0.02 alpha and toggles visibility every third tick, flickering
                            // brighter.
                            if (this.beamParticleCount > 3f)
                            {
                                this.beamParticleCount -= 0.1f;
                            }
                            else if (this.level.ticks % 3u == 0u)
                            {
                                this.sprBeam.Alpha += 0.02f;
                                this.sprBeam.Visible = !this.sprBeam.Visible;
                            }
                            // Particles come every floor(beamParticleCount) ticks once the count
                            // is at or below 15. The count stops falling at or just below 3, so
                            // its floor is at least 2 and the modulus never divides by zero.
                            // Example: at a count of 10.4 a particle spawns whenever ticks is a
                            // multiple of 10.
                            if (this.beamParticleCount <= 15f && (long)((ulong)this.level.ticks) % Utility.Floor(this.beamParticleCount) == 0L)
                            {
                                // The charge streaks stop once the count is down to 3; the pixels
                                // keep coming.
                                if (this.beamParticleCount > 3f)
                                {
                                    this.CreateReadyBeam();
                                }
                                // Each pixel starts at the beam cap, jittered on both axes by 8
                                // minus a random amount up to 16, then is pushed 16 px plus a
                                // random amount up to 256 along the beam's start angle.
                                Vector2 pixelPos = Utility.AsVector2(this.sprBeamEnd.Position);
                                float pixelAngle = Utility.ToRadians(315f);
                                if (this.beamRight)
                                {
                                    pixelAngle = Utility.ToRadians(225f);
                                }
                                pixelPos.X += 8 - Utility.Randomize(16);
                                pixelPos.Y += 8 - Utility.Randomize(16);
                                Geometry.MoveInDirection(ref pixelPos, 16 + Utility.Randomize(256), pixelAngle);
                                TextureSprite pixelSprite = TextureSprite.CreateSprite(this.level, "spr_whitePixel_2x2", 2, 2, Utility.Floor(pixelPos.X), Utility.Floor(pixelPos.Y), this.level.spriteLayer, true);
                                // The pixel fades by 0.01 per tick until destroyed, with a random
                                // scale, random rotation and an AcceleratedMovement along the same
                                // start angle.
                                pixelSprite.AddAnimator(new FadeOutAndDestroy(this.level, pixelSprite, 0.01f, 0, false));
                                pixelSprite.Alpha = 1f;
                                pixelSprite.zOrder = 999999999;
                                pixelSprite.SetScale(1 + Utility.Randomize(1));
                                pixelSprite.angle = Utility.ToRadians(Utility.Randomize(360));
                                pixelSprite.AddAnimator(new AcceleratedMovement(this.level, pixelSprite, 0f, pixelAngle, 0.01f, 1f));
                            }
                            // When the readyBeam keyframes finish, a 120-tick hold begins and the
                            // beam fires as it ends; the actionCooldown test keeps the finished
                            // animation from restarting the hold on every tick.
                            if (this.keyframeAnim.AnimationFinished && this.actionCooldown <= 0)
                            {
                                this.actionCooldown = 120;
                            }
                        }
                    }
                    else
                    {
                        // In idle, the pause after a beam and the first tick of a round, the beam
                        // fades by 0.25 per tick.
                        this.sprBeam.Alpha = Utility.StepTowards(this.sprBeam.Alpha, 0.25f, 0f);
                    }
                }
                else
                {
                    // While firing, the beam is jittered by a few pixels every tick.
                    this.sprBeam.Offset = new Vector2(-2 + Utility.Randomize(4), -2 + Utility.Randomize(4));
                    // The end test reads the angle before this tick's turn.
                    float beamDegrees = Geometry.ToDegrees(this.sprBeam.angle);
                    bool reachedEnd = false;
                    // beamRotateSpeed is negative while sweeping, so subtracting it raises the
                    // beamRight angle from 225 and adding it lowers the other from 315; both count
                    // as ended at 270. Example: the speed grows by 0.01 per tick, so after n ticks
                    // the beam has turned about 0.005·n·(n+1) degrees and covers the 45 degrees in
                    // about 95 ticks.
                    if (this.beamRight)
                    {
                        this.sprBeam.angle -= Utility.ToRadians(this.beamRotateSpeed);
                        if (beamDegrees >= 270f)
                        {
                            reachedEnd = true;
                        }
                    }
                    else
                    {
                        this.sprBeam.angle += Utility.ToRadians(this.beamRotateSpeed);
                        if (beamDegrees <= 270f)
                        {
                            reachedEnd = true;
                        }
                    }
                    // Past 270 the turn slows by 0.02 per tick and alpha drops by 0.02, so from
                    // full alpha the beam fades over 50 ticks while coasting roughly 20 degrees
                    // further.
                    if (reachedEnd)
                    {
                        this.beamRotateSpeed = Utility.StepTowards(this.beamRotateSpeed, 0.02f, 0f);
                        this.sprBeam.Alpha = Utility.StepTowards(this.sprBeam.Alpha, 0.02f, 0f);
                        // Once fully faded: body keyframes back to idle, the upper body plays
                        // beamEnd, a 30-tick pause starts, and the next beam will come from the
                        // other side.
                        if (this.sprBeam.Alpha <= 0f)
                        {
                            this.keyframeAnim.setAnimation("idle", false);
                            this.partList[0].Animator.setAnimation("beamEnd", false, 0);
                            this.actionCooldown = 30;
                            this.beamRight = !this.beamRight;
                        }
                    }
                    else
                    {
                        // Before 270 the speed ramps towards -2 by 0.01 per tick, alpha climbs to
                        // 1 within four ticks, and the camera shakes and the screen flashes white
                        // on every tick.
                        this.beamRotateSpeed = Utility.StepTowards(this.beamRotateSpeed, 0.01f, -2f);
                        this.sprBeam.Alpha = Utility.StepTowards(this.sprBeam.Alpha, 0.25f, 1f);
                        this.level.cam.shakeAmount = 2f;
                        this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.1f);
                    }
                    // Every third tick a copy of the beam is left at the cap position with the
                    // current alpha and angle; it fades by 0.05 per tick and is drawn just under
                    // the live beam.
                    if (this.level.ticks % 3u == 0u)
                    {
                        TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Levels\\Dungeon3\\Guardian\\sprBeam_16x32", 16, 32, this.self.X, this.self.Y - 400, null, true);
                        textureSprite.TexRenderer.Repeat = true;
                        textureSprite.SetDestinationRectWidth(512);
                        textureSprite.TexRenderer.SetSourceRectWidth(512);
                        textureSprite.origin = new Vector2(0f, 16f);
                        textureSprite.zOrder = 9999998;
                        textureSprite.SetPosition(beamEndPos);
                        textureSprite.Alpha = this.sprBeam.Alpha;
                        textureSprite.angle = this.sprBeam.angle;
                        textureSprite.AddAnimator(new FadeOutAndDestroy(this.level, textureSprite, 0.05f, 0, false));
                    }
                }
            }
            // The live beam starts 30 px out from the cap along its own angle; the cap then takes
            // the beam's alpha, jitter offset and angle so both read as one sprite.
            Geometry.MoveInDirection(ref beamEndPos, 30f, this.sprBeam.angle);
            this.sprBeam.SetPosition(beamEndPos);
            this.sprBeamEnd.Alpha = this.sprBeam.Alpha;
            this.sprBeamEnd.Offset = this.sprBeam.Offset;
            this.sprBeamEnd.angle = this.sprBeam.angle;
            // Keyframes are applied after the beam sprites are placed.
            this.keyframeAnim.UpdateRelativeToParent(this.self);
        }

        /// <summary>
        /// Spawns two 70x1 charge streaks at a point 12 px above the upper body, each with a
        /// LightweightAnimator over its 12 frames at 0.06. Before each streak chargeOffsetAngle
        /// gains 180 plus 20 minus a random amount from Utility.Randomize(40), so every streak
        /// takes a varied step from the one before.
        /// </summary>
        private void CreateReadyBeam()
        {
            Vector2 v = Utility.AsVector2(this.partList[0].Position);
            v.Y -= 12f;
            this.chargeOffsetAngle += 180 + (20 - Utility.Randomize(40));
            TextureSprite chargeStreak = TextureSprite.CreateSprite(this.level, "Effects\\chargeBeam_70x1_strip12", 70, 1, Utility.Floor(v.X), Utility.Floor(v.Y), this.level.spriteLayer, true);
            // Origin 0,0 puts the pivot at the streak's left end, so it extends outward from the
            // charge point along its angle.
            chargeStreak.origin = new Vector2(0f, 0f);
            chargeStreak.angle = this.chargeOffsetAngle;
            this.chargeOffsetAngle += 180 + (20 - Utility.Randomize(40));
            TextureSprite oppositeStreak = TextureSprite.CreateSprite(this.level, "Effects\\chargeBeam_70x1_strip12", 70, 1, Utility.Floor(v.X), Utility.Floor(v.Y), this.level.spriteLayer, true);
            oppositeStreak.origin = new Vector2(0f, 0f);
            oppositeStreak.angle = this.chargeOffsetAngle;
            chargeStreak.AddAnimator(new LightweightAnimator(this.level, chargeStreak, 12, 0.06f, true, true));
            oppositeStreak.AddAnimator(new LightweightAnimator(this.level, oppositeStreak, 12, 0.06f, true, true));
            // Drawn at the same high zOrder as the charge pixels.
            chargeStreak.zOrder = 999999999;
            oppositeStreak.zOrder = 999999999;
        }

        public void FocusOnGuardian()
        {
        }

        /// <summary>
        /// Turns the white flash shader on or off for the helmetless head and all sixteen parts
        /// together; Hurt, CheckForSpikes and the defeat explosions switch it on, and CheckFlash
        /// switches it off.
        /// </summary>
        private void SetUseEffect(bool useEffect)
        {
            this.sprHeadNoHelm.SpriteRenderer.SetUseEffect(useEffect);
            foreach (GuardianPart current in this.partMoveList)
            {
                current.self.SpriteRenderer.SetUseEffect(useEffect);
            }
        }

        /// <summary>
        /// Deactivates the enemy and hides the sixteen parts; the helmetless head, the beam sprites
        /// and the anchor are left as they are.
        /// </summary>
        public void Hide()
        {
            this.active = false;
            for (int i = 0; i < 16; i++)
            {
                this.partList[i].Visible = false;
            }
        }

        /// <summary>
        /// Shows the parts and activates the enemy in the Start state, posed on the last frame of
        /// climbLeft; actionCooldown 1 makes Starting begin the first climb on the next Update.
        /// </summary>
        public void StartBattle()
        {
            this.active = true;
            for (int i = 0; i < 16; i++)
            {
                this.partList[i].Visible = true;
            }
            this.status = Guardian3Movement.Status.Start;
            this.keyframeAnim.setAnimation("climbLeft", true);
            // CurrentMaxFrame - 1 selects the final keyframe, so the parts sit in the end pose of
            // a climb rather than its first frame.
            this.keyframeAnim.CurrentFrame = this.keyframeAnim.CurrentMaxFrame - 1;
            this.keyframeAnim.active = true;
            // The parts are placed once here so they are already posed when they turn visible.
            this.keyframeAnim.UpdateRelativeToParent(this.self);
            this.actionCooldown = 1;
        }

        /// <summary>
        /// Takes one point of damage per call while health is above zero: hit sound, 12-tick flash,
        /// seven debris pieces. At health 5 the helmeted head part is hidden and the helmetless
        /// head shown; at 0 the state becomes Defeated and the defeat event starts. Calls after
        /// that do nothing.
        /// </summary>
        public void Hurt()
        {
            if (this.health > 0)
            {
                AudioManager.PlaySound("Guardian3Hurt", "bulletImpact");
                this.flashDelay = 12;
                this.health--;
                this.CreateHeadBreakEffect(7);
                // The swap happens only in the call that lands exactly on 5.
                if (this.health == 5)
                {
                    this.partList[1].Visible = false;
                    this.sprHeadNoHelm.Visible = true;
                }
                if (this.health <= 0)
                {
                    this.status = Guardian3Movement.Status.Defeated;
                    this.StartEvent("Dungeon3\\Guardian3\\guardian_defeat");
                    // The return skips SetUseEffect(true), so the killing hit sets flashDelay
                    // without switching the shader on.
                    return;
                }
                this.SetUseEffect(true);
            }
        }

        /// <summary>
        /// Throws amount debris pieces from around the head part with a sand sound: each takes a
        /// frame of the 7-frame debris strip, starts within about 50 px of the head, flies up and
        /// sideways under gravity while spinning, and fades out.
        /// </summary>
        private void CreateHeadBreakEffect(int amount)
        {
            AudioManager.PlaySound("Guardian3HeadBreakEffect", "sndSand");
            int sourceX = 0;
            for (int i = 0; i < amount; i++)
            {
                TextureSprite textureSprite = new TextureSprite(this.level.sprites, "Levels\\Dungeon3\\Guardian\\spr_GuardianDebris_13x9_strip7", true, 0, 0, -1, SpriteEffects.None);
                textureSprite.SpriteRenderer.loadTexture();
                textureSprite.setOriginMiddle();
                TextureSpriteRenderer textureSpriteRenderer = textureSprite.SpriteRenderer as TextureSpriteRenderer;
                // With 13-px frames, as the strip name gives, the strip is 91 px wide, so i·13
                // from 91 on wraps once by subtracting 91. Example for amount 14: i = 7 gives 91,
                // wrapped to 0, and i = 13 gives 169, wrapped to 78, so each of the seven frames
                // appears twice.
                sourceX = i * textureSpriteRenderer.SourceRect.Width;
                if (sourceX >= 91)
                {
                    sourceX -= 91;
                }
                textureSpriteRenderer.SetSourceRectX(sourceX);
                // Offsets come from the sprite handler's random generator, 50 minus 0 to 99, so
                // -49 to +50 px; the speeds below use GameInfo.random.
                textureSprite.X = this.partList[1].X + (50 - this._spriteHandler.RandomGenerator.Next(100));
                textureSprite.Y = this.partList[1].Y + (50 - this._spriteHandler.RandomGenerator.Next(100));
                ParticleMovement particleMovement = new ParticleMovement(this._spriteHandler, textureSprite);
                // Horizontal speed between -3 and 3, upward speed 2 to 4 as a negative vspeed,
                // gravity 0.2 pulling it back down, light friction and a spin between -3 and 3.
                particleMovement.hspeed = (float)(3.0 - GameInfo.random.NextDouble() * 6.0);
                particleMovement.vspeed = -(float)(2.0 + GameInfo.random.NextDouble() * 2.0);
                particleMovement.gravity = 0.2f;
                particleMovement.frictionX = 0.02f;
                particleMovement.rotateSpeed = (float)(3.0 - GameInfo.random.NextDouble() * 6.0);
                textureSprite.AddAnimator(particleMovement);
                textureSprite.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.01f, textureSprite));
                // Drawn above the body parts, whose zOrders run up to 10000.
                textureSprite.zOrder = 999999;
                this.level.spriteLayer.AddSprite(textureSprite);
            }
        }

        /// <summary>
        /// Turns the hero's flight back on.
        /// </summary>
        public void CloseDoors()
        {
            this.level.heroMove.flightEnabled = true;
        }

        /// <summary>
        /// Rest pose: places every part at a fixed offset from the anchor with zero angle. Roar
        /// frame 0 uses the same offsets, the hit-fall ends close to them, and Update calls this
        /// every tick in the Idle state.
        /// </summary>
        private void SetIdleAnimation()
        {
            // Upper body on the anchor, head 57 px above it, lower body 87 and butt 192 below;
            // shoulders at ±85, arms ±155, hands ±160 and 78 up, upper legs ±52, lower legs ±120,
            // feet ±140 and 150 down.
            this.partList[0].X = this.self.X;
            this.partList[0].Y = this.self.Y;
            this.partList[0].angle = 0f;
            this.partList[1].X = this.self.X;
            this.partList[1].Y = this.self.Y + -57;
            this.partList[1].angle = 0f;
            this.partList[2].X = this.self.X;
            this.partList[2].Y = this.self.Y + 87;
            this.partList[2].angle = 0f;
            this.partList[3].X = this.self.X;
            this.partList[3].Y = this.self.Y + 192;
            this.partList[3].angle = 0f;
            this.partList[4].X = this.self.X + -85;
            this.partList[4].Y = this.self.Y + -10;
            this.partList[4].angle = 0f;
            this.partList[5].X = this.self.X + 85;
            this.partList[5].Y = this.self.Y + -10;
            this.partList[5].angle = 0f;
            this.partList[6].X = this.self.X + -155;
            this.partList[6].Y = this.self.Y + 2;
            this.partList[6].angle = 0f;
            this.partList[7].X = this.self.X + 155;
            this.partList[7].Y = this.self.Y + 2;
            this.partList[7].angle = 0f;
            this.partList[8].X = this.self.X + -160;
            this.partList[8].Y = this.self.Y + -78;
            this.partList[8].angle = 0f;
            this.partList[9].X = this.self.X + 160;
            this.partList[9].Y = this.self.Y + -78;
            this.partList[9].angle = 0f;
            this.partList[10].X = this.self.X + -52;
            this.partList[10].Y = this.self.Y + 102;
            this.partList[10].angle = 0f;
            this.partList[11].X = this.self.X + 52;
            this.partList[11].Y = this.self.Y + 102;
            this.partList[11].angle = 0f;
            this.partList[12].X = this.self.X + -120;
            this.partList[12].Y = this.self.Y + 108;
            this.partList[12].angle = 0f;
            this.partList[13].X = this.self.X + 120;
            this.partList[13].Y = this.self.Y + 108;
            this.partList[13].angle = 0f;
            this.partList[14].X = this.self.X + -140;
            this.partList[14].Y = this.self.Y + 150;
            this.partList[14].angle = 0f;
            this.partList[15].X = this.self.X + 140;
            this.partList[15].Y = this.self.Y + 150;
            this.partList[15].angle = 0f;
        }

        /// <summary>
        /// Advances the pose-table frame: unless delay is pausing it, adds speed to currentFrame
        /// and takes the integer part; past maxFrame both wrap to 0. frameUpdated tells the caller
        /// whether the integer frame changed. Example: speed 0.2 from currentFrame 0 reaches frame
        /// 1 after five ticks, or six if the float sum lands just under 1.
        /// </summary>
        private void UpdateFrame(ref int frame, int maxFrame, float speed)
        {
            this.frameUpdated = false;
            this.frameOld = frame;
            // A pause from CauseShake holds the frame; the decrement replaces the advance for that
            // tick.
            if (this.delay > 0)
            {
                this.delay--;
            }
            else
            {
                this.currentFrame += speed;
                frame = (int)this.currentFrame;
                // The walk relies on this wrap to loop; the roar stops calling UpdateFrame at its
                // last frame and the hit-fall changes state on its last frame, so neither wraps.
                if (frame > maxFrame)
                {
                    frame = 0;
                    this.currentFrame = 0f;
                }
            }
            if (frame != this.frameOld)
            {
                this.frameUpdated = true;
            }
        }

        /// <summary>
        /// Stomp effect for walk frames 0 and 5: the first call after shakeFrame was cleared holds
        /// the walk for moveDelay ticks, plays the landing sound and shakes the camera; further
        /// calls on the same frame do nothing.
        /// </summary>
        private void CauseShake()
        {
            if (!this.shakeFrame)
            {
                this.delay = this.moveDelay;
                AudioManager.PlaySound("Guardian3CauseShake", "sndBoulderLand");
                this.shakeFrame = true;
                this.level.cam.SetShakeAmount(3f, 0.25f);
            }
        }

        /// <summary>
        /// Defeat sequence on a shrinking timer: 60 ticks to the first explosion, then gaps of 60,
        /// 50, 40, 30, 20, 10, twelve gaps of 10 and a last one of 30 before the twentieth, final
        /// burst, about 420 ticks in all. Each ordinary explosion is placed randomly near the
        /// anchor with a 5-tick flash; the final one scatters every part as a falling particle and
        /// raises a dust cloud.
        /// </summary>
        private void PlayDefeatEffect()
        {
            if (this.numberOfExplosions < 20)
            {
                this.defeatedCooldown--;
                if (this.defeatedCooldown <= 0)
                {
                    this.numberOfExplosions++;
                    // The twentieth count is the final burst: a big explosion sound, a strong
                    // shake, 50 smoke puffs within 150 px of a point 25 px left of and 50 px above
                    // the anchor, and a ParticleMovement on every part so the body flies apart and
                    // falls.
                    if (this.numberOfExplosions == 20)
                    {
                        AudioManager.PlaySound("Guardian3FinalExplode", "sndExplodeBig");
                        this.level.cam.SetShakeAmount(12f, 0.5f);
                        this.CreateDustCloud(this.self.X - 25, this.self.Y - 50, 50, 150);
                        foreach (GuardianPart current in this.partMoveList)
                        {
                            ParticleMovement particleMovement = new ParticleMovement(this._spriteHandler, current.self);
                            particleMovement.hspeed = (float)(3.0 - GameInfo.random.NextDouble() * 6.0);
                            particleMovement.vspeed = -(float)(3.0 + GameInfo.random.NextDouble() * 4.0);
                            particleMovement.gravity = 0.2f;
                            particleMovement.frictionX = 0.025f;
                            particleMovement.rotateSpeed = (float)(3.0 - GameInfo.random.NextDouble() * 6.0);
                            current.self.AddAnimator(particleMovement);
                        }
                    }
                    else
                    {
                        // The nineteenth explosion waits 30 ticks for the final one; earlier ones
                        // take defeatedStepsToTake and lower it by 10, and the floor of 10 keeps
                        // the later gaps from reaching 0 or going negative.
                        if (this.numberOfExplosions == 19)
                        {
                            this.defeatedCooldown = 30;
                        }
                        else
                        {
                            this.defeatedCooldown = this.defeatedStepsToTake;
                            this.defeatedStepsToTake -= 10;
                        }
                        if (this.defeatedCooldown < 10)
                        {
                            this.defeatedCooldown = 10;
                        }
                        // Explosion placed from 100 px left to 99 px right of the anchor and 50 to
                        // 249 px above it.
                        int explosionX = this.self.X - 100 + GameInfo.random.Next(200);
                        int explosionY = this.self.Y - (50 + GameInfo.random.Next(200));
                        this.level.effects.CreateExplosionEffect(explosionX, explosionY, this.level.spriteLayer);
                        // A short 5-tick flash per explosion, switched off again by CheckFlash.
                        this.flashDelay = 5;
                        this.SetUseEffect(true);
                        // The previous explosion sound is stopped first so each explosion restarts
                        // it.
                        if (AudioManager.isSoundPlaying("explode"))
                        {
                            AudioManager.stopSound("explode");
                        }
                        AudioManager.PlaySound("Guardian3Explode", "explode");
                    }
                }
            }
        }

        /// <summary>
        /// Start state: in the tick actionCooldown reaches zero, the first Update after
        /// StartBattle, it starts climbRight and hands over to MoveFast; MoveFast's own countdown
        /// is then already at zero, so that first climb plays without a pause.
        /// </summary>
        private void Starting()
        {
            if (this.actionCooldown > 0)
            {
                this.actionCooldown--;
                if (this.actionCooldown <= 0)
                {
                    AudioManager.PlaySound("Guardian3Starting", "sndGuardianReadyJump");
                    this.keyframeAnim.setAnimation("climbRight", true);
                    this.keyframeAnim.active = true;
                    this.status = Guardian3Movement.Status.MoveFast;
                }
            }
            this.keyframeAnim.UpdateRelativeToParent(self);
        }

        /// <summary>
        /// After a climb ends with Y under 750, plays the climb-to-idle landing and lifts the
        /// anchor on keyframes 4 to 7: 39+21+16+22 = 98 px after climbLeft, 53+26+16 = 95 px after
        /// climbRight. When the landing finishes, a body still at Y above 380 jumps, otherwise it
        /// goes to Spitting with a 120-tick wait.
        /// </summary>
        private void RecoveringIdle()
        {
            if (this.keyframeAnim.AnimationFinished)
            {
                // Above 380 the remaining height is covered by the 16-px-per-tick rise in Jump.
                if (this.self.Y > 380)
                {
                    this.status = Guardian3Movement.Status.Jump;
                    this.keyframeAnim.setAnimation("readyJump", false);
                    AudioManager.PlaySound("Guardian3RecoveringIdle", "sndGuardianReadyJump");
                }
                else
                {
                    this.status = Guardian3Movement.Status.Spitting;
                    this.actionCooldown = 120;
                }
            }
            // Unlike MoveFast, the animator is updated before the frame check, so the offsets
            // follow the frame it has just moved to; each applies once, in the tick the frame
            // changes.
            this.keyframeAnim.UpdateRelativeToParent(this.self);
            if (this.keyframeAnim.CurrentFrame != this.keyframeAnim.LastFrame)
            {
                switch (this.keyframeAnim.CurrentFrame)
                {
                    // Frame 4: landing sound, and climbLeftToIdle lifts 39 px; climbRightToIdle
                    // lifts nothing on this frame.
                    case 4:
                        AudioManager.PlaySound("Guardian3Land", "sndGuardianLand");
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeftToIdle"))
                        {
                            this.self.Y -= 39;
                        }
                        break;
                    // Frame 5: 21 px for the left landing, 53 px for the right.
                    case 5:
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeftToIdle"))
                        {
                            this.self.Y -= 21;
                            break;
                        }
                        this.self.Y -= 53;
                        break;
                    // Frame 6: 16 px for the left landing, 26 px for the right.
                    case 6:
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeftToIdle"))
                        {
                            this.self.Y -= 16;
                            break;
                        }
                        this.self.Y -= 26;
                        break;
                    // Frame 7: boulder sound and a small camera shake as the landing completes,
                    // with a last lift of 22 px for the left landing and 16 px for the right.
                    case 7:
                        AudioManager.PlaySound("Guardian3ClimbLeft", "sndBoulderLand");
                        this.level.cam.SetShakeAmount(3f, 0.25f);
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeftToIdle"))
                        {
                            this.self.Y -= 22;
                            break;
                        }
                        this.self.Y -= 16;
                        break;
                }
            }
        }

        /// <summary>
        /// Climbing state: alternates climbLeft and climbRight, each lifting the anchor on
        /// keyframes 3 to 6 (climbLeft 51+26+23+30 = 130 px, climbRight 108+58+43 = 209 px). When a
        /// climb finishes with Y under 750 it moves to RecoverIdle; otherwise it waits moveCooldown
        /// ticks and starts the other climb. Example from Y 1000 with climbRight first: 791 after
        /// it, 661 after climbLeft, then RecoverIdle.
        /// </summary>
        private void MoveFast()
        {
            if (this.actionCooldown > 0)
            {
                this.actionCooldown--;
                if (this.actionCooldown <= 0)
                {
                    // When the wait ends, the next climb is the opposite of the one that was
                    // playing.
                    if (this.keyframeAnim.IsAnimationPlaying("climbRight"))
                    {
                        AudioManager.PlaySound("GuardianClimbLeftFast", "sndGuardianReadyJump");
                        this.keyframeAnim.setAnimation("climbLeft", true);
                    }
                    else
                    {
                        AudioManager.PlaySound("Guardian3ClimbRightFast", "sndGuardianReadyJump");
                        this.keyframeAnim.setAnimation("climbRight", true);
                    }
                }
            }
            // Each offset applies once, in the tick the animator's frame differs from its last
            // one; the animator itself is updated at the end of this method.
            if (this.keyframeAnim.CurrentFrame != this.keyframeAnim.LastFrame)
            {
                switch (this.keyframeAnim.CurrentFrame)
                {
                    // Frame 3: landing sound and the biggest lift of each climb, 51 px left or 108
                    // px right.
                    case 3:
                        AudioManager.PlaySound("Guardian3ClimbLeft", "sndGuardianLand");
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeft"))
                        {
                            this.self.Y -= 51;
                        }
                        else
                        {
                            this.self.Y -= 108;
                        }
                        break;
                    case 4:
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeft"))
                        {
                            this.self.Y -= 26;
                        }
                        else
                        {
                            this.self.Y -= 58;
                        }
                        break;
                    case 5:
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeft"))
                        {
                            this.self.Y -= 23;
                        }
                        else
                        {
                            this.self.Y -= 43;
                        }
                        break;
                    // Frame 6: boulder sound and shake; only climbLeft lifts here, by 30 px.
                    case 6:
                        AudioManager.PlaySound("Guardian3ClimbLeft2", "sndBoulderLand");
                        this.level.cam.SetShakeAmount(3f, 0.25f);
                        if (this.keyframeAnim.IsAnimationPlaying("climbLeft"))
                        {
                            this.self.Y -= 30;
                        }
                        break;
                }
            }
            // The actionCooldown test stops a finished climb from resetting the wait on every tick
            // while it counts down.
            if (this.keyframeAnim.AnimationFinished && this.actionCooldown <= 0)
            {
                if (this.self.Y < 750)
                {
                    this.status = Guardian3Movement.Status.RecoverIdle;
                    if (this.keyframeAnim.IsAnimationPlaying("climbLeft"))
                    {
                        this.keyframeAnim.setAnimation("climbLeftToIdle", true);
                    }
                    else
                    {
                        this.keyframeAnim.setAnimation("climbRightToIdle", true);
                    }
                }
                else
                {
                    // 120 ticks at first, 61 after one spike hit, 2 after two, and 1 once a roar
                    // at stage 2 has set it.
                    this.actionCooldown = this.moveCooldown;
                }
            }
            this.keyframeAnim.UpdateRelativeToParent(this.self);
        }

        /// <summary>
        /// Ten-frame walk cycle from a hard-coded pose table: every frame sets all sixteen parts
        /// around the anchor, and the tick a frame changes lifts the anchor by that frame's step
        /// (10, 17, 16, 4, 10, 15, 19, 10, 11, 13, so 125 px per cycle). Frames 0 and 5 are stomps
        /// held for moveDelay. Once Y is under 450 the state becomes Idle with a roar 45 ticks
        /// later.
        /// </summary>
        private void PlayMoveAnim(float speed)
        {
            int maxFrame = 9;
            int frame = (int)this.currentFrame;
            this.UpdateFrame(ref frame, maxFrame, speed);
            switch (frame)
            {
                // Frame 0: stomp with the right hand raised 141 px and the left leg bent, the rest
                // near the idle pose.
                case 0:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 10;
                    }
                    // CauseShake is called on every tick of frame 0 but acts only on the first.
                    this.CauseShake();
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0.19f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -1.13f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 125;
                    this.partList[7].Y = this.self.Y + -69;
                    this.partList[7].angle = 0.38f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -141;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0.72f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -108;
                    this.partList[12].Y = this.self.Y + 61;
                    this.partList[12].angle = 0.35f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -141;
                    this.partList[14].Y = this.self.Y + 94;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                // Frames 1 to 4 tilt the upper body positive (0.21, 0.26, 0.23, 0.12) while the
                // left hand climbs from 103 to 152 px above the anchor.
                case 1:
                    // Leaving the stomp clears the latch so frame 5 can shake again.
                    this.shakeFrame = false;
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 17;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0.21f;
                    this.partList[1].X = this.self.X + 11;
                    this.partList[1].Y = this.self.Y + -56;
                    this.partList[1].angle = -0.03f;
                    this.partList[2].X = this.self.X + -19;
                    this.partList[2].Y = this.self.Y + 85;
                    this.partList[2].angle = -0.14f;
                    this.partList[3].X = this.self.X + -4;
                    this.partList[3].Y = this.self.Y + 189;
                    this.partList[3].angle = 0.07f;
                    this.partList[4].X = this.self.X + -82;
                    this.partList[4].Y = this.self.Y + -28;
                    this.partList[4].angle = 0.1f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + 7;
                    this.partList[5].angle = -1.17f;
                    this.partList[6].X = this.self.X + -152;
                    this.partList[6].Y = this.self.Y + -23;
                    this.partList[6].angle = 0.16f;
                    this.partList[7].X = this.self.X + 123;
                    this.partList[7].Y = this.self.Y + -52;
                    this.partList[7].angle = 0.42f;
                    this.partList[8].X = this.self.X + -145;
                    this.partList[8].Y = this.self.Y + -103;
                    this.partList[8].angle = -0.14f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -123;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -68;
                    this.partList[10].Y = this.self.Y + 107;
                    this.partList[10].angle = 0.84f;
                    this.partList[11].X = this.self.X + 35;
                    this.partList[11].Y = this.self.Y + 92;
                    this.partList[11].angle = -0.12f;
                    this.partList[12].X = this.self.X + -118;
                    this.partList[12].Y = this.self.Y + 60;
                    this.partList[12].angle = 0.07f;
                    this.partList[13].X = this.self.X + 103;
                    this.partList[13].Y = this.self.Y + 90;
                    this.partList[13].angle = 0.21f;
                    this.partList[14].X = this.self.X + -141;
                    this.partList[14].Y = this.self.Y + 101;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 114;
                    this.partList[15].Y = this.self.Y + 135;
                    this.partList[15].angle = -0.24f;
                    break;
                // Frame 2: deepest tilt, 0.26, with the head turned back to -0.07 and the left
                // hand 122 px up.
                case 2:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 16;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0.26f;
                    this.partList[1].X = this.self.X + 14;
                    this.partList[1].Y = this.self.Y + -56;
                    this.partList[1].angle = -0.07f;
                    this.partList[2].X = this.self.X + -23;
                    this.partList[2].Y = this.self.Y + 84;
                    this.partList[2].angle = -0.17f;
                    this.partList[3].X = this.self.X + -5;
                    this.partList[3].Y = this.self.Y + 187;
                    this.partList[3].angle = -0.05f;
                    this.partList[4].X = this.self.X + -80;
                    this.partList[4].Y = this.self.Y + -32;
                    this.partList[4].angle = 0.37f;
                    this.partList[5].X = this.self.X + 84;
                    this.partList[5].Y = this.self.Y + 12;
                    this.partList[5].angle = -0.79f;
                    this.partList[6].X = this.self.X + -150;
                    this.partList[6].Y = this.self.Y + -46;
                    this.partList[6].angle = 0.4f;
                    this.partList[7].X = this.self.X + 142;
                    this.partList[7].Y = this.self.Y + -29;
                    this.partList[7].angle = 0.16f;
                    this.partList[8].X = this.self.X + -123;
                    this.partList[8].Y = this.self.Y + -122;
                    this.partList[8].angle = 0.31f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -107;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -72;
                    this.partList[10].Y = this.self.Y + 107;
                    this.partList[10].angle = 0.7f;
                    this.partList[11].X = this.self.X + 31;
                    this.partList[11].Y = this.self.Y + 89;
                    this.partList[11].angle = -0.28f;
                    this.partList[12].X = this.self.X + -128;
                    this.partList[12].Y = this.self.Y + 68;
                    this.partList[12].angle = -0.16f;
                    this.partList[13].X = this.self.X + 98;
                    this.partList[13].Y = this.self.Y + 76;
                    this.partList[13].angle = 0.21f;
                    this.partList[14].X = this.self.X + -141;
                    this.partList[14].Y = this.self.Y + 113;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 109;
                    this.partList[15].Y = this.self.Y + 121;
                    this.partList[15].angle = 0.26f;
                    break;
                // Frame 3: the smallest step, 4 px, with the left hand 132 px up at angle 0.45.
                case 3:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 4;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0.23f;
                    this.partList[1].X = this.self.X + 12;
                    this.partList[1].Y = this.self.Y + -56;
                    this.partList[1].angle = -0.09f;
                    this.partList[2].X = this.self.X + -20;
                    this.partList[2].Y = this.self.Y + 84;
                    this.partList[2].angle = -0.16f;
                    this.partList[3].X = this.self.X + -4;
                    this.partList[3].Y = this.self.Y + 188;
                    this.partList[3].angle = -0.14f;
                    this.partList[4].X = this.self.X + -81;
                    this.partList[4].Y = this.self.Y + -29;
                    this.partList[4].angle = 0.58f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + 9;
                    this.partList[5].angle = -0.65f;
                    this.partList[6].X = this.self.X + -146;
                    this.partList[6].Y = this.self.Y + -57;
                    this.partList[6].angle = 0.44f;
                    this.partList[7].X = this.self.X + 148;
                    this.partList[7].Y = this.self.Y + -24;
                    this.partList[7].angle = 0.09f;
                    this.partList[8].X = this.self.X + -117;
                    this.partList[8].Y = this.self.Y + -132;
                    this.partList[8].angle = 0.45f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -103;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -69;
                    this.partList[10].Y = this.self.Y + 107;
                    this.partList[10].angle = 0.54f;
                    this.partList[11].X = this.self.X + 34;
                    this.partList[11].Y = this.self.Y + 91;
                    this.partList[11].angle = -0.44f;
                    this.partList[12].X = this.self.X + -130;
                    this.partList[12].Y = this.self.Y + 77;
                    this.partList[12].angle = -0.23f;
                    this.partList[13].X = this.self.X + 98;
                    this.partList[13].Y = this.self.Y + 68;
                    this.partList[13].angle = 0.26f;
                    this.partList[14].X = this.self.X + -141;
                    this.partList[14].Y = this.self.Y + 123;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 105;
                    this.partList[15].Y = this.self.Y + 114;
                    this.partList[15].angle = 0.23f;
                    break;
                // Frame 4: the tilt eases to 0.12 and the left hand is highest, 152 px up at 0.8.
                case 4:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 10;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0.12f;
                    this.partList[1].X = this.self.X + 6;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = -0.07f;
                    this.partList[2].X = this.self.X + -11;
                    this.partList[2].Y = this.self.Y + 86;
                    this.partList[2].angle = -0.1f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 190;
                    this.partList[3].angle = -0.19f;
                    this.partList[4].X = this.self.X + -84;
                    this.partList[4].Y = this.self.Y + -21;
                    this.partList[4].angle = 0.98f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y;
                    this.partList[5].angle = -0.35f;
                    this.partList[6].X = this.self.X + -133;
                    this.partList[6].Y = this.self.Y + -72;
                    this.partList[6].angle = 0.14f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + -13;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -127;
                    this.partList[8].Y = this.self.Y + -152;
                    this.partList[8].angle = 0.8f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -93;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -61;
                    this.partList[10].Y = this.self.Y + 106;
                    this.partList[10].angle = 0.38f;
                    this.partList[11].X = this.self.X + 42;
                    this.partList[11].Y = this.self.Y + 95;
                    this.partList[11].angle = -0.72f;
                    this.partList[12].X = this.self.X + -127;
                    this.partList[12].Y = this.self.Y + 86;
                    this.partList[12].angle = -0.12f;
                    this.partList[13].X = this.self.X + 97;
                    this.partList[13].Y = this.self.Y + 55;
                    this.partList[13].angle = -0.02f;
                    this.partList[14].X = this.self.X + -141;
                    this.partList[14].Y = this.self.Y + 130;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 118;
                    this.partList[15].Y = this.self.Y + 97;
                    this.partList[15].angle = 0.51f;
                    break;
                // Frame 5: second stomp, mirroring frame 0 with the left hand 141 px up and the
                // right leg bent.
                case 5:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 15;
                    }
                    // Same one-shot stomp as frame 0, held for moveDelay ticks.
                    this.CauseShake();
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = -0.17f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 1.15f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = 0f;
                    this.partList[6].X = this.self.X + -125;
                    this.partList[6].Y = this.self.Y + -70;
                    this.partList[6].angle = -0.4f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -161;
                    this.partList[8].Y = this.self.Y + -141;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = -0.65f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 109;
                    this.partList[13].Y = this.self.Y + 65;
                    this.partList[13].angle = -0.26f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 101;
                    this.partList[15].angle = 0f;
                    break;
                // Frames 6 to 9 mirror frames 1 to 4 with negative tilt and the right hand
                // climbing; frame 6 clears the stomp latch and has the largest step, 19 px.
                case 6:
                    this.shakeFrame = false;
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 19;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = -0.23f;
                    this.partList[1].X = this.self.X + -13;
                    this.partList[1].Y = this.self.Y + -56;
                    this.partList[1].angle = 0.03f;
                    this.partList[2].X = this.self.X + 19;
                    this.partList[2].Y = this.self.Y + 84;
                    this.partList[2].angle = 0.12f;
                    this.partList[3].X = this.self.X + 6;
                    this.partList[3].Y = this.self.Y + 188;
                    this.partList[3].angle = -0.03f;
                    this.partList[4].X = this.self.X + -86;
                    this.partList[4].Y = this.self.Y + 9;
                    this.partList[4].angle = 1.27f;
                    this.partList[5].X = this.self.X + 80;
                    this.partList[5].Y = this.self.Y + -29;
                    this.partList[5].angle = -0.1f;
                    this.partList[6].X = this.self.X + -118;
                    this.partList[6].Y = this.self.Y + -55;
                    this.partList[6].angle = -0.51f;
                    this.partList[7].X = this.self.X + 151;
                    this.partList[7].Y = this.self.Y + -25;
                    this.partList[7].angle = -0.12f;
                    this.partList[8].X = this.self.X + -161;
                    this.partList[8].Y = this.self.Y + -122;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 146;
                    this.partList[9].Y = this.self.Y + -105;
                    this.partList[9].angle = 0.14f;
                    this.partList[10].X = this.self.X + -34;
                    this.partList[10].Y = this.self.Y + 93;
                    this.partList[10].angle = 0.21f;
                    this.partList[11].X = this.self.X + 69;
                    this.partList[11].Y = this.self.Y + 105;
                    this.partList[11].angle = -0.73f;
                    this.partList[12].X = this.self.X + -102;
                    this.partList[12].Y = this.self.Y + 85;
                    this.partList[12].angle = -0.07f;
                    this.partList[13].X = this.self.X + 123;
                    this.partList[13].Y = this.self.Y + 64;
                    this.partList[13].angle = 0.09f;
                    this.partList[14].X = this.self.X + -119;
                    this.partList[14].Y = this.self.Y + 128;
                    this.partList[14].angle = 0.31f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 108;
                    this.partList[15].angle = 0f;
                    break;
                // Frame 7: strongest tilt, -0.31, with the head turned 0.09 and the right hand 127
                // px up.
                case 7:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 10;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = -0.31f;
                    this.partList[1].X = this.self.X + -18;
                    this.partList[1].Y = this.self.Y + -55;
                    this.partList[1].angle = 0.09f;
                    this.partList[2].X = this.self.X + 26;
                    this.partList[2].Y = this.self.Y + 82;
                    this.partList[2].angle = 0.16f;
                    this.partList[3].X = this.self.X + 10;
                    this.partList[3].Y = this.self.Y + 186;
                    this.partList[3].angle = 0.03f;
                    this.partList[4].X = this.self.X + -84;
                    this.partList[4].Y = this.self.Y + 16;
                    this.partList[4].angle = 1.05f;
                    this.partList[5].X = this.self.X + 77;
                    this.partList[5].Y = this.self.Y + -36;
                    this.partList[5].angle = -0.35f;
                    this.partList[6].X = this.self.X + -130;
                    this.partList[6].Y = this.self.Y + -38;
                    this.partList[6].angle = -0.33f;
                    this.partList[7].X = this.self.X + 147;
                    this.partList[7].Y = this.self.Y + -49;
                    this.partList[7].angle = -0.31f;
                    this.partList[8].X = this.self.X + -161;
                    this.partList[8].Y = this.self.Y + -112;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 127;
                    this.partList[9].Y = this.self.Y + -127;
                    this.partList[9].angle = -0.23f;
                    this.partList[10].X = this.self.X + -27;
                    this.partList[10].Y = this.self.Y + 89;
                    this.partList[10].angle = 0.42f;
                    this.partList[11].X = this.self.X + 75;
                    this.partList[11].Y = this.self.Y + 105;
                    this.partList[11].angle = -0.54f;
                    this.partList[12].X = this.self.X + -92;
                    this.partList[12].Y = this.self.Y + 67;
                    this.partList[12].angle = -0.14f;
                    this.partList[13].X = this.self.X + 137;
                    this.partList[13].Y = this.self.Y + 75;
                    this.partList[13].angle = 0.38f;
                    this.partList[14].X = this.self.X + -106;
                    this.partList[14].Y = this.self.Y + 111;
                    this.partList[14].angle = -0.12f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 122;
                    this.partList[15].angle = 0f;
                    break;
                // Frame 8: right hand 136 px up, angled -0.42.
                case 8:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 11;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = -0.24f;
                    this.partList[1].X = this.self.X + -14;
                    this.partList[1].Y = this.self.Y + -56;
                    this.partList[1].angle = 0.1f;
                    this.partList[2].X = this.self.X + 21;
                    this.partList[2].Y = this.self.Y + 84;
                    this.partList[2].angle = 0.12f;
                    this.partList[3].X = this.self.X + 8;
                    this.partList[3].Y = this.self.Y + 188;
                    this.partList[3].angle = 0.09f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + 10;
                    this.partList[4].angle = 0.65f;
                    this.partList[5].X = this.self.X + 80;
                    this.partList[5].Y = this.self.Y + -31;
                    this.partList[5].angle = -0.59f;
                    this.partList[6].X = this.self.X + -149;
                    this.partList[6].Y = this.self.Y + -22;
                    this.partList[6].angle = -0.09f;
                    this.partList[7].X = this.self.X + 144;
                    this.partList[7].Y = this.self.Y + -60;
                    this.partList[7].angle = -0.4f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -101;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 118;
                    this.partList[9].Y = this.self.Y + -136;
                    this.partList[9].angle = -0.42f;
                    this.partList[10].X = this.self.X + -33;
                    this.partList[10].Y = this.self.Y + 92;
                    this.partList[10].angle = 0.59f;
                    this.partList[11].X = this.self.X + 70;
                    this.partList[11].Y = this.self.Y + 105;
                    this.partList[11].angle = -0.37f;
                    this.partList[12].X = this.self.X + -93;
                    this.partList[12].Y = this.self.Y + 59;
                    this.partList[12].angle = -0.37f;
                    this.partList[13].X = this.self.X + 136;
                    this.partList[13].Y = this.self.Y + 86;
                    this.partList[13].angle = 0.37f;
                    this.partList[14].X = this.self.X + -96;
                    this.partList[14].Y = this.self.Y + 106;
                    this.partList[14].angle = -0.31f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 133;
                    this.partList[15].angle = 0f;
                    break;
                // Frame 9: last of the cycle; UpdateFrame then wraps to frame 0 and the next
                // stomp.
                case 9:
                    if (this.frameUpdated)
                    {
                        this.self.Y -= 13;
                    }
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = -0.14f;
                    this.partList[1].X = this.self.X + -8;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0.05f;
                    this.partList[2].X = this.self.X + 12;
                    this.partList[2].Y = this.self.Y + 86;
                    this.partList[2].angle = 0.07f;
                    this.partList[3].X = this.self.X + 4;
                    this.partList[3].Y = this.self.Y + 190;
                    this.partList[3].angle = 0.12f;
                    this.partList[4].X = this.self.X + -86;
                    this.partList[4].Y = this.self.Y + 1;
                    this.partList[4].angle = 0.31f;
                    this.partList[5].X = this.self.X + 82;
                    this.partList[5].Y = this.self.Y + -22;
                    this.partList[5].angle = -0.79f;
                    this.partList[6].X = this.self.X + -156;
                    this.partList[6].Y = this.self.Y + -9;
                    this.partList[6].angle = 0.02f;
                    this.partList[7].X = this.self.X + 140;
                    this.partList[7].Y = this.self.Y + -63;
                    this.partList[7].angle = -0.19f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -89;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 130;
                    this.partList[9].Y = this.self.Y + -143;
                    this.partList[9].angle = -0.61f;
                    this.partList[10].X = this.self.X + -41;
                    this.partList[10].Y = this.self.Y + 97;
                    this.partList[10].angle = 0.8f;
                    this.partList[11].X = this.self.X + 62;
                    this.partList[11].Y = this.self.Y + 104;
                    this.partList[11].angle = -0.17f;
                    this.partList[12].X = this.self.X + -93;
                    this.partList[12].Y = this.self.Y + 52;
                    this.partList[12].angle = -0.16f;
                    this.partList[13].X = this.self.X + 130;
                    this.partList[13].Y = this.self.Y + 98;
                    this.partList[13].angle = 0.24f;
                    this.partList[14].X = this.self.X + -106;
                    this.partList[14].Y = this.self.Y + 97;
                    this.partList[14].angle = -0.47f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 144;
                    this.partList[15].angle = 0f;
                    break;
            }
            // Checked every tick after posing; the status test confines the roarCooldown re-arm to
            // the moment of the transition.
            if (this.self.Y < 450 && this.status != Guardian3Movement.Status.Idle)
            {
                this.status = Guardian3Movement.Status.Idle;
                this.roarCooldown = 45;
            }
        }

        /// <summary>
        /// Twenty-frame roar at 0.2 frames per tick from Update, about five ticks per frame and
        /// about 95 ticks to reach frame 19. Frames 1 to 4 crouch about 10 px, 5 returns to rest, 6
        /// to 8 rear up 39 to 57 px with shoulders and legs spread, 8 to 17 hold the top with a
        /// small head shake, and 18 and 19 come back down. Frame 19 picks what follows, once.
        /// </summary>
        private void PlayRoarAnim(float speed)
        {
            int maxFrame = 19;
            int frame = (int)this.currentFrame;
            // Once frame 19 is reached, UpdateFrame and the pose switch stop, so frame 19's
            // choices run once and the pose stays; only the countdown at the end keeps running.
            if (frame < 19)
            {
                this.UpdateFrame(ref frame, maxFrame, speed);
                switch (frame)
                {
                    // Frame 0 is the rest pose.
                    case 0:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -57;
                        this.partList[1].angle = 0f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 87;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 192;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -10;
                        this.partList[4].angle = 0f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -10;
                        this.partList[5].angle = 0f;
                        this.partList[6].X = this.self.X + -155;
                        this.partList[6].Y = this.self.Y + 2;
                        this.partList[6].angle = 0f;
                        this.partList[7].X = this.self.X + 155;
                        this.partList[7].Y = this.self.Y + 2;
                        this.partList[7].angle = 0f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 102;
                        this.partList[10].angle = 0f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 102;
                        this.partList[11].angle = 0f;
                        this.partList[12].X = this.self.X + -120;
                        this.partList[12].Y = this.self.Y + 108;
                        this.partList[12].angle = 0f;
                        this.partList[13].X = this.self.X + 120;
                        this.partList[13].Y = this.self.Y + 108;
                        this.partList[13].angle = 0f;
                        this.partList[14].X = this.self.X + -140;
                        this.partList[14].Y = this.self.Y + 150;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 150;
                        this.partList[15].angle = 0f;
                        break;
                    // Frames 1 to 4: trunk parts sink 9 to 10 px, the hands and feet stay put, and
                    // the shoulders and upper legs angle outward by about 0.12 to 0.16.
                    case 1:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + 9;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -48;
                        this.partList[1].angle = 0f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 96;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 201;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -1;
                        this.partList[4].angle = 0.12f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -1;
                        this.partList[5].angle = -0.12f;
                        this.partList[6].X = this.self.X + -156;
                        this.partList[6].Y = this.self.Y + 2;
                        this.partList[6].angle = 0.02f;
                        this.partList[7].X = this.self.X + 155;
                        this.partList[7].Y = this.self.Y + 2;
                        this.partList[7].angle = -0.02f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 159;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 111;
                        this.partList[10].angle = 0.14f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 111;
                        this.partList[11].angle = -0.14f;
                        this.partList[12].X = this.self.X + -121;
                        this.partList[12].Y = this.self.Y + 107;
                        this.partList[12].angle = 0f;
                        this.partList[13].X = this.self.X + 120;
                        this.partList[13].Y = this.self.Y + 108;
                        this.partList[13].angle = 0f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 149;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 150;
                        this.partList[15].angle = 0f;
                        break;
                    case 2:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + 10;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -47;
                        this.partList[1].angle = 0f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 97;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 202;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y;
                        this.partList[4].angle = 0.14f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y;
                        this.partList[5].angle = -0.14f;
                        this.partList[6].X = this.self.X + -156;
                        this.partList[6].Y = this.self.Y + 2;
                        this.partList[6].angle = 0.02f;
                        this.partList[7].X = this.self.X + 155;
                        this.partList[7].Y = this.self.Y + 2;
                        this.partList[7].angle = -0.02f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 159;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 112;
                        this.partList[10].angle = 0.16f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 112;
                        this.partList[11].angle = -0.16f;
                        this.partList[12].X = this.self.X + -121;
                        this.partList[12].Y = this.self.Y + 107;
                        this.partList[12].angle = 0f;
                        this.partList[13].X = this.self.X + 120;
                        this.partList[13].Y = this.self.Y + 107;
                        this.partList[13].angle = 0f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 149;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 149;
                        this.partList[15].angle = 0f;
                        break;
                    case 3:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + 10;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -47;
                        this.partList[1].angle = 0f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 97;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 202;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y;
                        this.partList[4].angle = 0.14f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y;
                        this.partList[5].angle = -0.14f;
                        this.partList[6].X = this.self.X + -156;
                        this.partList[6].Y = this.self.Y + 2;
                        this.partList[6].angle = 0.02f;
                        this.partList[7].X = this.self.X + 155;
                        this.partList[7].Y = this.self.Y + 2;
                        this.partList[7].angle = -0.02f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 159;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 112;
                        this.partList[10].angle = 0.16f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 112;
                        this.partList[11].angle = -0.16f;
                        this.partList[12].X = this.self.X + -121;
                        this.partList[12].Y = this.self.Y + 107;
                        this.partList[12].angle = 0f;
                        this.partList[13].X = this.self.X + 120;
                        this.partList[13].Y = this.self.Y + 107;
                        this.partList[13].angle = 0f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 149;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 149;
                        this.partList[15].angle = 0f;
                        break;
                    case 4:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + 10;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -47;
                        this.partList[1].angle = 0f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 97;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 202;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y;
                        this.partList[4].angle = 0.14f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y;
                        this.partList[5].angle = -0.14f;
                        this.partList[6].X = this.self.X + -156;
                        this.partList[6].Y = this.self.Y + 2;
                        this.partList[6].angle = 0.02f;
                        this.partList[7].X = this.self.X + 155;
                        this.partList[7].Y = this.self.Y + 2;
                        this.partList[7].angle = -0.02f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 159;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 112;
                        this.partList[10].angle = 0.16f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 112;
                        this.partList[11].angle = -0.16f;
                        this.partList[12].X = this.self.X + -121;
                        this.partList[12].Y = this.self.Y + 107;
                        this.partList[12].angle = 0f;
                        this.partList[13].X = this.self.X + 120;
                        this.partList[13].Y = this.self.Y + 106;
                        this.partList[13].angle = 0f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 149;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 148;
                        this.partList[15].angle = 0f;
                        break;
                    // Frame 5: back to the rest pose before rearing up.
                    case 5:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -57;
                        this.partList[1].angle = 0f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 87;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 192;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -10;
                        this.partList[4].angle = 0f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -10;
                        this.partList[5].angle = 0f;
                        this.partList[6].X = this.self.X + -155;
                        this.partList[6].Y = this.self.Y + 2;
                        this.partList[6].angle = 0f;
                        this.partList[7].X = this.self.X + 155;
                        this.partList[7].Y = this.self.Y + 2;
                        this.partList[7].angle = 0f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 102;
                        this.partList[10].angle = 0f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 102;
                        this.partList[11].angle = 0f;
                        this.partList[12].X = this.self.X + -120;
                        this.partList[12].Y = this.self.Y + 108;
                        this.partList[12].angle = 0f;
                        this.partList[13].X = this.self.X + 120;
                        this.partList[13].Y = this.self.Y + 108;
                        this.partList[13].angle = 0f;
                        this.partList[14].X = this.self.X + -140;
                        this.partList[14].Y = this.self.Y + 150;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 150;
                        this.partList[15].angle = 0f;
                        break;
                    // Frame 6: the trunk rises 39 px and the shoulders and legs spread (±0.58,
                    // ±0.75) while the hands and feet stay near the rest offsets.
                    case 6:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -39;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -96;
                        this.partList[1].angle = -0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 48;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 153;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -49;
                        this.partList[4].angle = -0.58f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -49;
                        this.partList[5].angle = 0.58f;
                        this.partList[6].X = this.self.X + -138;
                        this.partList[6].Y = this.self.Y + -1;
                        this.partList[6].angle = -0.23f;
                        this.partList[7].X = this.self.X + 137;
                        this.partList[7].Y = this.self.Y + -1;
                        this.partList[7].angle = 0.23f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 63;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 63;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 113;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 113;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 132;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 132;
                        this.partList[15].angle = 0f;
                        break;
                    // Frame 7: 54 px up.
                    case 7:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -54;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -111;
                        this.partList[1].angle = 0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 33;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 138;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -64;
                        this.partList[4].angle = -0.8f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -64;
                        this.partList[5].angle = 0.8f;
                        this.partList[6].X = this.self.X + -125;
                        this.partList[6].Y = this.self.Y + -6;
                        this.partList[6].angle = -0.38f;
                        this.partList[7].X = this.self.X + 124;
                        this.partList[7].Y = this.self.Y + -6;
                        this.partList[7].angle = 0.38f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 159;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 48;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 48;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 98;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 98;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 117;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 117;
                        this.partList[15].angle = 0f;
                        break;
                    // Frames 8 to 17 hold the top pose 57 px up; only the head angle alternates by
                    // a few hundredths of a radian, shaking the head during the roar.
                    case 8:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = -0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 9:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = 0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 10:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = -0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 11:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = 0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 12:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = -0.03f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 13:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = 0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 14:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = -0.03f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 15:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = 0.05f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 16:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = 0.03f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    case 17:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -57;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -114;
                        this.partList[1].angle = -0.02f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 30;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 135;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -67;
                        this.partList[4].angle = -0.84f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -67;
                        this.partList[5].angle = 0.84f;
                        this.partList[6].X = this.self.X + -123;
                        this.partList[6].Y = this.self.Y + -7;
                        this.partList[6].angle = -0.42f;
                        this.partList[7].X = this.self.X + 122;
                        this.partList[7].Y = this.self.Y + -7;
                        this.partList[7].angle = 0.42f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -79;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -79;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 45;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 45;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 95;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 95;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 114;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 114;
                        this.partList[15].angle = 0f;
                        break;
                    // Frame 18 repeats frame 7's height on the way down.
                    case 18:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -54;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -111;
                        this.partList[1].angle = -0.03f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 33;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 138;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -64;
                        this.partList[4].angle = -0.8f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -64;
                        this.partList[5].angle = 0.8f;
                        this.partList[6].X = this.self.X + -125;
                        this.partList[6].Y = this.self.Y + -6;
                        this.partList[6].angle = -0.38f;
                        this.partList[7].X = this.self.X + 124;
                        this.partList[7].Y = this.self.Y + -6;
                        this.partList[7].angle = 0.38f;
                        this.partList[8].X = this.self.X + -160;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 159;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 48;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 48;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 98;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 98;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 117;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 117;
                        this.partList[15].angle = 0f;
                        break;
                    // Frame 19 repeats frame 6's pose and then decides what follows.
                    case 19:
                        this.partList[0].X = this.self.X;
                        this.partList[0].Y = this.self.Y + -39;
                        this.partList[0].angle = 0f;
                        this.partList[1].X = this.self.X;
                        this.partList[1].Y = this.self.Y + -96;
                        this.partList[1].angle = -0.02f;
                        this.partList[2].X = this.self.X;
                        this.partList[2].Y = this.self.Y + 48;
                        this.partList[2].angle = 0f;
                        this.partList[3].X = this.self.X;
                        this.partList[3].Y = this.self.Y + 153;
                        this.partList[3].angle = 0f;
                        this.partList[4].X = this.self.X + -85;
                        this.partList[4].Y = this.self.Y + -49;
                        this.partList[4].angle = -0.58f;
                        this.partList[5].X = this.self.X + 85;
                        this.partList[5].Y = this.self.Y + -49;
                        this.partList[5].angle = 0.58f;
                        this.partList[6].X = this.self.X + -138;
                        this.partList[6].Y = this.self.Y + -1;
                        this.partList[6].angle = -0.23f;
                        this.partList[7].X = this.self.X + 137;
                        this.partList[7].Y = this.self.Y + -1;
                        this.partList[7].angle = 0.23f;
                        this.partList[8].X = this.self.X + -161;
                        this.partList[8].Y = this.self.Y + -78;
                        this.partList[8].angle = 0f;
                        this.partList[9].X = this.self.X + 160;
                        this.partList[9].Y = this.self.Y + -78;
                        this.partList[9].angle = 0f;
                        this.partList[10].X = this.self.X + -52;
                        this.partList[10].Y = this.self.Y + 63;
                        this.partList[10].angle = -0.75f;
                        this.partList[11].X = this.self.X + 52;
                        this.partList[11].Y = this.self.Y + 63;
                        this.partList[11].angle = 0.75f;
                        this.partList[12].X = this.self.X + -98;
                        this.partList[12].Y = this.self.Y + 113;
                        this.partList[12].angle = 0.72f;
                        this.partList[13].X = this.self.X + 97;
                        this.partList[13].Y = this.self.Y + 113;
                        this.partList[13].angle = -0.72f;
                        this.partList[14].X = this.self.X + -141;
                        this.partList[14].Y = this.self.Y + 132;
                        this.partList[14].angle = 0f;
                        this.partList[15].X = this.self.X + 140;
                        this.partList[15].Y = this.self.Y + 132;
                        this.partList[15].angle = 0f;
                        // With Y under 450 it goes straight to Spitting; otherwise a 120-tick
                        // wait, 180 at stage 2, leads into MoveFast through the countdown below.
                        if (this.self.Y < 450)
                        {
                            this.status = Guardian3Movement.Status.Spitting;
                        }
                        else
                        {
                            this.actionCooldown = 120;
                            // After the second spike hit the climbing speeds up: moveCooldown 1
                            // leaves almost no pause between climbs, and both climb animations
                            // slow from 0.1 to 0.08 frames per tick.
                            if (this.stage == 2)
                            {
                                this.actionCooldown = 180;
                                this.moveCooldown = 1;
                                this.keyframeAnim.setAnimationSpeed("climbLeft", 0.08f);
                                this.keyframeAnim.setAnimationSpeed("climbRight", 0.08f);
                            }
                        }
                        break;
                }
            }
            // This countdown runs on every roar tick but only acts on a value frame 19 set, since
            // a spike hit left it at 0; when it ends, climbing resumes with climbRight.
            if (this.actionCooldown > 0)
            {
                this.actionCooldown--;
                if (this.actionCooldown <= 0)
                {
                    this.status = Guardian3Movement.Status.MoveFast;
                    AudioManager.PlaySound("Guardian3ReadyJump", "sndGuardianReadyJump");
                    this.keyframeAnim.setAnimation("climbRight", true);
                    this.keyframeAnim.active = true;
                }
            }
        }

        /// <summary>
        /// Reaction to a spike: nine frames at 0.2 from Update, sinking the anchor 2 px per tick
        /// while the frame is 0 to 6 (about 34 ticks, so roughly 68 px). Frames 0 and 1 throw the
        /// shoulders up and the hands overhead; frames 2 to 8 are close to the rest pose with the
        /// head angle wobbling. Frame 8 returns to Idle with a roar 45 ticks later.
        /// </summary>
        private void PlayHitFallAnim(float speed)
        {
            int maxFrame = 8;
            int frame = (int)this.currentFrame;
            this.UpdateFrame(ref frame, maxFrame, speed);
            // The test uses the frame after UpdateFrame, so the sinking stops in the tick frame 7
            // begins; a walk pause still held in delay also holds this table.
            if (frame <= 6)
            {
                self.Y += 2;
            }
            switch (frame)
            {
                // Frame 0: head tilted 0.28, shoulders near ±1.55, hands about 155 px up and the
                // feet swung out.
                case 0:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0.28f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 1.55f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -1.55f;
                    this.partList[6].X = this.self.X + -99;
                    this.partList[6].Y = this.self.Y + -80;
                    this.partList[6].angle = -0.31f;
                    this.partList[7].X = this.self.X + 98;
                    this.partList[7].Y = this.self.Y + -80;
                    this.partList[7].angle = 0.23f;
                    this.partList[8].X = this.self.X + -128;
                    this.partList[8].Y = this.self.Y + -155;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 121;
                    this.partList[9].Y = this.self.Y + -157;
                    this.partList[9].angle = 0f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0.94f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = -0.94f;
                    this.partList[12].X = this.self.X + -97;
                    this.partList[12].Y = this.self.Y + 50;
                    this.partList[12].angle = 0.99f;
                    this.partList[13].X = this.self.X + 96;
                    this.partList[13].Y = this.self.Y + 50;
                    this.partList[13].angle = -0.87f;
                    this.partList[14].X = this.self.X + -143;
                    this.partList[14].Y = this.self.Y + 56;
                    this.partList[14].angle = -0.7f;
                    this.partList[15].X = this.self.X + 141;
                    this.partList[15].Y = this.self.Y + 62;
                    this.partList[15].angle = 0.89f;
                    break;
                // Frame 1: partway back, hands still high and the head tilted to -0.05.
                case 1:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = -0.05f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 1.36f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -1.38f;
                    this.partList[6].X = this.self.X + -112;
                    this.partList[6].Y = this.self.Y + -76;
                    this.partList[6].angle = -0.09f;
                    this.partList[7].X = this.self.X + 110;
                    this.partList[7].Y = this.self.Y + -77;
                    this.partList[7].angle = -0.05f;
                    this.partList[8].X = this.self.X + -124;
                    this.partList[8].Y = this.self.Y + -156;
                    this.partList[8].angle = 0.28f;
                    this.partList[9].X = this.self.X + 110;
                    this.partList[9].Y = this.self.Y + -157;
                    this.partList[9].angle = -0.28f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0.61f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = -0.54f;
                    this.partList[12].X = this.self.X + -112;
                    this.partList[12].Y = this.self.Y + 67;
                    this.partList[12].angle = 0.56f;
                    this.partList[13].X = this.self.X + 113;
                    this.partList[13].Y = this.self.Y + 72;
                    this.partList[13].angle = -0.17f;
                    this.partList[14].X = this.self.X + -151;
                    this.partList[14].Y = this.self.Y + 92;
                    this.partList[14].angle = -0.98f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 110;
                    this.partList[15].angle = 1.27f;
                    break;
                // Frame 2 onwards: rest offsets, with the head tilt 0.09 here and -0.07, 0.03,
                // -0.02 and 0 in the frames that follow.
                case 2:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0.09f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                case 3:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = -0.07f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                case 4:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0.03f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                case 5:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = -0.02f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                case 6:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                case 7:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    break;
                case 8:
                    this.partList[0].X = this.self.X;
                    this.partList[0].Y = this.self.Y;
                    this.partList[0].angle = 0f;
                    this.partList[1].X = this.self.X;
                    this.partList[1].Y = this.self.Y + -57;
                    this.partList[1].angle = 0f;
                    this.partList[2].X = this.self.X;
                    this.partList[2].Y = this.self.Y + 87;
                    this.partList[2].angle = 0f;
                    this.partList[3].X = this.self.X;
                    this.partList[3].Y = this.self.Y + 192;
                    this.partList[3].angle = 0f;
                    this.partList[4].X = this.self.X + -85;
                    this.partList[4].Y = this.self.Y + -10;
                    this.partList[4].angle = 0f;
                    this.partList[5].X = this.self.X + 85;
                    this.partList[5].Y = this.self.Y + -10;
                    this.partList[5].angle = -6.28f;
                    this.partList[6].X = this.self.X + -155;
                    this.partList[6].Y = this.self.Y + 2;
                    this.partList[6].angle = 0f;
                    this.partList[7].X = this.self.X + 155;
                    this.partList[7].Y = this.self.Y + 2;
                    this.partList[7].angle = 0f;
                    this.partList[8].X = this.self.X + -160;
                    this.partList[8].Y = this.self.Y + -78;
                    this.partList[8].angle = 0f;
                    this.partList[9].X = this.self.X + 160;
                    this.partList[9].Y = this.self.Y + -78;
                    this.partList[9].angle = 0.02f;
                    this.partList[10].X = this.self.X + -52;
                    this.partList[10].Y = this.self.Y + 102;
                    this.partList[10].angle = 0f;
                    this.partList[11].X = this.self.X + 52;
                    this.partList[11].Y = this.self.Y + 102;
                    this.partList[11].angle = 0f;
                    this.partList[12].X = this.self.X + -120;
                    this.partList[12].Y = this.self.Y + 108;
                    this.partList[12].angle = 0f;
                    this.partList[13].X = this.self.X + 120;
                    this.partList[13].Y = this.self.Y + 108;
                    this.partList[13].angle = 0f;
                    this.partList[14].X = this.self.X + -140;
                    this.partList[14].Y = this.self.Y + 150;
                    this.partList[14].angle = 0f;
                    this.partList[15].X = this.self.X + 140;
                    this.partList[15].Y = this.self.Y + 150;
                    this.partList[15].angle = 0f;
                    // Frame 8 changes state in its first tick, so UpdateFrame never wraps this
                    // table.
                    this.status = Guardian3Movement.Status.Idle;
                    this.roarCooldown = 45;
                    break;
            }
        }

        /// <summary>
        /// Three strikes per round: the first starts when actionCooldown ends, then each finished
        /// strike starts the opposite side while biteCount lasts. biteCount 3 becomes 2 at the
        /// first strike, 1 at the second, 0 at the third; when the third finishes, the round hands
        /// over to ReadyBeam with one beam and biteCount back at 3. Keyframe 9 of a strike plays
        /// the bite sound.
        /// </summary>
        private void PlayWillSpitAnim()
        {
            if (this.actionCooldown > 0)
            {
                this.actionCooldown--;
                if (this.actionCooldown <= 0)
                {
                    AudioManager.PlaySound("Guardian3WillSpit", "sndGuardianCharge");
                    this.keyframeAnim.setAnimation("strikeLeft", true);
                    this.keyframeAnim.active = true;
                    this.biteCount--;
                }
            }
            // Only a finished strike counts, so the idle or landing animation left by the previous
            // state does not end the round during the wait.
            if (this.keyframeAnim.AnimationFinished && (this.keyframeAnim.IsAnimationPlaying("strikeLeft") || this.keyframeAnim.IsAnimationPlaying("strikeRight")))
            {
                if (this.biteCount <= 0)
                {
                    // actionCooldown 1 and beamCount 1 make the first Beam tick start charging at
                    // once.
                    this.actionCooldown = 1;
                    this.status = Guardian3Movement.Status.ReadyBeam;
                    this.keyframeAnim.setAnimation("idle", true);
                    this.beamCount = 1;
                    this.biteCount = 3;
                }
                else
                {
                    this.biteCount--;
                    AudioManager.PlaySound("Guardian3ChargeStrike", "sndGuardianCharge");
                    if (this.keyframeAnim.IsAnimationPlaying("strikeLeft"))
                    {
                        this.keyframeAnim.setAnimation("strikeRight", true);
                    }
                    else
                    {
                        this.keyframeAnim.setAnimation("strikeLeft", true);
                    }
                }
            }
            // The bite sound is tied to keyframe 9 of whichever strike is playing.
            if (this.keyframeAnim.CheckFrame(9))
            {
                AudioManager.PlaySound("Guardian3Bite", "shotgun");
            }
            this.keyframeAnim.UpdateRelativeToParent(this.self);
        }

        /// <summary>
        /// Spawns amount smoke puffs scattered around x, y within maxRadius: each gets a random
        /// size from 1 to 2 times 37x25, a 7-frame animation from a random start frame, a fade
        /// speed between 0.01 and 0.03, and a slow upward drift with some sideways speed.
        /// </summary>
        private void CreateDustCloud(int x, int y, int amount, int maxRadius)
        {
            for (int i = 0; i < amount; i++)
            {
                TextureSprite textureSprite = new TextureSprite(this.level.sprites, "sprSmoke_37x25", 37, 25);
                textureSprite.SpriteRenderer.loadTexture();
                textureSprite.setOriginBottom();
                this.level.spriteLayer.AddSprite(textureSprite);
                // Next(maxRadius * 2) gives 0 to 2r-1, so the offset runs from +r down to -r+1;
                // for the defeat cloud that is -149 to +150 px.
                textureSprite.X = x + maxRadius - GameInfo.random.Next(maxRadius * 2);
                textureSprite.Y = y + maxRadius - GameInfo.random.Next(maxRadius * 2);
                // One scale for both axes, so each puff keeps the 37:25 shape.
                float scale = 1f + (float)GameInfo.random.NextDouble();
                float width = 37f * scale;
                float height = 25f * scale;
                textureSprite.SetDestinationRectWidth((int)width);
                textureSprite.SetDestinationRectHeight((int)height);
                TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(this._spriteHandler, 1);
                textureSpriteAnimator.setAnimationDetails(0, 7, -1, 0, 0.12f, -1, "", 0, null);
                textureSpriteAnimator.active = true;
                textureSpriteAnimator.setAnimation(0, true, 0);
                // A random start frame keeps the puffs out of step with each other.
                textureSpriteAnimator.CurrentFrame = GameInfo.random.Next(7);
                textureSprite.AddAnimator(textureSpriteAnimator);
                // Fade speed 0.01 plus up to 0.02 more.
                float fadeOutSpeed = 0.01f + (float)(0.019999999552965164 * GameInfo.random.NextDouble());
                FadeOutAndDestroy animator = new FadeOutAndDestroy(this._spriteHandler, fadeOutSpeed, textureSprite);
                textureSprite.AddAnimator(animator);
                ParticleMovement particleMovement = new ParticleMovement(this._spriteHandler, textureSprite);
                particleMovement.gravity = 0.005f;
                // Upward speed 1 to 2, gravity only 0.005, horizontal speed -2 to 2 damped by
                // friction 0.05.
                particleMovement.vspeed = -(float)(1.0 + GameInfo.random.NextDouble() * 1.0);
                particleMovement.frictionX = 0.05f;
                particleMovement.hspeed = (float)(2.0 - GameInfo.random.NextDouble() * 4.0);
                textureSprite.AddAnimator(particleMovement);
            }
        }

        /// <summary>
        /// Registers a platform to be destroyed when the head or either hand touches it; it stays
        /// in platformList until that happens.
        /// </summary>
        public void AddToPlatformList(Guardian3Platform guardian3Platform)
        {
            this.platformList.Add(guardian3Platform);
        }
    }
}
