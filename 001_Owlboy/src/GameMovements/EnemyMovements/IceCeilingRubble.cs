/*
 * Drops spinning ice fragments from the top edge of a rectangle while active. Fragments come from
 * a pool of 10 and fall until they pass below the camera. Spawning waits 60 active updates, then
 * repeats every 10 updates plus a random amount.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    public class IceCeilingRubble : SpriteAnimator
    {
        private class IceFragment : BaseParticle
        {
            private readonly float rotateSpeed;

            public IceFragment(Level level, TextureSprite self) : base(level, self)
            {
                this.rotateSpeed = GamedevUtility.Utility.Randomize(0.1f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Downward speed grows by 0.04 each update.
                this.velocity.Y += 0.04f;
                this.velocity.Y = GamedevUtility.Utility.Max(this.velocity.Y, 5f);
                this.self.angle += this.rotateSpeed;
                this.UpdatePos();

                // The fragment is destroyed once its top is below the camera's bottom edge.
                if (this.self.RealDestRect.Top > this.level.cam.Bottom())
                {
                    this.self.destroy();
                }
            }
        }

        private readonly Pool<ReuseSprite> iceFragments;

        private Vector2 origPos;
        private Rectangle spawnRect;
        private int delay;

        public IceCeilingRubble(Level level, TextureSprite self) : base(level, self)
        {
            this.iceFragments = Pool.Populate<IceFragment>(level, 10, Sprites.IceFrags);
            // The sprite's first defined rectangle marks where fragments spawn.
            this.spawnRect = self.definedRectangles[0];
            this.delay = 60;
            this.origPos = self.Pos;
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!this.active)
            {
                return;
            }

            // If the sprite was moved, the spawn area shifts by the same offset so it follows.
            if (this.self.Pos != this.origPos)
            {
                var diff = this.self.Pos - this.origPos;
                this.spawnRect = this.spawnRect.WithOffset(diff);
                this.origPos = this.self.Pos;
            }

            // Counts only while active, so the countdown pauses when the animator is switched off.
            this.delay--;

            if (this.delay <= 0)
            {
                // A 1-high strip of the spawn area, which is its top edge.
                this.iceFragments.PlaceParticle(this.spawnRect.WithHeight(1), (GamedevUtility.NonNull<SpriteList>)this.self.Layer);
                this.delay = 10 + GamedevUtility.Utility.Randomize(10);
            }
        }
    }
}
