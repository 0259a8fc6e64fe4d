/*
 * Statue enemy movements. JumpOutMovement waits until the hero is within 75 horizontally, then
 * bursts out with explosions, a camera shake and an upward gravity kick. It drifts sideways with
 * decaying speed and flags Done on landing. StatueHeadMovement keeps a head's gravity off until
 * the head is popped off or destroyed; once dislodged, the head slides and explodes after 60
 * frames. State gives such movements a shared Done flag, and Blade only links a sprite to its
 * statue.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public abstract class State : SpriteAnimator {

        protected State(Level level, TextureSprite self) : base(level, self) {
        }

        public bool Done {get;set;}
    }

    public class JumpOutMovement : State {

        /// <summary>
        /// Gravity starts off and is only switched on by Jump.
        /// </summary>
        public JumpOutMovement(Level level, TextureSprite self, TextureSpriteAnimator anims, Gravity gravity) : base(level, self) {
            this.anims = anims;
            this.gravity = gravity;
            gravity.active = false;
            gravity.MaxPull = .5f;
            gravity.PullDelay = .5f;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if (!active) {
                return;
            }

            if (!jumped) {
                var hero = this.level.hero;
                if (Geometry.Distance(self.X, hero.X) < 75f) {
                    Jump();
                }
            } else {
                // Speed decays by a twentieth each frame, so 2 becomes 1.9, then 1.805, and so on;
                // x keeps the fraction that the floored integer X drops.
                xSpeed -= xSpeed/20f;
                x += xSpeed;
                self.X = (int)Math.Floor(x);
                // Landing sets Done and restarts the animation at frame 4. When that animation
                // finishes, animation 0 plays with landing dust.
                if (gravity.CheckBottom()) {
                    Done = true;
                    anims.CurrentFrame = 4;
                    anims.active = true;
                }

                if (anims.active && anims.AnimationFinished) {
                    anims.PlayAnimation(0);

                    level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                }
            }
        }

        private void Jump() {
            // Five explosions at random points inside the first obstacle rectangle, shifted from
            // sprite-relative to world coordinates.
            var rect = self.ObstacleCollisionList[0];
            rect.X += self.X;
            rect.Y += self.Y;
            for (int i = 0; i < 5; i++ ) {
                int top = rect.Top;
                int left = rect.Left;
                int width = rect.Right - left;
                int height = rect.Bottom - top;
                int explosionX = left + Utility.Randomize(width);
                int explosionY = top + Utility.Randomize(height);
                level.effects.CreateExplosionEffect(explosionX, explosionY, self.Layer);
            }
            AudioManager.PlaySound("JumpOutMovementJump", "sndExplosionSmall");
            level.cam.SetShakeAmount(3f, .2f);
            x = self.X;
            jumped = true;
            anims.active = false;
            anims.CurrentFrame = 2;
            gravity.active = true;
            gravity.force = -7;
            // Unflipped sprites jump toward negative X, and flipped ones toward positive X.
            var flip = !self.IsFlipped;
            xSpeed = (flip ? -2 : 2);
        }

        private TextureSpriteAnimator anims;
        private Gravity gravity;
        private float xSpeed;
        private float x;
        private bool jumped;
    }

    public class StatueHeadMovement : BaseEnemyMovement {
        /// <summary>
        /// Frames between being dislodged and exploding.
        /// </summary>
        private const int ExplodeAfter = 60;

        public StatueHeadMovement(Level level, TextureSprite self, TextureSpriteAnimator bodyMove) : base(level, self) {
            this.bodyMove = bodyMove;
            gravity = MovementCreator.CreateGravityMovement(self, level);
            gravity.active = false;
            self.AddAnimator(gravity);
            // The slide direction is picked at random, 3 either way.
            var val = GameInfo.random.NextDouble();
            xSpeed = (val > .5) ? 3 : -3;
        }

        public override void Update(Sprite parent) {
            if (active && this.Dislodged) {
                level.col.CheckBottom(self, gravity);
                // Slides only while the gravity's collision[3] flag is clear.
                if (!gravity.collision[3] && xSpeed != 0) {
                    self.X += xSpeed;
                }

                timer++;

                if (timer >= ExplodeAfter) {
                    AudioManager.PlaySound("StatueHeadMovementExplode", "explode");
                    level.effects.CreateExplosionEffect(self.X, self.Y, level.spriteLayer);
                    self.destroy();
                    active = false;
                }
            }
        }

        /// <summary>
        /// Removes the head at once without an explosion; clearing active stops Update.
        /// </summary>
        public void Destroy() {
            Dislodged = true;
            self.destroy();
            active = false;
        }

        /// <summary>
        /// Puts the head 5 above the body's collision top, allowing for its origin, and kicks it up
        /// with force -4. It freezes the body on frame 0 of animation 8 and starts a slow fade.
        /// </summary>
        public void PopHeadOff() {
            self.X = this.bodyMove.self.X;
            self.Y = this.bodyMove.self.collisionRect.Top - (int)self.origin.Y - 5;
            Dislodged = true;
            gravity.active = true;
            gravity.force = -4f;
            self.Alpha = 1f;
            this.bodyMove.setAnimation(8, false, 0);
            this.bodyMove.active = false;
            this.bodyMove.CurrentFrame = 0;
            self.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.01f, self));
        }

        /// <summary>
        /// Dislodged is the gravity's active flag, so turning gravity on is what starts the slide
        /// and the explosion timer.
        /// </summary>
        public bool Dislodged {
            get { return gravity.active; }
            set { gravity.active = value; }
        }

        private readonly int xSpeed;
        private readonly Gravity gravity;
        private readonly TextureSpriteAnimator bodyMove;
        private int timer;

    }


	public class Blade : SpriteAnimator {

		public Blade(Level level, TextureSprite self, EnemyStatue parent) : base(level, self) {
			this.Parent = parent;
		}
		public EnemyStatue Parent { get; set; }
	}
}
