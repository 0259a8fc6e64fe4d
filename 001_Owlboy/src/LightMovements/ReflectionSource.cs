/*
 * Hides its sprite and, once content loads, adds itself to the level's ReflectionController, which
 * must already be in npcList under that key.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.LightMovements
{
    public class ReflectionSource : SpriteAnimator
    {

        public ReflectionSource(Level level, TextureSprite self)
            : base(level, self)
        {
            self.Alpha = 0;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var control = level.npcList["ReflectionController"].GetAnimator<ReflectionController>();
            control.AddReflection(this);
        }
    }
}
