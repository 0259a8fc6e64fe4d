/*
 * Drives a pickup sprite that a boss releases. Spawn launches it sideways from beside the boss.
 * Update slides it with friction, trails colored particles while it is airborne, and picks its
 * animation by whether it is held, grounded or airborne. CheckFadeOut requests a fade unless
 * Plugged; the fade plays animation 2, after which the sprite is hidden. The PickUpItem passed in
 * supplies the gravity and pickup flags that Spawn and Update both read and write.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MinibossHandMovement : SpriteAnimator
    {
        readonly PickUpItem pickup;
        float xSpeed;
        public bool Plugged { get; set; }
        public bool TimeToFade { get; set; }
        public MinibossHandMovement(Level level, TextureSprite self, PickUpItem pickup) : base(level, self)
        {
            this.pickup = pickup;
            // Update repositions this effect and fires it each airborne update to leave a trail.
            effect = new LightPixelParticleEffect(level, 0, 0)
            {
                Amount = 2
            };

            colors = new Color[]
            {
                new Color(128, 48, 26),
                new Color(255, 252, 230),
                new Color(154, 75, 56)
            };
        }
        /// <summary>
        /// right picks the side of the boss and the launch direction.
        /// </summary>
        public void Spawn(TextureSprite boss, bool right)
        {
            self.Animator.PlayAnimation(0, true);
            self.Visible = true;
            self.Alpha = 1;

            // A Plugged hand is only shown again; its position, speed and active flag are left as
            // they are.
            if (!Plugged)
            {
                if (right)
                {
                    self.X = boss.X + 20;
                }
                else
                {
                    self.X = boss.X - 20;
                }
                // The hand is placed 20 px to the chosen side and 70 px above the boss, and
                // flipped when on the left. It gets a sideways speed of 4 px per update, and the
                // pickup's gravity force is set to -3.
                self.Y = boss.Y - 70;
                self.flipped = right ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                active = true;

                xPos = self.X;
                xSpeed = right ? 4 : -4;
                pickup.Gravity.force = -3;
            }

            // Every spawn clears any pending fade.
            TimeToFade = false;
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.01f);
        }
        float xPos;
        LightPixelParticleEffect effect;
        Color[] colors;
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) { return; }
            bool isStanding = level.col.CheckBottom(self, pickup.grav);

            // If a fade starts while the hand is held, the hero movement's Throw is called.
            if (pickup.isPickedUp && TimeToFade)
            {
                level.heroMove.Throw(false);
                pickup.CanBePickedUp = false;
            }

            // The fade animation starts only for a hand that is unplugged, not held and fully
            // opaque.
            if (!Plugged && TimeToFade && !pickup.isPickedUp && self.Alpha == 1)
            {
                self.Animator.PlayAnimation(2);
                pickup.CanBePickedUp = false;
            }

            if (Utility.Abs(xSpeed) > 0.1f)
            {
                if (!isStanding)
                {
                    int wAdd = 0;
                    if (xSpeed < 0)
                    {
                        wAdd = -wAdd;
                    }
                    var pos = new Point(self.X + wAdd, self.Y - 10 - Utility.Randomize(10));
                    // Particles head opposite to the current motion, taken from the negated
                    // sideways speed and gravity force. Each one is then spread within 20° either
                    // side of that direction, with a random color, scale and speed.
                    float dir = Geometry.PointDirection(0, 0, -xSpeed, -pickup.Gravity.force);
                    effect.x = pos.X;
                    effect.y = pos.Y;
                    effect.Create();
                    foreach (TextureSprite sprite in effect.RecentlyCreatedSprites)
                    {
                        int rand = Utility.Randomize(colors.Length);
                        Color col = colors[rand];
                        sprite.Tint = col;
                        sprite.SetScale(1f + Utility.Randomize(1.0f));
                        var particleVelocity = Geometry.ToVector(0.6f + Utility.Randomize(0.6f), dir - Geometry.Rad(20) + Utility.Randomize(Geometry.Rad(40)));
                        var particleMovement = new GameMovements.Movements.ParticleMovement(level, sprite, false, particleVelocity.X, particleVelocity.Y, 0, 0.12f);
                        sprite.AddAnimator(particleMovement);
                        // Each particle is removed below a fixed height and fades out on its own.
                        sprite.AddAnimator(new DestroyBelow(level, sprite, 3448));
                        sprite.AddAnimator(new FadeOutAndDestroy(level, sprite, 0.02f, 40, false));
                    }
                }

                // Friction is 0.05 per update. From the launch speed of 4, speed drops below 0.5
                // after about 70 updates, is snapped to 0 and the slide ends.
                if (xSpeed > 0)
                {
                    xSpeed -= 0.05f;
                }
                else if (xSpeed < 0)
                {
                    xSpeed += 0.05f;
                }

                xPos += xSpeed;
                // xPos keeps the fractional position, and the sprite receives its integer part.
                self.X = (int)xPos;
                if (Utility.Abs(xSpeed) < 0.5f)
                {
                    xSpeed = 0;
                }
            }

            // This is recomputed every update and overrides the assignments above: the hand can be
            // picked up unless it is fading (animation 2), hidden or fully transparent.
            pickup.CanBePickedUp = self.Animator.CurrentAnimation != 2 && self.Visible && self.Alpha > 0;
            if (!pickup.IsPickedUp)
            {
                if (!TimeToFade)
                {
                    // Landing stops the slide. In the air, the sprite is set to animation 0 with
                    // its animator frozen.
                    if (level.col.CheckBottom(self, pickup.Gravity))
                    {
                        self.Animator.PlayAnimation(0);
                        xSpeed = 0;
                    }
                    else
                    {
                        self.Animator.setAnimation(0, true);
                        self.Animator.active = false;
                    }
                }
            }
            else
            {
                self.Animator.PlayAnimation(1);
            }

            // Once the fade animation finishes, the hand is hidden and fully transparent, which
            // also makes it impossible to pick up.
            if (self.Animator.CurrentAnimation == 2)
            {
                if (self.Animator.AnimationFinished)
                {
                    self.Visible = false;
                    self.Alpha = 0;
                }
            }
        }
        public void CheckFadeOut()
        {
            // Plugged hands ignore fade requests.
            if (!Plugged)
            {
                TimeToFade = true;
            }
        }
    }
}
