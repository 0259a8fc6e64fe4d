/*
 * Drives one dark particle that curls along a wobbling path, slows, narrows and fades until its
 * sprite is destroyed. Reset seeds the position, tint and speed, and SetAngle sets the starting
 * heading. Each Update then moves the particle and shrinks it while it still has speed. Reset must
 * run before Update: speedFactor starts at 0, so without it the particle never moves and only
 * fades where it stands.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EffectCreators {
    public class DarkParticleEffect : SpriteAnimator, IResettable {
        bool isClockwise;
        int dirDelay;
        float maxSpeed;
        float angle;
        float speedFactor;
        Vector2 pos;

        public DarkParticleEffect(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 1);
            self.DefineAnimation(10, -1, 0, 0.08f + Utility.Randomize(0.04f), -1, "");
        }

        public override void Update(Sprite parent)
        {
            if (speedFactor > 0)
            {
                // speedFactor decays toward 0 by a slightly random amount each frame, and the turn
                // rate, travel speed and width below all scale with it.
                speedFactor = Utility.StepTowards(speedFactor, 0.01f + Utility.Randomize(0.015f), 0);
                if (dirDelay > 0)
                {
                    dirDelay--;
                    // The curl direction flips when the countdown ends, and the countdown is then
                    // reset to 8 plus a random amount, giving the path its back-and-forth wobble.
                    if (dirDelay <= 0)
                    {
                        isClockwise = !isClockwise;
                        dirDelay = 8 + Utility.Randomize(8);
                    }
                }
                if (isClockwise)
                {
                    angle += Geometry.Rad(12) * speedFactor;
                }
                else
                {
                    angle -= Geometry.Rad(12) * speedFactor;
                }
                float spd = maxSpeed * speedFactor;
                pos += Geometry.ToVector(spd, angle);
                self.SetPosition(pos);
                // Width shrinks with speed: at speedFactor 1 it is 2 + 5 = 7 pixels, and at 0.5 it
                // is 2 + (int)2.5 = 4.
                self.SetDestinationRectWidth(2 + (int)(5 * speedFactor));
                self.angle = angle;
            }
            // Fading only starts once the particle has slowed below three quarters of its starting
            // speed.
            if (speedFactor < 0.75f)
            {
                self.Alpha -= 0.005f + Utility.Randomize(0.001f);
                if (self.Alpha <= 0)
                {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }
            base.Update(parent);
        }

        public void Reset()
        {
            // pos is the float position moved each frame. It is seeded from the sprite's current
            // position, so the sprite must be placed before Reset is called.
            pos = self.Pos;
            self.UpdateOffscreen = true;
            self.Alpha = 1f;
            int color = Utility.Randomize(20);
            self.Tint = new Color(color, color, color);
            dirDelay = 8 + Utility.Randomize(8);
            maxSpeed = 4f + Utility.Randomize(6f);
            speedFactor = 1f;
        }

        public void SetAngle(float a) {
            angle = a;
        }
    }
}
