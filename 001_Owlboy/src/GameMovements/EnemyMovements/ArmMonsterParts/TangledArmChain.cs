using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements.ArmMonsterParts
{
    /// <summary>
    /// Chain that pulls links within MaxDistance in both directions: back to front, then front to
    /// back.
    /// </summary>
    public class TangledArmChain : SpriteAnimator, IChainMovement, ITickable
    {
        List<TangledChainPart> chainParts;

        public TangledArmChain(Level level, IEnumerable<TextureSprite> elements, float maxDistance)
            : base(level)
        {
            MaxDistance = maxDistance;
            chainParts = new List<TangledChainPart>();

            foreach (var element in elements)
            {
                chainParts.Add(new TangledChainPart(element, this));
            }

            for (int i = 0; i < chainParts.Count; i++)
            {
                var part = chainParts[i];

                if (i != 0)
                {
                    part.Previous = chainParts[i - 1];
                }

                if (i != chainParts.Count - 1)
                {
                    part.Next = chainParts[i + 1];
                }
            }
        }

        public float MaxDistance { get; set; }

        public Point AnchorPoint { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The backward pass pulls each link's previous toward it; the forward pass then pulls
            // each next link back, so both ends have a say.
            for (int i = chainParts.Count - 1; i > 0; i--)
            {
                var p = chainParts[i];
                p.AdjustPrevious();
            }

            for (int i = 0; i < chainParts.Count - 1; i++)
            {
                var p = chainParts[i];
                p.AdjustNext();
            }
        }

        public void Tick()
        {
            // Lets the chain be run once on demand while it stays inactive otherwise.
            active = true;
            Update(null);
            active = false;
        }
    }

    public class TangledChainPart
    {
        public TextureSprite self;

        TangledArmChain chain;

        /// <summary>
        /// Keeps the sub-pixel remainder, as positions take whole numbers only. Example: moves of
        /// 0.6 then 0.6 give 0 then 1, leaving 0.2.
        /// </summary>
        Vector2 cumulative;

        public TangledChainPart(TextureSprite self, TangledArmChain chain)
        {
            this.self = self;
            this.chain = chain;
        }

        public TangledChainPart Previous { get; set; }
        public TangledChainPart Next { get; set; }

        public void AdjustPrevious()
        {
            // Previous must be set; Update never calls this on index 0.
            var p1 = Previous.self;
            var p2 = self;

            var dist = GamedevUtility.Geometry.PointDistance((float)p2.X, (float)p2.Y, (float)p1.X, (float)p1.Y);

            if (dist > chain.MaxDistance)
            {
                var angle = GamedevUtility.Geometry.PointDirection((float)p1.X, (float)p1.Y, (float)p2.X, (float)p2.Y);

                cumulative.X += GamedevUtility.Geometry.LengthDirX2(dist - chain.MaxDistance, angle);
                cumulative.Y += GamedevUtility.Geometry.LengthDirY2(dist - chain.MaxDistance, angle);

                p1.X += (int)cumulative.X;
                p1.Y += (int)cumulative.Y;

                cumulative.X -= (int)cumulative.X;
                cumulative.Y -= (int)cumulative.Y;
            }
        }

        public void AdjustAngle()
        {
            TextureSprite p1 = null, p2 = null;

            if (Next != null)
            {
                p2 = Next.self;
            }

            if (Previous != null)
            {
                p1 = Previous.self;
            }

            if (p2 != null)
            {
                self.angle = GamedevUtility.Geometry.PointDirection((float)p2.X, (float)p2.Y, (float)self.X, (float)self.Y);
            }

            // When both neighbours exist, the previous one wins, as it is set last.
            if (p1 != null)
            {
                self.angle = GamedevUtility.Geometry.PointDirection((float)self.X, (float)self.Y, (float)p1.X, (float)p1.Y);
            }
        }

        public void AdjustNext()
        {
            var p1 = self;
            // Next must be set; Update never calls this on the last link.
            var p2 = Next.self;

            var dist = GamedevUtility.Geometry.PointDistance((float)p1.X, (float)p1.Y, (float)p2.X, (float)p2.Y);

            if (dist > chain.MaxDistance)
            {
                var angle = GamedevUtility.Geometry.PointDirection((float)p2.X, (float)p2.Y, (float)p1.X, (float)p1.Y);

                cumulative.X += GamedevUtility.Geometry.LengthDirX2(dist - chain.MaxDistance, angle);
                cumulative.Y += GamedevUtility.Geometry.LengthDirY2(dist - chain.MaxDistance, angle);

                p2.X += (int)cumulative.X;
                p2.Y += (int)cumulative.Y;

                cumulative.X -= (int)cumulative.X;
                cumulative.Y -= (int)cumulative.Y;
            }
        }
    }
}
