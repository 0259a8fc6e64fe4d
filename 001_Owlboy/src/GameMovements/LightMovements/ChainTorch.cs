/*
 * Sets up a hanging chain torch. The chain sprite is anchored at its top, 14 pixels in, and moved
 * right by the same 14. A separate unlit torch sprite is created at the same spot; it gets an ID
 * of the chain's ID plus "Light" and a ChainTorchLight animator that is given this chain.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.LightMovements
{
    public class ChainTorch : SpriteAnimator
    {
        TextureSprite sprTorch;

        public ChainTorch(Level level, TextureSprite self) : base(level, self)
        {
            self.origin = new Vector2(14, 0);
            self.X += 14;
            self.zOrder = -100000;
            sprTorch = TextureSprite.CreateSprite(level, "Levels\\Misc\\_ChainTorch\\unlit", 31, 44, self.X, self.Y, self.Layer, true);
            sprTorch.spriteID = self.spriteID + "Light";
            sprTorch.origin = new Vector2(14, 34);
            sprTorch.AddAnimator(new ChainTorchLight(level, sprTorch, this));
        }
    }
}
