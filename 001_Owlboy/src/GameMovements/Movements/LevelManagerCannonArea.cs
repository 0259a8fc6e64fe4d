/*
 * Sets up the cannon area on load: the PenguinsAtCannon flag decides which penguin NPCs and
 * whether the ExamineCannon sprite stay, and the evening, night and morning colours get a darker,
 * red-leaning tint.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerCannonArea : LevelManager
    {
        public LevelManagerCannonArea(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // move npcs
            SetRelativeCutscenePos("Penguin1", -50);
            // Each of the five penguin sprites is destroyed while the flag is zero or below;
            // Penguin1 and Penguin3 get their cutscene position shifted by -50 first.
            if (Flag("PenguinsAtCannon") <= 0)
            {
                GetSprite("Penguin1").destroy();
            }
            if (Flag("PenguinsAtCannon") <= 0)
            {
                GetSprite("Penguin2").destroy();
            }
            SetRelativeCutscenePos("Penguin3", -50);
            if (Flag("PenguinsAtCannon") <= 0)
            {
                GetSprite("Penguin3").destroy();
            }
            if (Flag("PenguinsAtCannon") <= 0)
            {
                GetSprite("CheckerPenguin").destroy();
            }
            if (Flag("PenguinsAtCannon") <= 0)
            {
                GetSprite("CheckerPenguin1").destroy();
            }

            // cant talk to fake cannon
            GetSprite("ExamineCannon").canTalk = false;
            // The checks overlap at zero: a value of 0 destroys the penguins and ExamineCannon, a
            // positive value keeps only the penguins, a negative one keeps only ExamineCannon.
            if (Flag("PenguinsAtCannon") >= 0)
            {
                GetSprite("ExamineCannon").destroy();
            }

            // darker after dregder is defeated
            var dayNightCycle = GetAnimator<DayNightCycleManager>("DayNightCycleManager");
            dayNightCycle.SetColorEvening(220, 200, 200);
            dayNightCycle.SetColorNight(200, 180, 180);
            dayNightCycle.SetColorMorning(220, 200, 200);
        }
    }
}
