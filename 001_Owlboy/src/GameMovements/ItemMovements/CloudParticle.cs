/*
 * Animates a drifting cloud puff. Each update, horizontal velocity steps toward zero using
 * frictionX, and vertical velocity either steps toward zero using frictionY or keeps decreasing by
 * the updraft. The angle turns by rotateSpeed and the velocity is added to a float position. Alpha
 * rises to 1 after StartFadeIn, then falls by fadeAmount until the sprite destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    public class CloudParticle : SpriteAnimator, IResettable
    {
        private Vector2 pos;

        private Vector2 velocity;

        private float frictionX;

        private float frictionY;

        private float updraft;

        private float rotateSpeed;

        private float fadeAmount;

        private bool fadeIn;

        public CloudParticle(Level level, TextureSprite self) : base(level, self)
        {
            fadeAmount = 0.015f;
        }

        public void Reset()
        {
            // Copies the current sprite position, so the sprite must be placed before Reset;
            // otherwise Update snaps it back to the old spot.
            pos = self.Pos;
            self.Alpha = 1f;
            self.angle = Geometry.Rad(Utility.Randomize(360));
            rotateSpeed = 0f;
            fadeAmount = 0.015f;
            self.UpdateOffscreen = true;
        }

        public void StartFadeIn(float fAmount)
        {
            fadeIn = true;
            fadeAmount = fAmount;
            self.Alpha = 0f;
        }

        public void Move(Vector2 movePos)
        {
            // pos is refreshed after the shift so the next Update continues from the moved spot
            // instead of jumping back.
            self.SetPosition(self.Pos + movePos);
            pos = self.Pos;
        }

        public void SetFriction(float fX, float fY)
        {
            frictionX = fX;
            frictionY = fY;
        }

        public void SetVelocity(float speed, float angle, float newUpdraft = 0f)
        {
            SetVelocity(Geometry.ToVector(speed, angle), newUpdraft);
        }

        public void SetVelocity(Vector2 move, float newUpdraft = 0f)
        {
            velocity = move;
            updraft = newUpdraft;
        }

        public void SetRotateSpeed(float rSpeed)
        {
            rotateSpeed = rSpeed;
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }
            velocity.X = Utility.StepTowards(velocity.X, frictionX, 0f);
            // While an updraft is set, vertical friction is skipped and velocity.Y decreases by
            // the updraft on every update.
            if (Utility.Abs(updraft) > 0f)
            {
                velocity.Y -= updraft;
            }
            else
            {
                velocity.Y = Utility.StepTowards(velocity.Y, frictionY, 0f);
            }
            self.angle += rotateSpeed;
            pos += velocity;
            self.SetPosition(pos);
            if (fadeIn)
            {
                self.Alpha += fadeAmount;
                if (self.Alpha >= 1f)
                {
                    fadeIn = false;
                }
            }
            else
            {
                // With the default 0.015, a fully opaque puff reaches zero after about 67 updates,
                // then stops updating offscreen and is destroyed.
                self.Alpha -= fadeAmount;
                if (self.Alpha <= 0f)
                {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }
            base.Update(parent);
        }
    }
}
