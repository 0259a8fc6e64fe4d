/*
 * Plays a punched sprite's flight once Knockback starts it: it spins on a straight line until it
 * hits a ceiling, drops on a straight line to the floor, then bounces under gravity until it lands
 * again. The constructor moves the origin to the sprite's middle so it spins around its center,
 * and shifts the position and the Gravity animator's bottom detector to make up for it. The
 * landing branch undoes both shifts. In the three flight states the sprite moves in one-unit
 * steps, so each step can be tested for contact. Skipping applies gravity to the whole velocity
 * and ends on the ground.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AlphonseSuperKnockback : SpriteAnimator
    {
        enum State
        {
            None,
            Punched,
            Falling,
            Bounced,
            Skipping
        }

        readonly Gravity grav;

        Vector2 velocity;

        Vector2 pos;


        Vector2 origOrigin;

        State state;

        public AlphonseSuperKnockback(Level level, TextureSprite self) : base(level, self)
        {
            grav = self.MustGetAnimator<Gravity>();
            origOrigin = self.origin;

            self.setOriginMiddle();
            float originDelta = origOrigin.Y - self.origin.Y;
            // The origin change alone would move the image by originDelta. Moving Y the other way
            // keeps it in place, and pushing the detector down by the same whole amount keeps
            // ground contact at the feet.
            self.Y -= (int)originDelta;
            grav.detectorBottom.Y += (int)originDelta;

            state = State.None;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            switch (state)
            {
                case State.Punched:
                case State.Falling:
                case State.Bounced:
                    // Only Bounced gets gravity. In Punched and Falling the velocity stays fixed
                    // between contacts.
                    if (state == State.Bounced)
                        velocity.Y = velocity.Y + 0.16f;

                    self.angle = self.angle + 0.4f;
                    // The loop takes floor(magnitude) unit steps and drops the remainder. At speed
                    // 3.7 the sprite moves 3 units this frame, and below speed 1 it does not move
                    // at all.
                    float magnitude = velocity.Length();
                    float mag = magnitude;
                    Vector2 unitVelocity = GamedevUtility.Geometry.ToVector(1.0f, Geometry.GetAngle(velocity));
                    while (mag >= 1.0f)
                    {
                        pos = pos + unitVelocity;
                        self.SetPosition(pos);
                        mag--;

                        // Each branch reacts only to the contact that ends its own state. break
                        // then skips the rest of this frame's distance.
                        if (state == State.Punched && grav.CheckTop())
                        {
                            AudioManager.PlaySound("AlphonseSmackedHitCeiling", "hitWall2");
                            velocity.Y = -velocity.Y;
                            velocity.X = velocity.X * 0.3f;
                            level.cam.SetWildShake(8, 0.2f, 3);
                            level.effects.CreateHitLines(self.X, self.Y, 3);
                            state = State.Falling;
                            break;
                        }
                        else if (state == State.Falling && grav.CheckBottom())
                        {
                            AudioManager.PlaySound("AlphonseSmackedBounce", "crush");
                            velocity.Y = -velocity.Y * 0.3f;
                            velocity.X = velocity.X * 0.3f;
                            level.cam.SetWildShake(6, 0.2f, 3);
                            level.effects.CreateLandingDust(self.X ,self.Y, self.Layer);
                            level.effects.CreateDustEffect(self.X, self.RealDestRect.Bottom, 3, 20, self.Layer);
                            state = State.Bounced;
                            break;
                        }
                        else if (state == State.Bounced && velocity.Y > 0 && grav.CheckBottom())
                        {
                            AudioManager.PlaySound("AlphonseSmackedLand", "crushSmall");
                            self.angle = 0;
                            self.Animator.PlayAnimation("idle", force: false);
                            // The origin is still the middle here, so originDelta equals the
                            // constructor's value and each shift is reversed exactly.
                            float originDelta = origOrigin.Y - self.origin.Y;
                            grav.detectorBottom.Y -= (int)originDelta;
                            self.origin = origOrigin;
                            pos.Y += originDelta;
                            self.SetPosition(pos);
                            state = State.None;
                            break;
                        }
                    }

                    self.SetPosition(pos);

                    break;
                case State.Skipping:
                    velocity.Y = velocity.Y + 0.16f;
                    pos = pos + velocity;
                    self.SetPosition(pos);

                    if (grav.CheckBottom())
                    {
                        self.Animator.PlayAnimation("idle", force: false);
                        level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        state = State.None;
                    }

                    break;
            }
        }

        /// <summary>
        /// pos is reseeded from the sprite so earlier motion does not carry over. The speed and
        /// angle become a fixed velocity.
        /// </summary>
        public void Knockback(float speed, Rad angle)
        {
            pos = self.Pos;
            velocity = GamedevUtility.Geometry.ToVector(speed,  angle);
            self.Animator.PlayAnimation("fall", force: false);
            level.effects.CreateHitLines(self.X, self.Y, 3);
            level.cam.SetWildShake(10, 0.2f, 3);
            AudioManager.PlaySound("AlphonseSmackedSmack", "hitWall1");
            var stopTimeScreen = new StopTimeScreen(level, 5);
            GameInfo.ScreenManager.AddScreen(stopTimeScreen, -1);
            state = State.Punched;
        }
    }
}
