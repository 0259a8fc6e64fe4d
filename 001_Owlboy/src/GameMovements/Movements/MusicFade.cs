/*
 * Sets the target volume of the ground music from whichever of the sprite's defined rectangles the
 * hero's collision rectangle touches. The constructor parses each "index:volume" argument and
 * stores the volumes in argument order. Update pairs the i-th rectangle with the i-th volume and
 * passes the first match to AudioManager.SetTargetVolumeGround together with a fade rate. The
 * sprite is hidden and keeps updating while off screen.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class MusicFade : SpriteAnimator
    {
        private float targetVolume;
        private List<float> volumeValues;
        /// <summary>
        /// Fade rate per step passed to AudioManager; SetFadePerStep can replace this default of
        /// 0.25.
        /// </summary>
        private float fadePerStep = 0.25f;

        public MusicFade(Level level, TextureSprite self, string[] args) : base(level,self)
        {
            this.volumeValues = new List<float>();
            self.Visible = false;
            self.UpdateOffscreen = true;
            for (int i = 0; i < args.Length; i++)
            {
                // Each argument is split on ':'; int.Parse throws FormatException on a non-number,
                // and an argument without a colon makes parameterValue[1] throw
                // IndexOutOfRangeException.
                string[] parameterValue = args[i].Split(":".ToCharArray());
                int rectIndex = int.Parse(parameterValue[0]);
                int volume = int.Parse(parameterValue[1]);
                // Volumes are matched to rectangles by position, so a rectangle with no matching
                // argument makes volumeValues[i] throw once the hero enters it.
                this.volumeValues.Add(volume);
            }
        }

        public void SetFadePerStep(float f)
        {
            this.fadePerStep = f;
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                for(int i = 0; i < this.self.definedRectangles.Count; i++)
                {
                    if (this.level.hero.collisionRect.Intersects(this.self.definedRectangles[i]))
                    {
                        this.targetVolume = this.volumeValues[i];

                        // Targets at or below -99 fade at a fixed rate of 4 instead of
                        // fadePerStep.
                        if (this.targetVolume <= -99f)
                        {
                            AudioManager.SetTargetVolumeGround(this.targetVolume, 4f);
                        }
                        else if (this.targetVolume <= -16f)
                        {
                            AudioManager.SetTargetVolumeGround(this.targetVolume, fadePerStep);
                        }
                        else
                        {
                            AudioManager.SetTargetVolumeGround(this.targetVolume, fadePerStep);
                        }
                        // The first intersecting rectangle in list order wins, so later
                        // overlapping rectangles are ignored.
                        break;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
