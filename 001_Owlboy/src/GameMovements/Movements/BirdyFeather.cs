/*
 * Feather particle that bursts outward at a random angle, pauses, drifts down under its own small
 * gravity, then fades and is destroyed. Reset rerolls every random value, starting from the
 * sprite's current position.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BirdyFeather : SpriteAnimator, IResettable
    {
        Vector2 pos;
        Vector2 velocity;
        float speed;
        float angle;
        float grav;
        bool spreaded;
        LightweightAnimator anim;
        int fallTimer = 30;
        float dissapearTimer = 180;

        public BirdyFeather(Level level, TextureSprite self) : base(level, self)
        {
            // grav is still 0 here because Reset runs afterward, so 0.22 is the value passed.
            anim = new LightweightAnimator(level, self, 12, 0.22f - grav, false, true);
            self.AddAnimator(anim);

            Reset();
        }
        public void SetAngle(float angle)
        {
            this.angle = angle;
        }
        public override void Update(Sprite parent)
        {
            if (speed > 0)
            {
                // The burst speed of 3 to 5 drops by 0.2 per frame, giving about 15 to 25 frames
                // of travel.
                speed = Utility.StepTowards(speed, 0.2f, 0);
                Geometry.MoveInDirection(ref pos, speed, angle);
                self.SetPosition(pos);
            }
            else
            {
                if (fallTimer > 0)
                    fallTimer--;
                else
                {
                    anim.active = true;
                    velocity.Y += grav;
                    // Falling speed is capped at five times gravity; a grav of 0.04 allows at most
                    // 0.2 pixels per frame.
                    if (velocity.Y > grav * 5)
                        velocity.Y = grav * 5;
                    pos += velocity;
                    self.SetPosition(pos);
                    dissapearTimer--;
                    if (dissapearTimer <= 0)
                    {
                        // Fading by 0.01 per frame takes 100 frames from full alpha.
                        self.Alpha -= 0.01f;
                        if (self.Alpha <= 0)
                            self.destroy();

                    }
                }
            }


            // Leaving the camera view removes the feather in any phase.
            if (!level.cam.ViewRect.Contains(self.Position))
                self.destroy();

            base.Update(parent);
        }
        public void Reset()
        {
            self.IsFlipped = Utility.Randomize(100) < 50;
            self.Alpha = 1;
            speed = 3 + Utility.Rand(2f);

            angle = Geometry.Rad(Utility.Rand(360f));
            velocity = new Vector2(0, 0);

            pos = self.Position.AsVector2();
            grav = 0.02f + Utility.Rand(0.04f);
            // These random values replace the field initializers of 180 and 30.
            dissapearTimer = 30 + Utility.Randomize(30);
            fallTimer = Utility.Randomize(30);
        }
    }
}
