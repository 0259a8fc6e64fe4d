/*
 * Forces tutorial prompts on while the hero touches definedRectangles[0] and off at
 * definedRectangles[1], and keeps the sprite updating offscreen in between so the exit can still
 * be detected.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class TooltipForceChecker : SpriteAnimator
    {
        /// <summary>
        /// When true, reaching the exit rectangle turns this animator off for good.
        /// </summary>
        private bool deactivateOnExit;

        public TooltipForceChecker(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            deactivateOnExit = Parse.AsBool(args[0]);
        }

        public TooltipForceChecker(Level level, TextureSprite self)
            : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            if (level.hero.CollidesWith(self.definedRectangles[0]))
            {
                GameInfo.ForceTutorialPrompts = true;
                self.UpdateOffscreen = true;
            }

            // Checked after the entry rectangle, so overlapping both rectangles in one frame
            // leaves prompts off.
            if (level.hero.CollidesWith(self.definedRectangles[1]))
            {
                GameInfo.ForceTutorialPrompts = false;
                self.UpdateOffscreen = false;

                if (deactivateOnExit)
                {
                    active = false;
                }
            }

            base.Update(parent);
        }
    }
}
