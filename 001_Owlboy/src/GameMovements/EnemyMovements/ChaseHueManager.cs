/*
 * Installs a light-blue blend shader as the main frame's screen effect, with the post shader
 * turned off and alpha starting at 0. Each active frame, once TargetBOffset is positive, it fades
 * the shader in.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.Shaders;

using _Color = Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseHueManager : SpriteAnimator
    {
        readonly BlendColorShader shader;

        public ChaseHueManager(Level level, TextureSprite self) : base(level, self)
        {
            // With alpha 0 the effect shows no tint until Update ramps it up.
            shader = new BlendColorShader(_spriteHandler, _Color.LightBlue, 0);
            shader.LoadEffect();

            level.MainGameFrame.UsePostShader = false;
            level.MainGameFrame.ScreenEffect = shader;
        }

        public float FadeSpeed { get; set; }

        public float TargetROffset
        {
            get; set;
        }

        public float TargetGOffset
        {
            get; set;
        }

        public float TargetBOffset
        {
            get; set;
        }

        public float TargetSaturationOffset
        {
            get; set;
        }

        public float TargetBrightnessOffset
        {
            get; set;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            if (TargetBOffset > 0)
            {
                shader.Color = _Color.LightBlue;
                // Alpha moves 0.001 per frame toward 0.1, so it takes about 100 frames from 0. The
                // color is reassigned every frame.
                shader.Alpha = Utility.StepTowards(shader.Alpha, 0.001f, 0.1f);
                shader.Active = true;
            }
        }
    }
}
