/*
 * Light that starts inactive with radius 1; its own empty Update never resizes it.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.LightSystem.LightSources
{
    public class LightAnimated : LightSource
    {
        public LightAnimated(Level level, TextureSprite self, bool registerLight = false) : base(level, self, registerLight)
        {
            active = false;
            radius = 1;
        }

        public override void Update(Sprite parent)
        {
        }
    }
}
