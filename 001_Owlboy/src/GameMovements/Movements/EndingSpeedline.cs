/*
 * A pooled particle that Place makes visible at 0.4 alpha, after which each Update fades it with
 * Utility.StepTowards, moves it and destroys it once its bottom edge is above the camera's top.
 * Requeue hands it back to the pool passed in at construction, so the particle can be reused.
 */
#region

using GamedevUtility;
using Owlboy.ScreenManagement;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class EndingSpeedline : Particle
    {
        private readonly Pool<EndingSpeedline> pool;

        /// <summary>
        /// Alpha starts at 0, so the particle stays invisible until Place raises it.
        /// </summary>
        public EndingSpeedline(Level level, TextureSprite self, Pool<EndingSpeedline> pool) : base(level, self)
        {
            this.pool = pool;
            self.setOriginMiddle();
            self.Alpha = 0;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            self.Alpha = Utility.StepTowards(self.Alpha, 0.01f, 0f);
            UpdatePos();

            if (self.RealDestRect.Bottom < level.cam.Top()) self.destroy();
        }

        public override void Place()
        {
            base.Place();
            self.Alpha = 0.4f;
        }

        public override void Requeue()
        {
            pool.Requeue(this);
        }
    }
}
