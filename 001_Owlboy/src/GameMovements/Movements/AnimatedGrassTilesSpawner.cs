/*
 * Fills each rectangle defined on its sprite with animated grass strips on "grassLayer", all at
 * construction, and does nothing after that. Strips are 48 pixels wide but placed every 38 pixels,
 * so neighbours overlap by 10. Each strip gets a randomly numbered sprGrass texture and sits a
 * small random distance above the rectangle's top.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AnimatedGrassTilesSpawner : SpriteAnimator
    {

        private int currentSpawnX;
        public AnimatedGrassTilesSpawner(Level level, TextureSprite self) : base(level, self)
        {
            SpriteList layer = level.layerDictionary["grassLayer"];
            
            foreach (var def in self.definedRectangles)
            {
                currentSpawnX = def.X;
                while (currentSpawnX < def.X + def.Width)
                {
                    var randomType = 1 + Utility.Randomize(4);
                    var texInstance = new TextureSprite(level.sprites, "Misc\\Grass\\sprGrass" + randomType + "_48x16_strip5", 48, 16);
                    texInstance.LoadTexture();
                    texInstance.origin = Microsoft.Xna.Framework.Vector2.Zero;
                    texInstance.X = currentSpawnX;
                    texInstance.Y = def.Y - (4 + Utility.Randomize(4));
                    currentSpawnX += 38;
                    // A strip that would pass the rectangle's right edge is trimmed. For example,
                    // with Right 100 and a strip at X 76, 76 + 48 - 100 = 24 is cut, leaving a
                    // width of 24.
                    if (texInstance.X + texInstance.Width > def.Right)
                    {
                        var cutOff = texInstance.X + texInstance.Width - def.Right;
                        texInstance.SetDestinationRectWidth(48 - cutOff);
                    }
                    texInstance.CreateAnimations(level, 1, true, null);
                    texInstance.DefineAnimation(5, -1, 0, 0.12f, -1, "", null);
                    texInstance.AddToLayer(layer);
                }
            }
        }
    }
}
