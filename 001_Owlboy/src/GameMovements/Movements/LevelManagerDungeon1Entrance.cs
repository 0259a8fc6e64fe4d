/*
 * Configures the dungeon entrance on load: gives the day-night phases one fixed colour, sets the
 * coin speeds of two chests, and keeps, moves or removes the DarkFigure and PenguinRoll sprites
 * based on saved flags.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerDungeon1Entrance : LevelManager
    {
        public LevelManagerDungeon1Entrance(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // if we did the cannon penguins, it be getting dark outside
            var dayNightCycle = GetAnimator<DayNightCycleManager>("DayNightCycleManager");
            // Evening, night, morning and sunrise all get the same (160, 140, 120), so the tint
            // does not change between these phases.
            dayNightCycle.SetColorEvening(160, 140, 120);
            dayNightCycle.SetColorNight(160, 140, 120);
            dayNightCycle.SetColorMorning(160, 140, 120);
            // no spoilers
            dayNightCycle.SetColorSunrise(160, 140, 120);

            var chestPulley1 = level.storedSprites["ChestPulley1"].GetAnimator<ChestPulley>();
            chestPulley1.SetCoinSpeed(1, 2);
            var chest1 = level.storedSprites["Chest1"].GetAnimator<ChestPulley>();
            chest1.SetCoinSpeed(1, 3);

            // Any DarkFigureConvos count above zero removes the figure.
            if (Flag("DarkFigureConvos") > 0)
            {
                TryDestroy("DarkFigure");
            }

            // The flag picks PenguinRoll's spot: 1, 2 and 3 move it to fixed coordinates, 4
            // destroys it, and any other value, such as 0, leaves it where the level placed it.
            int penguinRollLocation = Flag("Penguins\\meetPenguinRoll");
            var penguinRoll = level.storedSprites["PenguinRoll"].GetAnimator<PenguinRoll>();
            if (penguinRollLocation == 1)
            {
                penguinRoll.SetPos(1430, 1738);
            }
            if (penguinRollLocation == 2)
            {
                penguinRoll.SetPos(1773, 1754);
            }
            if (penguinRollLocation == 3)
            {
                penguinRoll.SetPos(2012, 1754);
            }
            if (penguinRollLocation == 4)
            {
                TryDestroy("PenguinRoll");
            }
        }
    }
}
