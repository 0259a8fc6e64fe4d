/*
 * Plays the guardian's crash into the ice as a timed script, advanced by an outside tick count
 * passed to UpdateAt. Each stage runs once, recorded in progress. At tick 1 the ice and the
 * scenery around it are moved ahead of the guardian's predicted path. At 20 the camera locks on
 * CrashCam and the chase effects stop, and at 90 the guardian is steered west. At 240 the crash
 * sound, debris, flash and ceiling rubble start, at 420 the hole is revealed, and at 480 control
 * returns to the hero and the death cutscene starts.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.Renderers;
    using Owlboy.Screens;

    public class GuardianCrashSequenceManager : SpriteAnimator
    {
        /// <summary>
        /// Declaration order matters: IsCloseTo compares these values with &lt;, so stages must be
        /// listed in the order they fire.
        /// </summary>
        private enum Progress
        {
            None,
            PositionedIce,
            FixedCamera,
            SteeredTowardsWall,
            Crashed,
            FadedOut,
            StartedCutscene,
        }

        private readonly GuardianSetPieceManager setPieceManager;
        private readonly ChaseWindParticles chaseWindParticles;
        private readonly ChaseWallSploder wallSploder;
        private readonly GuardianInChaseScene guardian;
        private readonly ChaseSpeedlineManager speedlineManager;
        private readonly IceCeilingRubble iceCeilingRubble;
        private readonly GuardianChaseTimingManager timingManager;

        private const int Second = 60;
        private const int CameraToWallTime = 20;
        private const int CameraBackToGuardianTime = 80;
        private const int SteerTowardsWallTime = 90;
        private const int CrashTime = 240;
        private const int FadeOutTime = 420;
        private const int CutsceneTime = 480;

        /// <summary>
        /// Last stage that ran; IsCloseTo checks it so that each stage fires at most once.
        /// </summary>
        private Progress progress;

        public GuardianCrashSequenceManager(
            Level level,
            TextureSprite self,
            GuardianChaseTimingManager timingManager,
            GuardianInChaseScene guardian,
            GuardianSetPieceManager setPieceManager,
            ChaseWindParticles chaseWindParticles) : base(level, self)
        {
            this.timingManager = timingManager;
            this.chaseWindParticles = chaseWindParticles;
            this.setPieceManager = setPieceManager;
            this.guardian = guardian;

            this.wallSploder = new ChaseWallSploder(level, self);
            this.speedlineManager = this.level.Interactors.Is<ChaseSpeedlineManager>();
            this.iceCeilingRubble = this.level.Interactors.Is<IceCeilingRubble>();
            // Rubble stays off until the crash stage switches it on.
            this.iceCeilingRubble.active = false;
            this.progress = Progress.None;
        }

        public bool InProgress { get; private set; } = false;

        public void UpdateAt(uint ticks)
        {
            if (!this.active)
            {
                return;
            }

            // Only one branch runs per call, so when several stages are overdue they catch up one
            // per call.
            if (this.IsCloseTo(ticks, 1, Progress.PositionedIce))
            {
                this.InProgress = true;

                var angleDist = 154f;

                var crashCam = this.level.npcList["CrashCam"];
                var wallArt = this.level.npcList["Platform"];
                var iceHole = this.level.storedSprites["IceHole"];
                var bonusChestAppear = this.level.npcList["ExplosionPoint"];
                var iceRubble = this.level.storedSprites["IcePiece"];
                var hellAppear = this.level.storedSprites["CeilingRubbleSpawner"];

                // Taken before PlaceIce so that iceDiff below measures how far that call moved the
                // IcePiece sprite; each related marker is then shifted by the same offset to keep
                // its place relative to the ice.
                var beforePos = iceRubble.Pos;

                var angleDistance = GamedevUtility.Geometry.AngleDistance((float)this.guardian.Angle, (float)GamedevUtility.Rad.FromDeg(180));

                // Spreads the remaining turn to 180° over 154 steps; for example, a distance of
                // 1.54 rad gives a turn speed of 0.01 rad per tick. GetIcePosition reads this
                // TurnSpeed, so it must be set first.
                this.guardian.TurnSpeed = GamedevUtility.Parse.AsRad(angleDistance / angleDist);

                this.guardian.TargetAmplitude = 0f;

                // Predicted point on the guardian's path, lowered by 100 units.
                var icePos = this.GetIcePosition();
                icePos.Y += 100f;
                this.setPieceManager.PlaceIce(icePos, this.level.layerDictionary["lavalayer"]);

                var iceDiff = iceRubble.Pos - beforePos;

                hellAppear.SetPosition(hellAppear.Pos + iceDiff);

                crashCam.SetPosition(crashCam.Pos + iceDiff);

                // The hole and both overlays stay invisible until the fade-out stage sets their
                // alpha to 1.
                iceHole.Alpha = 0f;
                iceHole.SetPosition(iceHole.Pos + iceDiff);

                var holeOverlay = this.level.storedSprites["HoleOverlay"];
                holeOverlay.SetPosition(iceHole.Pos);
                holeOverlay.Alpha = 0f;

                var holeOverlay2 = this.level.storedSprites["HoleOverlay2"];
                holeOverlay2.SetPosition(holeOverlay2.Pos + iceDiff);
                holeOverlay2.Alpha = 0f;

                wallArt.Visible = false;
                wallArt.SetPosition(wallArt.Pos + iceDiff);

                bonusChestAppear.SetPosition(bonusChestAppear.Pos + iceDiff);

                this.progress = Progress.PositionedIce;
            }
            else if (this.IsCloseTo(ticks, CameraToWallTime, Progress.FixedCamera))
            {
                this.guardian.Amok = false;
                this.guardian.ChangeZOrderBy(-100000);
                this.setPieceManager.RemoveIce();
                this.chaseWindParticles.Destroy();

                // CrashCam was shifted together with the ice, so the fixed camera frames the crash
                // site.
                this.level.cam.setTarget(this.level.npcList["CrashCam"]);
                this.level.cam.fixTarget();

                this.speedlineManager.active = false;
                this.speedlineManager.DestroyLines();
                this.level.cam.LayerScale = 1f;

                this.progress = Progress.FixedCamera;
            }
            else if (this.IsCloseTo(ticks, CameraBackToGuardianTime, Progress.PositionedIce))
            {
            }
            else if (this.IsCloseTo(ticks, SteerTowardsWallTime, Progress.SteeredTowardsWall))
            {
                // This is the same heading GetIcePosition assumed when it placed the ice.
                this.guardian.TargetAngle = GamedevUtility.Rad.FromDeg(180);
                this.progress = Progress.SteeredTowardsWall;
            }
            else if (this.IsCloseTo(ticks, CrashTime, Progress.Crashed))
            {
                // Sound and debris come 10 updates after this stage, and the white flash 6 updates
                // after them.
                this.Delay(10, () =>
                {
                    AudioManager.PlaySound("Guardian2Crashes", "guardianCrashIntoHole");
                });
                this.iceCeilingRubble.active = true;

                this.Delay(10, this.SpawnParticles);
                this.Delay(16, this.FlashScreen);
                this.progress = Progress.Crashed;
            }
            else if (this.IsCloseTo(ticks, FadeOutTime, Progress.FadedOut))
            {
                var iceHole = this.level.storedSprites["IceHole"];
                iceHole.Alpha = 1f;

                var holeOverlay = this.level.storedSprites["HoleOverlay"];
                var initialPosition = holeOverlay.Pos;

                holeOverlay.SetPosition(iceHole.Pos);
                holeOverlay.Alpha = 1f;

                // The ice was placed on the lava layer and now moves onto the main sprite layer.
                this.setPieceManager.MoveIceToLayer(this.level.spriteLayer);

                // Offset between the overlay's old spot and the hole, reused to move HoleOverlay2
                // by the same amount.
                var iceDiff = iceHole.Pos - initialPosition;

                var holeOverlay2 = this.level.storedSprites["HoleOverlay2"];
                holeOverlay2.SetPosition(holeOverlay2.Pos + iceDiff);
                holeOverlay2.Alpha = 1f;

                this.level.MainGameFrame.SetFadeSpeed(0.05f);

                this.SpawnMoreFragments();
                this.progress = Progress.FadedOut;
            }
            else if (this.IsCloseTo(ticks, CutsceneTime, Progress.StartedCutscene))
            {
                // Rubble keeps falling for 180 more updates into the cutscene.
                this.Delay(180, this.StopCeilingRubble);
                this.level.heroMove.active = true;
                this.level.heroMove.IsFlying = false;
                this.StartEvent("Dungeon2Lava//guardianDead");
                this.InProgress = false;
                this.progress = Progress.StartedCutscene;
            }
        }

        private void StopCeilingRubble()
        {
            this.iceCeilingRubble.active = false;
        }

        /// <summary>
        /// Returns true when the stage named by wanted should run now. It returns false once that
        /// stage is recorded. It returns true when the tick is past target and an earlier stage is
        /// recorded, so a missed frame does not skip a stage. Otherwise it is true only within one
        /// tick of target. Example: target 90 fires at tick 89, 90 or 91, or at 150 if progress is
        /// still FixedCamera.
        /// </summary>
        private bool IsCloseTo(uint ticks, int target, Progress wanted)
        {
            if (this.progress == wanted)
            {
                return false;
            }

            if (ticks > target && this.progress < wanted)
            {
                return true;
            }

            return ticks >= target - 1 && ticks <= target + 1;
        }

        private void FlashScreen()
        {
            this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0f);
        }

        private void SpawnParticles()
        {
            var explosionPoint = this.level.npcList["ExplosionPoint"].Position;
            // The box starts 5 units left of ExplosionPoint at the guardian's height and is 20
            // wide (the CameraToWallTime value) by 80 tall.
            var explosionRect = new Rectangle(explosionPoint.X - 5, this.guardian.self.Y, CameraToWallTime, 80);
            this.wallSploder.Explode(explosionRect);
            // Flags the timing manager that the song was stopped here.
            this.timingManager.stoppedSong = true;
            MainGameFrame.MusicPlayer.StopSong();
        }

        private void SpawnMoreFragments()
        {
            this.wallSploder.MoreDebris();
            this.level.cam.SetWildShake(10, 0.05f, 3, default);
        }

        /// <summary>
        /// Predicts where the guardian will be after its turn west by adding its current velocity,
        /// its straight run at the new heading and the shift of its circling path.
        /// </summary>
        private Vector2 GetIcePosition()
        {
            var guardianPosition = this.guardian.BasePosition;

            // Remember where the guardian would go if we had no steering.
            var guardianPlus90 = this.guardian.Velocity * 90;

            // Calculate where it's going to go with a steer to 180 degrees

            var steeredToWestVector = GamedevUtility.Geometry.ToVector(
                this.guardian.Speed,
                GamedevUtility.Rad.FromDeg(180));

            var angleDistance = GamedevUtility.Geometry.AngleDistance((float)this.guardian.Angle, (float)GamedevUtility.Rad.FromDeg(180));

            // Ticks the turn to 180° takes at the current TurnSpeed.
            var turnTicks = (int)(angleDistance / (float)this.guardian.TurnSpeed);

            // Ticks left for straight travel, out of a 150-tick window, once the turn is done.
            var normalTimeTicks = 150 - turnTicks;

            var straightLineGuardian = steeredToWestVector * normalTimeTicks;

            // We know where the guardian's going to go,
            // now figure out how much we need to move
            // that position until it's visually centered

            var radius = ((float)GamedevUtility.Rad.TwoPi / (float)this.guardian.TurnSpeed) * this.guardian.Speed;

            // The circumference divided by 2π, that is Speed / TurnSpeed, which is the radius of
            // the guardian's circling; for example, Speed 10 at 0.05 rad per tick gives 200.
            var spinAmplitude = radius / (float)GamedevUtility.Rad.TwoPi;

            var angleToAdd = this.guardian.Angle + GamedevUtility.Rad.PiOverTwo;

            var targetAngleToAdd = GamedevUtility.Rad.FromDeg(180) + GamedevUtility.Rad.PiOverTwo;

            // Points one radius out at right angles to the current heading and to the final
            // heading; their difference is how far the circling offset moves between the two.
            var normalBasePosition = GamedevUtility.Geometry.ToVector(spinAmplitude, angleToAdd);

            var targetBasePosition = GamedevUtility.Geometry.ToVector(spinAmplitude, targetAngleToAdd);

            var targetOffset = targetBasePosition - normalBasePosition;

            return guardianPosition + guardianPlus90 + targetOffset + straightLineGuardian;
        }
    }
}
