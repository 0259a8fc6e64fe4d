/*
 * Applies per-frame vertical motion to a TextureSprite and answers collision queries for it. Each
 * Update first lets level.col probe and settle the floor. It then changes the stored vertical
 * speed: toward MaxFallSpeed normally, or toward zero from either sign when ConvergeToZero is set.
 * Finally it moves the sprite one pixel at a time, running collision checks between steps. The
 * shared collision flags decide whether each pixel step is allowed, and force, a scaled view of
 * gravity, drives the bounce and crush handling after the move. The public Check methods run the
 * same level.col queries on demand, falling back to the owning sprite.
 */
#region Using Statements

using GamedevUtility;
using Microsoft.Xna.Framework;
using System;
using Owlboy.ScreenManagement.SpriteClasses;

#endregion

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    ///     Handles gravity for a TextureSprite
    /// </summary>
    public class Gravity : Shadow
    {
        public bool willAffectSwitches = true;
        /// <summary>
        /// When false, Update skips the whole frame while the parent's collision rectangle lies
        /// outside the camera's overall bounding box.
        /// </summary>
        public bool ActiveOffScreen = true;

        /// <summary>
        /// Indices into the collision array, 0 to 3 in the order right, up, left, down.
        /// </summary>
        public const int RIGHT = 0;
        public const int UP = 1;
        public const int LEFT = 2;
        public const int DOWN = 3;

        /// <summary>
        /// Four flags indexed by the direction constants; verticalMovement reads UP and DOWN to
        /// allow or block each pixel step, and the ConvergeToZero branch of Update reads DOWN.
        /// </summary>
        public bool[] collision;             //keeps track of collision
        /// <summary>
        /// Static, so one list sized for 100 entries is shared by every Gravity instance and handed
        /// to each level.col check.
        /// </summary>
        private static readonly FastClearList<Sprite> obstacleReuse = new Owlboy.ScreenManagement.SpriteClasses.FastClearList<Sprite>(100);
        /// <summary>
        /// Acceleration is added only while gravity is below this cap, so the last add can
        /// overshoot it, e.g. 6.9 + 0.16 = 7.06.
        /// </summary>
        private float maxFallSpeed = 7f;
        /// <summary>
        /// Vertical speed in pixels per frame; positive values step the sprite toward larger Y, and
        /// the integer part becomes the pixel step count each frame.
        /// </summary>
        public float gravity;
        /// <summary>
        /// Fraction of force kept, with its sign flipped, when Bounce is on and the sprite hits a
        /// floor or ceiling.
        /// </summary>
        public float Bounciness = 0.5f;
        public float MaxFallSpeed
        {
            get
            {
                return maxFallSpeed;
            }
            set
            {
                maxFallSpeed = value;
            }
        }

        /// <summary>
        /// Acceleration actually applied each frame; Update raises it by 0.01 per frame until it
        /// reaches MaxPull, so setting it lower makes the pull ramp up gradually.
        /// </summary>
        private float m_pullDelay;
        public float PullDelay
        {
            get
            {
                return m_pullDelay;
            }
            set
            {
                m_pullDelay = value;
            }
        } 

        /// <summary>
        /// When set, upward steps ignore collision[UP], and ceiling hits neither stop nor bounce
        /// the sprite.
        /// </summary>
        public bool IgnoreTop;
        public bool IgnoreSlopes;
        public bool IgnorePlatforms;

        /// <summary>
        /// Fraction of gravity carried across frames while FloatingPointPrecision is on. Example:
        /// gravity 0.4 for three frames banks 0.4, 0.8, then 1.2, so the third frame moves one
        /// extra pixel and keeps 0.2.
        /// </summary>
        private float cumulativeY;

        private bool floatPrecision;

        /// <summary>
        /// Upper limit for PullDelay's ramp; the constructor sets 0.16.
        /// </summary>
        private float m_maxPull;

        public float MaxPull
        {
            get
            {
                return m_maxPull;
            }
            set
            {
                m_maxPull = value;
            }
        }

        /// <summary>
        /// Frames to skip after base.Update before any gravity logic runs; it drops by one per
        /// frame.
        /// </summary>
        public int ActiveDelay;

        /// <summary>
        /// For any composite gravity, use 2xAdjustment. i.e. 1/6 a for 1/3a composite
        /// </summary>
        public float GravityAdjustment;
        /// <summary>
        /// Pulls the speed toward zero from either sign instead of accelerating downward.
        /// </summary>
        public bool ConvergeToZero;
        /// <summary>
        /// Skips the level.col probes and moves the sprite freely in verticalMovement.
        /// </summary>
        public bool IgnoreCollisions;
        public bool IgnoreHorizontalCollisions;
        public bool OnlyFloors;
        public bool PushesAwayFromCrush;
        /// <summary>
        /// Makes Update return early while leaving speed, pull and flags untouched.
        /// </summary>
        public bool TemporarilyDisabled;

        /// <summary>
        /// Used only when the sprite handler has no camera.
        /// </summary>
        private Room currentRoom;

        public bool FloatingPointPrecision
        {
            get
            {
                return floatPrecision;
            }
            set
            {
                // Turning precision off drops any banked fraction, so a later re-enable starts
                // from zero.
                floatPrecision = value;
                if(!floatPrecision)
                {
                    cumulativeY = 0;
                }
            }
        }

        /// <summary>
        /// Reads the camera's room whenever a camera exists, otherwise the local field; the setter
        /// writes both so they stay in step.
        /// </summary>
        public Room CurrentRoom
        {
            get
            {
                if (_spriteHandler.Camera != null)
                    return _spriteHandler.Camera.currentRoom;
                return currentRoom;
            }
            set
            {
                if (_spriteHandler.Camera != null)
                    _spriteHandler.Camera.currentRoom = value;
                currentRoom = value;
            }
        }

        /// <summary>
        /// Starts active with all four flags cleared and PullDelay equal to MaxPull, so full pull
        /// applies from the first frame.
        /// </summary>
        public Gravity(SpriteHandler spriteHandler, Tile[,] colMap) : base(spriteHandler)
        {
            active = true;
            collision = new bool[4];
            clear(collision);            //clear the collision array

            collisionMap = colMap;

            movementType = "Gravity";
            MaxPull = 0.16f;
            PullDelay = MaxPull;
        }

        /// <summary>
        /// Adds a fixed 13-pixel extension below the rectangle. For a 20x30 rectangle at (0,0), the
        /// bottom detector sits at Y 43 and each side detector is 30 + 13 - 3 = 40 tall.
        /// </summary>
        public void SetDetectors(Rectangle rect)
        {
            detectorBottom = new Rectangle(rect.X, rect.Y + rect.Height + 13, rect.Width, 2);
            detectorTop = new Rectangle(rect.X, rect.Y, rect.Width, 2);
            detectorRight = new Rectangle(rect.X + rect.Width + 1, rect.Y + 1, 2, (rect.Height + 13) - 3);
            detectorLeft = new Rectangle(rect.X - 1, rect.Y + 1, 2, (rect.Height + 13) - 3);
        }

        /// <summary>
        /// Same layout without the fixed extension: the bottom detector sits on the rectangle's
        /// bottom edge, top and bottom are 2 pixels wider, and side heights use customHeightOffset,
        /// e.g. height 30 with offset 0 gives 27.
        /// </summary>
        public void SetDetectorsNoSillyOffset(Rectangle rect, int customHeightOffset = 0)
        {
            int x = rect.X;
            int y = rect.Y;
            int width = rect.Width;
            int height = rect.Height;

            int right = x + width;
            int bottom = y + height;

            detectorBottom = new Rectangle(x, bottom, width + 2, 2);
            detectorTop = new Rectangle(x, y, width + 2, 2);
            detectorRight = new Rectangle(right + 1, y + 1, 2, (height + customHeightOffset) - 3);
            detectorLeft = new Rectangle(x - 1, y + 1, 2, (height + customHeightOffset) - 3);
        }

        /// <summary>
        /// Builds the detectors from the sprite's collisionDefinition; heightOffset moves only the
        /// bottom detector and the side heights.
        /// </summary>
        public void RecalculateDetectors(TextureSprite t,int heightOffset = 0)
        {
            int x = t.collisionDefinition.X;
            int y = t.collisionDefinition.Y;
            int width = t.collisionDefinition.Width;
            int height = t.collisionDefinition.Height;

            int right = x + width;
            int bottom = y + height;

            detectorBottom = new Rectangle(x, bottom + heightOffset, width + 2, 2);
            detectorTop = new Rectangle(x, y, width + 2, 2);
            detectorRight = new Rectangle(right + 1, y + 1, 2, (height + heightOffset) - 3);
            detectorLeft = new Rectangle(x - 1, y + 1, 2, (height + heightOffset) - 3);
        }

        /// <summary>
        /// Resets all values in the provided boolean array to false
        /// </summary>
        /// <param name="array"></param>
        protected void clear(bool[] array)
        {
            // Runs from 0 to the upper bound inclusive, so an array of any length is fully reset.
            for (var i = 0; i <= array.GetUpperBound(0); i++)
            {
                var boolean = array[i];        //get ref to the value in the array
                boolean = false;                //reset it to false
                array[i] = boolean;             //put it back into the array
            }
        }

        #region Update

        /// <summary>
        /// When true, floor or ceiling hits reverse force scaled by Bounciness instead of zeroing
        /// it.
        /// </summary>
        public bool Bounce { get; set; }

        /// <summary>
        /// Cleared at the start of each verticalMovement call and set only in the bounce branch, so
        /// it reflects the latest call.
        /// </summary>
        public bool JustBounced { get; set; }
        /// <summary>
        /// Setting force stores value times 1.08 into gravity, so force 2 gives gravity 2.16; its
        /// sign always matches gravity, which the hit tests rely on.
        /// </summary>
        public float force
        {
            get { return gravity / 1.08f; }
            set { gravity = value * 1.08f; }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var mover = parent as TextureSprite;

            // The delay is spent before the enabled and parent checks, so it counts down even for
            // a disabled gravity or a non-texture parent.
            if (ActiveDelay > 0)
            {
                ActiveDelay--;
                return;
            }

            if (mover == null || !active || !level.GravityEnabled || TemporarilyDisabled) return;        //ignore if we're disabled or the parent sprite isn't texture

            if (!ActiveOffScreen && !_spriteHandler.Camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
                return;

            // While rising or at rest, maxHeight is refreshed to parent.Y plus the bottom
            // detector's Y.
            if(gravity <= 0)
            {
                maxHeight = parent.Y + detectorBottom.Y;
            }

            // Floor probes run before the speed update below, which reads collision[DOWN] in the
            // ConvergeToZero case.
            if (!IgnoreCollisions)
            {
                level.col.CheckBottom(parent, this, obstacleReuse);
                level.col.CheckAndFixBottomObstacles( mover, this ); 
            }

            // Ramp example: PullDelay 0.06 with MaxPull 0.16 reaches the cap after about 10
            // frames, and the clamp stops it from passing MaxPull.
            if(PullDelay < MaxPull)
            {
                PullDelay += 0.01f;
                if(PullDelay > MaxPull)
                {
                    PullDelay = MaxPull;
                }
            }

            if (!ConvergeToZero)
            {
                if (gravity < MaxFallSpeed)
                {
                    // Math.Max keeps a negative PullDelay from pushing upward; GravityAdjustment
                    // is a one-frame extra that is reset below.
                    gravity += Math.Max(PullDelay, 0) + GravityAdjustment;
                }
            }
            else
            {
                // Negative speed is raised and clamped at 0. Positive speed is lowered toward 0 in
                // the air, or zeroed at once when a floor is flagged.
                if (gravity < 0)
                {
                    gravity += Math.Max(PullDelay, 0) + GravityAdjustment;
                    if (gravity > 0)
                    {
                        gravity = 0;
                    }
                }
                else if (gravity > 0)
                {
                    if (!collision[DOWN] || IgnoreCollisions)
                    {
                        gravity -= Math.Max(PullDelay, 0) + GravityAdjustment;
                        if (gravity < 0)
                            gravity = 0;
                    }
                    else
                    {
                        if (gravity >= 0)
                        {
                            gravity = 0;
                        }
                    }
                }
            }

            // GravityAdjustment lasts one Update, so a caller must set it again every frame it
            // should apply.
            GravityAdjustment = 0;

            StartSeconds = _spriteHandler.CurrentElapsedTime;
            if (FloatingPointPrecision)
            {
                // Only the fractional part is banked; for gravity -0.4 the cast truncates toward
                // zero, so the fraction is -0.4 and the bank builds up upward.
                var subUnit = gravity - (int)gravity;
                cumulativeY += subUnit;
            }
            // Steps are the whole part of gravity plus the whole part of the bank. Example: bank
            // 0.5 plus gravity 2.7 gives bank 1.2 and 2 + 1 = 3 pixels, and the next line leaves
            // 0.2.
            verticalMovement((int)gravity + (int)cumulativeY, mover);
            if (FloatingPointPrecision)
            {
                cumulativeY -= (int)(cumulativeY);
            }

            // Crushing reads force after the move, so a landing that zeroed force does not crush.
            CheckCrushing(mover, force);
        }

        /// <summary>
        /// Acts only for sprites enabled as obstacles with an obstacle list, and only while moving
        /// down; each crushable whose collision rectangle meets the bottom detector, offset by the
        /// sprite's position, receives CrushFromAbove(this).
        /// </summary>
        public void CheckCrushing(TextureSprite parent, float fallSpeed)
        {
            if (parent.ObstacleEnabled && parent.ObstacleCollisionList != null)
            {
                if (fallSpeed > 0)
                {
                    foreach (var crushable in level.gravityCrushableSprites)
                    {
                        if (detectorBottom.WithOffset(self.Pos).Intersects(crushable.self.collisionRect))
                        {
                            crushable.CrushFromAbove(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles vertical movement and triggering collision flags
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="parent"></param>
        protected void verticalMovement(int steps, Sprite parent)
        {
            JustBounced = false;
            if (IgnoreCollisions)
            {
                // Collision-free path: one pixel per iteration until steps reaches zero, leaving
                // the flags, JustBounced aside, and force unchanged.
                while (steps != 0)
                {
                    if (steps > 0)
                    {
                        parent.Y += 1;
                        steps--;
                    }
                    else if (steps < 0)
                    {
                        parent.Y -= 1;
                        steps++;
                    }
                }

                //don't do any collision checking, and perform particle movement through different logic
                return;
            }

            // Every iteration consumes one step whether or not the sprite could move, so a blocked
            // sprite does not loop forever. Downward moves need DOWN clear; upward moves need UP
            // clear unless IgnoreTop is set.
            while (steps != 0)
            {
                //perform movement check
                if (!collision[DOWN] && steps > 0)
                {
                    parent.Y += 1;
                }
                else if (!collision[UP] || IgnoreTop)
                {
                    if (steps < 0)
                    {
                        parent.Y -= 1;
                    }
                }

                //perform agnostic checks
                level.col.CheckTop(parent, this);

                if (steps > 0)
                {
                    steps--;
                }
                else
                {
                    steps++;
                }

                // FixBottom and CheckBottom run after the step count changes and before the loop
                // tests collision[DOWN] again.
                level.col.FixBottom(parent, this, obstacleReuse);
                level.col.CheckBottom(parent, this, obstacleReuse);
            }

            // A hit counts only in the direction of travel: a floor hit only while falling, a
            // ceiling hit only while rising with the top not ignored.
            bool hitBottom = force > 0 && collision[DOWN];
            bool hitTop = !IgnoreTop && force < 0 && collision[UP];
            if(hitBottom || hitTop)
            {
                if (Bounce)
                {
                    JustBounced = true;
                    force = -force * Bounciness;
                    // Weak floor bounces stop dead. Force 0.8 with Bounciness 0.5 gives -0.4,
                    // which is at least -0.5, so force becomes 0; force 2 gives -1 and keeps
                    // bouncing.
                    if (hitBottom && force >= -0.5f)
                    {
                        force = 0;
                    }
                }
                else
                {
                    force = 0;
                }
                
            }
        }

        #endregion



        #region perform collision checks on demand
        /// <summary>
        /// Check if the parent sprite has hit a wall on the left side
        /// </summary>
        /// <param name="s">Sprite to check. Defaults to parent</param>
        public bool CheckLeft(Sprite s = null)
        {
            // A null argument falls back to self, and an ArgumentException is thrown when self is
            // also null; the other Check methods below follow the same rule.
            if (s == null)
            {
                s= self;
                if(self == null)
                {
                    throw new ArgumentException("Self was not initialized in collision check.");
                }
            }
            return level.col.CheckLeft(s, this, obstacleReuse);
        }

        /// <summary>
        /// Check if the parent sprite has hit a wall on the right side
        /// </summary>
        /// <param name="s">Sprite to check. Defaults to parent</param>
        public bool CheckRight(Sprite s = null)
        {
            if (s == null)
            {
                s = self;
                if (self == null)
                {
                    throw new ArgumentException("Self was not initialized in collision check.");
                }
            }
            return level.col.CheckRight(s, this, obstacleReuse);
        }

        /// <summary>
        /// Quick BottomCollision check
        /// </summary>
        public bool BottomCollision
        {
            // Runs a full level.col bottom query on every read rather than returning a stored
            // flag.
            get { return CheckBottom(); }
        }

        /// <summary>
        /// Check if the parent sprite has hit horizontal ground
        /// </summary>
        /// <param name="s">Sprite to check. Defaults to parent</param>
        public bool CheckBottom(Sprite s = null)
        {
            if (s == null)
            {
                s = self;
                if (self == null)
                {
                    throw new ArgumentException("Self was not initialized in collision check.");
                }
            }
            return level.col.CheckBottom(s, this, obstacleReuse);
        }

        /// <summary>
        /// Check if the parent sprite has hit a ceiling
        /// </summary>
        /// <param name="s">Sprite to check. Defaults to parent</param>
        public bool CheckTop(Sprite s = null)
        {
            if (s == null)
            {
                s = self;
                if (self == null)
                {
                    throw new ArgumentException("Self was not initialized in collision check.");
                }
            }
            return level.col.CheckTop(s, this, obstacleReuse);
        }

        /// <summary>
        /// Check for all collision sides
        /// </summary>
        /// <param name="s">Sprite to check. Defaults to parent</param>
        public bool CheckAll(Sprite s = null)
        {
            if (s == null)
            {
                s = self;
                if (self == null)
                {
                    throw new ArgumentException("Self was not initialized in collision check.");
                }
            }
            // Unlike the single-side checks, CheckAllSides is not given the shared obstacleReuse
            // list.
            return level.col.CheckAllSides(s, this);
        }
        #endregion

    }     //done with gravity class
}
