/*
 * Flashes the whole screen whenever the level's ambient explosion sound fires. The constructor
 * installs a brightness post-shader on the main game frame, and LoadAdditionalContent finds the
 * sound manager on the stored "ExplosionManager" sprite. Each update reads that manager's
 * JustMadeSound flag to push brightness up, then eases it back toward 1.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class ExplosionShaderManager : SpriteAnimator
    {
        AmbientSoundManager soundManager;
        BrightnessShader shader;

        bool flashIn;

        public ExplosionShaderManager(Level level, TextureSprite self) : base(level, self)
        {
            shader = new BrightnessShader(_spriteHandler, GameInfo.ScreenManager.GraphicsDevice);
            shader.Brightness = 1f;
            level.MainGameFrame.ScreenEffect = shader;
            level.MainGameFrame.UsePostShader = true;

            shader.LoadEffect();
            shader.Threshold = 0.1f;
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            Sprite managerSprite = level.storedSprites["ExplosionManager"];
            soundManager = managerSprite.MustGetAnimator<AmbientSoundManager>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            if (!GameInfo.Options.DisableFlash && soundManager.JustMadeSound)
            {
                flashIn = true;

                // Next(2) yields 0 or 1, so the threshold becomes 0.2 or 0.1.
                int decay = GameInfo.random.Next(2);
                float x = 0.1f * decay;
                shader.Threshold = 0.2f - x;
            }

            if (flashIn)
            {
                // A step of 5 toward 5 reaches the peak in one update from the resting value of 1;
                // reaching it ends the flash-in phase.
                shader.Brightness = shader.Brightness.StepTowards(5f, 5f);
                if (shader.Brightness == 5f)
                {
                    flashIn = false;
                    return;
                }
            }
            else
            {
                // The step is 1/30 of the excess over 1, so brightness decays geometrically: 5
                // becomes about 4.87, then 4.74, approaching 1 without overshooting.
                float target = (shader.Brightness - 1f) / 30;
                shader.Brightness = shader.Brightness.StepTowards(target, 1f);
            }
        }
    }
}
