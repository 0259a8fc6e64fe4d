/*
 * Makes a breakable block that only the Guardian1 action can destroy. The constructor reads
 * optional settings: a backdrop layer with a numbered range of backdrops to hide, and a rubble
 * count that defaults to 30. It takes its collision area from defined rectangle 0 and its rubble
 * spawn area from rectangle 1, or else from the drawn rectangle inflated by -40. It then registers
 * itself as an enemy. When hit by that action, it scatters rubble from the shared owlRubble pool,
 * hides the backdrops, clears its collision and destroys its sprite.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using System.Collections.Generic;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using System.Linq;

    public class Guardian1Crushable : BaseEnemyMovement
    {
        private readonly SpriteList back;
        private readonly SpriteList fore;
        private readonly Pool<ReuseSprite> rubble;

        private readonly Rectangle spawnRect;
        private readonly Rectangle colRect;

        private readonly string layer;
        private readonly string[] backdropsToHide;

        private readonly int amount;

        public Guardian1Crushable(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            this.back = level.layerDictionary["backParticles"];
            this.fore = level.layerDictionary["aboveParticles"];

            // min, max and name are only read when layer is given. Without a layer,
            // backdropsToHide stays null and HurtEnemy hides nothing.
            var maybeLayer = args.GetMaybe<string>("layer");
            if (maybeLayer.HasValue)
            {
                var min = args.Get<int>("min");
                var max = args.Get<int>("max");
                var name = args.Get<string>("name");

                this.backdropsToHide = this.GetBackdrops(min, max, name).ToArray();
                this.layer = maybeLayer.Value;
            }

            this.amount = args.GetMaybe<int>("amount").OrElse(30);

            this.colRect = self.definedRectangles[0];

            this.rubble = level.sharedPools.GetNamedPool("owlRubble");

            // GetMaybe(1) lets a sprite with only its collision rectangle still get a spawn area.
            this.spawnRect = self.definedRectangles.GetMaybe(1).OrElse(self.RealDestRect.WithInflate(-40, -40));

            // Sprites without an id get "Crushable" followed by GameInfo.UniqueSpriteId.
            if (self.spriteID == null || string.IsNullOrWhiteSpace(self.spriteID))
            {
                self.spriteID = "Crushable" + GameInfo.UniqueSpriteId;
            }

            level.AddToEnemyList(self);
        }
        
        /// <summary>
        /// Yields name-min through name-max inclusive. For example, name "wall" with min 2 and max
        /// 4 gives wall-2, wall-3 and wall-4. It yields nothing when min is greater than max.
        /// </summary>
        private IEnumerable<string> GetBackdrops(int min, int max, string name)
        {
            for (var i = min; i <= max; ++i)
            {
                yield return name + "-" + i;
            }
        }

        /// <summary>
        /// Damage is not read. Only the "Guardian1" action breaks the block and returns true; every
        /// other action returns false and changes nothing.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "Guardian1")
            {
                for (var i = 0; i < this.amount; ++i)
                {
                    // Each piece goes to the back or front layer with even odds. Back pieces are
                    // gray and get a YOffset of -10 plus up to 5. Front pieces are white and get
                    // -5 plus up to 5.
                    var isBack = Utility.Randomize(1f) < .5f;
                    var layer = isBack ? this.back : this.fore;
                    var rubbleSprite = rubble.PlaceParticle(this.spawnRect, layer);

                    // An empty placement is skipped, so fewer than amount pieces can appear.
                    if (rubbleSprite.HasValue)
                    {
                        var sprite = rubbleSprite.Value;

                        var yOs = isBack ? -10 + Utility.Randomize(5) : -5 + Utility.Randomize(5);

                        sprite.Tint = isBack ? Color.Gray : Color.White;
                        sprite.MustGetAnimator<Guardian1Rubble>().YOffset = yOs;
                    }
                }

                if (this.backdropsToHide != null)
                {
                    foreach (var name in this.backdropsToHide)
                    {
                        this.level.HideBackdrop(this.layer, name);
                    }
                }

                // Uses the rectangle captured in the constructor, so the level's collision there
                // is cleared even though the sprite itself is destroyed next.
                this.level.RemoveCollisions(this.colRect);
                this.self.destroy();

                return true;
            }

            return false;
        }
    }
}
