/*
 * Types out a speech bubble's text one character per step. The constructors move the text into
 * storedText and blank displayText. Each Update looks up the current shown length in three maps:
 * pause values give a one-off pause, long pause values set the per-character delay, and event
 * values trigger in-speech effects on the target. Blips play as characters appear, with sound,
 * pitch and spacing picked by the target's spriteID, and a finish sound plays after the last
 * character. Finished turns true only once all text is shown and the countdown is at zero.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SpeechBubblePrinter : SpriteAnimator
    {
        private readonly SpeechBubbleSprite theSprite;
        private readonly TextureSprite target;
        private int delay;
        private int currentDelay;
        /// <summary>
        /// Both full constructors overwrite this with 1; SetCharDelay can change it later.
        /// </summary>
        private int DefaultDelay = 2;
        private int quietDelay;
        /// <summary>
        /// The first constructor keeps these empty maps. The longer constructors replace them with
        /// the caller's maps, and the five-argument one passes null event values.
        /// </summary>
        readonly Dictionary<int, int> pauseValues = new Dictionary<int, int>();
        readonly Dictionary<int, int> longPauseValues = new Dictionary<int, int>();
        readonly Dictionary<int, int> eventValues = new Dictionary<int, int>();
        bool isPaused;
        private bool effectBlocked;
        private bool finished;

        public SpeechBubblePrinter(SpriteHandler spriteHandler, SpeechBubbleSprite s) : base(spriteHandler)
        {
            s.storedText = s.displayText;
            s.displayText = "";
            theSprite = s;
            quietDelay = 0;
            DefaultDelay = 1;
            active = true;
        }

        public SpeechBubblePrinter(SpriteHandler spriteHandler, SpeechBubbleSprite s, TextureSprite target, Dictionary<int,int> pauseValues, Dictionary<int,int> longPauses) : this(spriteHandler, s, target, pauseValues, longPauses, null)
        {

        }

        public SpeechBubblePrinter(SpriteHandler spriteHandler, SpeechBubbleSprite s, TextureSprite target, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, Dictionary<int, int> eventValues) : base(spriteHandler)
        {
            this.pauseValues = pauseValues;
            this.eventValues = eventValues;
            this.target = target;
            active = true;
            s.storedText = s.displayText;
            s.displayText = "";
            longPauseValues = longPauses;
            theSprite = s;
            quietDelay = 0;
            DefaultDelay = 1;
        }

        /// <summary>
        /// Shows the whole text at once; Update then counts the remaining delay down and sets
        /// Finished.
        /// </summary>
        public void FinishInstantly() => theSprite.displayText = theSprite.storedText;

        public bool Finished => finished;
        public void SetCharDelay(int d) => DefaultDelay = d;

        public override void Update(Sprite parent)
        {
            var sbs = parent as SpeechBubbleSprite;

            if (sbs != null && active)
            {
                // currentDelay is never reset, so a long pause entry keeps slowing every later
                // character until another entry replaces it.
                if (delay == 0 && longPauseValues.ContainsKey(sbs.displayText.Length))
                {
                    currentDelay = longPauseValues[sbs.displayText.Length];
                }
                // isPaused stops the same pause from restarting when delay returns to 0. For
                // example, pause {5: 30} holds about 30 updates after 5 characters; then the 6th
                // character prints and isPaused clears.
                if (!isPaused && delay == 0 && pauseValues.ContainsKey(sbs.displayText.Length)) 
                {
                    isPaused = true;
                    delay = pauseValues[sbs.displayText.Length];
                } else if (sbs.displayText.Length < sbs.storedText.Length && delay == 0)
                {
                    isPaused = false;
                    finished = false;
                    effectBlocked = false;
                    // PlayBlipSound may reset quietDelay to 2 or 3, making those speakers blip on
                    // every second or third character. For other speakers it stays at or below
                    // zero, so every character blips.
                    quietDelay--;
                    if (quietDelay <= 0)
                    {
                        PlayBlipSound();
                    }
                    // Reveals one more character; the following wait is the larger of DefaultDelay
                    // and currentDelay.
                    sbs.displayText = sbs.storedText.Substring(0, sbs.displayText.Length + 1);
                    delay = Math.Max(DefaultDelay, currentDelay);
                }
                else 
                {
                    // Counts down the wait between characters; reaching zero with all text shown
                    // marks the print finished.
                    if (delay > 0)
                    {
                        delay--;
                    }
                    else
                    {
                        finished = true;
                    }
                }

                // After the last character, delay equals DefaultDelay on one frame: the frame the
                // last character appears or, when currentDelay is larger, the frame the countdown
                // passes through that value.
                if ((sbs.displayText.Length == sbs.storedText.Length) && (delay == DefaultDelay))
                {
                    AudioManager.PlaySound("SpeechBubblePrinterFinishText", "sndFinishText");
                    // Without a target, no speech animation check is made.
                    var speechChecker = target != null ? target.TryGetAnimator<SpeechAnimChecker>() : Option<SpeechAnimChecker>.None;
                    if (speechChecker.HasValue)
                    {
                        var s = speechChecker.Value;
                        s.CheckSpeechAnimEnd();
                    }
                }

                // Only the Impact case sets effectBlocked. The other events therefore run again on
                // each update while the shown length stays on their key; printing the next
                // character clears the block.
                if (!effectBlocked && eventValues != null && eventValues.ContainsKey(sbs.displayText.Length))
                {
                    InSpeechEffect(eventValues[sbs.displayText.Length]);
                }
            }
        }

        private void InSpeechEffect(int speechEvent)
        {
            switch (speechEvent)
            {
                case (int) InSpeechEvents.Impact:
                    var impact = new SpeechBubbleImpactMovement(level, theSprite, 1) {Timer = 20};
                    theSprite.AddAnimator(impact);
                    AudioManager.PlaySound("SpeechBubblePrinterImpact", "punch");
                    effectBlocked = true;
                    break;
                case (int) InSpeechEvents.PlayerLeap:
                    var speechChecker = target.TryGetAnimator<SpeechAnimChecker>();
                    if (speechChecker.HasValue)
                    {
                        var s = speechChecker.Value;
                        s.CheckSpeechAnimEnd();
                    }
                    break;
                case (int) InSpeechEvents.Stretch:
                    // Reuses the target's existing stretch effect, or adds one first, and then
                    // stretches by 0.1.
                    var stretchChecker = target.TryGetAnimator<StretchTweenEffect>();
                    if (stretchChecker.HasValue)
                    {
                        stretchChecker.Value.PerformStretch(0.1f);
                    }
                    else
                    {
                        var stretch = new StretchTweenEffect(level, target);
                        target.AddAnimator(stretch);
                        stretch.PerformStretch(0.1f);
                    }
                    break;
            }
        }

        /// <summary>
        /// These values match the integers stored in eventValues.
        /// </summary>
        enum InSpeechEvents
        {
            Impact = 1,
            PlayerLeap = 2,
            Stretch = 3,
        }

        private void PlayBlipSound()
        {
            int? offset = null;
            // With no target no blip plays, although quietDelay still counts down in Update.
            if (target != null)
            {
                var pitchDev = 0f;
                string sound;
                // This test runs before the switch, so any spriteID containing "Rasta" takes this
                // branch.
                if ((target.spriteID.Contains("Rasta")) || target.spriteID == "Pirate")
                {
                    sound = "speechPirate2";
                    offset = 6;
                    pitchDev = 0;
                    quietDelay = 2;
                }
                else
                {
                    switch (target.spriteID)
                    {
                        case "Asio":
                        case "AsioRival":
                        case "Strix":
                        case "CoolMentor":
                        case "YoungMentor":
                        case "PickupMentor":
                        case "Mentor":
                        case "Alphonse":
                        case "CamTarget":
                        case "austere":
                        case "aegolius":
                        case "noctae":
                        case "AsioAndProfessor":
                            sound = "speechDeep1";
                            offset = 5;
                            // Speakers in this group get a pitch shift of 0.4 plus a small random
                            // variation.
                            pitchDev = 0.4f + Utility.Randomize(0.05f);
                            quietDelay = 2;
                            break;
                        case "BossBody":
                            sound = "chaintimer07";
                            offset = -24;
                            pitchDev = Utility.Randomize(0.5f);
                            quietDelay = 3;
                            break;
                        case "NosyPirate":
                        case "Rasta":
                            sound = "speechPirate2";
                            offset = 4;
                            pitchDev = 0;
                            quietDelay = 2;
                            break;
                        case "Mechanic":
                        case "OldGuy":
                            sound = "speechLow";
                            offset = 6;
                            break;
                        case "Buccanary":
                            sound = "speechMiddle";
                            offset = 5;
                            break;
                        case "Mandolyn":
                            sound = "speechHigh";
                            offset = 5;
                            break;
                        case "Fib":
                        case "fibAncestor":
                            sound = "speechHigh";
                            offset = 5;
                            break;
                        case "Bomboman":
                            sound = "speechLow";
                            offset = 5;
                            pitchDev = 0.3f;
                            break;
                        case "Molstrom":
                            sound = "speechMolstrom";
                            offset = 6;
                            pitchDev = 0;
                            quietDelay = 2;
                            break;
                        default:
                            sound = "speechMiddle";
                            offset = 0;
                            break;
                    }
                }

                if (!offset.HasValue)
                {
                    AudioManager.PlaySound("SpeechBubblePrinterUnknownSound1", sound);
                }
                else
                {
                    // The sound key joins the sound name with the level's fileName; pitchDev and
                    // offset come from the branch chosen above.
                    AudioManager.PlaySoundPitched("TextBlip" + sound + level.fileName, sound, pitchDev, offset.Value, false);
                }
            }
        }
    }
}
