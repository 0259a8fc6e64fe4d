/*
 * Pools short-lived line sprites in two texture variants that show for two ticks and then go back
 * to the creator for reuse. The creator builds each Hitline with a DestroyAfterTicks animator,
 * resets that timer every time a line is placed, and can fan several lines around a point.
 * Hitline.Requeue hands a finished line back to the creator.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using System.Collections.Generic;

    public class HitlinesCreator : OldEffectCreator<Hitline>
    {
        public HitlinesCreator(Level level) : base(level)
        {
        }

        /// <summary>
        /// Builds and initializes a new creator on every call.
        /// </summary>
        public static HitlinesCreator GetOrNew(Level level)
        {
            var creator = new HitlinesCreator(level);

            creator = (HitlinesCreator)Init(creator, 9, 13, 200, 
                "Effects\\deathLine_4x250", "Effects\\deathLine_5x142");

            return creator;
        }

        public override Option<Hitline> PutSpriteOnLayer(int x, int y, SpriteList layer)
        {
            var result = base.PutSpriteOnLayer(x, y, layer);

            if (result.HasValue)
            {
                // Resets the timer on every placement, including for recycled lines.
                result.Value.Destroyer.SetTicks(2);
            }

            return result;
        }

        public List<Hitline> PutSpriteOnLayer(int x, int y, SpriteList layer, int amount)
        {
            var list = new List<Hitline>(amount);
            var currentRotation = Rad.Random;
            // Lines are spread over half a turn from a random start; for an amount of 4, each step
            // is Pi/4, or 45 degrees. Each line takes the current angle, the angle then advances,
            // and the line is moved 12 pixels along the advanced angle. Lines the pool cannot
            // supply are left out of the list.
            var rotationStep = Rad.Pi / amount;

            for (int i = 0; i < amount; i++)
            {
                var hitlineResult = this.PutSpriteOnLayer(x, y, layer);

                if (hitlineResult.HasValue)
                {
                    var hitline = hitlineResult.Value.self;
                    hitline.angle = currentRotation;
                    currentRotation += rotationStep;

                    var pos = new Vector2(hitline.X, hitline.Y);
                    Geometry.MoveInDirection(ref pos, 12, currentRotation);
                    hitline.SetPosition(pos);

                    list.Add(hitlineResult.Value);
                }
            }

            return list;
        }

        protected override Hitline PremakeParticle()
        {
            var variant = Utility.Randomize(2);
            var tex = this.GetTextureSprite(variant);
            // The origin sits at x 2 and at a y equal to the strip's height, 250 or 142, so the
            // line rotates around that end.
            tex.origin = variant == 0 ? new Vector2(2, 250) : new Vector2(2, 142);

            var hitline = new Hitline(this.level, tex, this);
            hitline.Destroyer = new DestroyAfterTicks(this.level, 2);
            tex.AddAnimator(hitline.Destroyer);
            tex.AddAnimator(hitline);

            return hitline;
        }
    }

    public class Hitline : Recycler
    {
        private HitlinesCreator creator;

        public Hitline(Level level, TextureSprite self, HitlinesCreator creator) : base(level, self)
        {
            this.creator = creator;
        }

        public DestroyAfterTicks Destroyer { get; set; }

        public override void Requeue()
        {
            this.creator.Requeue(this);
        }
    }
}
