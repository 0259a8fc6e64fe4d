/*
 * Reuses WaterfallPatch's scrolling and fading with a scroll speed of 2 instead of 4, so the lava
 * scrolls at half the rate.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LavaFallPatch : global::Owlboy.GameMovements.Movements.WaterfallPatch
    {
        public LavaFallPatch(Level level, TextureSprite self) : base(level, self)
        {
            scrollSpeed = 2f;
        }
    }
}
