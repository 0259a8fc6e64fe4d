/*
 * Builds a hanging chain of link sprites whose last link can be picked up and thrown. The
 * constructor creates the links and gives every link except the first a gravity movement. It binds
 * the links with a ChainMovement and attaches a PickUpItem to the last link, sharing that link's
 * gravity. While active, each Update advances the chain from this animator's own sprite.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class PhysicalChain : SpriteAnimator
    {
        private readonly List<TextureSprite> links;
        private readonly ChainMovement chainMovement;
        private readonly List<Gravity> gravities;

        public PhysicalChain(Level level,
                      TextureSprite self,
                      string[] args)
            : base(level, self)
        {
            var count = 10;
            if (args.Length >= 1)
                int.TryParse(args[0], out count);

            links = new List<TextureSprite>();

            // Link i starts 10 * (count - i) pixels below this sprite and then drops by half its
            // height. With 10 links of 32 px, link 0 sits at Y + 116 and link 9 at Y + 26.
            for (var i = 0; i < count; ++i)
            {
                var link = TextureSprite.CreateSprite(level,
                                                      "Misc\\sprChain_32x32",
                                                      32, 32,
                                                      self.X, self.Y + 10 * (count - i),
                                                      MovementCreator.currentLayer);
                link.setOriginMiddle();
                link.SetCollisionDefinition(-16, -16, 32, 32);
                link.Y += link.Height/2;
                links.Add(link);
            }

            gravities = new List<Gravity>();

            // The first link gets no gravity, so gravities[k] belongs to links[k + 1]. Both the
            // ChainMovement and the last-link pickup depend on this pairing.
            foreach (var link in links.Skip(1))
            {
                gravities.Add(MovementCreator.CreateGravityMovement(link, level));
            }

            chainMovement = new ChainMovement(this.links, true)
                            {
                                MaxDistance = 25,
                                LockAnchor = true,
                                Gravities = gravities,
                                IntegerPrecision = true,
                            };

            var lastLink = links.Last();
            var lastGravity = gravities.Last();
            // The pickup reuses the last link's gravity instead of creating its own, so the chain
            // and the pickup act through one Gravity instance.
            var pickup = new PickUpItem(level, lastLink, lastGravity)
                         {
                             SpeedMax = 10.0f/2,
                             IsThrowable = true,
                         };
            lastLink.AddAnimator(pickup);

            level.pickUpObjectList.Add("somefuckingthing", lastLink);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            chainMovement.Update(self);

        }
    }
}
