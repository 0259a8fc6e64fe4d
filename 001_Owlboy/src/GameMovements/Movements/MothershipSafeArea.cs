/*
 * Turns off the level's alarm when the hero touches any of the sprite's defined rectangles while
 * the alarm is on. LoadAdditionalContent looks up the AlarmManager, so Update relies on that call
 * having run first. insideRects is the sprite's own definedRectangles list object, not a separate
 * copy.
 */
#region

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class MothershipSafeArea : SpriteAnimator
    {
        private readonly List<Rectangle> insideRects;
        private AlarmManager alarmManager;

        public MothershipSafeArea(Level level, TextureSprite self) : base(level, self)
        {
            insideRects = self.definedRectangles;
        }

        public override void LoadAdditionalContent()
        {
            alarmManager = level.Interactors.Is<AlarmManager>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            if (alarmManager.AlarmActive)
            {
                // One matching rectangle is enough; the loop keeps going, but further matches
                // don't change the result.
                bool heroIsInArea = false;
                foreach (Rectangle insideRect in insideRects)
                    if (level.hero.CollidesWith(insideRect))
                        heroIsInArea = true;

                if (heroIsInArea)
                    alarmManager.DeactivateAlarm();
            }
        }
    }
}
