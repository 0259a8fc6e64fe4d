/*
 * Makes a shadow sprite at alpha 0.6 that follows the single BackgroundTotem interactor. It
 * applies the totem's full horizontal displacement from its load-time position and 0.4 of its
 * vertical displacement, and it copies the totem's rotation.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Owlboy.ScreenManagement.Animators;
        public class TotemShadow : SpriteAnimator
        {
            Vector2 orig;
            public TotemShadow(Level level, TextureSprite self) : base(level, self) {
                self.Alpha = 0.6f;
            }

            Vector2 totemOrig;
            BackgroundTotem totem;
            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
                // The totem and both origins are read at load time, so the displacements are
                // measured from there.
                totem = level.Interactors.Is<BackgroundTotem>();
                totemOrig = totem.self.Pos;
                orig = self.Pos;
            }
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                float dx = totem.self.X - totemOrig.X;
                float dy = totem.self.Y - totemOrig.Y;
                self.X = (int) (orig.X + dx * 1.0f);
                // The vertical motion is damped, so if the totem rises 10 pixels the shadow moves
                // 4, which is truncated to an integer.
                self.Y = (int) (orig.Y + dy * 0.4f);
                self.angle = totem.self.angle;
            }
        }
    }
}
