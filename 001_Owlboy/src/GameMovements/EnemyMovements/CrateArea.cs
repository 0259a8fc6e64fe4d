/*
 * Marks level areas as hiding spots. On every active update it tests each gunner and the hero
 * against the sprite's defined rectangles and reports any overlap to the shared CrateAreaManager,
 * which does the tinting. SetManager must be called before the first active update, and the
 * manager does this at load.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CrateArea : SpriteAnimator
    {
        private readonly Rectangle[] insideRects;
        private CrateAreaManager manager;

        public CrateArea(Level level, TextureSprite self) : base(level, self)
        {
            insideRects = self.definedRectangles.ToArray();
            // Registering as an interactor is what lets CrateAreaManager find this area by type
            // during its load.
            level.AddToInteractors(this);
        }

        public void SetManager(CrateAreaManager manager)
        {
            this.manager = manager;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            foreach (Sprite gunner in level.gunnerList)
            {
                SignalIfHidden(gunner);
            }

            SignalIfHidden(level.hero);
        }

        private void SignalIfHidden(Sprite sprite)
        {
            foreach (Rectangle rect in insideRects)
            {
                // Each area sends one signal per sprite: the loop stops at the first overlapping
                // rectangle, and only for the hero is the carried sprite also signalled.
                if (sprite.CollidesWith(rect))
                {
                    manager.SignalHidden(sprite);

                    if (sprite != level.hero)
                        break;

                    Sprite carryingSprite = level.heroMove.CarryingSprite;
                    if (carryingSprite == null)
                        break;

                    manager.SignalHidden(carryingSprite);
                    break;
                }
            }
        }
    }
}
