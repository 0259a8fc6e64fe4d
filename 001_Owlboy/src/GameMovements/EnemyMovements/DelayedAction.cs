/*
 * A one-shot delay. Each frame while active it counts down, and when the count reaches zero it
 * runs the action and then removes itself from its sprite's animator list. A starting delay of
 * zero or less never fires.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DelayedAction : SpriteAnimator
    {
        private int delay;
        private Action action;

        public DelayedAction(Level level, TextureSprite self, int delay, Action action) : base(level, self)
        {
            this.self = self;
            this.action = action;
            this.delay = delay;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            if (delay > 0)
            {
                delay--;
                if (delay == 0)
                {
                    // The action runs before removal, so it still sees this animator attached.
                    action();
                    OnTimeZero();
                }
            }
        }

        private void OnTimeZero()
        {
            self.SpriteAnimators.Remove(this);
        }
    }
}
