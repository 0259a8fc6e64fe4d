/*
 * Drives a scripted chase sequence from a single music-synced clock. The constructor and
 * LoadAdditionalContent build the helper managers around the stored Guardian sprite and attach
 * them, and Update dereferences several of them, so LoadAdditionalContent must run before the
 * first Update. Each Update waits through a four-second lead-in, then starts the song and advances
 * TimeInMusic by one per frame. That value drives the guardian's eased rotation, a chain of
 * one-shot stages gated by ReachedTime and the Progress enum, and per-frame hand-offs to the
 * turn-left, twig and crash sub-timers, each given time relative to its own start.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class GuardianChaseTimingManager : LevelInfo
	{
		/// <summary>
		/// Times are in update ticks at 60 per second and are compared against TimeInMusic, which
		/// counts from the song start rather than the level start; e.g. TurnLeftTime is 1800 ticks
		/// into the song.
		/// </summary>
		public const int
			Second = 60,
			TimeBeforeMusic = Second*3,
			AccelerateTime = Second*2,
			TurnLeftTime = Second*30,
			TurnUptime = Second*35,
			LevigateTime = Second*39,
			NoMoreLevigates = Second*60,
			TwigTime = Second*68,
			EscapeTime = Second*77;

		/// <summary>
		/// Stages are listed in the order they fire, and that order matters: ReachedTime compares
		/// values with &lt; and the lava pit check uses &gt;=.
		/// </summary>
		private enum Progress
		{
			None,
			StartedMusic,
			Accelerated,
			StopRotating,
			TurnedLeft,
			StartedCover,
			EndedCover,
			TurnedUp,
			SpawnedLevigates,
			EndedLevigates,
			Amoked,
			Escaped,
		}

		public GuardianInChaseScene Guardian;

		public const string
			TwigEventName = "Dungeon2Lava//twigAtGuardian",
			GuardianDeadEvent = "Dungeon2Lava//guardianDead";


		private ChaseWindParticles chaseWindParticles;

		private GuardianLevigateManager levigateManager;
		private ChaseCameraManager cameraManager;
		private ChaseBoulderManager boulderManager;
		private ChaseSnowManager snowManager;
		
		public readonly GuardianSetPieceManager SetPieceManager;
		private readonly GuardianRotationManager rotationManager;
		private readonly ChaseSpeedlineManager speedlineManager;
		private readonly ChaseHueManager chaseHueManager;

		private TurnLeftTimingManager turnLeftManager;
		private TwigSequenceTimingManager twigTimingManager;
		private GuardianCrashSequenceManager crashSequenceManager;

		/// <summary>
		/// Ticks since the song started. It stays 0 until startedPlayingMusic is set, and the
		/// Math.Max in Update keeps it from going down there.
		/// </summary>
		public uint TimeInMusic;
		public bool startedPlayingMusic,stoppedSong;
		
		private MusicPlayer musicPlayer;

		private Progress progress;

		public readonly FadeableSound windSound;

		private bool songIsFinished;

		/// <summary>
		/// Registers itself as the level's vars and widens the screen padding and the layer's view
		/// rectangle by 1000 on each axis. It also attaches the four managers that need no Guardian
		/// reference.
		/// </summary>
		public GuardianChaseTimingManager(Level level, TextureSprite self) : base(level, self)
		{
			// more room to move around! (expandscreen)
			level.vars = this;
			GameInfo.ScreenManager.RequestScreenPadding(200,750);
			self.Layer.inflateViewRectX = 1000;
			self.Layer.inflateViewRectY = 1000;
			
			SetPieceManager = new GuardianSetPieceManager(level, self);
			chaseHueManager = new ChaseHueManager(level,self);
			speedlineManager = new ChaseSpeedlineManager(level, self);
			rotationManager = new GuardianRotationManager(level, self);

			self.AddAnimators(SetPieceManager, chaseHueManager, speedlineManager, rotationManager);

			level.cam.SetIgnoreRooms(true);

			// wind sound
			windSound = new FadeableSound("sndGustyWindLoop", -52, 6, 0.5f);
			// Starts fading the wind loop from its initial -52 toward -32. windSound.Update at the
			// end of each Update advances the fade.
			windSound.FadeTo(-32);

			// twig
			AddEvent(TwigEventName);
			AddEvent(GuardianDeadEvent);
		}

		/// <summary>
		/// Every manager built here takes the Guardian animator fetched from storedSprites.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			musicPlayer = MainGameFrame.MusicPlayer;

			AudioManager.PreloadSong(CurrentLoadHandle,"musicGuardianSuccess");
			// heroMove is deactivated and its hurt screen suppressed for the chase, while
			// HeroCarryingGuardian is attached to the hero below.
			level.heroMove.DeactivateHurtScreen = true;
			level.heroMove.active = false;

			Guardian = level.storedSprites["Guardian"].MustGetAnimator<GuardianInChaseScene>();
			speedlineManager.MovingObject = Guardian;

			boulderManager = new ChaseBoulderManager(level, self, Guardian) {MedianFallSpeed = new Vector2(0, 24)};
			Guardian.BoulderManager = boulderManager;
			cameraManager = new ChaseCameraManager(level, self, Guardian) { TargetAmplitude = 10f};
			Guardian.CameraManager = cameraManager;
			chaseWindParticles = new ChaseWindParticles(level, self, Guardian);

			// Levigates and snow start inactive. The SpawnedLevigates and EndedLevigates stages
			// switch them on.
			levigateManager = new GuardianLevigateManager(level, self, Guardian) { active = false };
			snowManager = new ChaseSnowManager(level, self, Guardian) {active = false};

			turnLeftManager = new TurnLeftTimingManager(level, self, Guardian);
			crashSequenceManager = new GuardianCrashSequenceManager(level, self,this, Guardian, SetPieceManager, chaseWindParticles);
			
			HeroCarryingGuardian heroCarryingGuardian = new HeroCarryingGuardian(level, level.hero, level.heroMove, Guardian);
			twigTimingManager = new TwigSequenceTimingManager(level, self, Guardian);

			self.AddAnimators(chaseWindParticles, levigateManager, boulderManager,snowManager);
			
			level.hero.AddAnimator(heroCarryingGuardian);
			level.tooltipCheckMaxList.Add("move", 0);

			level.TooltipCheck("move");

			level.CurrentPlayerInfo.HealTo(level.CurrentPlayerInfo.MaxHealth);
			// Health is set to at least 60 (reusing the Second constant), or to MaxHealth when
			// that is larger.
			level.CurrentPlayerInfo.heroHealth = Math.Max(Second, level.CurrentPlayerInfo.MaxHealth);

			// hide most things
			setVisible(false,
				"ForegroundArch", "LeftCover", "CoverSetPiece1", "CoverSetPiece2",
				"HolyWall1", "HolyWall2", "HolyWall3", "ArchSetPiece", "HorSetPiece1", "BotSlope",
				"Obstruction", "ForegroundBotLeft", "ForegroundTopRight", "SideWallSetPiece", "SideWallSetPiece1");
		}

		private void setVisible(bool visible, params string[] names)
		{
			foreach (var name in names) level.storedSprites[name].Visible = visible;
		}

		public override void Update(Sprite parent)
		{
			// Handle camera and GenericScriptedSetPieceMovements
			base.Update(parent);
			// Boulders spawn above while the guardian's vertical velocity is below their median
			// fall speed of 24.
			boulderManager.SpawnAbove = Guardian.Velocity.Y < boulderManager.MedianFallSpeed.Y;
			cameraManager.Update(self);

			// Ticks are read before the music-start check below. The frame that starts the song
			// therefore still reads 0, and TimeInMusic becomes 1 on the next frame.
			var ticks = GetTicks();
			TimeInMusic = Math.Max(ticks, TimeInMusic);

			// Shows the move tooltip from the Accelerated stage until 12 seconds into the song.
			if (progress == Progress.Accelerated && TimeInMusic < Second * 12 && DebugInfo.TooltipsEnabled) level.guiUpdater.SetTooltipRight("move", "thumbstick","");

			// play the guardian's roar and other sounds when the level starts...
			if (level.ticks == 1)
			{
				// First level frame: roar, clear the ground and flying music with "none", and play
				// a backup smash half a second later.
				Guardian.Roar();
				// music
				AudioManager.PlayMusicGround("none");
				AudioManager.PlayMusicFlying("none", 0, 0, 0.5f, 0.5f);
				
				Delay(Second / 2, () => // add backup rock smash sound so that it doesn't go away if the firsts end up getting cut off
				                AudioManager.PlaySound("G2ChaseSmashIntroRocks", "sndRockSmash3",-16));
			}
			// Nothing below runs during the first 240 ticks, not even the wind fade. The song
			// starts on tick 240 itself.
			if (level.ticks < Second * 4) return;
			if (level.ticks == Second * 4) {
				startedPlayingMusic = true;
				AudioManager.PlaySong(_spriteHandler.LoadHandle,"musicGuardianSuccess");
				MainGameFrame.MusicPlayer.SetVolume(.5f);
			}

			// intro and rotation
			if (TimeInMusic < TurnLeftTime)
			{
				if (TimeInMusic > TimeBeforeMusic)
				{
					// Eases from 0 to three Geometry.Rad(360) turns plus
					// Geometry.Rad(TimeBeforeMusic) over ticks 180 to 1800. E.g. at 990 the
					// percent is 810/1620 = 0.5, and ease-in-out sine gives half the end angle.
					var percent = (float) (TimeInMusic - TimeBeforeMusic) / (TurnLeftTime - TimeBeforeMusic);
					var start = 0f;
					var end = Geometry.Rad(360) * 3 + Geometry.Rad(TimeBeforeMusic);
					Rad value = new Rad(Tween.ByFunction(start, end, percent, Tween.EaseInOutSine));
					rotationManager.CurrentAngle = value;
				}
				else
				{
					// snapshot immediately
					rotationManager.CurrentAngle = new Rad(0);
				}
			}
			else if (TimeInMusic > LevigateTime - 120 && TimeInMusic < Second * 72)
			{
				// The second spin starts where the first ended and adds the same amount again,
				// eased over ticks 2220 to 4320. E.g. at 3270 the percentage is 1050/2100 = 0.5.
				// Between 1800 and 2220 the angle is left as last set.
				var totalTime = LevigateTime - 120;
				var endTime = Second * 72;
				var percentage = ((float) TimeInMusic - totalTime) / ((float)endTime - totalTime);
				float currentAngle = Geometry.Rad(360) * 3 + Geometry.Rad(TimeBeforeMusic);
				float finalAngle = currentAngle + Geometry.Rad(360) * 3 + Geometry.Rad(TimeBeforeMusic);
				
				rotationManager.CurrentAngle = new Rad(Tween.ByFunction(currentAngle, finalAngle, percentage,Tween.EaseInOutSine));
			}

			// timed roaring
			if (TimeInMusic == TurnLeftTime + 60) Guardian.Roar();

			// lava pit
			if (progress >= Progress.StartedCover && Guardian.Angle > Rad.FromDeg(110))
			{
				// Runs every frame once the cover stage is reached and the guardian's angle
				// exceeds 110 degrees, so PlaceLavaPit is called repeatedly.
				SetPieceManager.PlaceLavaPit();
			}

			// The chain fires at most one stage per frame. If several targets pass at once, the
			// catch-up rule in ReachedTime advances them one per frame, in order.
			if (ReachedTime(TimeInMusic, 2, Progress.StartedMusic))
			{
				progress = Progress.StartedMusic;
			}
			else if (ReachedTime(TimeInMusic, AccelerateTime, Progress.Accelerated))
			{
				// The camera stops tracking X one second after accelerating. TurnedLeft turns
				// tracking back on.
				Delay(Second, () => { Guardian.CameraManager.DontTrackXPosition = true; });
				Guardian.TargetSpeed = 28;
				chaseHueManager.TargetROffset = 0.2f;
				chaseHueManager.FadeSpeed = 1f / 9900;
				Delay(Second, ActivateSpeedlines); // delay for tooltip
				progress = Progress.Accelerated;
			}
			else if (ReachedTime(TimeInMusic, (Second * 30) - 120, Progress.StopRotating)) // - 120 ->  fix timing
			{
				progress = Progress.StopRotating;
				
				// Fires at 1680, 120 ticks before TurnedLeft.
				SetPieceManager.RemoveLeftWall();
			}
			else if (ReachedTime(TimeInMusic, TurnLeftTime, Progress.TurnedLeft))
			{
				Guardian.CenterGuardian = true;
				Guardian.CameraManager.DontTrackXPosition = false;
				DeactivateSpeedlines();
				SetPieceManager.StartCover();
				SetPieceManager.RemoveArch();
				progress = Progress.TurnedLeft;
			}
			else if (ReachedTime(TimeInMusic, (Second * 31), Progress.StartedCover))
			{
				SetPieceManager.NewWalls();
				progress = Progress.StartedCover;
			}
			else if (ReachedTime(TimeInMusic, (Second * 33), Progress.EndedCover))
			{
				// At 1980 the lane narrows to 150 and the pillars start. They move up 60 ticks
				// later, and the cover ends after 120.
				Guardian.LaneWidth = 150;

				Delay(AccelerateTime, () => SetPieceManager.EndCover());
				Delay(Second, () => SetPieceManager.MovePillarsUp());
				
				SetPieceManager.StartPillars();
				progress = Progress.EndedCover;
			}
			else if (ReachedTime(TimeInMusic, TurnUptime, Progress.TurnedUp))
			{
				// Both centering flags clear 120 ticks after the turn, while the clamp, the
				// 225-degree target and the amplitude apply at once.
				Delay(AccelerateTime, () => { Guardian.MoveTowardsCenter = false; });
				Delay(AccelerateTime, () => { Guardian.CenterGuardian = false; });
				Guardian.ClampedToBotRight = true;
				Guardian.TargetAngle = Rad.FromDeg(225);
				Guardian.TargetAmplitude = 75f;
				chaseHueManager.TargetROffset = 0;
				
				Delay(Second, ActivateSpeedlines);
				
				progress = Progress.TurnedUp;
			}
			else if (ReachedTime(TimeInMusic, LevigateTime, Progress.SpawnedLevigates)) {
				// Activates levigateManager; EndedLevigates turns it off.
				levigateManager.active = true;
				progress = Progress.SpawnedLevigates;
			}
			else if (ReachedTime(TimeInMusic, NoMoreLevigates, Progress.EndedLevigates)) {
				// At 3600 the guardian is recentred at speed 28, the ice and blue tint start, snow
				// replaces levigates and camera turbulence drops to 0.
				Guardian.CenterGuardian = true;
				Guardian.MoveTowardsCenter = true;
				
				Guardian.TargetSpeed = 28;
				
				SetPieceManager.StartIce();
				FadeToBlue();
				snowManager.active = true;
				levigateManager.active = false;
				
				cameraManager.TargetTurbulence = 0;
				progress = Progress.EndedLevigates;
			}
			else if (ReachedTime(TimeInMusic, Second * 65, Progress.Amoked))
			{
				Guardian.Amok = true;
				progress = Progress.Amoked;
			}
			else if (ReachedTime(TimeInMusic, EscapeTime, Progress.Escaped))
			{
				// At 4620 the camera and set-piece managers stop and the wind fades to -96. The
				// crash branch below then takes over.
				cameraManager.active = false;
				SetPieceManager.active = false;
				windSound.FadeTo(-96);
				progress = Progress.Escaped;
			}

			// case to allow the minor stuff to happen without me having to add extra hooks
			if (TimeInMusic >= TwigTime && TimeInMusic < EscapeTime)
			{
				// Each sub-timer gets time relative to its own start. The twig sequence runs from
				// 4080 until the escape, the turn-left manager from 1800 to 2099, and the crash
				// sequence after the escape or while it reports InProgress.
				cameraManager.ZoomOut();
				twigTimingManager.UpdateAt(TimeInMusic - TwigTime);
			}
			else if (TimeInMusic >= TurnLeftTime && TimeInMusic < (Second * 35))
			{
				// MaxX is captured once, on the first turn-left frame, from the camera's current
				// base X.
				if (!cameraManager.MaxX.HasValue)
					cameraManager.MaxX = cameraManager.CurrentBaseX;
				
				turnLeftManager.UpdateAtTime(TimeInMusic - TurnLeftTime);
				boulderManager.RemoveBoulderDanger();
			}
			else if (TimeInMusic > EscapeTime || crashSequenceManager.InProgress)
			{
				crashSequenceManager.UpdateAt(TimeInMusic - EscapeTime);
			}

			windSound.Update();
		}

		private void ActivateSpeedlines() => speedlineManager.active = true;
		private void DeactivateSpeedlines() => speedlineManager.active = false;

		private uint GetTicks()
		{
			// Before the song starts the clock is held at 0. Afterwards each call returns one more
			// than the stored value, so TimeInMusic advances one per Update.
			if (!startedPlayingMusic) return 0;

			// compensate for textureSpriteHandler's ticks +1 compared to music player's milliseconds
			return TimeInMusic + 1;
		}
		private void FadeToBlue()
		{
			// Raises FadeSpeed from the 1/9900 set at acceleration to 1/1000, toward a blue offset
			// and lower saturation.
			chaseHueManager.FadeSpeed = 1 / 1000f;
			chaseHueManager.TargetBOffset = 0.18f;
			chaseHueManager.TargetSaturationOffset = -0.28f;
		}
		private bool ReachedTime(uint ticks, int target, Progress wanted)
		{
			// Returns false when progress already equals wanted. It returns true once ticks pass
			// the target while an earlier stage is current, and otherwise within one tick either
			// side of the target. E.g. for target 120 it is true at 119, 120 or 121 whenever
			// progress is not the wanted stage.
			if (progress == wanted) return false;

			if (ticks > target && progress < wanted) return true;

			return target - 1 <= ticks && ticks <= target + 1;
		}

		/// <summary>
		/// Camera edges are padded by 500 units. The scrY overloads scale that padding by the same
		/// factor passed to the camera.
		/// </summary>
		public float GetCamTop() => level.cam.Top()-500;
		public float GetCamTop(float scrY) => level.cam.Top(scrY)-500*scrY;
		public float GetCamBot() => level.cam.Bottom()+500;
		public float GetCamBot(float scrY) => level.cam.Bottom(scrY)+500*scrY;
	}
}
