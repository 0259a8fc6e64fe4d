/*
 * Flies a chopper that is pulled toward a pivot point taken from its first defined rectangle. Once
 * it has clearly passed that point, it gets a fixed negative-Y push. Its propeller volume follows
 * its distance to the camera. Once it is past the pivot and more than 500 units from the camera,
 * the sound fades out, and after the fade the sound stops and the sprite is destroyed. Callers set
 * direction, speed scale and starting velocity through the properties.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CruisingChopper : SpriteAnimator
    {
        readonly FadeableSound propellerSound;

        Vector2 velocity;

        Vector2 pos;

        Vector2 pivotPoint;

        bool isFading;

        public CruisingChopper(Level level, TextureSprite self) : base(level, self)
        {
            propellerSound = new FadeableSound("sndCopterBlades1", -96, 4, 0.8f) {owner = self.spriteID};

            // Without defined rectangles the pivot stays at (0, 0).
            if (self.definedRectangles != null)
                pivotPoint = self.definedRectangles[0].ToVector2();

            self.CreateAnimations(level, 2, true, null);

            self.DefineAnimation(8, -1, 0, .06f);
            self.DefineAnimation(3, -1, 0, .06f);

            self.Animator.PlayAnimation(0);

            SpeedCoefficient = 1.0f;

            pos = self.Pos;
        }

        /// <summary>
        /// Scales the pull, the horizontal limit and the vertical terms. The constructor sets it to
        /// 1.
        /// </summary>
        public float SpeedCoefficient { get; set; }

        public bool MovingRight { get; set; }

        public float VelX
        {
            get { return velocity.X; }
            set { velocity.X = value; }
        }

        public float VelY
        {
            get { return velocity.Y; }
            set { velocity.Y = value; }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            // Keeps the chopper moving and its sound fading after it leaves view.
            self.UpdateOffscreen = true;

            Rad angle = Rad.Direction(self.Pos, pivotPoint);
            Vector2 newVelocity = Geometry.ToVector(0.02f * SpeedCoefficient, angle);

            // Once leftward speed passes 6 × the coefficient, the horizontal pull is dropped for
            // that frame.
            if (velocity.X < -6.0f * SpeedCoefficient)
                newVelocity.X = 0;

            // The 20-unit margin means the pivot must be passed clearly before the vertical pull
            // is replaced by -0.5 × coefficient.
            bool passedPivot = MovingRight
                ? pos.X > pivotPoint.X + 20.0f
                : pos.X < pivotPoint.X - 20.0f;
            if (passedPivot)
                newVelocity.Y = -0.5f * SpeedCoefficient;

            velocity = velocity + newVelocity;
            // Min keeps velocity.Y at or above -5 × coefficient, which caps the upward
            // speed.
            velocity.Y = Utility.Min(velocity.Y, -5.0f * SpeedCoefficient);

            self.IsFlipped = MovingRight;
            self.angle = Geometry.Rad(velocity.X * 6);

            pos = pos + velocity;
            self.SetPosition(pos);

            if (!isFading)
            {
                self.UpdateOffscreen = true;
                float cameraDistance = Geometry.PointDistance(self.Pos, level.cam.Pos);

                int fadeDistanceStart = 300;
                int fadeDistanceEnd = 500;
                // The ratio is 1 at distance 300 and nearer, 0 at 500 and farther. For example, at
                // 400 it is 0.5.
                float fadeRatio = Utility.Clamp((fadeDistanceEnd - cameraDistance) / (fadeDistanceEnd - fadeDistanceStart), 0f, 1f);
                float maxVolume = 3.0f;
                float minVolume = -40;

                float desiredVolume =
                    Tween.ByFunction(minVolume, maxVolume, fadeRatio, Tween.EaseOutSine);
                propellerSound.FadeTo(desiredVolume);

                if (passedPivot && cameraDistance > 500.0f)
                {
                    isFading = true;
                    propellerSound.FadeOut();
                }
            }
            else
            {
                // Destruction waits for IsFadedOut so the sound is not cut off partway through the
                // fade.
                if (propellerSound.IsFadedOut)
                {
                    propellerSound.Stop();
                    self.destroy();
                }
            }

            // The sound is updated in both branches so that fades keep advancing.
            propellerSound.Update();
        }
    }
}
