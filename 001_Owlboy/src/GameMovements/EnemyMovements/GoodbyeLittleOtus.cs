/*
 * Plays a fading farewell for this sprite while hiding the hero. Each frame it keeps a wind loop
 * playing, steps its volume toward targetWindVolume, drifts the sprite downward, and flickers its
 * alpha around a base that eases toward targetAlpha. The public targets can be changed from
 * outside. When the base reaches zero, disappeared latches and the sprite stays invisible.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GoodbyeLittleOtus : SpriteAnimator
    {
        private readonly GameCue windLoop;
        private Vector2 pos;
        private float baseAlpha;
        public float targetAlpha;
        private float baseWindVol;
        public float targetWindVolume;
        public bool disappeared;

        public GoodbyeLittleOtus(Level level, TextureSprite self) : base(level, self)
        {
            windLoop = new GameCue("wind_loop");
            pos = self.Pos;

            targetAlpha = baseAlpha = .75f;
            targetWindVolume = 0;
            baseWindVol = -96f;
            MoveHelper.SafeSetOriginMiddle(self);

            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The hero is kept invisible every frame while this runs.
            level.hero.Alpha = 0f;
            if (!windLoop.IsPlaying())
            {
                windLoop.Play(baseWindVol);
            }

            baseWindVol = baseWindVol.StepTowards(0.2f, targetWindVolume);
            windLoop.SetVolume(baseWindVol);
            level.cam.HideCursor = true;
            // Drifts down 0.1 per frame, doubling to 0.2 once the sprite's bottom edge is below
            // the camera top.
            pos.Y += 0.1f;
            if (self.RealDestRect.Bottom > level.cam.Top())
            {
                pos.Y += 0.1f;
            }

            self.SetPosition(pos);

            // The base moves 0.0025 per frame, so going from 0.75 to 0 takes 300 frames. The shown
            // alpha is the base shifted by -0.25 plus a random amount, which makes it flicker.
            baseAlpha = baseAlpha.StepTowards(0.0025f, targetAlpha);
            self.Alpha = baseAlpha - 0.25f + Utility.Randomize(0.5f);

            if (disappeared)
            {
                self.Alpha = 0f;
            }

            // Nothing here clears disappeared, so the zero alpha above holds on every later frame.
            if (baseAlpha <= 0f && !disappeared)
            {
                disappeared = true;
            }
        }
    }
}
