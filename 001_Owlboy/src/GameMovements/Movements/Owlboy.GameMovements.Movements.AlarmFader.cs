/*
 * Scales the alarm manager's fade by where the hero stands inside this sprite's first defined
 * rectangle. LoadAdditionalContent looks up the level's AlarmManager animator. Each Update, while
 * the hero overlaps that rectangle, it turns the hero's position into a factor along one axis and
 * passes it to SetAlarmFadeFactor. Outside the rectangle nothing is sent, so the last factor stays
 * in force.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AlarmFader : SpriteAnimator
    {
        private enum Direction
        {
            RIGHT, DOWN, LEFT, UP
        }


        private Direction direction;
        private AlarmManager alarm;
        public AlarmFader(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            direction = Direction.RIGHT;
        }

        public override void LoadAdditionalContent()
        {
            // Update uses alarm on every frame the hero overlaps, so this must run first, and the
            // level needs an NPC entry keyed AlarmManager.
            alarm = level.npcList["AlarmManager"].MustGetAnimator<AlarmManager>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            var r = self.definedRectangles[0];

            if (level.hero.Intersects(r))
            {
                float x = 0;
                // LEFT and UP use one minus the factor, so the fade runs the opposite way along
                // the same axis as RIGHT and DOWN.
                switch (direction)
                {
                    case Direction.LEFT:
                        x = 1 - Utility.GetPosFactor(r, level.hero.Pos).X;
                        break;
                    case Direction.RIGHT:
                        x = Utility.GetPosFactor(r, level.hero.Pos).X;
                        break;
                    case Direction.UP:
                        x = 1 - Utility.GetPosFactor(r, level.hero.Pos).Y;
                        break;
                    case Direction.DOWN:
                        x = Utility.GetPosFactor(r, level.hero.Pos).Y;
                        break;
                }
                alarm.SetAlarmFadeFactor(x);
            }
        }
    }
}
