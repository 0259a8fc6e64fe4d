/*
 * Runs a multi-phase boss fight as a state machine that advances once per tick. Assigning
 * CurrentState does one-time entry work for a Move: animation, timers, sounds and camera targets.
 * Update then advances the active state each tick and hands off to another state when a timer,
 * counter or animation finishes. Most attacks begin in PickNextMove, which reads the next
 * AttackSeed from a shuffled order, sets targetPoint and subsequentMove, and enters
 * TeleportToPosition; that state teleports and then switches to subsequentMove. Hits arrive
 * through bulletDamage and HurtEnemy and either strike relics or drain thisStageHealth; an empty
 * relic set or pool forces Fuming, and a finishing hit there leads to TakenDamage (next phase) or
 * Beaten. Nested animators draw the teleport marker, orb charge-up, torrent flash and streak, and
 * pooled shadow clones, and one fades the boss when bullets come near.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Boss movement whose behaviour lives in CurrentState plus the Update switch. Grab and Throw
    /// let another sprite carry and fling the boss. RestoreAnimation and PlayWalkingAnimation set
    /// fixed animation indices for scripted scenes.
    /// </summary>
    public class OwlboyFight : BaseOwlboyMovement, IAnimationController, IMolstromGrabbable
    {
        /// <summary>
        /// States of the fight. Setting CurrentState runs the state's entry block once, and Update
        /// runs the matching case each tick while moveDelayTimer is not positive. InCutscene has no
        /// case in either place, so the boss stays idle in it until SetMove, Activate, TeleportTo
        /// or a hit changes the state.
        /// </summary>
        private enum Move
        {
            Hexing,
            InCutscene,
            TeleportAround,
            Cyclone,
            PickUpHead,
            TeleportTorrent,
            TeleportToPosition,
            CarryHead,
            PickNextMove,
            SpinAttack,
            PlacingClones,
            AttackingWithClones,
            RecoverRelics,
            TakenDamage,
            AbsorbRelics,
            Fireballs,
            Fuming,
            Beaten,
            ThrownByMolstrom,
            BullyMolstrom
        }

        /// <summary>
        /// Attack ids stored as plain ints in the attack orders. PickNextMove casts each int back
        /// to this enum, so the member order here must match those numbers: 0 Spin, 1 Torrent, 2
        /// Head, 3 Cyclone, 4 Clones, 5 Fireball.
        /// </summary>
        private enum AttackSeed
        {
            Spin, Torrent, Head, Cyclone, Clones, Fireball
        }

        /// <summary>
        /// Travel direction of one clone wave. GetStartAndEndPoints picks it from the hero's
        /// position, and ShadowClone.SetDirection turns it into an acceleration and a facing.
        /// </summary>
        private enum CloneDirection
        {
            LeftToRight, TopToBottom, RightToLeft, BottomToTop
        }

        /// <summary>
        /// Started when the beaten boss touches the ground in the Beaten state.
        /// </summary>
        private const string EndEvent = "OwlboyLibrary\\endOfBattle";
        /// <summary>
        /// Started in bulletDamage when a hero spin attack interrupts Hexing.
        /// </summary>
        private const string StartFightEvent = "OwlboyLibrary\\attackedSolus";

        /// <summary>
        /// Also the length of the Beaten state's opening hold (200 ticks), and the refill value for
        /// thisStageHealth after a finishing hit or after a Fuming window that runs out in an
        /// earlier phase.
        /// </summary>
        private const int HitpointsBeforeFuming = 200;
        private const int XOffset = 3538;

        /// <summary>
        /// Starting value of delayBetweenMoves. Halved with integer division (22), it becomes the
        /// frame-6 teleport hold. It also sets the reflect shader's Ticks.
        /// </summary>
        private const int InitialDelay = 45;
        /// <summary>
        /// Base speed that other values derive from: the cyclone runs at 6 (× 1.5), torrent speed
        /// changes by 0.2 per tick (÷ 20), orbs launch at 4, clones deal 20 (× 5) and the
        /// first-phase relic multiplier is 2 (÷ 2).
        /// </summary>
        private const int StandardXSpeed = 4;
        /// <summary>
        /// health value of the last phase. At or below it, bullets drain thisStageHealth instead of
        /// hitting relics, a finishing hit in Fuming leads to Beaten instead of TakenDamage, and a
        /// Fuming window that runs out goes back to attacking.
        /// </summary>
        private const int FinalPhaseHitpoint = 1;

        /// <summary>
        /// Three AttackSeed orders indexed by currentAttackOrder. TakenDamage steps the index
        /// toward 2, so health 3 uses the first order, health 2 the second and the final phase the
        /// third.
        /// </summary>
        private readonly int[][] attackOrders;
        /// <summary>
        /// Position within the current order. PickNextMove reshuffles the order and wraps this to 0
        /// after the last entry; TakenDamage also resets it to 0.
        /// </summary>
        private int attackIndex;
        private int currentAttackOrder;

        /// <summary>
        /// Two fixed arena positions, right (index 0) then left (index 1). Most attacks teleport to
        /// one of them, and Cyclone hides its whirl when nearing the one it is heading for.
        /// </summary>
        private readonly Point[] spinPoints;
        private readonly Point roomCenter;
        /// <summary>
        /// Camera point 10 pixels above the room center. camManager's target A switches between
        /// this point and the boss as attacks start and end.
        /// </summary>
        private readonly ICameraTarget centerCam;
        private readonly Rectangle room;
        /// <summary>
        /// Height slots 0 to 5, shuffled on every TeleportTorrent entry. A slot divided by 5 picks
        /// a height inside a 120-pixel band around the hero for one pass.
        /// </summary>
        private readonly int[] torrentAttackLocations;

        /// <summary>
        /// Pools built once in the constructor. Clone waves and orb volleys place from them, and
        /// ShadowClone.Requeue hands a clone back.
        /// </summary>
        private readonly Pool<ShadowClone> clones;
        private readonly Pool<HomingEnergyOrb> fireballs;

        private readonly OBCycloneMovement cycloneMove;
        /// <summary>
        /// Owns the relics. RelicsShown, HasAnyRelics and the color checks decide which bullets
        /// count and when the boss is forced to fume.
        /// </summary>
        private readonly OBRelicManager relicManager;
        /// <summary>
        /// Draws the final-phase torrent streak; every state change turns its spawning off.
        /// </summary>
        private readonly TorrentAfterimage torrentAfterImage;
        private readonly TorrentIndicator torrentIndicator;
        private readonly BlendColorShader blendShader;
        private readonly HueShader hueShader;
        private readonly FireballIndicator indicator;
        /// <summary>
        /// Head used by the Head attack. It stays inactive until CarryHead picks it up, and it is
        /// reset when the boss is forced to fume or is deactivated.
        /// </summary>
        private readonly OwlboyOwlHead owlHeadMove;
        /// <summary>
        /// Two-target camera: A is either centerCam or the boss, and B is either the boss or the
        /// hero.
        /// </summary>
        private readonly SharedFocusCameraManager camManager;
        /// <summary>
        /// Gravity animator on the boss. Flying and scripted states switch it off through active,
        /// and its CheckBottom is used to detect the floor and lift the boss clear of it.
        /// </summary>
        private readonly Gravity gravity;
        private readonly BulletInterceptor bulletInterceptor;
        /// <summary>
        /// Collision shape from construction. Every state change restores it, so the torrent's
        /// lowered shape lasts only while TeleportTorrent is active.
        /// </summary>
        private readonly Rectangle origColDef;

        /// <summary>
        /// Hexing lines, each passed through Localizer.Lang.GetString before display. Hexing walks
        /// them in order using remaining as the index and wraps to the first line after the fifth.
        /// </summary>
        private readonly string[] hexMumboJumbo = new string[] {
            "I call upon the power of the Hex Relics.",
            "Mold us back into one form.",
            "Let the oceans feel the rain of stone and fire.",
            "For this loop and every loop that will come.",
            "Repeating..."
        };

        /// <summary>
        /// Phase-1 order (Spin, Torrent, Head, Cyclone); the constructor shuffles it.
        /// </summary>
        private readonly int[] firstAttackOrder = new int[] {
            0, 1, 2, 3
        };

        /// <summary>
        /// Phase-2 order with the same four attacks; TakenDamage shuffles it when switching to it.
        /// </summary>
        private readonly int[] secondAttackOrder = new int[] {
            0, 1, 2, 3
        };

        /// <summary>
        /// Final-phase order, which adds Clones and Fireball to the four earlier attacks.
        /// </summary>
        private readonly int[] thirdAttackOrder = new int[] {
            0, 1, 2, 3, 4, 5
        };

        /// <summary>
        /// Spot the boss teleports to when recovering relics or fuming. Activate uses the same
        /// coordinates.
        /// </summary>
        private readonly Point recoveryPoint = new Point(3868, 320);

        /// <summary>
        /// Ticks the boss pauses between moves; halved, it is the frame-6 teleport hold. It drops
        /// from 45 to 22 when the final phase begins, which makes holds 11 ticks.
        /// </summary>
        private int delayBetweenMoves;
        /// <summary>
        /// health seen at the last RecoverRelics entry. Music changes only when health differs from
        /// it, so re-entering recovery at the same health keeps the current track.
        /// </summary>
        private int lastRecoverHealth;
        /// <summary>
        /// Looked up in LoadAdditionalContent. The first relic recovery (health 3) raises it and
        /// triggers its lightning.
        /// </summary>
        private BackgroundTotem backgroundTotem;
        /// <summary>
        /// Open hexing bubble, if any. Hexing uses its presence to choose between counting down to
        /// the next line and waiting to clear the current one.
        /// </summary>
        private Option<SlowSpeech> speech;
        /// <summary>
        /// Destination for TryTeleportToTarget and several attacks. When it is None, the teleport
        /// picks a random spot at the indicator frame, and TeleportTorrent takes it to mean the
        /// next wrap target is still to be chosen.
        /// </summary>
        private Option<Point> targetPoint;
        /// <summary>
        /// State entered once TeleportToPosition completes. Callers set it together with
        /// targetPoint before switching.
        /// </summary>
        private Option<Move> subsequentMove;

        private bool flying;
        /// <summary>
        /// Set when AbsorbRelics ends and cleared by Beaten. It drives the pulsing blend shader and
        /// the hue cycling in Update.
        /// </summary>
        private bool empowered;

        /// <summary>
        /// Two alpha factors that Update multiplies into self.Alpha at the end of each tick.
        /// baseAlpha carries teleport and clone fades; bulletDodgeAlpha is written by
        /// BulletInterceptor.
        /// </summary>
        private float bulletDodgeAlpha = 1f;
        private float baseAlpha = 1f;

        /// <summary>
        /// start and target are the tween end points for CarryHead and BullyMolstrom. ratio is
        /// their progress, and Fireballs reuses it as the spread position of the next orb.
        /// </summary>
        private Vector2 start;
        private Vector2 target;
        private float ratio;
        /// <summary>
        /// Phase of the empowered pulse; it advances 0.04 per tick.
        /// </summary>
        private float powerStep;
        private float spinSpeed;
        private Rad angleOffset;
        /// <summary>
        /// Countdown that holds the teleport animation on frame 6. Callers decrement it each tick,
        /// and TryTeleportToTarget resets it to half the move delay after every jump.
        /// </summary>
        private int teleportDelay;
        /// <summary>
        /// While positive, Update skips the whole behaviour switch, which pauses the boss between
        /// moves.
        /// </summary>
        private int moveDelayTimer;
        /// <summary>
        /// General-purpose countdown shared by all states. Its meaning changes with CurrentState,
        /// so each entry block sets its own starting value.
        /// </summary>
        private int timer;
        /// <summary>
        /// Per-state counter of loops, hops, passes, waves or orbs left; each entry block sets it.
        /// </summary>
        private int remaining;
        /// <summary>
        /// Damage pool for the Fuming window and the final phase. It is 6 when fuming starts and
        /// 130 when the final phase starts, and hits subtract from it.
        /// </summary>
        private int thisStageHealth;
        private int pickUpHeadDelay;
        /// <summary>
        /// Rate limit of 60 ticks for shotgun hits against the red relic.
        /// </summary>
        private int shotByAlphonseDelay;
        /// <summary>
        /// Rate limit of 60 ticks for shotgun hits in the final phase.
        /// </summary>
        private int alphonseHitCooldown;
        /// <summary>
        /// Horizontal speed for Cyclone and TeleportTorrent. The torrent steps it toward
        /// targetXSpeed each tick.
        /// </summary>
        private float xSpeed;
        private float targetXSpeed;
        /// <summary>
        /// Float position accumulated each tick and written with SetPosition, so speeds below one
        /// pixel per tick still add up.
        /// </summary>
        private Vector2 pos;
        private Vector2 velocity;
        /// <summary>
        /// Black overlay the size of the screen. Its alpha steps toward targetDarkOverlayAlpha
        /// every tick.
        /// </summary>
        private readonly TextureSprite darkOverlay;
        public float targetDarkOverlayAlpha;
        /// <summary>
        /// Public multiplier for the Beaten fall: fall velocity scales with it, and animation speed
        /// there is divided by it.
        /// </summary>
        public float fallSpeedFactor;

        private Move m_state;

        /// <summary>
        /// Builds every helper sprite and animator the fight uses, then enters InCutscene last. The
        /// CurrentState setter touches torrentAfterImage, cycloneMove, anims and origColDef, so all
        /// of them must exist before that assignment.
        /// </summary>
        public OwlboyFight(Level level, TextureSprite ts) : base(level, ts)
        {
            // Only the first order is shuffled here; the other two are shuffled when TakenDamage
            // switches to them.
            firstAttackOrder.Shuffle();

            this.attackOrders = new int[][] {
                firstAttackOrder, secondAttackOrder, thirdAttackOrder
            };

            self = ts;
            // The arena is the camera's first room. Its bounds limit clones, teleport targets and
            // torrent heights.
            room = level.cam.roomList[0].AsRect();
            roomCenter = room.Center;
            gravity = MovementCreator.CreateGravityMovement(self);
            gravity.ShadowRender = level.shadowRender;
            gravity.SetDetectors(self.collisionDefinition);
            gravity.ObstacleList = null;
            gravity.forceShadow = true;
            self.AddAnimator(gravity);

            torrentAttackLocations = new int[] {
                0, 1, 2, 3, 4, 5
            };

            // Index 0 is the right point at x 4094 and index 1 the left at x 3631.
            spinPoints = new Point[2];
            spinPoints[0] = new Point(4094, 270);
            spinPoints[1] = new Point(3631, 270);

            // 1280 by 720 overlay on the walls layer. Update keeps it pinned to the camera's
            // top-left corner.
            darkOverlay = TextureSprite.CreateSprite(level, "white", 1280, 720, 0, 0, level.layerDictionary["walls"]);
            darkOverlay.Alpha = 0f;
            darkOverlay.Tint = Color.Black;
            TextureSprite cycloneSpr = new TextureSprite(_spriteHandler, Path("Cyclone_191x72_strip4"), 191, 72) { X = 10, Y = 10 };
            cycloneMove = new OBCycloneMovement(level, cycloneSpr, self);
            cycloneMove.active = false;
            cycloneSpr.AddAnimator(cycloneMove);
            // Starts hidden; Cyclone shows it 40 ticks after entry, and every state change hides
            // it again.
            cycloneMove.Hide();
            centerCam = new CameraPoint(room.Center.AsVector2().WithOffset(0, -10));
            camManager = new SharedFocusCameraManager(level, self);
            camManager.SetTargetA(centerCam);
            self.AddAnimator(camManager);

            // Invisible sprite that exists only to host the relic manager.
            TextureSprite markerSprite = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.Pos, self.Layer);
            markerSprite.Visible = false;
            relicManager = new OBRelicManager(level, markerSprite, self);
            markerSprite.AddAnimator(relicManager);

            // Separate sprite for BulletInterceptor. It follows the boss through the watcher
            // callbacks and keeps updating offscreen.
            TextureSprite bi = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.Pos, self.Layer);
            bulletInterceptor = new BulletInterceptor(
                level, bi, this, relicManager);

            bi.UpdateOffscreen = true;
            bi.AddAnimator(bulletInterceptor);
            // 24 orbs for the volleys and 64 clones. A clone wave takes one clone per 40 pixels of
            // wall from this pool.
            fireballs = Pool.CreateAnims<HomingEnergyOrb>(level, 24, "Effects\\OwlboyFight\\largeOrb_90x73_strip6", 90, 73);
            clones = Pool.CreateAnims<ShadowClone>(level, 64, "white", 32, 32);
            foreach (ShadowClone clone in clones)
            {
                // Each clone draws the boss sprite and copies its collision box. InsideRectangle
                // is a copy of the room that the clone uses to decide when it has crossed the
                // arena.
                clone.SetCloneSource(self);
                clone.InsideRectangle = new Rectangle(
                    room.Left, room.Top, room.Right - room.Left,
                    room.Bottom - room.Top);
            }

            // Head sprite with idle, shoot and shoot-end strips. It starts fully transparent and
            // is drawn in front of the others.
            TextureSprite headSprit = new TextureSprite(
                _spriteHandler, 151, 139, new string[] {
                    HeadPath("_151x138"),
                    HeadPath("Shoot_151x138_strip9"),
                    HeadPath("ShootEnd_151x138"),
                }) { Alpha = 0f, SendToFront = true };

            level.spriteLayer.AddSprite(headSprit);
            owlHeadMove = new OwlboyOwlHead(level, headSprit, self);
            // Inactive until CarryHead picks it up.
            owlHeadMove.active = false;
            headSprit.AddAnimator(owlHeadMove);

            targetPoint = Option<Point>.None;
            delayBetweenMoves = InitialDelay;

            // One health point per phase; TakenDamage lowers it.
            health = 3;

            OBCutsceneHelper helper = new OBCutsceneHelper(level, self);
            self.AddAnimator(helper);

            TextureSprite torrentIndicatorSprite = TorrentIndicator.GetSprite(level);
            torrentIndicator = new TorrentIndicator(level, torrentIndicatorSprite);
            torrentIndicatorSprite.AddAnimator(torrentIndicator);

            SpriteList wallsLayer = level.layerDictionary["walls"];
            // Strip of 1 by 120 frames on the walls layer. TorrentAfterimage stretches one pixel
            // column of it into the streak.
            TextureSprite adamSprite = TextureSprite.CreateSprite(
                level, "Characters\\Owlboy\\phaseLine_1x120_strip16", 1, 120,
                room.Center.X, room.Center.Y, wallsLayer);
            torrentAfterImage = new TorrentAfterimage(level, adamSprite, this);
            adamSprite.AddAnimator(torrentAfterImage);

            TextureSprite indicatorSprite = TextureSprite.CreateSprite(
                level, "sprWhiteCircle_64x64", 64, 64, self.Layer);
            indicator = new FireballIndicator(level, indicatorSprite);
            indicatorSprite.AddAnimator(indicator);

            // White full-color shader used for the hit flash; Fireballs also sets it as the sprite
            // shader once the blend fade is gone.
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, 0.1f)
            {
                StartOffset = 0f,
                Ticks = InitialDelay
            };

            blendShader = new BlendColorShader(_spriteHandler, Color.White, 0f);
            // Both shaders load their effects here so that Update can swap them onto self on any
            // tick.
            blendShader.LoadEffect();
            hueShader = new HueShader(_spriteHandler, 0f, true);
            hueShader.LoadEffect();
            AddEvent(EndEvent);
            AddEvent(StartFightEvent);

            // Torrent starts and wraps can put the boss outside the camera, and it must keep
            // moving while there.
            self.UpdateOffscreen = true;
            // No bullet response yet; bulletDamage sets the collision type on every hit it
            // handles.
            bulletCollision = BulletCollisionType.Nothing;
            // Captured before the first state change so that every later assignment can restore
            // it.
            origColDef = self.collisionDefinition;
            CurrentState = Move.InCutscene;
        }

        /// <summary>
        /// Second loading step. backgroundTotem must be found here before a RecoverRelics at health
        /// 3 uses it.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            relicManager.LoadAdditionalContent();
            backgroundTotem = level.Interactors.Is<BackgroundTotem>();
            fireballs.LoadAdditionalContent();
        }

        /// <summary>
        /// Registers the boss sprite as an enemy; CarryHead calls the same level method when the
        /// head attack ends.
        /// </summary>
        public void AddToEnemyList()
        {
            level.AddToEnemyList(self);
        }

        /// <summary>
        /// Assigning runs common resets first: reflection on, original collision shape, afterimage
        /// off, cyclone hidden, no contact damage. Then the new state's entry block runs. The
        /// setter can call itself, because TeleportToPosition jumps straight to subsequentMove when
        /// the boss already stands on the target.
        /// </summary>
        private Move CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;
                Option<Reflection> shader = self.TryGetAnimator<Reflection>();
                if (shader.HasValue)
                {
                    shader.Value.Disabled = false;
                }

                self.SetCollisionDefinition(origColDef);

                torrentAfterImage.Spawning = false;
                cycloneMove.Hide();
                // Contact damage starts at zero in every state. Only entry blocks or ticks that
                // attack raise it again.
                EnemyDamage = 0;
                switch (CurrentState)
                {
                    // Stands still with gravity off; the first line is spoken after 120 ticks.
                    case Move.Hexing:
                        anims.PlayAnimation("hexLoop");
                        gravity.active = false;
                        timer = 120;
                        break;
                    // remaining is the number of extra spin loops, and timer is the wind-up held
                    // on frames 5 and 6.
                    case Move.SpinAttack:
                        AudioManager.PlaySound("OwlboyFightSpinStart", "solusChargeSpinAttack");
                        anims.PlayAnimation("spin");
                        velocity = Vector2.Zero;
                        pos = self.Pos;
                        remaining = 3;
                        timer = 60;
                        break;
                    // Entry requires targetPoint. If the boss already stands on it and a follow-up
                    // is set, the teleport is skipped and the follow-up's entry block runs
                    // instead.
                    case Move.TeleportToPosition:
                        anims.PlayAnimation("teleport");
                        teleportDelay = 0;
                        if (!targetPoint.HasValue)
                        {
                            throw new Exception("Give a targetPoint before setting the state to TeleportToPosition");
                        }
                        if (self.Position.Equals(targetPoint.Value) && subsequentMove.HasValue)
                        {
                            CurrentState = subsequentMove.Value;
                        }
                        break;
                    // Three random hops around the room. The first frame-6 hold is half the move
                    // delay, and targetPoint is cleared so the teleport picks its own spot.
                    case Move.TeleportAround:
                        camManager.SetTargetA(centerCam);
                        timer = 60;
                        remaining = 3;
                        teleportDelay = delayBetweenMoves / 2;
                        targetPoint = Option<Point>.None;
                        gravity.active = false;
                        anims.PlayAnimation("teleport");
                        break;
                    // Plays the angry turn from frame 6 at a slow custom speed and flips the
                    // facing. After pickUpHeadDelay runs out, Update starts the lift and flips the
                    // facing back.
                    case Move.PickUpHead:
                        Flying = false;
                        RestoreAnimation();
                        pickUpHeadDelay = 30;
                        anims.PlayAnimation("madTurn");
                        anims.setCustomSpeed(0.06f);
                        anims.CurrentFrame = 6;
                        self.IsFlipped = !self.IsFlipped;
                        owlHeadMove.FireLasers = false;
                        targetPoint = Option<Point>.None;
                        break;
                    // Picks up the head and stores the carry path from the current spot to the
                    // room center. ratio restarts at 0 so the tween runs from the beginning.
                    case Move.CarryHead:
                        owlHeadMove.FireLasers = false;
                        owlHeadMove.PickUp();
                        anims.PlayAnimation("carry");
                        timer = 240;
                        start = self.Pos;
                        target = room.Center.AsVector2();
                        ratio = 0f;
                        break;
                    // Flips when the boss is right of center, and the whirl's side comes from the
                    // same test. The whirl appears 40 ticks after entry, while the 120-tick
                    // wind-up runs.
                    case Move.Cyclone:
                        AudioManager.PlaySound("OwlboyFightCycloneStart", "solusSpinPreWind");
                        camManager.SetTargetA(self);
                        self.IsFlipped = self.X > room.Center.X;
                        anims.PlayAnimation("spin");
                        timer = 120;
                        xSpeed = 0f;
                        Delay(40, cycloneMove.Show);
                        cycloneMove.Right = self.X < room.Center.X;
                        break;
                    // The final phase (health 1 or less) uses the super dive with the afterimage
                    // and disables reflection; earlier phases use the plain dive. The collision
                    // box moves 10 pixels down for this state only.
                    case Move.TeleportTorrent:
                        bool onLastHitPoint = health <= 1;
                        if (onLastHitPoint)
                        {
                            torrentAfterImage.Spawning = true;
                            anims.PlayAnimation("superDive");
                            if (shader.HasValue) { shader.Value.Disabled = true; }
                        }
                        else
                        {
                            torrentAfterImage.Spawning = false;
                            anims.PlayAnimation("dive1");
                        }

                        self.SetCollisionDefinition(origColDef.WithOffset(0, 10));

                        xSpeed = 0;
                        // Four passes. Speed builds toward 30 in the final phase or 8 before it,
                        // heading toward the room center; a boss left of center in phase 2 gets
                        // targetXSpeed +8.
                        torrentAttackLocations.Shuffle();
                        remaining = 4;
                        targetPoint = Option<Point>.None;
                        int targSpd = health <= 1 ? 30 : 8;
                        targetXSpeed = self.X < roomCenter.X ? targSpd : -targSpd;
                        pos = self.Pos;

                        if (health <= 1)
                        {
                            bool goingRight = xSpeed > 0f;
                            int offs = goingRight ? 0 : 0;
                            Vector2 p = self.Pos.WithOffset(offs, -60f);
                            torrentIndicator.Place(p, goingRight);
                        }
                        break;
                    // Two waves. The appearance sound plays 75 ticks after entry, with its own
                    // variant in the final phase.
                    case Move.AttackingWithClones:
                        timer = 30;
                        pos = self.Pos;
                        remaining = 2;
                        Delay(75, () =>
                        {
                            string delayedSound = health <= 1 ?
                                "solusVoidClonesAppear" :
                                "solusClonesAppear";

                            AudioManager.PlaySound("OwlboyFightPlaceClones", delayedSound);
                        });
                        break;
                    case Move.RecoverRelics:
                        // Bullets are intercepted while relics are recovered. Music changes only
                        // on the first entry at each health value: 3 plays the phase-1 intro, 2
                        // starts the phase-2 song and 1 the final intro.
                        bulletInterceptor.InterceptingBullets = true;
                        if (health != lastRecoverHealth)
                        {
                            AudioManager.FadeGroundMusic();
                            switch (health)
                            {
                                case 3:
                                    AudioManager.StopSong();
                                    AudioManager.PlaySound("OwlboyFightPhase1Intro", "Phase1Intro");
                                    break;
                                case 2:
                                    AudioManager.StopMusic();
                                    AudioManager.PlaySong(CurrentLoadHandle, "BattlePhase2-2", 0.6f, true, true);
                                    break;
                                case 1:
                                    AudioManager.StopSong();
                                    AudioManager.PlaySound("OwlboyFightPhase4Intro", "FinalPhaseIntro");
                                    break;
                                default:
                                    break;
                            }
                        }

                        lastRecoverHealth = health;
                        camManager.SetTargetA(self);
                        camManager.SetTargetB(self);
                        // Entering deals 30 contact damage and knocks the hero out. remaining 3
                        // with timer 50 drives the spawn, split and spin steps in Update.
                        EnemyDamage = 30;
                        KnockOutHero = true;
                        pos = self.Pos;
                        anims.PlayAnimation("useRelic");
                        remaining = 3;
                        timer = 50;
                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.04f);
                        // Only when no scripted event is running: the hero is knocked back and
                        // locked under cutscene bars, unstunned after 30 ticks and healed after
                        // 60.
                        if (level.gameEvents.isEmpty())
                        {
                            KnockbackHero();

                            level.CutsceneManager.RequestCutsceneBars("cutscene");
                            level.guiUpdater.healthBar.Hide = false;
                            level.heroMove.InputDisabled.AddRequest(
                                "cutscene");
                            Delay(30, level.heroMove.RecoverFromStun);
                            Delay(60, HealHero);
                        }

                        break;
                    case Move.TakenDamage:
                        // Freezes trip on frame 1, shakes, faces the boss in the direction it is
                        // knocked (flipped when moving left) and puts out steam.
                        pos = self.Pos;
                        anims.PlayAnimation("trip");
                        anims.CurrentFrame = 1;
                        anims.active = false;
                        timer = 60;
                        SetShakeAmount(4f, 4f, true);
                        self.IsFlipped = velocity.X < 0f;
                        baseAlpha = 1f;
                        CreateHitSteamEffect(self.Center.X, self.Center.Y, 0f, 180f, 10, 0, self.Layer);

                        // Cutscene lock only when another phase follows; health still holds its
                        // value from before this hit.
                        if (health > 1)
                        {
                            level.CutsceneManager.RequestCutsceneBars("cutscene");
                            level.guiUpdater.healthBar.Hide = false;
                            level.heroMove.InputDisabled.AddRequest(
                                "cutscene");
                            level.heroMove.Stop();
                        }

                        health--;
                        if (health == 2)
                        {
                            // When health reaches 2, the song fades out 160 ticks later.
                            Delay(160, AudioManager.FadeOutSong);
                        }

                        // Moves on to the next attack order: the index steps toward 2, that order
                        // is shuffled and reading restarts at its first entry.
                        currentAttackOrder = currentAttackOrder.StepTowards(1, 2);
                        attackOrders[currentAttackOrder].Shuffle();
                        attackIndex = 0;

                        // Final-phase setup: a 130-point damage pool and a 22-tick move delay,
                        // which makes teleport holds 11 ticks.
                        if (health == 1)
                        {
                            thisStageHealth = 130;
                            delayBetweenMoves = 22;
                        }

                        break;
                    case Move.AbsorbRelics:
                        // Bullets are now destroyed with an effect instead of being intercepted.
                        // The relics are used up, and a 240-tick sequence starts in Update.
                        bulletCollision = BulletCollisionType.DestroyWithEffect;
                        bulletInterceptor.InterceptingBullets = false;
                        AudioManager.PlaySound("OwlboyFightAbsorbRelics", "enterVoidAbsorb");
                        AudioManager.PlayMusicGround("FinalPhase", 0f, 0f, 0.5f, 0.5f, false, true);
                        blendShader.Alpha = 0f;
                        anims.PlayAnimation("useRelic");
                        relicManager.UseRelics();
                        timer = 240;
                        break;
                    case Move.Fireballs:
                        // remaining 10 covers the charge step plus nine orbs; ratio is the spread
                        // position of the next orb.
                        anims.PlayAnimation("fly");
                        timer = 30;
                        remaining = 10;
                        ratio = 0f;
                        angleOffset = Rad.Between(
                            -Geometry.Rad(10), Geometry.Rad(10));
                        break;
                    case Move.Fuming:
                        // Vulnerable window with shaking. thisStageHealth 6 is the number of small
                        // hits needed, and remaining 60 counts 20-tick steps after an opening
                        // 5-tick one.
                        timer = 5;
                        SetShakeAmount(2f, 2f, true);
                        remaining = 60;
                        thisStageHealth = 6;
                        anims.PlayAnimation("fuming");
                        pos = self.Pos;
                        velocity = Vector2.Zero;
                        break;
                    case Move.Beaten:
                        // Slows the game to 0.2 for 400 ticks, darkens the screen to half,
                        // silences the music, restores the foreground layers and locks the hero.
                        // timer holds the defeated pose for 200 ticks.
                        SlowdownInterval(0.2f, 0.05f, 400);
                        targetDarkOverlayAlpha = darkOverlay.Alpha = 0.5f;
                        AudioManager.PlayMusicGround("none", 0f, 0f, 100f, 100f, false, true);
                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.01f);
                        level.Interactors.Is<SickBackgroundBro>().Show = false;
                        level.portedLuaFunctions.ShowForegroundLayers();
                        level.heroMove.Stop();
                        level.heroMove.InputDisabled.AddRequest(
                            "cutscene");

                        level.CutsceneManager.RequestCutsceneBars("cutscene");
                        empowered = false;
                        baseAlpha = 1f;
                        self.IsFlipped = false;
                        anims.PlayAnimation("defeated");
                        velocity = Vector2.Zero;
                        pos = self.Pos;
                        timer = HitpointsBeforeFuming;
                        SetShakeAmount(8f, 8f, true);
                        break;
                    case Move.ThrownByMolstrom:
                        // Raises the boss a pixel at a time while gravity reports the floor, so
                        // the throw starts clear of it. knockedOver keeps playing if already
                        // shown; otherwise trip is frozen on frame 3.
                        while (gravity.CheckBottom(null))
                        {
                            self.Y--;
                        }

                        pos = self.Pos;
                        self.setOriginBottom();
                        if (anims.AnimationPlaying != "knockedOver")
                        {
                            anims.PlayAnimation("trip");
                            anims.active = false;
                            anims.CurrentFrame = 3;
                        }

                        break;
                    case Move.BullyMolstrom:
                        // Sets up hops from the current spot toward the stored Molstrom sprite,
                        // with gravity off.
                        anims.PlayAnimation("fly");
                        pos = self.Pos;
                        start = pos;
                        target = level.storedSprites["Molstrom"].CenterPos;
                        gravity.active = false;
                        break;
                    case Move.PickNextMove:
                        anims.PlayAnimation("fly");
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the fall slowdown manager's target speed and tween speed and pauses the totem.
        /// After timeSlowedDown ticks it restores speed 1 and reactivates the totem; Beaten calls
        /// it with 0.2, 0.05 and 400.
        /// </summary>
        public void SlowdownInterval(float targetSlowdown, float tweenSpeed, int timeSlowedDown)
        {
            FallSlowdownManager slowdownManager = level.GetAnimator<FallSlowdownManager>("FallSlowdownManager");
            BackgroundTotem totem = level.GetAnimator<BackgroundTotem>("backgroundTotem");
            slowdownManager.targetSpeedFactor = targetSlowdown;
            slowdownManager.tweenSpeed = tweenSpeed;
            totem.active = false;

            Delay(timeSlowedDown, () =>
            {
                slowdownManager.targetSpeedFactor = 1f;
                totem.active = true;
            });
        }

        /// <summary>
        /// Puts relics 0, 1 and 2 into the Stir state, so relicManager must hold all three.
        /// </summary>
        public void StirRelics()
        {
            for (int i = 0; i < 3; i++)
            {
                OBRelic relic = relicManager.GetRelic(i);
                relic.CurrentState = OBRelic.State.Stir;
            }
        }

        public void MoveRelicsToCenterOfRoom()
        {
        }

        /// <summary>
        /// Maps a coefficient from 0 to 1 onto x across the room inflated by (-50, -100). 0 and 1
        /// land on that inset rectangle's left and right edges, and 0.5 on its center.
        /// </summary>
        private float GetHorPointFromOffset(float coeff)
        {
            Rectangle r = room.WithInflate(-50, -100);
            return r.Left + (r.Right - r.Left) * coeff;
        }

        /// <summary>
        /// Same mapping for y: 0 is the inset rectangle's top, 1 its bottom.
        /// </summary>
        private float GetVerPointFromOffset(float coeff)
        {
            Rectangle r = room.WithInflate(-50, -100);
            return r.Top + (r.Bottom - r.Top) * coeff;
        }

        /// <summary>
        /// Per-tick driver. It runs the cheat skip and the countdowns, then the state switch
        /// (skipped while moveDelayTimer is positive). Outside the cutscene-type states it runs the
        /// relic-damage check and the empowered shading. Last come the flash, overlay, alpha,
        /// animation hooks and shake.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (!active) { return; }

            // With cheats on, P jumps to the final phase's absorb sequence, unless the boss is
            // already absorbing or fuming.
            if (GameInfo.CheatsEnabled)
            {
                Input input = Input.State;
                if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.P) &&
                    CurrentState != Move.AbsorbRelics &&
                    CurrentState != Move.Fuming)
                {
                    // Skip to third phase
                    health = 1;
                    CurrentState = Move.AbsorbRelics;
                }
            }

            // These countdowns run every tick and go negative. Every check uses <= 0, so a
            // negative value just means ready.
            alphonseHitCooldown--;
            shotByAlphonseDelay--;
            moveDelayTimer--;
            
            // Behaviour
            if (moveDelayTimer <= 0)
            {
                switch (CurrentState)
                {
                    case Move.Hexing:
                        // During a cutscene the countdown is pinned at 180 so no line starts, and
                        // any open bubble is removed at the end of this case.
                        if (level.CutsceneIsPlaying) { timer = 180; }
                        // With no bubble: count down, then flail and show line 'remaining' above
                        // the head, and advance to the next line, wrapping after five. timer 60 is
                        // the wait that starts after the bubble finishes typing.
                        if (!speech.HasValue)
                        {                           
                            timer--;
                            if (timer <= 0)
                            {
                                timer = 60;
                                anims.PlayAnimation("hexFlail");
                                string s = Localizer.Lang.GetString(hexMumboJumbo[remaining]);
                                SlowSpeech smoushey = new SlowSpeech(
                                    level, self, s);
                                smoushey.ShowContinueArrow = false;
                                smoushey.SetOffset(0, -self.DestinationRect.Height -20);
                                smoushey.Show();
                                speech = smoushey;

                                remaining++;
                                if (remaining >= hexMumboJumbo.Length)
                                {
                                    remaining = 0;
                                }
                            }
                        }
                        else if (speech.Value.IsFinished())
                        {
                            // Once the bubble has finished typing, wait 60 ticks, remove it, then
                            // wait 180 ticks before the next line.
                            timer--;
                            if (timer <= 0)
                            {
                                timer = 180;
                                speech.Value.Remove();
                                speech = Option<SlowSpeech>.None;
                            }
                        }

                        // Lightning fires on each tick that the flail shows frame 7, and the loop
                        // resumes when the flail ends.
                        if (anims.AnimationPlaying == "hexFlail")
                        {
                            if (anims.AnimationFinished) { anims.PlayAnimation("hexLoop"); }
                            
                            if (anims.CurrentFrame == 7)
                            {
                                // start the lightning.
                                BackgroundTotem t = level.storedSprites[
                                    "backgroundTotem"].MustGetAnimator<BackgroundTotem>();
                                t.TriggerLightningFor(20, true);
                            }
                        }

                        if (level.CutsceneIsPlaying) { TryRemoveSpeechBubble(); }
                        break;
                    case Move.SpinAttack:
                        // spin or spin2 means the attack itself is running; any other animation
                        // means the boss is still teleporting in.
                        if (anims.AnimationPlaying.Is("spin", "spin2"))
                        {
                            // From frame 5 on the timer counts down, and frame 7 is pushed back to
                            // 5 until it expires. With timer 60, the wind-up loops on frames 5 and
                            // 6 for 60 ticks.
                            if (anims.CurrentFrame >= 5)
                            {
                                timer--;
                            }

                            if (anims.CurrentFrame == 7 && timer > 0)
                            {
                                anims.CurrentFrame = 5;
                            }

                            // On the first tick of frame 7 the boss launches toward the hero's
                            // center at 10 pixels per tick and deals 30 contact damage.
                            if (anims.CurrentFrame == 7 && anims.LastFrame != 7)
                            {
                                Rad angle = Rad.Direction(self.CenterPos, level.hero.CenterPos);
                                velocity = Geometry.ToVector(10f, angle);
                                EnemyDamage = 30;
                            }

                            // While remaining is positive, frame 13 of animation index 10 jumps
                            // back to 11, adding three extra loops from the entry value of 3.
                            if (remaining > 0 && anims.CurrentAnimation == 10 && anims.CurrentFrame == 13)
                            {
                                remaining--;
                                anims.CurrentFrame = 11;
                            }

                            // The hit box is live only in spin from frame 7 on. It is the
                            // collision rect inflated by 40 sideways and by -15 vertically.
                            bool isActive = false;
                            if (anims.AnimationPlaying == "spin" && anims.CurrentFrame >= 7)
                            {
                                isActive = true;
                            }

                            if (isActive)
                            {
                                Rectangle r = self.collisionRect
                                    .WithInflate(40, -15);

                                if (level.hero.CollidesWith(r))
                                {
                                    level.heroMove.HurtPlayer(
                                        EnemyDamage, true, false, true, 30, self,
                                        30, 0, 0, 0, false, "sndHit");
                                }
                            }

                            if (anims.AnimationPlaying == "spin2" &&
                                anims.AnimationFinished)
                            {
                                CurrentState = Move.PickNextMove;
                            }
                        }
                        else
                        {
                            // Teleport-in branch: the frame-6 hold counts down, and on arrival the
                            // spin starts facing the hero.
                            teleportDelay--;
                            bool teleported = TryTeleportToTarget();
                            if (teleported)
                            {
                                anims.PlayAnimation("spin");
                                self.IsFlipped = self.X > level.hero.X;
                            }
                        }

                        // Drag of 0.985 per tick: the 10-pixel launch slows to about 4 after 60
                        // ticks.
                        velocity *= 0.985f;
                        pos += velocity;
                        pos.Y = pos.Y.Max(room.Bottom);
                        self.SetPosition(pos);
                        break;
                    case Move.TeleportAround:
                        teleportDelay--;
                        timer--;

                        // Each hop waits for spin2 to finish at full opacity, then picks a random
                        // target and restarts teleport from frame 3 at a slow speed.
                        if (remaining > 0)
                        {
                            if (remaining > 0 && anims.AnimationPlaying == "spin2" && anims.AnimationFinished && baseAlpha >= 1f)
                            {
                                targetPoint = GetRandomTeleportTarget().AsPoint();
                                anims.PlayAnimation("teleport");
                                anims.CurrentFrame = 3;
                                anims.setCustomSpeed(0.05f);
                            }
                            // On arrival: sound, one hop used, spin from frame 8, and fully
                            // transparent. baseAlpha gains 0.05 per tick below, so full opacity
                            // returns after 20 ticks.
                            if (TryTeleportToTarget())
                            {
                                AudioManager.PlaySound("OwlboyFightTeleportAround", "knifeHit");
                                remaining--;
                                anims.PlayAnimation("spin");
                                anims.CurrentFrame = 8;
                                anims.setCustomSpeed(0.05f);
                                baseAlpha = 0f;
                                self.IsFlipped = self.X > level.hero.X;
                            }
                        }
                        else
                        {
                            // After the last hop, wait for the same finish and opacity, then pause
                            // half the move delay before picking the next attack.
                            if (anims.AnimationPlaying == "spin2" && anims.AnimationFinished && baseAlpha >= 1f)
                            {
                                moveDelayTimer = delayBetweenMoves / 2;
                                CurrentState = Move.PickNextMove;
                            }
                        }

                        baseAlpha += 0.05f;
                        break;
                    case Move.Cyclone:
                        timer--;
                        // After the 120-tick wind-up, a speed of 6 is chosen toward the other
                        // side: right of center runs left, otherwise right.
                        if (timer <= 0 && xSpeed.IsCloseTo(0f))
                        {
                            int xxx = self.X;
                            bool isRight = xxx > room.Center.X;
                            bool normalSide = !isRight;
                            if (isRight)
                            {
                                xSpeed = -(StandardXSpeed * 1.5f);
                                self.IsFlipped = true;
                            }
                            else
                            {
                                xSpeed = (StandardXSpeed * 1.5f);
                                self.IsFlipped = false;
                            }

                            self.IsFlipped = !normalSide;
                            velocity.X = 0f;
                            pos.X = self.X;
                        }

                        // velocity.X eases toward xSpeed with factor 0.008 and pos accumulates it,
                        // so the run speeds up gradually.
                        if (!xSpeed.IsCloseTo(0f))
                        {
                            velocity.X = velocity.X.EaseTowards(0.008f, xSpeed);
                            pos.X += velocity.X;
                            self.X = (int)pos.X;
                        }

                        // The cyclone is hidden once the boss comes within 30 pixels of the spin
                        // point it is moving toward. & binds tighter than |, so closingOnSpinPoint0
                        // on its own is enough to trigger this.
                        bool closingOnSpinPoint1 = self.X <= spinPoints[1].X + 30 && xSpeed < 0f;
                        bool closingOnSpinPoint0 = self.X >= spinPoints[0].X - 30 && xSpeed > 0f;
                        if (cycloneMove.active & closingOnSpinPoint1 | closingOnSpinPoint0)
                        {
                            cycloneMove.Hide();
                        }
                        else if (anims.CurrentAnimation == 10 && anims.CurrentFrame == 13)
                        {
                            // Otherwise frame 13 of animation index 10 loops back to 11, so the
                            // spin continues while crossing.
                            anims.CurrentFrame = 11;
                        }

                        // When animation index 11 finishes, the camera returns to center and the
                        // boss chains into TeleportAround.
                        if (anims.AnimationFinished && anims.CurrentAnimation == 11)
                        {
                            camManager.SetTargetA(centerCam);
                            cycloneMove.Hide();
                            CurrentState = Move.TeleportAround;
                        }

                        break;
                    case Move.TeleportToPosition:
                        teleportDelay--;
                        // Until the jump lands the animation is teleport. Afterwards it is spin or
                        // spin2, which selects the fade-in branch below.
                        bool isAttacking = anims.AnimationPlaying.Is("spin", "spin2");
                        if (!isAttacking)
                        {
                            if (!targetPoint.HasValue)
                            {
                                throw new Exception("Set a teleport target before changing the state to TeleportToPosition.");
                            }

                            // On arrival: pause half the move delay, fly with gravity off, spin
                            // from frame 8 at 0.08, flip when right of center, and start fully
                            // transparent.
                            bool teleported = TryTeleportToTarget();
                            if (teleported)
                            {
                                AudioManager.PlaySound("OwlboyFightTeleportToPosition", "knifeHit");
                                moveDelayTimer = delayBetweenMoves / 2;
                                Flying = true;
                                anims.PlayAnimation("spin");
                                anims.CurrentFrame = 8;
                                anims.setCustomSpeed(0.08f);
                                self.IsFlipped = self.X > room.Center.X;
                                baseAlpha = 0f;
                            }
                        }
                        else
                        {
                            // Fades in 0.03 per tick, about 34 ticks to full. The head attack
                            // hands off as soon as spin2 starts; other follow-ups wait for the
                            // animation to finish and for full opacity.
                            baseAlpha += 0.03f;
                            if (subsequentMove.HasValue && subsequentMove.Value == Move.PickUpHead)
                            {
                                if (anims.AnimationPlaying == "spin2")
                                {
                                    anims.PlayAnimation("spin");
                                    baseAlpha = 1f;
                                    CurrentState = Move.PickUpHead;
                                }
                            }
                            else
                            {
                                if (anims.AnimationFinished && baseAlpha >= 1f)
                                {
                                    anims.PlayAnimation("fly");
                                    if (subsequentMove.HasValue)
                                    {
                                        CurrentState = subsequentMove.Value;
                                    }
                                    else
                                    {
                                        // With no follow-up, the next attack is picked unless a
                                        // scripted event is running, in which case the boss waits
                                        // in InCutscene.
                                        CurrentState = level.gameEvents.isEmpty() ? Move.PickNextMove : Move.InCutscene;
                                    }
                                }
                            }
                        }

                        break;
                    case Move.PickUpHead:
                        if (anims.AnimationPlaying == "madTurn" && anims.ChangedFrameTo(11))
                        {
                            AudioManager.PlaySound("OwlboyFightPickUpHead", "solusOwlball");
                        }

                        // After 30 ticks of the angry turn the lift starts and the facing flips
                        // back.
                        if (pickUpHeadDelay > 0)
                        {
                            pickUpHeadDelay--;
                            if (pickUpHeadDelay <= 0)
                            {
                                anims.PlayAnimation("newlift");
                                self.IsFlipped = !self.IsFlipped;
                            }
                        }

                        // Any newlift animation shakes the camera on every fourth level tick.
                        if (anims.AnimationPlaying.StartsWith("newlift") && level.ticks % 4 == 0)
                        {
                            level.cam.SetWildShake(4, 0.2f);
                        }

                        // Frame 1 of newlift3 throws the head up with a flash and shake. When it
                        // ends, the boss teleports to the head's Y minus half its height minus 17,
                        // then carries it.
                        if (anims.AnimationPlaying == "newlift3")
                        {
                            if (anims.ChangedFrameTo(1))
                            {
                                AudioManager.PlaySound("OwlboyThrowUpHead", "sndDashAttack");
                                level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.1f);
                                level.cam.SetWildShake(7, 0.2f, 3);
                                owlHeadMove.ThrowUp();
                            }

                            if (anims.AnimationFinished)
                            {
                                RestoreAnimation();
                                TextureSprite headSprite = owlHeadMove.self;
                                int yOffset = (headSprite.Y - headSprite.Height / 2) - 17;
                                targetPoint = new Point(headSprite.X, yOffset);
                                moveDelayTimer = delayBetweenMoves / 2;
                                subsequentMove = Move.CarryHead;
                                CurrentState = Move.TeleportToPosition;
                            }
                        }
                        break;
                    case Move.CarryHead:
                        // ratio gains 0.025 per tick through an ease-out-sine tween from start to
                        // the room center, and timer is held at 10 meanwhile.
                        ratio += 0.025f;
                        if (ratio < 1f)
                        {
                            self.IsFlipped = target.X < start.X;
                            ratio = ratio.Max(1f);
                            Vector2 carryPos = Tween.ByFunction(start, target, ratio, Tween.EaseOutSine);
                            self.SetPosition(carryPos);
                            timer = 10;
                        }
                        else
                        {
                            // After arrival, lasers and dust start when timer reaches exactly 0,
                            // ten ticks later. Once the head reports its attack over, it is thrown
                            // at 12, the boss rejoins the enemy list and waits a full move delay.
                            timer--;
                            if (timer == 0)
                            {
                                owlHeadMove.FireLasers = true;
                                owlHeadMove.FadeInDust = true;
                            }

                            if (owlHeadMove.IsAttackOver)
                            {
                                owlHeadMove.FadeInDust = false;
                                camManager.SetTargetA(centerCam);
                                self.IsFlipped = self.X > roomCenter.X;
                                owlHeadMove.ThrowAway(12f, Rad.PiOverTwo);
                                level.AddToEnemyList(self);
                                moveDelayTimer = delayBetweenMoves;
                                CurrentState = Move.PickNextMove;
                            }
                        }

                        break;
                    case Move.TeleportTorrent:
                        // Wrap targets sit 10 pixels inside each wall.
                        int x = room.Left + 10;
                        int xx = room.Right - 10;
                        // Speed changes 0.2 per tick toward targetXSpeed, so reaching 8 takes 40
                        // ticks. Contact damage of 30 is on while moving faster than 2 pixels per
                        // tick.
                        xSpeed = xSpeed.StepTowards(StandardXSpeed / 20f, targetXSpeed);
                        pos.X += xSpeed;
                        if (xSpeed.Abs() > StandardXSpeed / 2f) { EnemyDamage = 30; }

                        // The final-phase streak shows only while part of the sprite is still
                        // inside the camera edge the boss is heading toward. The facing check uses
                        // the previous tick's direction.
                        bool flipped = self.IsFlipped;
                        bool onLastHitPoint = health <= 1;
                        if (flipped)
                        {
                            int left = level.cam.Left();
                            torrentAfterImage.Spawning = (onLastHitPoint && self.RealDestRect.Right > left);
                        }
                        else
                        {
                            int right = level.cam.Right();
                            torrentAfterImage.Spawning = (onLastHitPoint && self.RealDestRect.Left < right);
                        }

                        self.IsFlipped = xSpeed < 0f;

                        // With no wrap target, the height of the next pass is computed. Once the
                        // boss crosses the trigger line, the opposite wall at that height becomes
                        // the target.
                        if (!targetPoint.HasValue)
                        {
                            int amt = -65;
                            Rectangle center = room.WithInflate(0, amt);
                            int ymin = center.Top + 50;
                            int ymax = center.Bottom + 50;

                            int y = ymin;
                            // ttc maps remaining to a slot index. remaining starts at 4 and drops
                            // once per pass, so slots 4, 3, 2 and 1 are used in turn.
                            int pcounter = torrentAttackLocations.Length;
                            int ttc = remaining >= pcounter ? remaining - pcounter : remaining;
                            int currentAttack = torrentAttackLocations[ttc];

                            // Height band: hero Y ± 60, shifted to stay inside ymin and ymax while
                            // keeping 120 pixels. Example: hero Y 300 gives 240 to 360, so slot 5
                            // (ratio 1.0) puts the pass at 360 and slot 0 at 240.
                            float heightRatio = currentAttack / 5f;
                            int heroy = level.hero.Y;
                            int min = heroy - 60;
                            int max = heroy + 60;
                            if (min < ymin)
                            {
                                min = ymin;
                                max = min + 120;
                            }

                            if (max > ymax)
                            {
                                max = ymax;
                                min = max - 120;
                            }

                            y = (int)(min + (max - min) * heightRatio);

                            // Moving right, the trigger line is 220 pixels before the right wrap
                            // x. The final phase moves it 500 further, beyond the room's right
                            // edge, so the boss leaves the room before wrapping.
                            if (xSpeed > 0)
                            {
                                int move = xx - 220;

                                if (health <= FinalPhaseHitpoint)
                                {
                                    move += 500;
                                }

                                if (self.X > move)
                                {
                                    targetPoint = new Point(x, y);
                                }
                            }
                            else
                            {
                                int move = x + 220;

                                if (health <= FinalPhaseHitpoint)
                                {
                                    move -= 500;
                                }

                                if (self.X < move)
                                {
                                    targetPoint = new Point(xx, y);
                                }
                            }

                            // A target was chosen, so one pass is used up. On the last pass the
                            // target becomes a random spin point instead, which ends the attack.
                            if (targetPoint.HasValue)
                            {
                                remaining--;
                                if (remaining <= 0)
                                {
                                    targetPoint = spinPoints.GetRandomItem();
                                }

                                // Final phase: warn with a sound and an indicator 50 pixels back
                                // from the target, and shorten the wait as passes run out.
                                // Example: remaining 3 gives ratio1 0.4 and a timer between 60 and
                                // 50; remaining 0 gives ratio1 1 and a timer of 50.
                                if (health <= 1)
                                {
                                    if (remaining > 0)
                                    {
                                        AudioManager.PlaySound("OwlboyFightTorrentStart", "solusStreakAttackWarning");
                                        bool goingRight = xSpeed > 0f;
                                        int offs = goingRight ? -50 : 50;
                                        Vector2 p = targetPoint.Value.AsVector2().WithOffset(offs, -60f);
                                        torrentIndicator.Place(p, goingRight);
                                    }

                                    int min1 = 60;
                                    int max1 = 50;
                                    float ratio1 = 1f - (remaining / 5f);
                                    timer = (int)Tween.ByFunction(min1, max1, ratio1, Tween.EaseOutSine);
                                }
                                else
                                {
                                    // Earlier phases wait a flat 20 ticks before wrapping.
                                    timer = 20;
                                }
                            }
                        }

                        if (targetPoint.HasValue)
                        {
                            // When the wait ends, either hand off to TeleportToPosition with
                            // PickNextMove as follow-up, or move pos to the wrap target and clear
                            // it so the next pass gets planned.
                            timer--;
                            if (timer <= 0)
                            {
                                if (remaining <= 0)
                                {
                                    torrentAfterImage.Spawning = false;
                                    subsequentMove = Move.PickNextMove;
                                    CurrentState = Move.TeleportToPosition;
                                }
                                else
                                {
                                    if (health <= 1)
                                    {
                                        AudioManager.PlaySound("OwlboyFightTeleportTorrent", "solusStreakAttack");
                                    }
                                    else
                                    {
                                        AudioManager.PlaySound("OwlboyFightEarlyTeleportTorrent", "solusEarlyStreakPast");
                                    }

                                    pos = targetPoint.Value.AsVector2();
                                    targetPoint = Option<Point>.None;
                                }
                            }
                        }

                        self.SetPosition(pos);
                        break;
                    case Move.AttackingWithClones:
                        UpdateAttackingWithClones();
                        break;
                    case Move.RecoverRelics:
                        // Drifts up 0.1 pixels per tick until y 310.
                        if (pos.Y > 310f)
                        {
                            pos.Y -= 0.1f;
                        }

                        timer--;
                        // Scripted sequence stepped by timer. remaining 3 spawns relics (next step
                        // 50 ticks later) and 2 splits them (120). 1 starts their spin (120), or
                        // absorbs them at health 1, and 0 hands control back.
                        if (timer <= 0)
                        {
                            switch (remaining)
                            {
                                case 3:
                                    relicManager.SpawnRelics();
                                    timer = 50;
                                    remaining--;
                                    break;
                                case 2:
                                    // At health 2 a wreath flares around the boss during the
                                    // split.
                                    if (health == 2)
                                    {
                                        Wreath wreath = new Wreath(level, self, self);
                                        self.AddAnimator(wreath);
                                        wreath.FlareUpWreath(0.025f, true, false, true);
                                    }

                                    relicManager.SplitRelics();
                                    timer = 120;
                                    remaining--;
                                    break;
                                case 1:
                                    // First recovery only: the background totem rises with 30
                                    // ticks of lightning.
                                    if (health == 3)
                                    {
                                        backgroundTotem.MoveUp();
                                        backgroundTotem.TriggerLightningFor(30, true);
                                    }

                                    if (health == 1)
                                    {
                                        subsequentMove = Option<Move>.None;
                                        CurrentState = Move.AbsorbRelics;
                                    }
                                    else
                                    {
                                        relicManager.StartSpin();
                                        timer = 120;
                                        remaining--;
                                    }
                                    break;
                                case 0:
                                    level.heroMove.InputDisabled.AddRequest(
                                        "cutscene");
                                    // Release: camera A back to center, cutscene bars and input
                                    // lock cancelled, camera B on the hero, phase music for health
                                    // 3 or 1, then TeleportAround.
                                    camManager.SetTargetA(centerCam);
                                    RecoverFromKnockback();
                                    switch (health)
                                    {
                                        case 3:
                                            AudioManager.PlayMusicGround("BattlePhase1", 0.0f, 0.0f, 0.5f, 0.5f, false, true);
                                            break;
                                        case 1:
                                            AudioManager.PlayMusicGround("FinalPhase", 0.0f, 0.0f, 0.5f, 0.5f, false, true);
                                            break;
                                    }

                                    CurrentState = Move.TeleportAround;
                                    break;
                            }
                        }

                        self.SetPosition(pos);
                        break;
                    case Move.TakenDamage:
                        // The hit tint steps back toward white.
                        self.Tint = self.Tint.StepTowards(6, Color.White);
                        timer--;
                        if (timer <= 0)
                        {
                            if (anims.AnimationPlaying == "trip")
                            {
                                timer = 60;
                                anims.PlayAnimation("fly");
                                flashDelay = 7;
                            }
                            else
                            {
                                if (health >= 1)
                                {
                                    targetPoint = recoveryPoint;
                                    subsequentMove = Move.RecoverRelics;
                                    CurrentState = Move.TeleportToPosition;
                                }
                                else
                                {
                                    CurrentState = Move.PickNextMove;
                                }
                            }

                            break;
                        }

                        // Tumble: 0.16 per tick of gravity with 2% drag. While flying, velocity is
                        // cut to 60% each tick, so the boss stops within a few ticks.
                        if (anims.AnimationPlaying == "trip")
                        {
                            velocity.Y += 0.16f;
                            velocity *= 0.98f;
                        }
                        else
                        {
                            velocity *= 0.6f;
                        }

                        pos += velocity;
                        self.SetPosition(pos);
                        break;
                    case Move.AbsorbRelics:
                        // 240-tick timeline. Blend alpha gains 0.04 per tick while more than 60
                        // ticks remain. At 120 the wreath shrinks, the screen flashes, the
                        // foreground layers hide and sickBro is shown; hit lines spawn from 120
                        // down to 61.
                        self.Shader = blendShader;
                        self.UseEffect = true;
                        timer--;
                        if (timer == 120)
                        {
                            Option<Wreath> wreathOption =
                                    self.TryGetAnimator<Wreath>();
                            if (wreathOption.HasValue)
                            {
                                wreathOption.Value.TargetSize = 0f;
                            }

                            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.1f);
                            SickBackgroundBro sickBro =
                                level.Interactors.Is<SickBackgroundBro>();

                            level.portedLuaFunctions.HideForegroundLayers();
                            sickBro.Show = true;
                        }

                        if (timer <= 120 && timer > 60)
                        {
                            level.effects.CreateHitLines(
                                self.CenterX, self.CenterY, 2);
                        }

                        if (timer > 60)
                        {
                            blendShader.Alpha += 0.04f;
                        }

                        // End: empowered, flash, teleport to a random spin point and fire orbs.
                        // subsequentMove is written after the state change, so the setter's
                        // already-on-target shortcut sees the follow-up left from before.
                        if (timer <= 0)
                        {
                            powerStep = 0.0f;
                            empowered = true;
                            flashDelay = 7;
                            targetPoint = spinPoints.GetRandomItem();
                            camManager.SetTargetA(centerCam);
                            RecoverFromKnockback();
                            CurrentState = Move.TeleportToPosition;
                            subsequentMove = Move.Fireballs;
                        }

                        break;

                    case Move.Fireballs:
                        // The blend fades 0.04 per tick; once it reaches zero, the flash shader
                        // takes its place on the sprite.
                        blendShader.Alpha -= 0.04f;

                        if (blendShader.Alpha <= 0f)
                        {
                            self.Shader = flashEffect;
                        }
                        else
                        {
                            self.Shader = blendShader;
                        }

                        timer--;
                        if (timer <= 0)
                        {
                            // remaining 10 is the charge step: show the indicator 60 pixels toward
                            // the center side and 60 above, play useRelic and wait 100 ticks.
                            if (remaining == 10)
                            {
                                int offset = self.X > roomCenter.X ? -60 : 60;
                                int x1 = self.X + offset;
                                int y1 = self.Y - 60;
                                AudioManager.PlaySound("OwlboyFightChargeOrbShot", "solusOrbShotCharge");
                                indicator.ShowAt(x1, y1);
                                anims.PlayAnimation("useRelic");
                                timer = 100;
                                remaining--;
                            }
                            else if (remaining > 0)
                            {
                                // One volley places three orbs 60 pixels out along -9, -3 and +3
                                // degrees around the hero direction (ratio 0, 1/3 and 2/3 on a
                                // linear -9 to +9 range). Each orb is linked to the previous one
                                // through other.
                                bool isFlipped = roomCenter.X < self.X;
                                self.IsFlipped = isFlipped;
                                Rad baseAngle = Rad.Direction(self.CenterPos, level.hero.CenterPos);
                                Rad branchMin = baseAngle + Rad.FromDeg(-9);
                                Rad branchMax = baseAngle + Rad.FromDeg(9);
                                AudioManager.PlaySound("OwlboyFightFireballShot", "solusOrbShot");
                                HomingEnergyOrb lastFireball = null;
                                for (int i = 0; i < 3; i++)
                                {
                                    Rad targ = Tween.ByFunction(
                                        branchMin, branchMax, ratio,
                                        Tween.LinearTween);
                                    Vector2 loc = self.CenterPos +
                                        Geometry.ToVector(60f, targ);
                                    Option<HomingEnergyOrb> fire = fireballs.PlaceParticle(loc, self.Layer);
                                    if (fire.HasValue)
                                    {
                                        HomingEnergyOrb fireball = fire.Value;
                                        fireball.Launch(StandardXSpeed, targ);
                                        fireball.other = lastFireball;
                                        lastFireball = fireball;
                                        ratio += 1f / 3f;
                                        level.cam.SetWildShake(8, 0.2f, 3);
                                        timer = 1;
                                    }

                                    // remaining drops by one per loop whether or not the pool had
                                    // an orb. It goes 9, 6, 3, 0: three volleys 70 ticks apart,
                                    // then 60 ticks before PickNextMove.
                                    remaining--;
                                }

                                if (remaining <= 0)
                                {
                                    timer = 60;
                                }
                                else
                                {
                                    ratio = 0f;
                                    if (remaining != 0)
                                    {
                                        timer = 70;
                                    }
                                }
                            }
                            else
                            {
                                CurrentState = Move.PickNextMove;
                            }
                        }
                        break;
                    case Move.Fuming:
                        // takeDamage plays on each small hit, and fuming resumes once it finishes.
                        if (self.Animator.AnimationPlaying == "takeDamage" &&
                            self.Animator.AnimationFinished)
                        {
                            self.Animator.PlayAnimation("fuming");
                        }

                        // P sets remaining to 0, which closes the window on this tick.
                        Input input = Input.State;
                        if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.P))
                        {
                            remaining = 0;
                        }

                        // Knockback velocity damps to 80% per tick.
                        velocity *= 0.8f;
                        pos += velocity;
                        self.SetPosition(pos);
                        timer--;

                        // Each expiry takes one from remaining and re-arms 20 ticks. Left alone,
                        // the window closes after 5 + 59 × 20 = 1185 ticks.
                        if (timer <= 0)
                        {
                            remaining--;
                            timer = 20;
                            SetShakeAmount(3f, 3f, true);
                        }

                        // Window over without a finishing hit. The pool refills (200, or 40 at
                        // health 0), and the boss recovers relics again or, in the final phase,
                        // returns to attacking.
                        if (remaining <= 0)
                        {
                            remaining = 10;
                            if (health != 0)
                            {
                                thisStageHealth = HitpointsBeforeFuming;
                            }
                            else
                            {
                                thisStageHealth = 40;
                            }

                            CurrentState =
                                health > FinalPhaseHitpoint ?
                                Move.RecoverRelics :
                                Move.PickNextMove;
                        }

                        break;
                    case Move.Beaten:
                        TextureSpriteAnimator animator = self.Animator;
                        timer--;
                        // Keeps the overlay drawn just behind the boss.
                        darkOverlay.zOrder = self.zOrder - 1;
                        if (animator.AnimationPlaying == "beginFall")
                        {
                            // beginFall drifts sideways by ±1 × fallSpeedFactor; fallToGround
                            // steps that drift toward 0 by 0.4 × fallSpeedFactor per tick.
                            velocity.X = self.IsFlipped ? -1f * fallSpeedFactor : 1f * fallSpeedFactor;
                        }
                        else if (animator.AnimationPlaying == "fallToGround")
                        {
                            velocity.X = velocity.X.StepTowards(0.4f * fallSpeedFactor, 0f);
                        }

                        // After the 200-tick hold and a finished animation, the overlay starts
                        // fading and the pose advances: defeated becomes beginFall with an upward
                        // start of 1, and beginFall becomes fallToGround.
                        if (timer <= 0 && animator.AnimationFinished)
                        {
                            targetDarkOverlayAlpha = 0f;
                            switch (animator.AnimationPlaying)
                            {
                                case "defeated":
                                    animator.PlayAnimation("beginFall");
                                    velocity.X = 0f;
                                    velocity.Y = -1;
                                    break;

                                case "beginFall":
                                    animator.PlayAnimation("fallToGround");
                                    break;
                            }
                        }

                        bool falling = animator.AnimationPlaying.Is("fallToGround", "fallToGround2");
                        if (falling || animator.AnimationPlaying == "beginFall")
                        {
                            // Falling adds 0.06 × fallSpeedFactor of gravity per tick.
                            velocity.Y += 0.06f * fallSpeedFactor;
                            pos += velocity;
                        }

                        // Animation speed is divided by fallSpeedFactor. While falling it is 0.1 /
                        // velocity.Y clamped to 0.05 to 2, so it slows as the fall speeds up;
                        // velocity.Y 0.5 gives 0.2 before the division.
                        int currentanim = self.Animator.CurrentAnimation;
                        float currentSpeed = self.Animator.GetAnimationSpeed(currentanim);
                        self.Animator.setCustomSpeed(currentSpeed / fallSpeedFactor);

                        if (falling)
                        {
                            float spd = 0.1f / velocity.Y;
                            spd = spd.Clamp(0.05f, 2f);
                            animator.setCustomSpeed(spd / fallSpeedFactor);
                        }

                        self.SetPosition(pos);

                        // Raises the boss a pixel at a time while gravity reports the floor. Any
                        // such contact counts as landing: sound, flash, hitGround and the end
                        // event.
                        bool hitGround = false;
                        while (gravity.CheckBottom(null))
                        {
                            hitGround = true;
                            pos.Y--;
                            self.Y = (int)pos.Y;
                        }

                        if (hitGround)
                        {
                            self.IsFlipped = false;
                            AudioManager.PlaySound("OwlboyBeatenLanded", "crush");
                            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.1f);
                            animator.PlayAnimation("hitGround");
                            animator.active = true;
                            StartEvent(EndEvent);
                        }
                        break;

                    case Move.ThrownByMolstrom:
                        pos += velocity;
                        // velocity.Y of exactly 0 marks the horizontal slide of a throw, which
                        // lasts until IsColliding reports a wall or camera edge.
                        if (velocity.Y == 0f)
                        {
                            // Did he hit the wall?
                            if (IsColliding(pos))
                            {
                                // Bounce: start falling, reverse at a fifth of the speed, shake,
                                // then push right a pixel at a time until neither the side test
                                // nor the floor test hits.
                                velocity.Y += 0.16f;
                                velocity.X *= -0.2f;
                                level.cam.SetWildShake(4, 0.2f, 3);
                                AudioManager.PlaySound("OwlboyFightThrownIntoWall", "hitWall2");
                                self.Animator.PlayAnimation("beginFall");
                                self.Animator.CurrentFrame = 2;
                                while (IsColliding(pos) ||
                                    gravity.CheckBottom(null))
                                {
                                    pos.X++;
                                    self.X = (int)pos.X;
                                }
                            }
                        }
                        else
                        {
                            // Falling: 0.16 per tick of gravity, nudged off exactly 0 so the slide
                            // branch is not entered again.
                            velocity.Y += 0.16f;
                            if (velocity.Y == 0f) { velocity.Y += 0.01f; }

                            // On landing, hitGround plays unless a knocked-over, stir, reach,
                            // collapse or hitGround animation is already showing. The boss then
                            // waits in InCutscene.
                            if (gravity.CheckBottom(null))
                            {
                                if (anims.AnimationPlaying != "knockedOver" &&
                                    anims.AnimationPlaying != "knockedOverP2" &&
                                    anims.AnimationPlaying != "stir" &&
                                    anims.AnimationPlaying != "stirStrain" &&
                                    anims.AnimationPlaying != "stirTalk" &&
                                    anims.AnimationPlaying != "reach" &&
                                    anims.AnimationPlaying != "stirReach" &&
                                    anims.AnimationPlaying != "collapse" &&
                                    anims.AnimationPlaying != "hitGround")
                                {
                                    anims.PlayAnimation("hitGround");
                                }

                                pos.Y = self.Y;
                                velocity = Vector2.Zero;
                                self.setOriginBottom();
                                self.offsetY = 0;
                                AudioManager.PlaySound("OwlboyFightThrownByMolstrom", "crush");
                                CurrentState = Move.InCutscene;
                            }
                        }

                        self.SetPosition(pos);
                        break;
                    case Move.BullyMolstrom:
                        // ratio gains 0.04 per tick and restarts after passing 4, so a hop cycle
                        // takes about 100 ticks. The target follows Molstrom's current position.
                        ratio += 0.04f;
                        target = level.storedSprites["Molstrom"].Pos;
                        pos = Tween.ByFunction(start, target, ratio.Max(1f), Tween.Hop);
                        if (ratio > 4)
                        {
                            ratio = 0f;
                        }

                        self.SetPosition(pos);
                        break;
                    case Move.PickNextMove:
                        // Reads the current order at attackIndex and casts it to AttackSeed. Every
                        // branch except Clones goes through TeleportToPosition with the attack as
                        // follow-up.
                        int[] attackOrder = attackOrders[currentAttackOrder];
                        AttackSeed next = (AttackSeed)attackOrder[attackIndex];

                        switch (next)
                        {
                            case AttackSeed.Spin:
                                // Spin: appear 40 pixels to a random side of the hero and 40 below
                                // its position.
                                targetPoint = GetPositionNextToHero();
                                subsequentMove = Move.SpinAttack;
                                CurrentState = Move.TeleportToPosition;
                                break;
                            case AttackSeed.Torrent:
                                Point randomPoint = spinPoints.GetRandomItem();

                                if (health <= 1)
                                {
                                    // Start off probably-offscreen to
                                    // give the player the surprise ladystrike.
                                    if (randomPoint.X > roomCenter.X)
                                    {
                                        // 230 pixels farther out on whichever side of the center
                                        // the chosen point lies.
                                        randomPoint.X += 230;
                                    }
                                    else
                                    {
                                        randomPoint.X -= 230;
                                    }
                                }

                                targetPoint = randomPoint;
                                subsequentMove = Move.TeleportTorrent;
                                CurrentState = Move.TeleportToPosition;
                                break;
                            case AttackSeed.Head:
                                // Head: the spin point moved down to the floor beneath it, then 30
                                // pixels lower.
                                targetPoint = spinPoints.GetRandomItem();
                                var floorPoint = MovedToFloor(targetPoint.Value);
                                targetPoint = new Point(floorPoint.X, floorPoint.Y + 30);
                                subsequentMove = Move.PickUpHead;
                                CurrentState = Move.TeleportToPosition;
                                break;
                            case AttackSeed.Cyclone:
                                targetPoint = spinPoints.GetRandomItem();
                                subsequentMove = Move.Cyclone;
                                CurrentState = Move.TeleportToPosition;
                                break;
                            case AttackSeed.Clones:
                                CurrentState = Move.AttackingWithClones;
                                break;
                            case AttackSeed.Fireball:
                                targetPoint = spinPoints.GetRandomItem();
                                subsequentMove = Move.Fireballs;
                                CurrentState = Move.TeleportToPosition;
                                break;
                        }

                        // After the last entry, the same order is reshuffled and read again from
                        // the start.
                        attackIndex++;
                        if (attackIndex >= attackOrder.Length)
                        {
                            attackOrders[currentAttackOrder].Shuffle();
                            attackIndex = 0;
                        }

                        break;
                }
            }

            // Relic damage
            if (CurrentState != Move.ThrownByMolstrom && CurrentState != Move.InCutscene && CurrentState != Move.BullyMolstrom && CurrentState != Move.Hexing)
            {
                // Forced fuming: all relics gone while shown, or an empty pool in the final phase,
                // sends the boss to recoveryPoint. States already recovering or fuming, or already
                // heading to recovery, absorption or fuming, are left alone.
                bool dmgSpent = relicManager.RelicsShown && !relicManager.HasAnyRelics();
                bool killingBlow = health <= FinalPhaseHitpoint && thisStageHealth <= 0;
                if ((dmgSpent || killingBlow) && !subsequentMove.Is<Option<Move>>(Move.RecoverRelics, Move.AbsorbRelics, Move.Fuming) && !CurrentState.Is(Move.RecoverRelics, Move.Fuming))
                {
                    // Ongoing attacks are cancelled first: the head is reset, the whirl hidden and
                    // the camera returned to center.
                    if (owlHeadMove.active) { owlHeadMove.DestroyAndReset(); }
                    if (cycloneMove.active) { cycloneMove.Hide(); }
                    camManager.SetTargetA(centerCam);
                    targetPoint = recoveryPoint;
                    CurrentState = Move.TeleportToPosition;
                    subsequentMove = Move.Fuming;
                }

                // Outside the cutscene-type states this second decrement makes moveDelayTimer run
                // down by two per tick.
                if (moveDelayTimer > 0) { moveDelayTimer--; }

                // Empowered pulse: blend alpha = 0.2 × cos(powerStep) + 0.2, between 0 and 0.4
                // with a period of about 157 ticks. Otherwise any leftover blend fades by 0.02 per
                // tick.
                if (empowered)
                {
                    powerStep += 0.04f;
                    self.Shader = blendShader;
                    self.UseEffect = true;
                    blendShader.Alpha = Geometry.Cos(powerStep) * 0.2f + 0.2f;
                }
                else if (blendShader.Alpha > 0f)
                {
                    blendShader.Alpha = blendShader.Alpha.StepTowards(0.02f, 0f);
                    self.Shader = blendShader;
                    self.UseEffect = true;
                }
            }

            // Flash effect
            bool flash = UpdateFlashEffect();
            // With no flash active, empowered states other than TeleportTorrent cycle a hue shader
            // that replaces the blend set above. The hue gains 0.02 per tick and wraps from above
            // 1 to -1, about 100 ticks per sweep. In every other case effects are switched off.
            if (!flash)
            {
                if (empowered && CurrentState != Move.TeleportTorrent)
                {
                    self.Shader = hueShader;
                    self.UseEffect = true;
                    hueShader.Hue += 0.02f;
                    hueShader.Saturation = -0.1f;

                    if (hueShader.Hue > 1f)
                    {
                        hueShader.Hue = -1f;
                    }
                }
                else
                {
                    self.UseEffect = false;
                }
            }

            // The overlay follows the camera corner and fades 0.0025 per tick, so going from 0.5
            // to 0 takes 200 ticks.
            darkOverlay.X = level.cam.Left();
            darkOverlay.Y = level.cam.Top();
            darkOverlay.Alpha = darkOverlay.Alpha.StepTowards(0.0025f, targetDarkOverlayAlpha);

            // Final alpha multiplies the state's fade by the bullet-dodge fade; 0.5 × 0.1 gives
            // 0.05.
            self.Alpha = baseAlpha * bulletDodgeAlpha;
            UpdateAnimations();
            UpdateShake(parent);
        }

        /// <summary>
        /// Frame hooks for scripted animations. Frame 7 of reach adds a flaring wreath that
        /// FadeWreath shrinks 120 ticks later. frustrated1 and frustrated2 drop the sprite 2
        /// pixels, and every frustrated variant plays a randomly pitched thud on frame 7.
        /// </summary>
        private void UpdateAnimations()
        {
            if (anims.AnimationPlaying == "reach")
            {
                if (anims.ChangedFrameTo(7))
                {
                    Wreath wreath = new Wreath(level, self, self);
                    self.AddAnimator(wreath);
                    wreath.FlareUpWreath(0.025f, true, true);

                    Delay(120, FadeWreath);
                }
            }

            if (anims.AnimationPlaying == "frustrated" || anims.AnimationPlaying == "frustrated1" || anims.AnimationPlaying == "frustrated2")
            {
                if (anims.AnimationPlaying == "frustrated1" || anims.AnimationPlaying == "frustrated2") { self.offsetY = 2; }

                if (anims.ChangedFrameTo(7))
                {
                    AudioManager.PlaySoundPitched("OwlboyFrustratedHitFloor", "chaintimer01", Utility.Randomize(0.3f));
                }
            }
        }

        /// <summary>
        /// Shrinks the wreath. MustGetAnimator expects one to be attached, which the reach hook
        /// does before scheduling this.
        /// </summary>
        private void FadeWreath()
        {
            Wreath wreath = self.MustGetAnimator<Wreath>();
            wreath.TargetSize = 0f;
        }

        /// <summary>
        /// Each wave fades the boss out at 0.02 per tick (50 ticks), waits until the previous
        /// wave's clones are gone, parks it at 0,0 and lays a wall of clones. After the last wave
        /// the boss reappears at a random spin point, fading in 0.04 per tick.
        /// </summary>
        private void UpdateAttackingWithClones()
        {
            if (remaining > 0)
            {
                baseAlpha = baseAlpha.StepTowards(0.02f, 0f);
                if (baseAlpha <= 0f && clones.ActiveParticles.Count == 0)
                {
                    self.SetPosition(0, 0);
                    Vector2 wallStart, wallEnd;
                    CloneDirection direction = GetStartAndEndPoints(out wallStart, out wallEnd);

                    // One clone per 40 pixels plus one: a 300-pixel wall gives length 340 and nine
                    // clones at offsets 0, 40 … 320.
                    Vector2 dist = wallStart - wallEnd;
                    float length = dist.Length() + 40f;

                    Vector2 cloneStep = wallEnd - wallStart;
                    cloneStep.Normalize();
                    cloneStep *= 40f;
                    // The first wave waits 120 ticks and the second 60. Clone j starts soundDelay
                    // + j ticks after placement, so the wall launches in a ripple.
                    int soundDelay = remaining == 2 ? 120 : 60;
                    bool onLastHitPoint = health <= 1;
                    string delayedSound = onLastHitPoint ?
                        "solusVoidCloneAttack" :
                        "solusCloneAttack";

                    // The sound suffix follows the wave: 02 for the first and 03 for the second.
                    switch (remaining)
                    {
                        case 2:
                            delayedSound += "02";
                            break;
                        case 1:
                            delayedSound += "03";
                            break;
                        default:
                            delayedSound += "01";
                            break;
                    }

                    PlaySoundAfterDelay(soundDelay, delayedSound);
                    Vector2 place = wallStart;
                    for (int j = 0; length > 0f; length -= 40f, place += cloneStep, j++)
                    {
                        Option<ShadowClone> sc = clones.PlaceParticle(place, self.Layer);
                        if (sc.HasValue)
                        {
                            ShadowClone clone = sc.Value;
                            clone.SetDelay(soundDelay + j);
                            clone.SetDirection(direction);
                            // Tints cycle red, green, blue along the wall.
                            switch (j % 3)
                            {
                                case 0:
                                    clone.self.Tint = Color.FromNonPremultiplied(255, 100, 100, 255);
                                    break;
                                case 1:
                                    clone.self.Tint = Color.FromNonPremultiplied(100, 255, 100, 255);
                                    break;
                                case 2:
                                    clone.self.Tint = Color.FromNonPremultiplied(100, 100, 255, 255);
                                    break;
                            }
                        }
                    }

                    remaining--;
                    // Where the boss reappears once the last wave has cleared.
                    targetPoint = spinPoints.GetRandomItem();
                }
            }
            else
            {
                if (clones.ActiveParticles.Count == 0)
                {
                    // Relies on the targetPoint set after each wave.
                    self.SetPosition(targetPoint.Value);
                    baseAlpha = baseAlpha.StepTowards(0.04f, 1f);
                    if (baseAlpha >= 1f)
                    {
                        targetPoint = Option<Point>.None;
                        CurrentState = Move.PickNextMove;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the wall opposite the hero and returns its two ends. Horizontal checks come
        /// first, then vertical, with margins of 80 and 60 pixels around the room center; a hero
        /// near the center gets a random direction. Example: a hero 100 pixels left of center gives
        /// RightToLeft, a column on the right wall from top to bottom.
        /// </summary>
        private CloneDirection GetStartAndEndPoints(out Vector2 start, out Vector2 end)
        {
            bool spawnLeft = level.hero.X < room.Center.X - 80;
            bool spawnRight = level.hero.X > room.Center.X + 80;
            bool spawnBottom = level.hero.Y < room.Center.Y - 60;
            bool spawnTop = level.hero.Y > room.Center.Y + 60;

            CloneDirection dir;
            if (spawnLeft) { dir = CloneDirection.RightToLeft; }
            else if (spawnRight) { dir = CloneDirection.LeftToRight; }
            else if (spawnBottom) { dir = CloneDirection.BottomToTop; }
            else if (spawnTop) { dir = CloneDirection.TopToBottom; }
            else
            {
                dir = (CloneDirection)Utility.Randomize(3);
            }

            // Ends are inset by half the boss sprite at the top, left and right; the bottom uses
            // the room edge as it is.
            int top = room.Top + self.Height / 2;
            int bottom = room.Bottom;
            int right = room.Right - self.Width / 2;
            int left = room.Left + self.Width / 2;

            switch (dir)
            {
                case CloneDirection.LeftToRight:
                    start = new Vector2(left, top);
                    end = new Vector2(left, bottom);
                    break;
                case CloneDirection.RightToLeft:
                    start = new Vector2(right, top);
                    end = new Vector2(right, bottom);
                    break;
                case CloneDirection.TopToBottom:
                    start = new Vector2(left, top);
                    end = new Vector2(right, top);
                    break;
                case CloneDirection.BottomToTop:
                    start = new Vector2(left, bottom);
                    end = new Vector2(right, bottom);
                    break;
                default:
                    throw new ArgumentException(
                        "Unhandled direction type. This is a bug in the game. Please report it!");
            }

            return dir;
        }

        /// <summary>
        /// Plays the sound once the delay has passed.
        /// </summary>
        private void PlaySoundAfterDelay(int delay, string sound)
        {
            Delay(delay, () =>
            {
                AudioManager.PlaySound("PlaySoundAfterDelay", sound);
            });
        }

        /// <summary>
        /// Picks a random side: 40 pixels beside the hero and 40 below its position, then applies
        /// Max with room.Bottom.
        /// </summary>
        private Point GetPositionNextToHero()
        {
            bool chooseFirst = Utility.Randomize(1f) < 0.5f;
            int offx = 40;
            int xx = chooseFirst ? offx : -offx;
            Point p1 = new Point(level.hero.Position.X + xx, level.hero.Position.Y + 40);

            p1.Y = p1.Y.Max(room.Bottom);

            return p1;
        }

        /// <summary>
        /// Finds the first obstacle pixel below pt. Coarse 16-pixel steps run until inside an
        /// obstacle tile, then back one step, then 1-pixel steps. Example: from y 270 with solid
        /// ground from 400, the coarse pass stops at 406, backs to 390 and the fine pass ends at
        /// 400. The column must contain an obstacle below pt for the loops to end.
        /// </summary>
        private Point MovedToFloor(Point pt)
        {
            while (!level.col.IsObstacleTile(pt.X, pt.Y))
            {
                pt.Y += 16;
            }

            pt.Y -= 16;
            while (!level.col.IsObstacleTile(pt.X, pt.Y))
            {
                pt.Y++;
            }

            return pt;
        }

        /// <summary>
        /// Heals half the missing health, capped at 40. With max 100 and 30 left it heals 35; with
        /// 10 left, 40. The gain is shown and the hero flashes green for 60 ticks.
        /// </summary>
        private void HealHero()
        {
            int amt = level.CurrentPlayerInfo.MaxHealth - level.CurrentPlayerInfo.heroHealth;
            int heal = Utility.Min(amt / 2, 40);

            level.CurrentPlayerInfo.currentHealth += heal;
            level.guiRender.setHealth(heal);

            level.heroMove.flashingDelay = 60;
            level.heroMove.SetFlashType(PlatformMovement.FlashType.Green);
        }

        /// <summary>
        /// Stuns the hero with a sideways push of 6 pixels per tick away from the boss.
        /// </summary>
        private void KnockbackHero()
        {
            int xOffset = level.hero.X > self.X ? 6 : -6;
            Vector2 vel = new Vector2(xOffset, 0);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.04f);
            level.heroMove.StunHeroWithVelocity(vel);
        }

        /// <summary>
        /// Cancels the cutscene bars and input lock requested under the key "cutscene" and puts the
        /// hero back as camera target B.
        /// </summary>
        private void RecoverFromKnockback()
        {
            level.CutsceneManager.CancelCutsceneBarRequest("cutscene");
            level.heroMove.InputDisabled.CancelRequest("cutscene");
            camManager.SetTargetB(level.hero);
        }

        /// <summary>
        /// Tests two points, 10 pixels either side of collidePos.X and 20 above it, against level
        /// obstacles and the camera's left and right edges.
        /// </summary>
        private bool IsColliding(Vector2 collidePos)
        {
            int l = (int)collidePos.X - 10;
            int r = (int)collidePos.X + 10;
            int y = (int)(collidePos.Y - 20f);
            bool left = level.col.IsObstacle(l, y) || l < level.cam.Left();
            bool right = level.col.IsObstacle(r, y) || r > level.cam.Right();

            return left | right;
        }

        /// <summary>
        /// Starts the fight proper: teleport to the recovery spot, then recover relics.
        /// </summary>
        public void Activate()
        {
            active = true;
            level.heroMove.AlwaysScaleCamera = true;
            targetPoint = new Point(3868, 320);
            subsequentMove = Move.RecoverRelics;
            CurrentState = Move.TeleportToPosition;
        }

        /// <summary>
        /// Stops the fight: resets the head, halts updates and gravity, and sets animation 2.
        /// </summary>
        public void Deactivate()
        {
            owlHeadMove.DestroyAndReset();
            active = false;
            level.heroMove.AlwaysScaleCamera = false;
            gravity.active = false;
            anims.setAnimation(2);
        }

        /// <summary>
        /// Teleports with no follow-up. teleportDelay 0 ends the frame-6 hold after the first
        /// decrement. Afterwards the boss picks an attack, or waits in InCutscene while events run.
        /// </summary>
        public void TeleportTo(int x, int y)
        {
            targetPoint = new Point(x, y);
            teleportDelay = 0;
            subsequentMove = Option<Move>.None;
            CurrentState = Move.TeleportToPosition;
        }

        /// <summary>
        /// Shows grabbed unless a grabbed pose is already playing, offsets the sprite by 7 and 12,
        /// faces opposite the carrier and uses a middle origin.
        /// </summary>
        public void Grab(Sprite molstrom)
        {
            TextureSpriteAnimator anim = self.Animator;
            string animation = anim.AnimationPlaying;
            if (animation != "grabbed" && animation != "grabbedTalk")
            {
                self.Animator.PlayAnimation("grabbed");
            }

            self.offsetY = 12;
            self.offsetX = 7;
            self.IsFlipped = !molstrom.IsFlipped;
            self.setOriginMiddle();
        }

        /// <summary>
        /// Moves down 52 pixels, reactivates, and keeps only the horizontal part of move, so
        /// ThrownByMolstrom starts with its horizontal slide.
        /// </summary>
        public void Throw(Vector2 move)
        {
            pos.Y += 52f;
            self.Y += 52;
            active = true;
            velocity = move;
            velocity.Y = 0f;
            CurrentState = Move.ThrownByMolstrom;
        }

        /// <summary>
        /// An active boss gets animation 4 frozen on frame 12; an inactive one gets animation 0
        /// with FreezeFrame 0.
        /// </summary>
        public void RestoreAnimation()
        {
            anims.setAnimation(active ? 4 : 0);
            anims.FreezeFrame = active ? 12 : 0;
        }

        /// <summary>
        /// These three forward relic steps from scripts to relicManager, the same calls
        /// RecoverRelics makes.
        /// </summary>
        public void ShowRelic()
        {
            relicManager.SpawnRelics();
        }

        public void SplitRelics()
        {
            relicManager.SplitRelics();
        }

        public void SpinRelics()
        {
            relicManager.StartSpin();
        }

        /// <summary>
        /// Removing an open hexing bubble sets the level flag InterruptedHexing to 1; with no
        /// bubble nothing changes.
        /// </summary>
        public void TryRemoveSpeechBubble()
        {
            if (speech.HasValue)
            {
                speech.Value.Remove();
                speech = Option<SlowSpeech>.None;
                level.Flags["InterruptedHexing"] = 1;
            }
        }

        public void PlayWalkingAnimation()
        {
            anims.setAnimation(1);
        }

        /// <summary>
        /// 2 in the first phase (4 / 2 in integer math) and 1 afterwards.
        /// </summary>
        private float RelicDamageMultiplier
        {
            get
            {
                if (health == 3)
                {
                    return StandardXSpeed / 2;
                }

                return 1f;
            }
        }

        /// <summary>
        /// Routes a hit according to the state. sparks marks a landed hit; it chooses steam, flash
        /// and sound and sets the bullet collision type before the base handler runs.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, 
            Sprite parent, int damage, bool isProjectile, 
            LightweightBullet newBullet = null)
        {
            // While hexing only a hero spin attack counts. The boss is knocked off at speed 3,
            // with x negative when the bullet is to its right, the fight event starts and the
            // throw state handles the fall.
            if (CurrentState == Move.Hexing)
            {
                BulletType bt = bullet.bulletType;
                switch (bt)
                {
                    case BulletType.HeroSpinAttack:
                        flashDelay = 7;
                        float spin = bullet.self.X > self.X ?
                            Geometry.Rad(225) :
                            -Geometry.Rad(45);

                        velocity = Geometry.ToVector(3f, spin);
                        TryRemoveSpeechBubble();
                        self.IsFlipped = velocity.X < 0f;
                        anims.PlayAnimation("knockedOver");
                        StartEvent(StartFightEvent);
                        self.AlterableStrings["eventOnCheck"] = "";
                        CurrentState = Move.ThrownByMolstrom;
                        return;
                }
            }

            bool sparks = false;

            // Any hit during recovery fades the relics and locks the hero under cutscene bars.
            if (CurrentState == Move.RecoverRelics)
            {
                sparks = true;
                relicManager.FadeRelics();
                level.heroMove.Stop();
                level.heroMove.InputDisabled.AddRequest(
                    "cutscene");
                level.CutsceneManager.RequestCutsceneBars("cutscene");
            }
            else if (CurrentState == Move.Fuming)
            {
                // Fuming: a shotgun blast or hammer empties the pool at once, while Geddy, Twig
                // and spin hits take one point each, so six of them finish the window.
                BulletType bt = bullet.bulletType;
                if (bt == BulletType.AlphonseShotgunBlast ||
                    bt == BulletType.GeddyHammer)
                {
                    sparks = true;
                    thisStageHealth = 0;
                }
                else if (bt == BulletType.GeddyBullet ||
                    bt == BulletType.TwigBullet ||
                    bt == BulletType.HeroSpinAttack)
                {
                    flashDelay = 7;
                    self.Animator.PlayAnimation("takeDamage", true);

                    sparks = true;
                    thisStageHealth--;
                }

                // Finishing hit: the pool refills and the boss is launched at 4 toward the side
                // the bullet travels. The next state is TakenDamage, or Beaten in the final phase.
                if (thisStageHealth <= 0)
                {
                    thisStageHealth = HitpointsBeforeFuming;
                    bool vPos = Geometry.ToVector(StandardXSpeed, bullet.Angle).X > 0f;
                    float spin = vPos ?
                        -Geometry.Rad(45) :
                        Geometry.Rad(225);

                    velocity = Geometry.ToVector(StandardXSpeed, spin);
                    CurrentState = health > FinalPhaseHitpoint ?
                        Move.TakenDamage : Move.Beaten;
                }
            }
            else if (CurrentState == Move.TakenDamage)
            {
                sparks = true;
            }
            else if (CurrentState != Move.TakenDamage && relicManager.RelicsShown)
            {
                // Relics shown: Geddy bullets strike the green relic, and shotgun blasts strike
                // the red one at most once per 60 ticks. sparks follows whether that color is
                // still present.
                switch (bullet.bulletType)
                {
                    case BulletType.GeddyBullet:
                        sparks = relicManager.HasRelicColor(RelicColor.Green);

                        relicManager.HitRelic(
                            RelicColor.Green, bullet.self, bullet, 
                            RelicDamageMultiplier);

                        break;
                    case BulletType.AlphonseShotgunBlast:
                        if (shotByAlphonseDelay <= 0)
                        {
                            sparks = shotByAlphonseDelay > 0 || relicManager.HasRelicColor(RelicColor.Red);
                            shotByAlphonseDelay = 60;

                            relicManager.HitRelic(
                                RelicColor.Red, bullet.self, bullet, 
                                RelicDamageMultiplier);
                        }

                        break;
                }
            }
            else if (health <= 1)
            {
                // Final phase without relics: Geddy and Twig bullets take 2, the shotgun takes 7
                // with a 60-tick cooldown. The 130-point pool needs 65 small hits.
                switch (bullet.bulletType)
                {
                    case BulletType.GeddyBullet:
                    case BulletType.TwigBullet:
                        FinalStageHit(2, bullet.Angle);
                        sparks = true;
                        break;

                    case BulletType.AlphonseShotgunBlast:
                        if (alphonseHitCooldown <= 0)
                        {
                            FinalStageHit(7, bullet.Angle);
                            alphonseHitCooldown = 60;
                            sparks = true;
                        }

                        break;
                }
            }

            // Steam and flash only when no relics are shown.
            if (sparks && !relicManager.RelicsShown)
            {
                CreateHitSteamEffect(self.CenterX, self.CenterY,
                    bullet.Angle, 40f, 1, 0, self.Layer);
                flashDelay = 7;
            }

            // Landed hits set BulletCollisionType.Nothing and others DestroyWithEffect, before the
            // base handler is called.
            bulletCollision = sparks ? BulletCollisionType.Nothing :
                BulletCollisionType.DestroyWithEffect;

            if (sparks) { AudioManager.PlaySound("OwlboyFightHit", "sndHit"); }

            base.bulletDamage(bullet, parent, damage, 
                isProjectile, newBullet);
        }

        /// <summary>
        /// Non-bullet damage. twigWeb follows the bullet rules: one point while fuming, 1 in the
        /// final phase, otherwise the blue relic, returning whether blue remains. OBFireball
        /// subtracts its damage from the pool in any state. Anything else returns false.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, 
            SpriteAnimator otherMovement)
        {
            if (action == "twigWeb")
            {
                if (CurrentState == Move.Fuming)
                {
                    TwigWebBullet tm = (TwigWebBullet)otherMovement;
                    flashDelay = 7;
                    self.Animator.PlayAnimation("takeDamage", true);
                    thisStageHealth--;

                    CreateHitSteamEffect(self.CenterX, self.CenterY,
                        tm.Angle, 40f, 2, 0, self.Layer);

                    SetShakeAmount(2f, 2f, true);

                    if (thisStageHealth <= 0)
                    {
                        thisStageHealth = HitpointsBeforeFuming;
                        bool vPos = Geometry.ToVector(StandardXSpeed, tm.Angle).X > 0f;
                        float spin = vPos ?
                            -Geometry.Rad(45) :
                            Geometry.Rad(225);

                        velocity = Geometry.ToVector(StandardXSpeed, spin);
                        CurrentState = health > FinalPhaseHitpoint ?
                            Move.TakenDamage : Move.Beaten;
                    }

                    return true;
                }
                else if (health <= 1)
                {
                    TwigWebBullet tm = (TwigWebBullet)otherMovement;
                    FinalStageHit(1, tm.Angle);
                    return true;
                }
                else
                {
                    relicManager.HitRelic(
                        RelicColor.Blue, otherMovement.self, null, 
                        RelicDamageMultiplier);

                    return relicManager.HasRelicColor(RelicColor.Blue);
                }
            }
            else if (action == "OBFireball")
            {
                thisStageHealth -= damage;
                flashDelay = 7;
                SetShakeAmount(2f, 2f, true);

                CreateHitSteamEffect(self.CenterX, self.CenterY,
                    otherMovement.self.angle, 40f, 2, 0, self.Layer);

                AudioManager.PlaySound("OwlboyFightHit", "sndHit");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Subtracts from the pool with a flash and steam, and shakes except during the torrent.
        /// Update's relic-damage check turns an empty pool into fuming.
        /// </summary>
        private void FinalStageHit(int damage, float angle)
        {
            if (CurrentState != Move.TeleportTorrent)
            {
                SetShakeAmount(2f, 2f, true);
            }

            thisStageHealth -= damage;
            flashDelay = 7;

            CreateHitSteamEffect(self.CenterX, self.CenterY,
                angle, 40f, 2, 0, self.Layer);
        }

        /// <summary>
        /// Changes state by name for scripts; Enum.Parse throws on an unknown name, and the entry
        /// block runs as usual.
        /// </summary>
        public void SetMove(string move)
        {
            CurrentState = (Move)Enum.Parse(typeof(Move), move);
        }

        public string GetMove()
        {
            return CurrentState.ToString();
        }

        /// <summary>
        /// Flying switches gravity off and plays fly; setting it false switches gravity back on.
        /// </summary>
        public bool Flying
        {
            get { return flying; }
            set
            {
                flying = value;
                gravity.active = !value;
                if (value)
                {
                    anims.PlayAnimation("fly");
                }
            }
        }

        /// <summary>
        /// Drives one teleport from the animation frames. It holds frame 6 while teleportDelay is
        /// not negative and places the marker on entering frame 4, choosing a random target if none
        /// is set. On the second-to-last frame it moves to the target, faces the hero, re-arms
        /// teleportDelay and returns true. &amp;&amp; binds before ||, so forceTeleport alone
        /// teleports.
        /// </summary>
        private bool TryTeleportToTarget(
            bool forcePlaceIndicator = false, bool forceTeleport = false)
        {
            bool isAnimPlaying = anims.AnimationPlaying == "teleport";

            if (isAnimPlaying)
            {
                if (teleportDelay >= 0 && anims.CurrentFrame == 6)
                {
                    anims.FreezeFrame = 6;
                }
                else
                {
                    anims.FreezeFrame = -1;
                }
            }

            int appearingFrame = 4;

            bool isAppearing = isAnimPlaying &&
                anims.CurrentFrame == appearingFrame &&
                anims.LastFrame != appearingFrame;

            if (isAppearing || forcePlaceIndicator)
            {
                if (isAnimPlaying)
                {
                    anims.FreezeFrame = -1;
                    if (!targetPoint.HasValue)
                    {
                        targetPoint = GetRandomTeleportTarget().AsPoint();
                    }
                }

                PlaceTeleportIndicator(targetPoint.Value);
            }
            else if (isAnimPlaying && anims.CurrentFrame == anims.CurrentMaxFrame - 1 || forceTeleport)
            {
                // Teleport time
                teleportDelay = delayBetweenMoves / 2;
                self.SetPosition(targetPoint.Value);
                SetFlippedTowardsHero();
                targetPoint = Option<Point>.None;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Random point in the inset room. Within 100 pixels of the hero's center it is shifted:
        /// left of the hero in the left half +300, left of the hero in the right half -100, right
        /// of the hero in the left half +100, right of the hero in the right half -300.
        /// </summary>
        private Vector2 GetRandomTeleportTarget()
        {
            int x = (int)GetHorPointFromOffset(Utility.Randomize(1f));
            int y = (int)GetVerPointFromOffset(Utility.Randomize(1f));
            Vector2 pos = new Vector2(x, y);
            float distance = Geometry.DistanceTo(pos, level.hero.CenterPos);
            if (distance < 100f)
            {
                bool putOnLeft = pos.X < roomCenter.X;
                if (pos.X < level.hero.X)
                {
                    if (putOnLeft)
                    {
                        pos.X += 300f;
                    }
                    else
                    {
                        pos.X -= 100f;
                    }
                }
                else
                {
                    if (putOnLeft)
                    {
                        pos.X += 100f;
                    }
                    else
                    {
                        pos.X -= 300f;
                    }
                }
            }

            return pos;
        }

        private void SetFlippedTowardsHero()
        {
            self.IsFlipped = self.X > level.hero.X;
        }

        /// <summary>
        /// Spawns a fading cyclone marker 40 pixels above the destination on aboveLayer. Its own
        /// TeleportIndicator destroys it.
        /// </summary>
        private void PlaceTeleportIndicator(Point destination)
        {
            string spriteID = "Characters\\Owlboy\\sprOwlboyCyclone_191x72_strip4";
            Vector2 pos = destination.AsVector2().WithOffset(0f, -40f);
            TextureSprite ts = TextureSprite.CreateSprite(level, spriteID, 191, 72, pos, level.layerDictionary["aboveLayer"]);
            ts.setOriginBottom();
            AudioManager.PlaySound("OwlboyFightPlaceTeleporterIndicator", "sndDashAttack");
            ts.AddAnimator(new TeleportIndicator(level, ts));
        }

        private static string HeadPath(string endPath)
        {
            return "Levels\\Dungeon3\\sprOwlHead" + endPath;
        }

        /// <summary>
        /// Fades in to 0.7 and out again over about 67 ticks (ratio 0.015 per tick), then destroys
        /// its sprite.
        /// </summary>
        private class TeleportIndicator : SpriteAnimator
        {
            private float ratio;
            public TeleportIndicator(Level level, TextureSprite self) :
                base(level, self)
            {
                self.CreateAnimations(level, 1);
                self.DefineAnimation(4, -1, 0, 0.06f, -1, "", null);
                self.Alpha = 0f;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                ratio += 0.015f;
                self.Alpha = Tween.ByFunction(0f, 0.7f, ratio, Tween.Hop);
                if (ratio >= 1f)
                {
                    self.destroy();
                }
            }
        }

        /// <summary>
        /// Charge-up marker restarted by ShowAt. Its scale follows 0.5 × sin(sinstep), and it hides
        /// itself once sinstep passes π, about 79 ticks. Particles come from a pool shared by key,
        /// 1 to 5 per spawning tick, more as the scale grows.
        /// </summary>
        private class FireballIndicator : SpriteAnimator
        {
            private readonly Pool<OBWhiteParticle> particles;
            private float sinstep;
            private int particleDelay;
            public FireballIndicator(Level level, TextureSprite self) :
                base(level, self)
            {
                particles = Pool.SharedAnims<OBWhiteParticle>(
                    "fireballparticles", level, 40, "white", 2, 2);
                self.Visible = false;
                self.setOriginMiddle();
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active) { return; }
                sinstep += 0.04f;
                float scale = Geometry.Sin(sinstep) * 0.5f;
                particleDelay--;
                if (particleDelay <= 0)
                {
                    float count = Tween.ByFunction(1f, 5f, scale * 2f, Tween.EaseOutSine);
                    for (int i = 0; i < count; i++)
                    {
                        particles.PlaceParticle(self.Pos, self.Layer);
                    }
                }

                self.SetScale(scale);

                if (sinstep > (float)Math.PI)
                {
                    self.Visible = false;
                    active = false;
                }
            }

            public void ShowAt(int x, int y)
            {
                sinstep = 0f;
                active = true;
                self.Visible = true;
                self.SetPosition(x, y);
            }
        }

        /// <summary>
        /// Flash line placed before each final-phase torrent pass. Place ignores calls while a line
        /// is still visible.
        /// </summary>
        private class TorrentIndicator : SpriteAnimator
        {
            private float ratio;
            private bool goingRight;
            private bool popped;
            public static TextureSprite GetSprite(Level level)
            {
                SpriteList list = level.layerDictionary["walls"];
                return TextureSprite.CreateSprite(
                    level, "whiteCircle_256x256",
                    256, 256, 0, 0, list);
            }

            private readonly List<Color> onlyWhite = new List<Color>() { Color.White };
            public TorrentIndicator(Level level, TextureSprite self) :
                base(level, self)
            {
                self.setOriginMiddle();
                self.Visible = false;
                self.UpdateOffscreen = true;
            }

            public void Place(Vector2 pos, bool goingRight)
            {
                if (!self.Visible)
                {
                    self.spriteID = "TorrentIndicator";
                    ratio = 0f;
                    popped = false;
                    self.Alpha = 0f;
                    self.SetPosition(pos);
                    self.Visible = true;
                    self.angle = goingRight ? 0f : Geometry.Rad(180);
                    self.setOriginMiddle();
                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.1f);
                }
            }

            /// <summary>
            /// Over 25 ticks (ratio 0.04 per tick) the width grows toward 2048 while alpha fades.
            /// Height is 8192 / width passed through Min with 10; full width gives 4.
            /// </summary>
            public override void Update(Sprite parent)
            {
                if (!self.Visible) { return; }
                ratio += 0.04f;
                int maxWidth = 2048;
                int width = (int)Tween.ByFunction(
                    0f, maxWidth, ratio.Max(1f),
                    Tween.EaseOutSine);
                float alpha = Tween.ByFunction(1f, 0f, ratio, Tween.EaseOutSine);
                int height = (8192 / width).Min(10);
                self.SetDestinationRectBounds(width, height);
                self.Alpha = alpha;
                if (ratio > 1f && self.Visible)
                {
                    self.Visible = false;
                }
            }
        }

        /// <summary>
        /// Draws a streak behind the boss: one column of the phase-line strip, chosen by the boss's
        /// current frame, stretched from 65 pixels behind the boss to the camera edge on that side.
        /// </summary>
        private class TorrentAfterimage : SpriteAnimator
        {
            private readonly OwlboyFight owlboy;
            private readonly TextureSpriteAnimator owlboyAnim;

            private float alpha;
            private float targetAlpha;
            private bool spawning;

            public TorrentAfterimage(Level level, TextureSprite self, OwlboyFight owlboy) :
                base(level, self)
            {
                this.owlboy = owlboy;
                owlboyAnim = owlboy.self.Animator;
                self.SpriteRenderer = new GenericRenderer(self, Draw);
            }

            /// <summary>
            /// Turning it on snaps alpha to 1; turning it off lets alpha ease to 0 at 15% per tick.
            /// </summary>
            public bool Spawning
            {
                get { return spawning; }
                set
                {
                    spawning = value;
                    targetAlpha = value ? 1 : 0;
                    if (value) { alpha = 1f; }
                }
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                alpha = alpha.EaseTowards(0.15f, targetAlpha);
            }

            private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
            {
                if (alpha > 0f)
                {
                    string spr = owlboyAnim.AnimationPlaying;
                    int sourceFrame = owlboyAnim.CurrentFrame;

                    if (spr == "superdive2") { sourceFrame = 16; }

                    int owlX = owlboy.self.X;
                    int owlY = owlboy.self.Y;
                    int right = level.cam.Right();
                    int left = level.cam.Left();
                    bool flipped = owlboy.self.IsFlipped;
                    // A flipped boss (moving left) trails from owlX + 65 to the right camera edge;
                    // otherwise the streak runs from the left edge to owlX - 65.
                    int l = flipped ? owlX + 65 : left;
                    int r = flipped ? right : owlX - 65;
                    Vector2 org = new Vector2(0f, owlboy.self.origin.Y - 10f);
                    // The source is a 1-pixel column at x = frame index, and superdive2 uses
                    // column 16.
                    Rectangle sourceFrames = new Rectangle(sourceFrame, 0, 1, 120);
                    Rectangle destinationRect = new Rectangle(l, owlY, r - l, 120);
                    sb.Draw(
                        render._texture[0], destinationRect, sourceFrames,
                        Color.White * alpha, 0f, org, SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// Pooled clone that draws the boss's current frame, waits out its delay, accelerates along
        /// its direction and explodes on crossing InsideRectangle.
        /// </summary>
        private class ShadowClone : EnemyParticle
        {
            private readonly Pool<ShadowClone> clones;
            private CloneDirection direction;

            private Vector2 accel;
            private TextureSprite owlboi;

            public Rectangle InsideRectangle;

            private float baseAlpha;
            private float flickerRatio;
            private float offset;
            private int delay;
            private bool destroying;
            public ShadowClone(Level level, TextureSprite self,
                Pool<ShadowClone> clones) : base(level, self)
            {
                this.clones = clones;

                self.SetCollisionDefinition(-30, -40, 60, 60);
                self.spriteID = $"OwlboyClone{GameInfo.UniqueSpriteId}";
                self.Shader = new FullColorShader(_spriteHandler, Color.White);
                self.Visible = true;
                self.UpdateOffscreen = true;
                EnemyDamage = 0;
            }

            /// <summary>
            /// Sets the sprite to copy and replaces the clone's renderer and collision box with
            /// ones based on it.
            /// </summary>
            public void SetCloneSource(TextureSprite owlboi)
            {
                this.owlboi = owlboi;
                self.SpriteRenderer = new GenericRenderer(self, Draw);
                self.SetCollisionDefinition(owlboi.collisionDefinition);
            }

            /// <summary>
            /// Acceleration of 0.15 per tick along the travel axis; the facing flips for leftward
            /// and downward travel.
            /// </summary>
            public void SetDirection(CloneDirection direction)
            {
                this.direction = direction;
                switch (direction)
                {
                    case CloneDirection.TopToBottom:
                        accel = new Vector2(0f, 0.15f);
                        self.IsFlipped = true;
                        break;
                    case CloneDirection.BottomToTop:
                        accel = new Vector2(0f, -0.15f);
                        self.IsFlipped = false;
                        break;
                    case CloneDirection.LeftToRight:
                        accel = new Vector2(0.15f, 0f);
                        self.IsFlipped = false;
                        break;
                    case CloneDirection.RightToLeft:
                        accel = new Vector2(-0.15f, 0f);
                        self.IsFlipped = true;
                        break;
                }
            }

            /// <summary>
            /// A bullet hit restarts the flicker.
            /// </summary>
            public override void bulletDamage(BulletMovements.BulletMovement bullet, 
                Sprite parent, int damage, bool isProjectile, 
                LightweightBullet newBullet = null)
            {
                base.bulletDamage(bullet, parent, damage, 
                    isProjectile, newBullet);
                flickerRatio = 0f;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active) { return; }

                // Movement starts once delay runs out. The end tests use InsideRectangle with a
                // 40-pixel margin at top and bottom and none at the sides.
                delay--;
                if (delay <= 0)
                {
                    velocity += accel;
                    bool atEnd = false;
                    switch (direction)
                    {
                        case CloneDirection.BottomToTop:
                            atEnd = self.Y < InsideRectangle.Top + 40;
                            break;
                        case CloneDirection.TopToBottom:
                            atEnd = self.Y > InsideRectangle.Bottom - 40;
                            break;
                        case CloneDirection.LeftToRight:
                            atEnd = self.X > InsideRectangle.Right;
                            break;
                        case CloneDirection.RightToLeft:
                            atEnd = self.X < InsideRectangle.Left;
                            break;
                    }

                    if (atEnd)
                    {
                        // Explodes once: random 8-pixel jitter plus 20 down, tinted explosion,
                        // camera shake and sound, then the sprite is destroyed 8 ticks later.
                        if (!destroying)
                        {
                            Vector2 extraPosition = Geometry.ToVector(8f, Rad.Random);
                            extraPosition += new Vector2(0, 20f);

                            level.effects.CreateExplosionCentered(self.Pos + extraPosition, self.Layer, self.Tint);
                            level.cam.SetWildShake(4, 0.2f);
                            destroying = true;
                            self.Tint = Color.White;

                            AudioManager.PlayRandomSound("ShadowCloneExplode", 
                                -4f, "explode", "sndExplodeBig", 
                                "sndExplosionSmall");

                            Delay(8, self.destroy);
                        }
                    }

                    UpdatePos();
                }

                // A settled flicker restarts whenever a bullet comes within 50 pixels.
                if (flickerRatio >= 1f)
                {
                    foreach (Sprite s in level.bulletList.Values)
                    {
                        if (self.CollidesWith(s.collisionRect.WithInflate(50, 50)))
                        {
                            flickerRatio = 0f;
                        }
                    }
                }

                if (!destroying)
                {
                    // Fades in 0.05 per tick toward 0.6, and moving clones deal 20 only once fully
                    // faded in. Alpha is 0.6 plus a hop dip down to -0.6 plus
                    // Utility.Randomize(0.3f) noise, and the 20-pixel vertical offset shrinks by
                    // 10% per tick.
                    float alp = 0.6f;
                    flickerRatio += 0.03f;
                    float flick = Tween.ByFunction(
                        0f, -0.6f, flickerRatio.Max(1f), Tween.Hop);

                    baseAlpha = baseAlpha.StepTowards(0.05f, alp);
                    if (velocity.Length() > 0.1f)
                    {
                        EnemyDamage = baseAlpha >= alp ? StandardXSpeed * 5 : 0;
                    }

                    self.Alpha = baseAlpha + flick +
                        Utility.Randomize(0.3f);

                    offset *= 0.9f;
                    self.offsetY = (int)offset;
                }
            }

            /// <summary>
            /// Re-arms a pooled clone for a wave: clears its state, starts it 20 pixels raised,
            /// adds it to the enemy list, and schedules a shake with contact damage for the moment
            /// the delay ends.
            /// </summary>
            public void SetDelay(int delay)
            {
                this.delay = delay;
                Delay(delay, Shake);
                EnemyDamage = 0;
                baseAlpha = 0f;
                velocity = Vector2.Zero;
                destroying = false;
                offset = 20f;
                level.AddToEnemyList(self);
            }

            private void Shake()
            {
                EnemyDamage = StandardXSpeed * 5;
                SetShakeAmount(2f, 2f);
            }

            /// <summary>
            /// Returns the clone to the pool it came from.
            /// </summary>
            public override void Requeue()
            {
                clones.Requeue(this);
            }

            /// <summary>
            /// Temporarily copies the clone's alpha, offsets, tint and facing onto the boss sprite,
            /// draws it at the clone's position, then restores all five. The boss's own draw
            /// depends on that restore.
            /// </summary>
            private void Draw(ScaledSpriteBatch sb, Sprite parent, 
                TextureSpriteRenderer render)
            {
                int oldOX = owlboi.offsetX;
                int oldOY = owlboi.offsetY;
                float old = owlboi.Alpha;
                Color tint = owlboi.Tint;
                bool flipped = owlboi.IsFlipped;
                owlboi.Alpha = self.Alpha;
                owlboi.offsetX = self.offsetX;
                owlboi.offsetY = self.offsetY;
                owlboi.Tint = self.Tint;
                owlboi.IsFlipped = self.IsFlipped;
                owlboi.TexRenderer.DrawSpriteAtPosition(sb, owlboi, self.X, self.Y);
                owlboi.IsFlipped = flipped;
                owlboi.Alpha = old;
                owlboi.offsetX = oldOX;
                owlboi.offsetY = oldOY;
                owlboi.Tint = tint;
            }
        }

        /// <summary>
        /// Invisible 80 by 80 box that follows the boss through the watcher callbacks. It fades the
        /// boss when bullets come close that the remaining relics cannot take.
        /// </summary>
        public class BulletInterceptor : BaseEnemyMovement, ISpriteWatcher
        {
            private readonly OwlboyFight owlboy;
            public bool InterceptingBullets;
            private readonly OBRelicManager relicManager;
            private int fadeDelay;

            public BulletInterceptor(Level level, TextureSprite self, OwlboyFight owlboy, OBRelicManager relicManager) : base(level, self)
            {
                this.owlboy = owlboy;
                this.relicManager = relicManager;
                self.Visible = false;
                self.setOriginMiddle();
                self.SetCollisionDefinition(-40, -40, 80, 80);
                self.spriteID = "OwlboyFightBulletInterceptor";
                owlboy.self.AddWatcher(this);
            }

            public override void bulletDamage(BulletMovements.BulletMovement bullet, 
                Sprite parent, int damage, bool isProjectile, 
                LightweightBullet newBullet = null)
            {
                base.bulletDamage(bullet, parent, damage, 
                    isProjectile, newBullet);
            }

            /// <summary>
            /// Called with the watched sprite; keeps the box on its center.
            /// </summary>
            public void RegisterMovement(Sprite spr)
            {
                self.SetPosition(spr.CenterPos);
            }

            /// <summary>
            /// The box is destroyed together with the watched sprite.
            /// </summary>
            public void DeleteSprite(Sprite spr)
            {
                self.destroy();
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Final phase: the dodge fade returns to full opacity and nothing else runs.
                if (owlboy.health <= 1)
                {
                    owlboy.bulletDodgeAlpha =
                        owlboy.bulletDodgeAlpha.StepTowards(0.1f, 1f);

                    return;
                }

                // Outside fuming, a bullet within 65 pixels starts a 7-tick fade if it is a
                // lightweight bullet and no green relic remains, or a twig web and no blue relic
                // remains. sparks carries over through the loop, so once it is set every later
                // nearby bullet refreshes the fade too.
                if (owlboy.CurrentState != Move.Fuming)
                {
                    bool sparks = false;
                    foreach (Sprite s in level.bulletList.Values)
                    {
                        float dist = Geometry.PointDistance(self.CenterPos, s.CenterPos);
                        if (dist < 65f)
                        {
                            if (s.TryGetAnimator<LightweightBullet>().HasValue)
                            {
                                sparks |= !relicManager.HasRelicColor(
                                    RelicColor.Green);
                            }

                            if (s.TryGetAnimator<TwigWebBullet>().HasValue)
                            {
                                sparks |= !relicManager.HasRelicColor(
                                    RelicColor.Blue);
                            }

                            if (sparks)
                            {
                                fadeDelay = 7;
                            }
                        }
                    }
                }

                // Alpha steps 0.1 per tick toward 0.1 while fading and toward 1 otherwise, nine
                // ticks between the two.
                float targ = fadeDelay > 0 ? 0.1f : 1f;
                owlboy.bulletDodgeAlpha =
                    owlboy.bulletDodgeAlpha.StepTowards(0.1f, targ);

                fadeDelay--;
            }
        }
    }
}
