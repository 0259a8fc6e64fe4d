/*
 * Hurts and knocks back the hero inside the sprite's danger rectangles. Rectangle 0 only gates the
 * check. Each of rectangles 1 onward calls HurtPlayer and StunHero when the hero overlaps it, so
 * overlapping two zones hits twice in one frame. Damage and knock-back angle come from the first
 * two arguments, with the angle parsed as an integer.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class SpikeArea : SpriteAnimator
    {
        private int damage;
        private float knockBackAngle;

        public SpikeArea(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            damage = args[0].AsInt();
            knockBackAngle = args[1].AsInt();
        }

        public override void LoadAdditionalContent()
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active == false)
            {
                return;
            }

            // definedRectangles must hold at least one rectangle.
            var actualRect = self.definedRectangles[0];

            if (level.hero.collisionRect.Intersects(actualRect))
            {
                for (var i = 1; i < self.definedRectangles.Count; i++)
                {
                    var rectangle = self.definedRectangles[i];
                    if (level.hero.collisionRect.Intersects(rectangle))
                    {
                        level.heroMove.HurtPlayer(damage, false, false, true);
                        level.heroMove.StunHero(knockBackAngle, 6 + Utility.Randomize(2f));
                    }
                }
            }
        }
    }
}
