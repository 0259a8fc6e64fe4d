/*
 * Drives the camera during the chase by following the guardian's base position and adding a sine
 * sway on X, random per-axis jitter and a decaying shake. Update advances the shared sway, jitter
 * and shake state and sets the camera target with both axes locked. PreUpdate and PostUpdate are
 * registered with the main game frame in the constructor and reuse that state. PostUpdate writes
 * cam.x and cam.y directly, adding a lane and heading offset and the zoom from ZoomOut. The X
 * locks from DontTrackXPosition and MaxX apply in all three.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseCameraManager : SpriteAnimator
    {
        readonly GuardianInChaseScene guardian;

        float shakeMagnitude;

        float sinStep;
        float amplitude;
        float turbulence;

        /// <summary>
        /// Used instead of the guardian's X while DontTrackXPosition is true.
        /// </summary>
        public float lockedX;
        float cameraZoom = 1f;

        /// <summary>
        /// Moves from -1 to 1 by 0.005 per PostUpdate, so it takes 400 calls. Times 32 it is the
        /// length of the heading offset: at -1 the offset is 32 units along the guardian's own
        /// angle, at 0 it is gone, and at 1 it is 32 units the opposite way.
        /// </summary>
        float cameraOffsetFactor;

        bool m_dontTrackX;

        public ChaseCameraManager(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self)
        {
            this.guardian = guardian;

            // Turbulence starts equal to its target, so the jitter is at full strength from the
            // first frame instead of ramping up.
            turbulence = TargetTurbulence = 3;

            level.MainGameFrame.AddPreUpdateAction(PreUpdate);
            level.MainGameFrame.AddPostUpdateAction(PostUpdate);

            cameraOffsetFactor = -1;
        }

        public float CurrentBaseX => guardian.BasePosition.X;

        public float TargetAmplitude
        {
            get; set;
        }

        /// <summary>
        /// The camera will never move to the left of this value
        /// </summary>
        public Option<float> MaxX { get; set; }

        public float TargetTurbulence
        {
            get; set;
        }

        public bool DontTrackXPosition
        {
            get => m_dontTrackX;
            set
            {
                m_dontTrackX = value;
                // Captured on every set, true or false, so lockedX holds the guardian's X from the
                // last time the property changed.
                lockedX = guardian.BasePosition.X;
            }
        }

        public void ZoomOut()
        {
            // Each call moves the zoom 0.005 toward 0.75, so about 50 calls take it from 1 to
            // 0.75. Only PostUpdate applies it; Update and PreUpdate always set 0.75.
            cameraZoom = Utility.StepTowards(cameraZoom, 0.005f, 0.75f);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            // Only Update advances the sway and turbulence; PreUpdate and PostUpdate read the
            // values left here. Amplitude eases 0.2 per frame and turbulence 0.01.
            amplitude = Utility.StepTowards(amplitude, 0.2f, TargetAmplitude);
            sinStep += 0.02f;
            turbulence = Utility.StepTowards(turbulence, 0.01f, TargetTurbulence);

            float sin = Geometry.Sin(sinStep) * amplitude;
            // Each axis gets Randomize(turbulence) minus half of turbulence; with turbulence 3
            // that is -1.5 plus the random term.
            Vector2 tur = new Vector2(-turbulence / 2 + Utility.Randomize(turbulence), -turbulence / 2 + Utility.Randomize(turbulence));
            Vector2 basePos = guardian.BasePosition;
            if (m_dontTrackX)
            {
                basePos.X = lockedX;
            }
            if (MaxX.HasValue)
            {
                basePos.X = Utility.Max(basePos.X, MaxX.Value);
            }
            Vector2 sk = GetShakeOffset();
            Vector2 fPos = basePos + new Vector2(sin, 0) + tur + sk;
            Point fPoint = fPos.AsPoint();

            level.cam.setTarget(new CameraPoint(fPoint.X, fPoint.Y));
            level.cam.lockX = true;
            level.cam.lockY = true;
            level.cam.LayerScale = 0.75f;
        }

        public void Shake(float magnitude)
        {
            shakeMagnitude = magnitude;
        }

        Vector2 GetShakeOffset()
        {
            // Decays by 5% on every call, and Update, PreUpdate and PostUpdate each call it, so
            // Shake(10) is near 8.6 after one pass of all three.
            shakeMagnitude *= 0.95f;
            return Geometry.ToVector(shakeMagnitude, Rad.Random);
        }

        private void PreUpdate()
        {
            if (!active)
            {
                return;
            }

            float sin = Geometry.Sin(sinStep) * amplitude;
            Vector2 tur = new Vector2(-turbulence / 2 + Utility.Randomize(turbulence), -turbulence / 2 + Utility.Randomize(turbulence));
            Vector2 basePos = guardian.BasePosition;
            if (m_dontTrackX)
            {
                basePos.X = lockedX;
            }

            if (MaxX.HasValue)
            {
                basePos.X = Utility.Max(basePos.X, MaxX.Value);
            }

            Vector2 sk = GetShakeOffset();

            Vector2 fPos = basePos + new Vector2(sin, 0) + tur + sk;
            Point fPoint = fPos.AsPoint();



            level.cam.setTarget(new CameraPoint(fPoint.X, fPoint.Y));
            level.cam.LayerScale = 0.75f;
        }

        private void PostUpdate()
        {
            if (!active)
            {
                return;
            }

            float sin = Geometry.Sin(sinStep) * amplitude;
            Vector2 tur = new Vector2(-turbulence / 2 + Utility.Randomize(turbulence), -turbulence / 2 + Utility.Randomize(turbulence));
            Vector2 basePos = guardian.BasePosition;
            if (m_dontTrackX)
            {
                basePos.X = lockedX;
            }

            if (MaxX.HasValue)
            {
                basePos.X = Utility.Max(basePos.X, MaxX.Value);
            }

            Vector2 sk = GetShakeOffset();

            // GetShakeOffset still runs when shake is disabled, so the stored magnitude keeps
            // decaying; the sine sway is kept either way.
            Vector2 fPos = GameInfo.Options.DisableShake ? basePos + new Vector2(sin, 0) : basePos + new Vector2(sin, 0) + tur + sk;

            cameraOffsetFactor = Utility.StepTowards(cameraOffsetFactor, 0.005f, 1);
            float rad = guardian.self.angle + Geometry.Rad(180);
            float vec = cameraOffsetFactor * 32;
            Vector2 offset = guardian.laneCamOffset + Geometry.ToVector(vec, rad);

            Point fPoint = (fPos + offset).AsPoint();

            level.cam.x = fPoint.X;
            level.cam.y = fPoint.Y;
            level.cam.LayerScale = cameraZoom;
        }
    }
}
