/*
 * Tracks how long the hero stays inside the cage area. Each of three cage hits can shorten that
 * time once. realizationDelay starts at 1800 and drops by one per update while the hero collides
 * with insideRect. The first Otus spin, the first Alphonse shot and the first Twig shot each take
 * off another 240. FailedToBreakCages reports when it reaches zero. The manager starts inactive,
 * and hits made while inactive are neither counted nor remembered.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class CageManager : SpriteAnimator
    {
        readonly Rectangle insideRect;
        int realizationDelay;
        bool shotByAlphonse, shotByTwig, spunOnByOtus;

        public CageManager(Level level, TextureSprite self) : base(level, self)
        {
            insideRect = self.definedRectangles[0];
            realizationDelay = 1800;
            this.active = false;
        }

        public void SpunOnByOtus()
        {
            if (this.active && !spunOnByOtus)
            {
                realizationDelay -= 240;
                spunOnByOtus = true;
            }
        }

        public void ShotByAlphonse()
        {
            if (this.active && !shotByAlphonse)
            {
                realizationDelay -= 240;
                shotByAlphonse = true;
            }
        } 
        public void ShotByTwig()
        {
            if (this.active && !shotByTwig)
            {
                realizationDelay -= 240;
                shotByTwig = true;
            }
        }

        /// <summary>
        /// With all three hits counted, 1800 - 3 * 240 = 1080 updates inside the rectangle reach
        /// zero.
        /// </summary>
        public bool FailedToBreakCages()
        {
            return realizationDelay <= 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!this.active) return;

            if (level.hero.CollidesWith(insideRect))
            {
                --realizationDelay;
            }
        }
    }
}
