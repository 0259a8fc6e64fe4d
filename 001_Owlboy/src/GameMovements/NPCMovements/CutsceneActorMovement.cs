/*
 * Moves a cutscene sprite toward target X and Y positions by a fixed number of pixels each frame.
 * GotoX and GotoY set a target and a speed that both axes share. Update steps the sprite and
 * clamps it at the target, while the Is* checks let a script poll until the sprite arrives.
 * int.MinValue marks an axis with no target.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class CutsceneActorMovement : SpriteAnimator
    {
        private int targetX;
        private int targetY;
        private int speed;

        #region Constructors

        public CutsceneActorMovement(Level level, TextureSprite self) : this(level.sprites, self)
        {
        }

        /// <summary>
        /// Both axes start with no target, so Update leaves the sprite alone until GotoX or GotoY
        /// is called.
        /// </summary>
        public CutsceneActorMovement(SpriteHandler spriteHandler, TextureSprite self) : base(spriteHandler, self)
        {
            this.targetX = int.MinValue;
            this.targetY = int.MinValue;
        }

        public bool IsInPosition(int x, int y)
        {
            return this.self.X == x && this.self.Y == y;
        }

        public bool IsX(int x)
        {
            return this.self.X == x;
        }

        public bool IsXLessThanOrAt(int x)
        {
            return this.self.X <= x;
        }

        public bool IsY(int y)
        {
            return this.self.Y == y;
        }

        public bool IsYLessThanOrAt(int y)
        {
            return this.self.Y <= y;
        }

        public bool IsYGreaterthanOrAt(int y)
        {
            return this.self.Y >= y;
        }

        /// <summary>
        /// Overwrites the speed shared with X, so calling GotoY after GotoX also changes the X
        /// step. A target stays set after arrival, so the sprite is pulled back if something else
        /// moves it.
        /// </summary>
        public void GotoY(int y, int speed)
        {
            this.targetY = y;
            this.speed = speed;
        }

        public void GotoX(int x, int speed)
        {
            targetX = x;
            this.speed = speed;
        }
        #endregion

        #region Update and Draw

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active)
            {
                // target height is not min value, meaning something was set here
                if (targetY != int.MinValue)
                {
                    // position is above target height
                    if (this.self.Y < targetY)
                    {
                        // Clamped so the sprite never passes the target. For example, Y 0, target
                        // 10 and speed 4 give 4, 8, then 12 clamped to 10. A speed of 0 never
                        // moves the sprite.
                        this.self.Y += speed;
                        if (this.self.Y > targetY)
                        {
                            this.self.Y = targetY;
                        }
                    }
                    // position is below target height
                    else if (this.self.Y > targetY)
                    {
                        this.self.Y -= speed;
                        if (this.self.Y < targetY)
                        {
                            this.self.Y = targetY;
                        }
                    }
                }

                if (targetX != int.MinValue)
                {
                    //if target is greater than current position
                    if (this.self.X < targetX)
                    {
                        // X uses the same step-and-clamp as Y, and both axes can move in the same
                        // frame.
                        this.self.X += speed;
                        if (this.self.X > targetX)
                        {
                            this.self.X = targetX;
                        }
                    }
                    //else if target is less than the current position
                    else if (this.self.X > targetX)
                    {
                        this.self.X -= speed;
                        if (this.self.X < targetX)
                        {
                            this.self.X = targetX;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
