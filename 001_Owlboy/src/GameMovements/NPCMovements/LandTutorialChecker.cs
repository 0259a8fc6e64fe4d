using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Script that waits until the player is within its dedicated area and pops up the "press button to land" tutorial pop-up.
    /// </summary>
    public class LandTutorialChecker : SpriteAnimator
    {
        public LandTutorialChecker(Level level, TextureSprite self) : base(level, self)
        {
            // Does nothing until activated elsewhere.
            active = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active == false) return;
            // Needs the hero inside the first rectangle and flying; the tutorial then shows once.
            if (level.hero.Intersects(self.definedRectangles[0]) && level.heroMove.IsFlying)
            {
                // The prompt names the control for whichever input the player is using.
                if (Input.mouseControl)
                {
                    level.guiRender.SetTutorial("land", "mouseRight", "", true);
                }
                else
                {
                    level.guiRender.SetTutorial("land", "A", "", true);
                }
                active = false;
            }
        }
    }
}
