/*
 * A gawk that blinks around the hero. It fades out, waits 60 plus up to 60 updates, then reappears
 * 128 plus up to 64 units from the hero in a random direction and fades in. Thirty updates later
 * it flaps and glides 164 plus up to 32 units toward the hero with up to 10 degrees of error, and
 * it fades out again once the glide ends. Its scale follows its alpha, it can only be hurt above
 * half alpha, and it deals damage only from reappearing until the next fade-out.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkBlue : EnemyGawkMovement
    {
        private bool fadeOut;
        private bool fadeIn;
        private int fadeInTimer;
        private TweenToPositionEaseOut moveTween;

        public GawkBlue(Level level, TextureSprite self) : base(level, self)
        {
            SetStats(5, 3, 12, true, .1f);
            
            // The tween starts inactive; each flap re-aims it and switches it on.
            moveTween = new TweenToPositionEaseOut(level, self, Vector2.Zero, .025f);
            moveTween.active = false;
            self.AddAnimator(moveTween);

        }

        protected override void PerformMovement()
        {
            TextureSprite heroSprite = level.hero;
            canBeHurt = self.Alpha > .5f;

            self.SetScale(self.Alpha);

            if (fadeOut)
            {
                // Fading out takes 20 updates at 0.05 per update; fading in takes 40 updates at
                // 0.025.
                self.Alpha -= .05f;
                if (self.Alpha <= 0)
                {
                    fadeOut = false;
                    fadeInTimer = 60 + Utility.Randomize(60);
                }
            }

            if (fadeInTimer > 0)
            {
                fadeInTimer--;
                if (fadeInTimer <= 0)
                {
                    self.setOriginMiddle();

                    fadeIn = true;
                    enemyDamage = 20;
                    Vector2 vel = new Vector2(heroSprite.CenterX, heroSprite.CenterY);
                    Geometry.MoveInDirection(ref vel, 128 + Utility.Randomize(64), Geometry.Rad(Utility.Randomize(360)));
                    pos = vel;
                    self.SetPosition(pos);

                    self.IsFlipped = heroSprite.X < self.X;
                }
            }

            if (fadeIn)
            {
                self.Alpha += .025f;

                if (self.Alpha >= 1)
                {
                    self.Alpha = 1;
                    fadeIn = false;
                    flapTimer = 30;
                }
            }

            if (flapTimer > 0)
            {
                flapTimer--;
                if (flapTimer <= 0)
                {
                    self.Animator.setAnimation(0, true, 0);

                    if (self.IsInsideView(level))
                        AudioManager.PlaySound("GawkBlueFlap", "gawkFlap");

                    // The glide target is measured from pos toward the hero's center, with the
                    // angle nudged by 10 degrees minus a random 0 to 20.
                    Vector2 vel = pos;
                    int dist = 164 + Utility.Randomize(32);
                    float angle = Geometry.PointDirection(pos.X, pos.Y, heroSprite.CenterX, heroSprite.CenterY);
                    Geometry.MoveInDirection(ref vel, dist, angle + Geometry.Rad(10 - Utility.Randomize(20)));

                    moveTween.Reset(vel, .035f);
                    moveTween.active = true;
                    self.IsFlipped = heroSprite.X < self.X;
                }
            }

            // Fade-out starts only when the gawk is fully visible, not already fading, past the
            // flap timer and done gliding; it also stops contact damage.
            if (self.Animator.CurrentAnimation == 0 && self.Alpha >= 1 && !fadeOut && flapTimer <= 0 && moveTween.IsFinished)
            {
                moveTween.active = false;
                fadeOut = true;
                enemyDamage = 0;
            }
        }

        protected void CheckAnimationEnd()
        {
            if (self.Animator.AnimationFinished)
            {
                switch (self.Animator.CurrentAnimation)
                {
                    // When animation 2 ends, the wings open on frame 5 of animation 0 and a
                    // fade-out starts, with a flap two updates later.
                    case 2:
                        self.Animator.setAnimation(0, false, 0);
                        self.Animator.CurrentFrame = 5;
                        AudioManager.PlaySound("GawkBlueSpreadWings", "gawkFlap");
                        fadeOut = true;
                        flapTimer = 2;
                        break;
                    case 3:
                        // While knockback is still running, hurtDelay is reset to 1, so recovery
                        // is tried again on the next update where the hurt animation is finished.
                        // A gawk with no health left stays in the hurt animation.
                        if (hurtDelay > 0)
                        {
                            hurtDelay--;
                            if (hurtDelay <= 0)
                            {
                                if (knockBackSpeed <= 0)
                                {
                                    if (health > 0)
                                    {
                                        self.Animator.setAnimation(0);
                                        self.Animator.CurrentFrame = 5;
                                        flapTimer = 2;
                                    }
                                }
                                else
                                {
                                    hurtDelay = 1;
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
