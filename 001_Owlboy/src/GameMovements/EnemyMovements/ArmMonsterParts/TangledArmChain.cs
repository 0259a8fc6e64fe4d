/*
 * Keeps a list of sprites linked like a chain so that neighbouring sprites do not stay more than
 * MaxDistance apart. Each update first walks from the tail toward the head, pulling every sprite's
 * predecessor toward it. It then walks from the head toward the tail, pulling every successor
 * toward it, so the forward pass has the final say. Each TangledChainPart carries its sub-unit
 * remainder between updates, so small corrections add up instead of being lost to integer
 * coordinates. Tick runs one update on demand.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements.ArmMonsterParts
{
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

            // Links neighbours; the first part gets no Previous and the last no Next.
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

            // Index 0 has no Previous, so the backward pass stops at 1; the forward pass stops
            // before the last part, which has no Next. Chains of zero or one sprite are left
            // untouched.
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

        /// <summary>
        /// Runs one update regardless of the active flag, then leaves the animator inactive even if
        /// it was active before.
        /// </summary>
        public void Tick()
        {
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
        /// Fraction of corrections not yet applied to the integer sprite coordinates, shared by
        /// this part's AdjustPrevious and AdjustNext. Example: an excess of 0.6 each update moves
        /// nothing the first time, then 1 unit with 0.2 carried.
        /// </summary>
        Vector2 cumulative;

        public TangledChainPart(TextureSprite self, TangledArmChain chain)
        {
            this.self = self;
            this.chain = chain;
        }

        public TangledChainPart Previous { get; set; }
        public TangledChainPart Next { get; set; }

        /// <summary>
        /// Pulls Previous toward this sprite by exactly the distance beyond MaxDistance, along the
        /// line from Previous to this one; Previous must be set.
        /// </summary>
        public void AdjustPrevious()
        {
            var prevSprite = Previous.self;
            var thisSprite = self;

            var dist = GamedevUtility.Geometry.PointDistance(thisSprite.X, thisSprite.Y, prevSprite.X, prevSprite.Y);

            if (dist > chain.MaxDistance)
            {
                var angle = GamedevUtility.Geometry.PointDirection(prevSprite.X, prevSprite.Y, thisSprite.X, thisSprite.Y);

                cumulative.X += GamedevUtility.Geometry.LengthDirX2(dist - chain.MaxDistance, angle);
                cumulative.Y += GamedevUtility.Geometry.LengthDirY2(dist - chain.MaxDistance, angle);

                // Only whole units are applied; the remainder stays in cumulative for the next
                // correction.
                prevSprite.X += (int)cumulative.X;
                prevSprite.Y += (int)cumulative.Y;

                cumulative.X -= (int)cumulative.X;
                cumulative.Y -= (int)cumulative.Y;
            }
        }

        /// <summary>
        /// Points the sprite along the chain; when both neighbours exist, the direction toward
        /// Previous is assigned last and wins.
        /// </summary>
        public void AdjustAngle()
        {
            TextureSprite prevSprite = null, nextSprite = null;

            if (Next != null)
            {
                nextSprite = Next.self;
            }

            if (Previous != null)
            {
                prevSprite = Previous.self;
            }

            if (nextSprite != null)
            {
                self.angle = GamedevUtility.Geometry.PointDirection(nextSprite.X, nextSprite.Y, self.X, self.Y);
            }

            if (prevSprite != null)
            {
                self.angle = GamedevUtility.Geometry.PointDirection(self.X, self.Y, prevSprite.X, prevSprite.Y);
            }
        }

        /// <summary>
        /// Mirror of AdjustPrevious: pulls Next toward this sprite by the distance beyond
        /// MaxDistance; Next must be set.
        /// </summary>
        public void AdjustNext()
        {
            var thisSprite = self;
            var nextSprite = Next.self;

            var dist = GamedevUtility.Geometry.PointDistance(thisSprite.X, thisSprite.Y, nextSprite.X, nextSprite.Y);

            if (dist > chain.MaxDistance)
            {
                var angle = GamedevUtility.Geometry.PointDirection(nextSprite.X, nextSprite.Y, thisSprite.X, thisSprite.Y);

                cumulative.X += GamedevUtility.Geometry.LengthDirX2(dist - chain.MaxDistance, angle);
                cumulative.Y += GamedevUtility.Geometry.LengthDirY2(dist - chain.MaxDistance, angle);

                nextSprite.X += (int)cumulative.X;
                nextSprite.Y += (int)cumulative.Y;

                cumulative.X -= (int)cumulative.X;
                cumulative.Y -= (int)cumulative.Y;
            }
        }
    }
}
