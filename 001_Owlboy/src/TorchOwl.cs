/*
 * A statue torch with a separate 256×256 light-circle sprite placed 60 px above the torch, held by
 * a PulseLight attached to the torch, and an unlit frame plus an 8-frame "lit" animation. Light
 * grows the light's radius and switches to the lit animation. Destroy removes the light from
 * darkness control and then destroys both sprites.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace LightMovements
        {
            public class TorchOwl : SpriteAnimator
            {
                private PulseLight light;

                public TorchOwl(Level level, TextureSprite self) : base(level, self)
                {
                    var spr_light = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
                    spr_light.LoadTexture();
                    spr_light.setOriginMiddle();
                    spr_light.SetPosition(self.X, self.Y - 60);

                    light = new PulseLight(level, spr_light, false, 0);
                    light.distinguishable = false;
                    self.AddAnimator(light);

                    self.AddTextures(level, "Misc\\TorchOwl\\", new string[] { "lit_strip8" });
                    self.CreateAnimations(level, 2, true, null);
                    self.DefineAnimation(1, -1, 0, 0.12f);
                    self.DefineAnimation(8, -1, 4, 0.12f, -1, "lit");
                }

                /// <summary>
                /// This is only triggered from outside the class and plays no sound, unlike the
                /// wall variants.
                /// </summary>
                public void Light()
                {
                    light.AddRadius(999);
                    self.Animator.setAnimation(1, false);
                }

                /// <summary>
                /// The light is taken out of darkness control before its sprite is destroyed, and
                /// the torch sprite is destroyed last.
                /// </summary>
                public void Destroy()
                {
                    level.darknessControl.RemoveLightSource(light);
                    light.self.destroy();
                    self.destroy();
                }
            }
        }
    }
}
