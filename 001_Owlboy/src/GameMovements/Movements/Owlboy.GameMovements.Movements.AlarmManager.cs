/*
 * Runs a level's pirate alarm: a red full-screen flash that pulses while the alarm is on, plus the
 * chase, alarm, door, event and music changes made when it switches. The constructor reads event
 * names and the flash layer from its arguments and registers itself as an interactor.
 * LoadAdditionalContent then collects the level's minions, doors and alarms, so it must run before
 * ActivateAlarm or DeactivateAlarm can reach them. Update pulses the flash each frame, scaled by
 * the factor from SetAlarmFadeFactor, and counts timer up while active or resets it to zero.
 * FanSpeed is raised by DeactivateAlarm and eased back down by Update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class AlarmManager : SpriteAnimator
    {
        public float FanSpeed { get; private set; }
        public bool NoAlarmOnThisLevel { get; set; } = false;
        public bool FadeOut { get; set; } = false;
        public bool AlarmActive { get; protected set; } = false;

        private readonly string eventNameSpotted;
        private readonly string eventNameGotAway;
        private readonly List<PirateMinionMovement> pirateMinions;
        private readonly List<AlarmDoor> alarmDoors;
        private readonly List<Alarm> alarms;
        private readonly TextureSprite sprFlash;
        private bool fadeInFlash = true;
        private bool isFlashActive = true;
        private bool isSoundActive = true;
        /// <summary>
        /// Scales the flash's peak and step sizes. At 1 the flash is at full strength; at zero or
        /// below, Update hides it while the alarm stays on.
        /// </summary>
        private float fadeFactor = 1; 
        /// <summary>
        /// Frames spent with the alarm active, reset to 0 whenever the inactive branch of Update
        /// runs. It is protected so subclasses can read and preset it.
        /// </summary>
        protected int timer = 0;
        /// <summary>
        /// Frames left before PlayMoveSound may play again; Update counts it down.
        /// </summary>
        private int moveSoundDelay = 0;
        private DarknessControlMovement darknessControl;

        public AlarmManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // A missing spotted or gotAway argument falls back to the event name doNothing. Both
            // names are registered on the level so StartEvent can find them.
            eventNameSpotted = args.GetMaybe<string>("spotted").OrElse("doNothing");
            eventNameGotAway = args.GetMaybe<string>("gotAway").OrElse("doNothing");
            LevelCreator.AddEvent(level, eventNameSpotted);
            LevelCreator.AddEvent(level, eventNameGotAway);
            self.UpdateOffscreen = true;
            // A 32x32 white texture, tinted red and stretched to 1024x768. Update keeps its corner
            // 32 pixels up and left of the camera's top-left.
            sprFlash = new TextureSprite(_spriteHandler, "white", 32, 32);
            sprFlash.X = 0;
            sprFlash.Y = 0;
            sprFlash.Tint = Color.Red;
            sprFlash.Alpha = 0f;
            sprFlash.SetDestinationRectWidth(1024);
            sprFlash.SetDestinationRectHeight(768);
            pirateMinions = new List<PirateMinionMovement>();
            alarmDoors = new List<AlarmDoor>();
            alarms = new List<Alarm>();
            // The first unnamed argument must name a key in level.layerDictionary; without it,
            // construction throws.
            if (args.UnnamedArgs.Length > 0 && args.UnnamedArgs[0].IsNotNull())
            {
                sprFlash.AddToLayer(level.layerDictionary[args.UnnamedArgs[0]]);
            }
            else
            {
                throw new ArgumentException("Please add a layerName in args to AlarmManager movement. Please.");
            }
            // An optional second argument equal to exactly "true" starts the level with the alarm
            // already on.
            if (args.Count > 1)
            {
                AlarmActive = args[1] == "true";
            }

            level.AddToInteractors(this);

            FanSpeed = Geometry.Rad(12);
        }

        /// <summary>
        /// Turning the flash off zeroes its alpha at once. After that, Update stops moving and
        /// pulsing the sprite until the flash is turned back on.
        /// </summary>
        public void SetFlashActive(bool a)
        {
            isFlashActive = a;
            if (!isFlashActive) sprFlash.Alpha = 0;
        }

        public override void LoadAdditionalContent()
        {
            var minions = level.Interactors.Are<PirateMinionMovement>();
            pirateMinions.AddRange(minions);
            var doors = level.Interactors.Are<AlarmDoor>();
            alarmDoors.AddRange(doors);
            var alarmList = level.Interactors.Are<Alarm>();
            alarms.AddRange(alarmList);

            // DarknessControl is optional. Without it darknessControl stays null and PlayMoveSound
            // plays nothing.
            if (level.npcList.ContainsKey("DarknessControl"))
            {
                darknessControl = level.npcList["DarknessControl"].MustGetAnimator<DarknessControlMovement>();
            }
        }

        public void ActivateAlarm()
        {
            // Repeat calls while already active do nothing, so chasing, alarm starts, door closing
            // and the spotted event happen once per activation.
            if (!AlarmActive)
            {
                fadeInFlash = true;
                AlarmActive = true;
                pirateMinions.ForEach(o => o.StartChasing());
                alarms.ForEach(o => o.Start());
                alarmDoors.ForEach(o => o.Close());
                StartEvent(eventNameSpotted);
                // Boss music starts only if it is not already playing; the ordinary music is
                // stopped either way.
                if (!AudioManager.isSoundPlaying("musicBossPirate"))
                {
                    AudioManager.PlaySound("AlarmManagerPirateBossMusic", "musicBossPirate");
                }
                AudioManager.StopMusic();
            }
        }

        public void PlayMoveSound()
        {
            // The delay of 2 is set even when no sound plays because the hero is outside darkness.
            // Update counts it down, which limits how often the sound can play.
            if (moveSoundDelay <= 0)
            {
                moveSoundDelay = 2;
                if (darknessControl != null && darknessControl.IsInsideDarkness)
                {
                    AudioManager.PlaySoundPitched("BombMove", "shoot1", Utility.Randomize(0.10f));
                }
            }
        }

        public void DeactivateAlarm()
        {
            // FanSpeed jumps to Rad(32) on every call, active or not. The inactive branch of
            // Update then lowers it by Rad(0.05) per frame until it reaches Rad(12).
            FanSpeed = Geometry.Rad(32);
            if (AlarmActive)
            {
                AlarmActive = false;
                alarms.ForEach(o => o.Stop());
                alarmDoors.ForEach(o => o.Open());
                StartEvent(eventNameGotAway);
                AudioManager.stopSound("musicBossPirate");
                // If the level has a LevelManagerDungeonPirate named LevelManager, that manager
                // restores the music. Otherwise ground music starts, unless it is already running.
                var maybeLevelManager = level.TryGetAnimator<LevelManagerDungeonPirate>("LevelManager");
                if (maybeLevelManager.HasValue)
                {
                    maybeLevelManager.Value.PlayNormalLevelMusic();
                }
                else
                {
                    if (!AudioManager.HasMusicGroundStarted())
                    {
                        AudioManager.PlayMusicGround(GameInfo.groundMusic, -32, 3, 0.5f, 0.5f, false, true);
                    }
                }
            }
        }

        public void SetAlarmFadeFactor(float f)
        {
            fadeFactor = f;
        }

        public override void Update(Sprite parent)
        {
            if (moveSoundDelay > 0)
            {
                moveSoundDelay--;
            }

            if (AlarmActive && !NoAlarmOnThisLevel)
            {
                if (isFlashActive)
                {
                    sprFlash.X = level.cam.getLeftScreenX() - 32;
                    sprFlash.Y = level.cam.getTopScreenY() - 32;
                }

                float fade = fadeFactor;

                // A fade of zero or less blanks the flash outright, but timer still counts.
                if (fade > 0)
                {
                    if (isFlashActive)
                    {
                        if (!FadeOut)
                        {
                            if (fadeInFlash)
                            {
                                // The flash rises 0.005·fade per frame up to 0.3·fade, then falls
                                // by the same step to 0, and repeats. The alarm sound plays on the
                                // frame alpha first crosses 0.18·fade on the way up, for example
                                // around frame 37 of 60 at fade 1. Its volume is 0 at fade 1 and
                                // −32 at fade 0.5.
                                bool alarmSound = (sprFlash.Alpha <= 0.18f * fade);
                                sprFlash.Alpha += 0.005f * fade;
                                if (alarmSound && sprFlash.Alpha > 0.18f * fade)
                                {
                                    var volume = 0 - (64 * (1 - fade));
                                    AudioManager.PlaySound("alarmSingle", "alarmSingle", volume);
                                }
                                if (sprFlash.Alpha >= 0.3f * fade)
                                {
                                    sprFlash.Alpha = 0.3f * fade;
                                    fadeInFlash = false;
                                }
                            }
                            else
                            {
                                sprFlash.Alpha -= 0.005f * fade;
                                if (sprFlash.Alpha <= 0f)
                                {
                                    sprFlash.Alpha = 0f;
                                    fadeInFlash = true;
                                }
                            }
                        }
                        else
                        {
                            // With FadeOut set, the pulse is replaced by a steady slide toward 0
                            // of 0.02·fade per frame.
                            sprFlash.Alpha = sprFlash.Alpha.StepTowards(0.02f * fade, 0f);
                        }
                    }
                }
                else
                {
                    sprFlash.Alpha = 0f;
                }

                timer++;
            }
            else
            {
                if (FanSpeed > Geometry.Rad(12))
                {
                    FanSpeed -= Geometry.Rad(0.05f);
                    if (FanSpeed <= Geometry.Rad(12))
                    {
                        FanSpeed = Geometry.Rad(12);
                    }
                }

                // This branch also runs when NoAlarmOnThisLevel blocks an active alarm, which
                // forces AlarmActive back to false and timer to 0.
                AlarmActive = false;
                timer = 0;
                if (isFlashActive)
                {
                    // Unscaled by fadeFactor, the flash drains 0.005 per frame and is left ready
                    // to fade in again when the alarm restarts.
                    sprFlash.Alpha -= 0.005f;
                    if (sprFlash.Alpha <= 0f)
                    {
                        sprFlash.Alpha = 0f;
                        fadeInFlash = true;
                    }
                }
            }

            base.Update(parent);
        }
    }
}
