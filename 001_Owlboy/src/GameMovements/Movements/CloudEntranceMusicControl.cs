/*
 * Plays a looping ambient cue and eases its volume toward a target on every update. The target
 * depends on the hero's position, or is -64 while SetFade(true) is in effect.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class CloudEntranceMusicControl : SpriteAnimator
    {
        private readonly GameCue music;
        private bool isFading;
        private float currentVol;
        private float targetVol;

        public CloudEntranceMusicControl(Level level, TextureSprite self)
            : base(level, self)
        {
            active = true;
            music = new GameCue("clouds_pad_loop");
            music.Play();
            music.SetVolume(-16f);

            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (isFading)
            {
                targetVol = -64f;
            }
            else
            {
                TextureSprite hero = level.hero;

                // East of x = 1240, progress grows with x: x = 1340 gives (1340 - 1240) / 200 =
                // 0.5 before tweening.
                if (hero.X > 1240)
                {
                    float progress = (hero.X - 1240f) / (1440f - 1240f);
                    progress = GamedevUtility.Utility.Clamp(progress, 0.0f, 1.0f);
                    
                    float tweenProgress = Tween.ByFunction(0.34f, 0.0f, progress, Tween.LinearTween);
                    targetVol = -16f + 24f * tweenProgress;
                }
                else
                {
                    // West of that line, the target rises as the hero climbs: y = 1250 gives
                    // progress 0.5 and a target of -16 + 24 * 0.5 = -4. Any y of 2500 or more
                    // gives -16.
                    float progress = 1f - (hero.Y / 2500f);
                    progress = GamedevUtility.Utility.Clamp(progress, 0.0f, 1.0f);
                    targetVol = -16f + 24f * progress;
                }
            }

            // currentVol starts at 0, not at the -16 set in the constructor, so the first
            // SetVolume calls use values stepped from 0.
            currentVol = GamedevUtility.Utility.StepTowards(currentVol, 0.25f, targetVol);

            music.SetVolume(currentVol);
        }

        public void SetFade(bool f)
        {
            isFading = f;
        }
    }
}
