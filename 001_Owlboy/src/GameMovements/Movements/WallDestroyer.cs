/*
 * Specializes WallDestroyerBase by giving it a debris pool of 40 rock-rubble sprites, 36 by 33
 * pixels each, shared under the key "D1Debris".
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WallDestroyer : WallDestroyerBase
    {
        public WallDestroyer(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {
            debris = Pool.SharedSprites<WallDestroyDebris>("D1Debris", level, 40,
                "levels\\level2\\sprRockRubble_36x33_strip3", 36, 33);
        }
    }
}
