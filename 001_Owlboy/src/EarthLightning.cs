/*
 * A lightning sprite that registers itself as an interactor so that Earth can find it. Flash shows
 * the sprite, brightens the shared foreground flash, and hides the sprite again after a short
 * random delay.
 */
using GamedevUtility;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Owlboy.ScreenManagement.Animators;
        public class EarthLightning : SpriteAnimator
        {
            /// <summary>
            /// Earth assigns this field during loading, and Flash dereferences it.
            /// </summary>
            public TextureSprite foregroundFlash;
            public EarthLightning(Level level, TextureSprite self) : base(level, self) {
                level.AddToInteractors(this);
            }
            int timer;
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                timer--;
                if (timer <= 0)
                    self.Alpha = 0f;
            }
            public void Flash()
            {
                foregroundFlash.Alpha = 0.1f;
                self.Alpha = 1f;

                // The sprite stays visible for 4 ticks plus a random extra drawn from up to 4,
                // after which Update sets its alpha back to 0.
                timer = 4 + 4.Randomize();
            }
        }
    }
}
