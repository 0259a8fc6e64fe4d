/*
 * Once content is loaded, registers this sprite with the level's "ParallaxMover" NPC under the
 * sprite's layer name; a missing NPC or an unlisted layer throws.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ParaMove : SpriteAnimator
    {
        public ParaMove(Level level,TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            var par = this.level.npcList["ParallaxMover"];
            var mov = par.MustGetAnimator<ParallaxMover>();
            mov.AddSprite(self.Layer.layerName, self);
            base.LoadAdditionalContent();
        }
    }
}
