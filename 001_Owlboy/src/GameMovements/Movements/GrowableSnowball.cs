/*
 * Implements a snowball that the player can carry and throw, that rolls when the hero walks into
 * its side, that grows as it rolls, and that turns into a snowman when three are stacked. Each
 * snowball registers itself as an obstacle and a pickup in its constructor. LoadAdditionalContent
 * then collects every other snowball from the level's obstacle list, so all snowballs must be
 * constructed before it runs. Each tick, Update turns hero pushes into momentum, spins and moves
 * the sprite, and resizes its bounds through UpdateSize. It then checks for landing and stacking.
 * The top ball of a three-high stack blocks input, places a face during a screen flash, and stops
 * all three balls.
 */
namespace Owlboy.GameMovements.Movements
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.PlayerMovements;
    using GamedevUtility;
    using GameMovements.ItemMovements;
    using float_ = System.Single;

    internal class GrowableSnowball: PickUpItem
    {
        /// <summary>
        /// Width-to-height ratio of the texture, fixed at construction; UpdateSize multiplies size
        /// by it so the drawn bounds keep the texture's proportions.
        /// </summary>
        readonly float boundsRatio;
        float size;
        float momentum;
        /// <summary>
        /// Sub-pixel movement carried between ticks: only the whole part is applied to the integer
        /// sprite position, and the fraction stays here for the next tick.
        /// </summary>
        float cumulativeX;
        float cumulativeY;
        float lastSize;
        float maxSize;
        bool landedLast;
        List<GrowableSnowball> otherSnowballs;
        /// <summary>
        /// The snowball whose collision rectangle lies just under this one, rebuilt every tick by
        /// CheckSnowmanFormed; following these links downward gives the stack height.
        /// </summary>
        GrowableSnowball standingOn;

        public GrowableSnowball(Level level, TextureSprite self, Arguments args)
        : base(level, self, null, 0, 0, -1, false, 0)
        {
            // Starting height in pixels, 32 when the level arguments give no size.
            size = args.GetMaybe<int>("size").OrElse(32);
            boundsRatio = self.Width / (float)self.Height;
            maxSize = System.Math.Min(self.Width, self.Height);
            landedLast = false;

            // must be able to support other sprites
            self.ObstacleEnabled = true;
            // A one-entry array; UpdateSize overwrites entry 0 with a shrunken copy of the
            // collision rectangle each time the size changes.
            self.ObstacleCollisionList = new[] { self.collisionDefinition };

            UpdateSize();

            level.AddToObstacleList(self);

            // let player throw this thing
            level.AddToPickupList(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Only sprites already in the obstacle list are found, and every snowball is there
            // because each constructor adds itself.
            IEnumerable<Sprite> spriteWithSnowballs = level.obstacleList.Values.Where(spr => spr.HasAnimator<GrowableSnowball>());
            otherSnowballs = spriteWithSnowballs
                           .Select(spr => spr.SpriteAnimators.OfType<GrowableSnowball>().First())
                           .Where(sa => sa != this)
                           .ToList();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            // While carried, the ball stops blocking other sprites, and it blocks again once
            // dropped or thrown.
            self.ObstacleEnabled = !IsPickedUp;

            momentum += AddedMomentum();
            // Momentum stays within plus or minus 4 pixels per tick and loses a tenth each tick,
            // so from 4 it falls below 1 after 14 ticks (4 × 0.9^14 ≈ 0.92) once the hero stops
            // pushing.
            momentum = Utility.Clamp(momentum, -4, 4);

            var rotation = RotationBy(momentum);
            self.angle -= rotation;
            momentum *= 0.9f;

            cumulativeX += momentum;

            var moveX = (int)cumulativeX;
            if (Utility.Abs(moveX) > 0)
            {
                // Each whole pixel rolled adds a fiftieth of a pixel to the height, so rolling 50
                // pixels adds 1.
                size += Utility.Abs(moveX) / 50f;
                size = Utility.Max(size, maxSize);
                UpdateSize();
            }

            // UpdateSize can change cumulativeX and cumulativeY, so the whole steps are read again
            // after it.
            moveX = (int)cumulativeX;
            var moveY = (int)cumulativeY;
            self.X += moveX;
            self.Y += moveY;
            // Keeps only the fraction: 1.7 leaves 0.7, and -1.7 leaves -0.7 because the cast
            // truncates toward zero.
            cumulativeX -= (int)cumulativeX;
            cumulativeY -= (int)cumulativeY;

            // Draw order follows height on screen, so a ball lower down gets a smaller zOrder.
            self.zOrder = -self.Y;

            LeaveTrace(moveX);
            CheckLanded();
            CheckSnowmanFormed();
        }

        void CheckLanded()
        {
            var landed = grav.CheckBottom(null);
            if (!landedLast && landed)
            {
                // Spawns white particles only on the tick the ball goes from airborne to grounded,
                // passing the current size along.
                level.effects.CreatePixelParticleEffect(self.X, self.Y, 20, Rad.FromDeg(-90), 90, (int)size, Color.White, 1, 3, .05f, .025f, .05f, 0);
            }
            landedLast = landed;
        }

        void CheckSnowmanFormed()
        {
            standingOn = null;
            if (IsPickedUp) return;
            // The probe line sits 12 pixels below this ball's collision rectangle. If its left
            // edge, centre or right edge falls inside another ball's rectangle, this ball stands
            // on that one. When several match, the last one in the list wins.
            var bottomY = self.collisionRect.Bottom + 12;
            foreach (var otherSnowball in otherSnowballs)
            {
                var otherRect = otherSnowball.self.collisionRect;
                var l = otherRect.Contains(self.collisionRect.Left, bottomY);
                var c = otherRect.Contains(self.collisionRect.Center.X, bottomY);
                var r = otherRect.Contains(self.collisionRect.Right, bottomY);
                if (l || c || r)
                {
                    standingOn = otherSnowball;
                }
            }

            // Counts this ball plus each link below it, so only the top ball of a three-high stack
            // reaches 3; the middle ball counts 2 and the bottom ball 1.
            var length = 1;
            var standingNext = this.standingOn;
            while (standingNext != null)
            {
                length++;
                standingNext = standingNext.standingOn;
            }

            // figure out where this snowball goes and take its root as an imaginary parent
            if (length == 3)
            {
                // Player input stays blocked from now until the 200 delay has run, so the hero
                // cannot move while the face is swapped in.
                level.heroMove.InputDisabled.AddRequest("growablesnowball");
                Delay(60, () => level.MainGameFrame.SetScreenFlashEffect(Color.Black, 0f, -0.02f)); // zork style
                Delay(149, () => PlaceFace(standingNext));// just before the flash
                Delay(150, () => level.MainGameFrame.SetScreenFlashEffect(Color.Black, 1, 0.02f));
                Delay(200, () => level.heroMove.InputDisabled.CancelRequest("growablesnowball"));
                // Stops this ball's own updates at once; the balls below it are stopped in
                // PlaceFace.
                this.active = false;
            }
        }

        void PlaceFace(GrowableSnowball standingNext)
        {
            GrowableSnowball parent = null;
            this.active = false;
            // The argument is replaced here, so the walk always starts from this ball's
            // standingOn.
            standingNext = standingOn;
            while (standingNext != null)
            {
                standingNext.active = false;
                // When a ball has nothing under it, ?? keeps that ball, so after the loop parent
                // is the bottom of the stack.
                parent = standingNext.standingOn ?? standingNext;
                standingNext = standingNext.standingOn;
            }
            this.active = false;

            self.X = parent.self.X;
            standingNext = standingOn;
            // Lines up every ball below this one on the bottom ball's X, as this ball was just
            // above, so the snowman stands straight.
            while (standingNext != null)
            {
                standingNext.active = false;
                standingNext.self.X = parent.self.X;
                standingNext = standingNext.standingOn;
            }

            // The eyes go 4 pixels above this top ball's centre and 8 pixels to each side; the
            // carrot's mid-left origin sits 4 pixels below the centre.
            var y = self.Y - 4;
            var dist = 8;

            // snowman
            TextureSprite.CreateSprite(level, "black", 4, 4, self.X - dist, y, self.Layer, true);
            TextureSprite.CreateSprite(level, "black", 4, 4, self.X + dist, y, self.Layer, true);
            var nose = TextureSprite.CreateSprite(level, "Misc\\carrot_32x16", 32, 16, self.X, y + 8, self.Layer, true);
            nose.setOriginMidLeft();
            nose.SetScale(0.7f);
        }

        /// <summary>
        /// Measures the direction from the centre to the offset (momentum, size) against 90
        /// degrees, so the same momentum turns a larger ball by a smaller angle.
        /// </summary>
        Rad RotationBy(float momentum)
        {
            var zero = Rad.FromDeg(90);
            var rad = new Rad(Geometry.PointDirection(self.X, self.Y, self.X + momentum, self.Y + this.size));
            return rad - zero;
        }

        float AddedMomentum()
        {
            var output = 0f;
            var heroGrav = level.heroMove.PlayerGravity;
            var landed = heroGrav.CheckBottom(null);
            if (landed && hero.Y > self.collisionRect.Bottom - 5)
            {
                var detector = self.collisionRect;
                detector.Inflate(4, 0);
                if (hero.CollidesWith(detector))
                {
                    if (self.X < hero.X) output = -level.heroMove.maxRunningSpeed;
                    if (hero.X < self.X) output = level.heroMove.maxRunningSpeed;
                }
            }
            return output;
        }

        void LeaveTrace(float moveX)
        {
            // A tick with no horizontal move leaves no trail; otherwise the spray leans at -20 or
            // -160 degrees depending on the direction of travel.
            if (moveX == 0) return;

            var dir = moveX > 0 ? Rad.FromDeg(-20) : Rad.FromDeg(-160);
            var amount = Utility.Abs(moveX);
            level.effects.CreatePixelParticleEffect(self.X, self.collisionRect.Bottom, 4, dir, 20, 0, Color.White, amount - 1, amount + 2, 0.1f, 0.025f, 0.05f, 0);
        }

        void UpdateSize()
        {
            // For example, a 32 by 48 texture gives a boundsRatio of about 0.667, so a size of 32
            // yields bounds of 21 by 32.
            var wider = (int)(size * boundsRatio);
            var taller = (int)(size);
            self.SetDestinationRectBounds(wider, taller);
            self.setOriginMiddle();

            var w = self.DestinationRect.Width;
            var h = self.DestinationRect.Height;
            self.SetCollisionDefinition(-w / 2, -h / 2, w, h);

            // must be able to support other sprites
            var rect = self.collisionDefinition;
            // Inflate(-12, -12) takes 12 pixels off every side, so a 21 by 32 ball blocks with
            // only a 0 by 8 core after truncation... the obstacle box is 24 pixels narrower and
            // shorter than the drawn ball.
            rect.Inflate(-12, -12);
            self.ObstacleCollisionList[0] = rect;

            self.Width = w;
            self.Height = h;
            grav.RecalculateDetectors(self, 0);

            // Half of the size change goes into both accumulators. Growing by 2 subtracts 1, which
            // raises the centre by half the growth so the bottom stays put. On the constructor's
            // call lastSize is still 0, so a size of 32 queues -16 on both axes.
            cumulativeX += (lastSize - size) / 2f;
            cumulativeY += (lastSize - size) / 2f;

            lastSize = size;
        }
    }
}
