/*
 * Hides and deactivates the obstacle sprites that lie in the first defined rectangle at load.
 * ShowFlippers makes them active again at scale 0, and later updates grow them back to full size.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class FlipperShower : SpriteAnimator
    {
        private IEnumerable<TextureSprite> flippers;

        private float scale = 1f;

        public FlipperShower(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // This is a deferred LINQ query, so each foreach filters the obstacle list again
            // rather than reusing the first result.
            flippers = level.obstacleList.Values.OfType<TextureSprite>().Where((TextureSprite ts) => ts.collisionRect.Intersects(self.definedRectangles[0]));
            foreach (TextureSprite item in flippers)
            {
                item.Visible = false;
                item.Active = false;
            }
        }

        public void ShowFlippers()
        {
            foreach (TextureSprite item in flippers)
            {
                item.Visible = true;
                item.Active = true;
                scale = 0f;
                item.SetScale(scale);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!base.active)
            {
                return;
            }
            // scale starts at 1, so Update does nothing until ShowFlippers resets it to 0. At 0.05
            // per tick the growth takes 20 ticks.
            if (scale == 1f)
            {
                return;
            }
            scale = Utility.StepTowards(scale, 0.05f, 1f);
            foreach (TextureSprite item in flippers)
            {
                item.Visible = true;
                item.SetScale(scale);
            }
        }
    }
}
