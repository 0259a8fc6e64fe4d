/*
 * Crossfades a day cue and a night cue by driving two volume factors between 0 and 1 on each
 * update. The constructor reads one fade flag per argument, and Update matches those flags by
 * index to the sprite's defined rectangles, so touching a rectangle sets whether the music fades
 * in. While fading in, the factor for the current time of day from DayNightCycleManager rises and
 * the other falls; otherwise both fall, and the cues stop at zero. Both cues are started and
 * stopped together, so only their volumes set the balance. SetForceFade, SetFadePerStep and
 * SetDayThemeVol let other code override the fade.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
	
    public class TroposMusicManager : SpriteAnimator
    {
        private readonly GameCue dayTheme;
        private readonly GameCue nightTheme;

        /// <summary>
        /// Entry i decides whether touching definedRectangles[i] fades the music in (true) or out
        /// (false), so an index past its length throws.
        /// </summary>
        private readonly bool[]		fadeInArray;
        /// <summary>
        /// Volume factors from 0 (silent) to 1 (full), turned into cue volumes at the end of
        /// Update.
        /// </summary>
        private float               dayFactor;
        private float				nightFactor;
        /// <summary>
        /// Reset to 0.0025 whenever the hero touches a rectangle, and dropped to 0.0005 once the
        /// current theme reaches full volume.
        /// </summary>
        private float				dayFactorStep;
        private float				nightFactorStep;
        /// <summary>
        /// Kept between updates, so leaving every rectangle leaves the last fade direction in
        /// place.
        /// </summary>
        private bool				fadeIn;
        private bool                isHurry;
        private bool isSlowTransition;
        /// <summary>
        /// Set by SetDayThemeVol; nothing in this class clears it.
        /// </summary>
        private bool isEnteringTropos;
        private float oldTime;
        public bool isForceFade;
		
        private DayNightCycleManager dayManager;
		
        public TroposMusicManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            dayTheme = new GameCue("musicTropos");
            nightTheme = new GameCue("musicTroposNight");

            dayFactorStep = 0.05f;
            nightFactorStep = 0.05f;
			
            fadeInArray = new bool[args.Count];
            for (int i = 0; i < args.Count; i++)
            {
                // Only the part after the first ':' is read; an argument without ':' throws
                // IndexOutOfRangeException.
                string[] line = args[i].Split(':');
                fadeInArray[i] = line[1] == "in" || line[1] == "true";
            }
			
            // Updating off-screen keeps the fade running while the sprite itself is out of view.
            self.UpdateOffscreen = true;
        }
		
        public override void LoadAdditionalContent()
        {
            // Requires a DayNightCycleManager NPC in the level; Update reads the time from it on
            // every call.
            dayManager = level.npcList["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>();

            bool start = false;
            for (int i = 0; i < self.definedRectangles.Count; i++)
            {
                var rect = self.definedRectangles[i];
                if (rect.Intersects(level.hero.collisionRect))
                {
                    start = true;
                }
            }

            // Calculate correct values from day time
            float time = dayManager.GetTime();
            bool isNight = (time >= 1260f && time < 1440f) || time < 240f;
            // Seeds oldTime, so the first Update compares against the time at load.
            oldTime = time;

            // If the hero starts inside any rectangle, both cues start silent at -96, so Update's
            // fade-in raises them from zero without restarting them.
            if (start)
            {
                dayTheme.Play();
                nightTheme.Play();
                dayTheme.SetVolume(-96f);
                nightTheme.SetVolume(-96f);
            }
			
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// While this is true, Update takes the fade-out branch even inside fade-in rectangles.
        /// </summary>
        public void SetForceFade(bool forceFade)
        {
            isForceFade = forceFade;
        }
		
        public override void Update(Sprite parent)
        {
            // Only fadeStep is used below; at 0.0025 per update, a factor takes 400 updates to go
            // from 0 to 1.
            float fadeStep = 0.0025f;
            float quickFadeStep = fadeStep * 2;
            float slowFadeStep = fadeStep * 0.5f;

            float time = dayManager.GetTime();

            // Night here spans 1260 up to 1440, plus every value below 480.
            bool isNight = (time >= 1260f && time < 1440f) || time < 480f;
            bool wasNight = (oldTime >= 1260f && oldTime < 1440f) || oldTime < 240f;
            oldTime = time;

            // If the hero overlaps several rectangles, the last one in the list decides fadeIn.
            for (int i = 0; i < self.definedRectangles.Count; i++)
            {
                var rect = self.definedRectangles[i];
                if (rect.Intersects(level.hero.collisionRect))
                {
                    dayFactorStep = fadeStep;
                    nightFactorStep = fadeStep;
                    if (fadeInArray[i])
                    {
                        fadeIn = true;
                    }
                    else
                    {
                        fadeIn = false;
                    }
                }
            }

            if (fadeIn && !isForceFade)
            {
                // Increase self's cue, decrease opposing cue
                if (dayTheme.IsPlaying())
                {
                    // The outgoing theme falls at half the incoming one's step. Once the incoming
                    // factor reaches 1, both steps drop to 0.0005, a fifth of the normal rate,
                    // until the hero touches a rectangle again.
                    if (isNight)
                    {
                        dayFactor = Utility.StepTowards(dayFactor, dayFactorStep * 0.5f, 0.0f);
                        nightFactor = Utility.StepTowards(nightFactor, nightFactorStep, 1.0f);

                        if (nightFactor >= 1.0f)
                        {
                            dayFactorStep = 0.0005f;
                            nightFactorStep = 0.0005f;
                        }
                    }
                    else
                    {
                        dayFactor = Utility.StepTowards(dayFactor, dayFactorStep, 1.0f);
                        nightFactor = Utility.StepTowards(nightFactor, nightFactorStep * 0.5f, 0.0f);

                        if (dayFactor >= 1.0f)
                        {
                            dayFactorStep = 0.0005f;
                            nightFactorStep = 0.0005f;
                        }
                    }
                }
                else
                {
                    // Cues that aren't playing restart together from silence; after SetDayThemeVol
                    // has run, the day factor restarts at 0.5 instead.
                    dayTheme.Play();
                    nightTheme.Play();
                    dayFactor = 0.0f;
                    nightFactor = 0.0f;
                    dayFactorStep = fadeStep;
                    nightFactorStep = fadeStep;
                    if (isEnteringTropos)
                        dayFactor = 0.5f;
                }

            }
            else
            {
                // Fading out uses whatever steps are current, including the slow 0.0005 ones, and
                // stops the cues only once both factors are 0.
                if (dayTheme.IsPlaying())
                {
                    dayFactor = Utility.StepTowards(dayFactor, dayFactorStep, 0.0f);
                    nightFactor = Utility.StepTowards(nightFactor, nightFactorStep, 0.0f);
					
                    if (dayFactor <= 0.0f && nightFactor <= 0.0f)
                    {
                        dayTheme.Stop();
                        nightTheme.Stop();
                    }
                }
            }

            // A factor of 0 gives -96 and 1 gives 3; with the linear tween, 0.5 lands at -46.5.
            float dayInterpolatedFactor = Tween.ByFunction(-96.0f, 3f, dayFactor, Tween.LinearTween);
            dayTheme.SetVolume(dayInterpolatedFactor);
            float nightInterpolatedFactor = Tween.ByFunction(-96.0f, 3f, nightFactor, Tween.LinearTween);
            nightTheme.SetVolume(nightInterpolatedFactor);

            base.Update(parent);
        }

        /// <summary>
        /// Overrides the steps until the hero next touches a rectangle or the cues restart, both of
        /// which reset them to 0.0025.
        /// </summary>
        public void SetFadePerStep(float fadePerDay, float fadePerNight)
        {
            dayFactorStep = fadePerDay;
            nightFactorStep = fadePerNight;
        }

        /// <summary>
        /// Puts the day factor at full at once and marks the case in which a cue restart begins the
        /// day factor at 0.5.
        /// </summary>
        public void SetDayThemeVol(float v)
        {
            dayFactor = 1f;
            isEnteringTropos = true;
        }
    }
}
