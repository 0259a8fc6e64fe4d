/*
 * Pulses a crosshair sprite through a blend-colour shader. StartFlash, or SetLockedOn(true),
 * starts a five-frame countdown, and Update turns it into an eased value that drives both the
 * scale (1 + 0.3 × eased) and the alpha of the orange-red tint. Whiten overrides a single frame
 * with solid white.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class CrosshairFlash : SpriteAnimator
    {
        int delay;
        BlendColorShader shader;
        bool lockedOn;
        bool whitened;

        public CrosshairFlash(Level level, TextureSprite self) : base(level, self)
        {
            shader = new BlendColorShader(_spriteHandler, Color.White, 0);
            shader.LoadEffect();
            self.TexRenderer.shader = shader;
            self.TexRenderer.SetUseEffect(true);
        }


        public void StartFlash()
        {
            delay = 5;
        }

        public void Whiten()
        {
            whitened = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // delay counts down from 5 to 0, so ratio steps 1.0, 0.8, 0.6 and so on down to 0.
            // While locked on, the countdown is held and the pulse freezes where it is.
            float ratio = delay / 5.0f;
            float eased = Tween.ByFunction(0.0f, 1.0f, ratio, Tween.Hop);
            self.SetScale(1 + 0.3f * eased);

            shader.Color = whitened ? Color.White : Color.OrangeRed;
            shader.Alpha = whitened ? 1 : eased;
            // Cleared every frame, so Whiten must be called again each frame to keep the sprite
            // white.
            whitened = false;

            if (delay > 0 && !lockedOn)
            {
                delay--;
            }
        }


        public void SetLockedOn(bool locked)
        {
            lockedOn = locked;
            if (lockedOn)
            {
                shader.Color = Color.OrangeRed;
                StartFlash();
            }
            else
            {
                shader.Color = Color.White;
            }
        }
    }
}
