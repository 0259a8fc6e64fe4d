/*
 * Marks an area as discovered by setting the flag "IsDiscovered" plus the location from args[0] to
 * 1 while the hero touches the sprite's first defined rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    // Checks if an area has been found by the player
    public class DiscoverChecker : SpriteAnimator
    {
        private string location;
        private bool isDiscovered;

        public DiscoverChecker(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            location = args[0];
        }

        public override void LoadAdditionalContent()
        {            
            // Any flag value above zero counts, and only this load-time read sets isDiscovered.
            if (level.Flags["IsDiscovered" + location] > 0) isDiscovered = true;
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!isDiscovered && level.hero.CollidesWith(self.definedRectangles[0])) level.Flags["IsDiscovered" + location] = 1;
        }
    }
}
