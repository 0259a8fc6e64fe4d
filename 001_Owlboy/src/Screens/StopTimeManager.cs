/*
 * Counts down a fixed number of its own updates and then exits the given screen; StopTimeScreen
 * ends this way.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;


namespace Owlboy.Screens
{
    public class StopTimeManager : SpriteAnimator
    {
        GameScreen screen;

        int steps;

        public StopTimeManager(Level level, TextureSprite self, int steps, GameScreen screen) : base(level, self)
        {
            this.screen = screen;
            this.steps = steps;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                base.Update(parent);

                //Update internal values
                if (steps > 0)
                {
                    // Only a positive count is decremented, so a start of 0 or less never exits
                    // the screen; the exit fires on the update that reaches 0.
                    steps--;
                    if (steps <= 0)
                    {
                        screen.ExitScreen();
                    }
                }
            }
        }
    }
}
