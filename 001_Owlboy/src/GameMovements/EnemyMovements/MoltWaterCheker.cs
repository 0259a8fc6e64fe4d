/*
 * Tracks a douse level for a sprite animator: Submerge or TouchWater raise it to a clamped 1.0,
 * and each Tick lowers it and clears IsInWater, so that flag only reflects contact since the last
 * Tick.
 */
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MoltWaterCheker : Owlboy.ScreenManagement.Animators.SpriteAnimator, ISubmergable, IInteractive
    {
        public bool IsInWater 
        {
            get;
            private set;
        }

        public float DouseFactor 
        {
            get;
            private set;
        }

        public MoltWaterCheker(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// From a full 1.0, 34 calls bring the level below 0.75, when water can douse it again.
        /// </summary>
        public void Tick(Sprite parent)
        {
            if(DouseFactor > 0.0f)
            {
                DouseFactor -= 0.0075f;
            }

            IsInWater = false;

            base.Update(parent);
        }

        public void AddDouse(float dousePerStep)
        {
            IsInWater = true;

            DouseFactor += dousePerStep;

            DouseFactor = Utility.Clamp(DouseFactor, 0.0f, 1.0f);
        }

        public float GetDouseFactor()
        {
            return DouseFactor;
        }

        public bool IsSubmerged
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true for any live sprite, even when already doused at 0.75 or more.
        /// </summary>
        public bool Submerge()
        {
            if (!self.ShouldDelete())
            {
                if(GetDouseFactor() < 0.75f)
                {
                    AddDouse(1.0f);
                }

                return true;
            }
            return false;
        }

        public bool Emerge()
        {
            return false;
        }

        /// <summary>
        /// Unlike Submerge, returns true only when it raised the level.
        /// </summary>
        public bool TouchWater()
        {
            if (!self.ShouldDelete() && GetDouseFactor() < 0.75f)
            {
                AddDouse(1.0f);
                return true;
            }
            return false;
        }
    }
}
