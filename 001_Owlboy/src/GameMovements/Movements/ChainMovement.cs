/*
 * Simulates chains of sprites. Each ChainPart wraps one sprite and links to its neighbours, and
 * ChainMovement owns the ordered list and steps it once per update. A step ticks each part and
 * pulls neighbours back within MaxDistance, from the tail toward the anchor and also the other way
 * when both directions are checked. It then turns each sprite to lie along the chain and runs any
 * per-part Gravity. InflexibleChainPart replaces the pull with a rigid link of fixed length whose
 * bend is limited to MaxBend, and InflexibleChain drives such parts anchor first.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ChainMovement : SpriteAnimator, IChainMovement, ITickable
    {
        /// <summary>
        /// Ordered from the anchor at index 0 to the tail; PointToPrevious and PointToNext set the
        /// Previous and Next links from this order.
        /// </summary>
        protected List<ChainPart> elements;
        private float maxDist;
        private float maxBend;
        private bool pointToNext;
        private bool checkBothDirections;

        public ChainMovement(IEnumerable<TextureSprite> sprites) : this(MovementCreator.buildingSprites, sprites) { }

        /// <summary>
        /// Runs after the chained constructor has built and linked the parts, so the flags set by
        /// RegisterPartsBothDirections replace those set by PointToPrevious.
        /// </summary>
        public ChainMovement(IEnumerable<TextureSprite> sprites, bool checkBothDirections) : this(sprites)
        {
            this.checkBothDirections = checkBothDirections;
            RegisterPartsBothDirections();
        }

        public ChainMovement(Level level, IEnumerable<TextureSprite> sprites, bool checkBothDirections, bool inflexible) : this(level, inflexible, sprites)
        {
            this.checkBothDirections = checkBothDirections;
            RegisterPartsBothDirections();
        }
        /// <summary>
        /// Number of leading parts that Update processes; -1 means the whole list. CutOffPart sets
        /// it.
        /// </summary>
        private int chainLength = -1;
        public ChainMovement(SpriteHandler spriteHandler, IEnumerable<TextureSprite> sprites) : base(spriteHandler)
        {
            InitChainParts(sprites);
            // With MaxDistance at -1, dist > MaxDistance holds for every pair, so each pair counts
            // as too far apart until a caller sets a distance.
            MaxDistance = -1;
        }

        public ChainMovement(Level level, bool inflexible, IEnumerable<TextureSprite> sprites) : base(level.sprites)
        {
            InitChainParts(sprites, inflexible);
            MaxDistance = -1;
        }

        /// <summary>
        /// Every part except the last takes its angle from its next neighbour, and the last takes
        /// it from its previous one, since it has no Next for AdjustAngle to read.
        /// </summary>
        private void RegisterPartsBothDirections()
        {
            if (checkBothDirections)
            {
                for (var i = 0; i < elements.Count; i++)
                {
                    var part = elements[i];
                    part.PointFromNext = true;
                    part.PointToPrevious = false;
                    if (i == elements.Count - 1)
                    {
                        part.PointFromNext = false;
                        part.PointToPrevious = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one part per sprite, inflexible when asked, then links them with PointToPrevious;
        /// subclasses may override it to build other parts.
        /// </summary>
        protected virtual void InitChainParts(IEnumerable<TextureSprite> sprites, bool inflexible = false)
        {
            elements = new List<ChainPart>();
            if (!inflexible)
            {
                foreach (var spr in sprites)
                {
                    var element = new ChainPart(spr);
                    elements.Add(element);
                }
            }
            else
            {
                foreach (var spr in sprites)
                {
                    var element = new InflexibleChainPart(spr);
                    elements.Add(element);
                }
            }
            PointToPrevious();
        }


        /// <summary>
        /// Makes every part face its next neighbour, while the last, having no Next, faces away
        /// from its previous one in AdjustAngle. Existing Next links are kept. It reads
        /// Elements[Count - 2], so it needs at least two parts.
        /// </summary>
        public void PointToNext()
        {
            int i;
            for (i = 0; i < Elements.Count - 1; i++)
            {
                var current = Elements[i];
                var next = Elements[i + 1];
                if (current.Next == null)
                    current.Next = next;
                current.PointToNext = true;
            }
            var lastPoint = Elements[Elements.Count - 1];
            var secondToLast = Elements[Elements.Count - 2];
            lastPoint.Previous = secondToLast;
            lastPoint.PointToNext = true;
        }

        /// <summary>
        /// Links each part to both neighbours. The anchor takes its angle from its next part, and
        /// every other part faces its previous part.
        /// </summary>
        public void PointToPrevious()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                if (i > 0)
                {
                    element.Previous = elements[i - 1];
                    element.PointToPrevious = true;
                }
                else
                {
                    element.PointFromNext = true;
                }
                if (i < elements.Count - 1)
                    element.Next = elements[i + 1];
            }
        }

        public float MaxBend
        {
            get
            {
                return maxBend;
            }
            // Casts every part to InflexibleChainPart, so it suits only chains built inflexible; a
            // plain ChainPart makes the cast throw InvalidCastException.
            set
            {
                maxBend = value;
                foreach (var spr in Elements)
                {
                    var inflexibleChain = (InflexibleChainPart)spr;
                    inflexibleChain.MaxBend = value;
                }
            }
        }

        public float MaxDistance
        {
            get
            {
                return maxDist;
            }
            // maxDist is written only inside the loop, so on an empty chain the getter keeps its
            // previous value.
            set
            {
                foreach (var spr in elements)
                {
                    maxDist = value;
                    spr.MaxDistance = value;
                }
            }
        }

        public List<ChainPart> Elements
        {
            get
            {
                return elements;
            }
        }

        /// <summary>
        /// A Locked part is never moved by a neighbour's AdjustPrevious or AdjustNext.
        /// </summary>
        public bool LockAnchor
        {
            set
            {
                Elements[0].Locked = value;
            }
        }

        /// <summary>
        /// Gravity i goes to part i + 1, so the anchor never gets one; the list may hold at most
        /// Count - 1 entries, or the index runs past the end.
        /// </summary>
        public List<Gravity> Gravities
        {
            set
            {
                for (int i = 0; i < value.Count; i++)
                {
                    var gravity = value[i];
                    Elements[i + 1].Gravity = gravity;
                }
            }
        }

        public bool IntegerPrecision
        {
            set
            {
                foreach (var spr in Elements)
                {
                    spr.IntegerPrecision = value;
                }
            }
        }

        /// <summary>
        /// Pulling runs from the tail down to index 1, each part moving its predecessor, so a
        /// displacement at the tail passes along every link toward the anchor in the same update.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                int elementsCount = elements.Count;
                // After CutOffPart(3), only parts 0 to 2 are ticked, pulled and turned; the rest
                // are left where they are.
                if (chainLength != -1)
                {
                    elementsCount = chainLength;
                }
                for (var i = elementsCount - 1; i >= 0; i--)
                {
                    var spr = elements[i];
                    spr.Tick();
                }
                for (var i = elementsCount - 1; i >= 1; i--)
                {
                    var spr = elements[i];
                    spr.AdjustPrevious();
                }
                // The forward pass pulls each next part back toward its predecessor, so movement
                // of the anchor also reaches the tail within one update.
                if (checkBothDirections)
                {
                    for (var i = 0; i < elementsCount; i++)
                    {
                        var spr = elements[i];
                        spr.AdjustNext();
                    }
                }
                for (var i = 0; i < elementsCount; i++)
                {
                    var spr = elements[i];
                    spr.AdjustAngle();
                }
                // Gravity runs after the distance passes, so any position change it makes is
                // constrained only on the next update.
                for (var i = 0; i < elementsCount; i++)
                {
                    var spr = elements[i];
                    if (spr.Gravity != null)
                        spr.Gravity.Update(spr.self);
                }
            }
        }

        /// <summary>
        /// Forces one update whatever the active flag held and leaves the animator inactive
        /// afterwards.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }

        /// <summary>
        /// The index counts parts from the anchor; the part at that index and all beyond it stop
        /// being simulated.
        /// </summary>
        public void CutOffPart(int index)
        {
            chainLength = index;
        }
    }

    public class ChainPart : SpriteAnimator
    {
        /// <summary>
        /// Sub-pixel remainders of the pulls. Sprite positions are whole pixels, so the fraction
        /// carries into the next pull instead of being dropped.
        /// </summary>
        protected Vector2 cumulativeNext;
        protected Vector2 cumulativePrevious;

        public ChainPart(TextureSprite sprite) : this(MovementCreator.buildingSprites, sprite) { }
        public ChainPart(Level level, TextureSprite spr) : this(level.sprites, spr) { }
        public ChainPart(SpriteHandler spriteHandler, TextureSprite sprite) : base(spriteHandler, sprite)
        { }

        public Gravity Gravity { get; set; }
        public bool Locked { set; get; }
        public float MaxDistance { set; get; }
        public ChainPart Next { set; get; }
        public ChainPart Previous { set; get; }
        public bool PointFromNext { set; get; }
        public bool PointToPrevious { set; get; }
        public bool PointToNext { set; get; }
        public bool IntegerPrecision { set; get; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) { return; };
        }

        /// <summary>
        /// Pulls the previous part toward this one when they are more than MaxDistance apart.
        /// Example: 10 pixels apart with MaxDistance 6 adds the 4-pixel excess to the remainder
        /// along the line from the previous sprite to this one. The previous sprite moves by the
        /// whole-pixel part, and the fraction stays in cumulativePrevious.
        /// </summary>
        public virtual void AdjustPrevious()
        {
            TextureSprite prevSpr = null;
            if (Previous == null)
                return;
            prevSpr = Previous.self;
            float dist = Geometry.PointDistance(self.X, self.Y, prevSpr.X, prevSpr.Y);
            if (dist > MaxDistance)
            {
                float dir = Geometry.PointDirection(prevSpr.X, prevSpr.Y, self.X, self.Y);
                cumulativePrevious.X += Geometry.LengthDirX2(dist - MaxDistance, dir);
                cumulativePrevious.Y += Geometry.LengthDirY2(dist - MaxDistance, dir);
                // A locked neighbour stays put, but the remainder is still added and trimmed
                // below.
                if (Previous != null && !Previous.Locked)
                {
                    prevSpr.X += (int)cumulativePrevious.X;
                    prevSpr.Y += (int)cumulativePrevious.Y;
                }
                // With IntegerPrecision the fraction is discarded each time, so any movement under
                // one pixel along an axis is lost.
                if (IntegerPrecision)
                {
                    cumulativePrevious.X = 0;
                    cumulativePrevious.Y = 0;
                    return;
                }
                cumulativePrevious.X -= (int)cumulativePrevious.X;
                cumulativePrevious.Y -= (int)cumulativePrevious.Y;
            }
        }

        /// <summary>
        /// Sets this sprite's angle from its neighbours. With PointToNext it faces the next part,
        /// or, lacking one, points along the line from the previous part through itself. Otherwise
        /// PointFromNext and PointToPrevious apply in turn, and when both are set the second wins.
        /// Each branch reads the neighbour it uses, so that neighbour must exist.
        /// </summary>
        public void AdjustAngle()
        {
            TextureSprite nextSpr = null;
            TextureSprite prevSpr = null;
            if (Next != null)
            {
                nextSpr = Next.self;
            }
            if (Previous != null)
            {
                prevSpr = Previous.self;
            }
            if (PointToNext)
            {
                if (Next != null)
                {
                    self.angle = Geometry.PointDirection(self.X, self.Y, nextSpr.X, nextSpr.Y);
                    return;
                }
                self.angle = Geometry.PointDirection(prevSpr.X, prevSpr.Y, self.X, self.Y);
            }
            else
            {
                if (PointFromNext)
                {
                    self.angle = Geometry.PointDirection(nextSpr.X, nextSpr.Y, self.X, self.Y);
                }
                if (PointToPrevious)
                {
                    self.angle = Geometry.PointDirection(self.X, self.Y, prevSpr.X, prevSpr.Y);
                }
            }
        }


        /// <summary>
        /// Mirror of AdjustPrevious for the next part, which keeps its own remainder in
        /// cumulativeNext.
        /// </summary>
        public virtual void AdjustNext()
        {
            TextureSprite nextSpr = null;
            if (Next == null)
                return;
            nextSpr = Next.self;
            float dist = Geometry.PointDistance(self.X, self.Y, nextSpr.X, nextSpr.Y);
            if (dist > MaxDistance)
            {
                float dir = Geometry.PointDirection(nextSpr.X, nextSpr.Y, self.X, self.Y);
                cumulativeNext.X += Geometry.LengthDirX2(dist - MaxDistance, dir);
                cumulativeNext.Y += Geometry.LengthDirY2(dist - MaxDistance, dir);
                if (Next != null && !Next.Locked)
                {
                    nextSpr.X += (int)cumulativeNext.X;
                    nextSpr.Y += (int)cumulativeNext.Y;
                }
                if (IntegerPrecision)
                {
                    cumulativeNext.X = 0;
                    cumulativeNext.Y = 0;
                    return;
                }
                cumulativeNext.X -= (int)cumulativeNext.X;
                cumulativeNext.Y -= (int)cumulativeNext.Y;
            }
        }

        /// <summary>
        /// Runs one update with active forced on; ChainMovement.Update calls it for each part
        /// before the distance passes.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
    }

    /// <summary>
    /// Does not call the base update, so it ignores active, chainLength and gravity and ticks
    /// nothing. Each part, going from the anchor outward, places its next part, and then the angles
    /// are set.
    /// </summary>
    public class InflexibleChain : ChainMovement
    {
        public InflexibleChain(Level level, IEnumerable<TextureSprite> sprites) : base(level, true, sprites)
        {

        }
        public override void Update(Sprite parent)
        {
            for (int i = 0; i < Elements.Count; i++)
            {
                var spr = Elements[i];
                spr.AdjustNext();
            }
            foreach (var spr in Elements)
            {
                spr.AdjustAngle();
            }
        }

    }

    /// <summary>
    /// A link with a fixed length and a limited bend. Instead of only pulling when too far, it sets
    /// its neighbour's exact position.
    /// </summary>
    public class InflexibleChainPart : ChainPart
    {
        public InflexibleChainPart(TextureSprite sprite) : base(sprite) { }
        public float MaxBend { get; set; }

        /// <summary>
        /// Keeps the previous part between MaxDistance - 1 and MaxDistance away and within MaxBend
        /// of this sprite's angle. Outside that band, or when bent too far, the previous sprite is
        /// placed exactly MaxDistance away. The direction is turned to ±MaxBend from this sprite's
        /// angle if the bend was too large. Example with MaxDistance 8: 7.4 is left alone, while
        /// 6.5 or 8.5 snaps to 8.
        /// </summary>
        public override void AdjustPrevious()
        {
            if (Previous == null)
                return;
            var prevSpr = Previous.self;
            var dist = Geometry.PointDistance(self.X, self.Y, prevSpr.X, prevSpr.Y);
            var dir = Geometry.PointDirection(self.X, self.Y, prevSpr.X, prevSpr.Y);
            var currentBend = dir - self.angle;
            var adjustBend = ShouldAdjustBend(currentBend);
            float maxDist = MaxDistance;
            if (adjustBend || dist < maxDist - 1 || dist > MaxDistance)
            {
                var newDist = maxDist;
                if (adjustBend)
                {
                    dir = AdjustedBendAngle(currentBend) + self.angle;
                }
                // Here the field holds the whole offset from this sprite, not a running remainder.
                cumulativePrevious = Geometry.ToVector(newDist, dir);
                if (Previous != null && !Previous.Locked)
                {
                    prevSpr.SetPosition(self.Pos + cumulativePrevious);
                }
            }
        }

        /// <summary>
        /// Same placement as AdjustPrevious, applied to the next part, which also takes the link
        /// direction as its angle. Within the band the next part is only turned to face away from
        /// this one. When a correction is needed but the next part is Locked, it is neither moved
        /// nor turned.
        /// </summary>
        public override void AdjustNext()
        {
            if (Next == null)
                return;
            var nextSpr = Next.self;
            var dist = Geometry.PointDistance(self.X, self.Y, nextSpr.X, nextSpr.Y);
            var dir = Geometry.PointDirection(self.X, self.Y, nextSpr.X, nextSpr.Y);
            var currentBend = dir - self.angle;
            var adjustBend = ShouldAdjustBend(currentBend);

            float maxDist = MaxDistance;
            if (adjustBend || dist < maxDist - 1 || dist > MaxDistance)
            {
                var newDist = maxDist;
                if (adjustBend)
                {
                    dir = AdjustedBendAngle(currentBend) + self.angle;
                }
                cumulativeNext = Geometry.ToVector(newDist, dir);
                if (Next != null && !Next.Locked)
                {
                    nextSpr.SetPosition(self.Pos + cumulativeNext);
                    nextSpr.angle = dir;
                    return;
                }
            }
            else
            {
                nextSpr.angle = Geometry.PointDirection(self.Pos, nextSpr.Pos);
            }
        }

        private bool ShouldAdjustBend(float currentBend)
        {
            // Wrapping catches raw differences just under plus or minus 2π, which really
            // are small bends when wrapped.
            return Utility.Abs(MathHelper.WrapAngle(currentBend)) > MaxBend;
        }

        /// <summary>
        /// Returns the clamped bend: +|MaxBend| for a positive wrapped bend, -|MaxBend| otherwise.
        /// Example: MaxBend 0.5, self.angle 0 and a link direction of 1.2 give 0.5, so the
        /// neighbour is placed at angle 0.5.
        /// </summary>
        private float AdjustedBendAngle(float currentBend)
        {
            float angle = 0;
            currentBend = MathHelper.WrapAngle(currentBend);
            if (currentBend > 0)
            {
                angle = Utility.Abs(MaxBend);
            }
            else
            {
                angle = -Utility.Abs(MaxBend);
            }

            return angle;
        }
    }
}
