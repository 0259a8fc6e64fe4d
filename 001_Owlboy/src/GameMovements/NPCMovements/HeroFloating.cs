/*
 * Takes over the hero while it drifts weightless. The constructor freezes the first hurtStand
 * frame, turns off the hero's own movement and gravity, moves the origin while keeping the sprite
 * in place, and gives an initial push of (3, -1.5). Each Update spins the sprite, steers its
 * velocity from directional input and keeps the position inside the camera view. The chase
 * manager's EndFloat removes it and re-enables what it disabled.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class HeroFloating : SpriteAnimator
    {
        private readonly Gravity gravity;

        private readonly float rotateSpeed;

        Vector2 pos;
        Vector2 velocity;

        public HeroFloating(Level level, TextureSprite self, Vector2 newOrigin) : base(level, self)
        {
            level.heroMove.animator.setAnimation("hurtStand");
            level.heroMove.animator.active = false;
            level.heroMove.animator.CurrentFrame = 0;

            this.pos = self.Pos;
            // The spin rate adds a random amount on top of 2, chosen once when floating starts.
            this.rotateSpeed = Geometry.Rad(2f + Utility.Randomize(1f));

            level.heroMove.active = false;
            level.heroMove.gravity.active = false;

            Vector2 oldOrigin = self.origin;
            self.SetOrigin(newOrigin);
            self.X += (int)self.origin.X - (int)oldOrigin.X;
            self.Y += (int)self.origin.Y - (int)oldOrigin.Y;
            this.pos = self.Pos;

            this.velocity.X = 3f;
            this.velocity.Y = -1.5f;

            this.gravity = self.MustGetAnimator<Gravity>();
        }

        public override void Update(Sprite parent)
        {

            self.angle += rotateSpeed;
            Input input = Input.State;
            // Holding a direction pushes velocity toward ±2 by 0.025 per update, and with no input
            // it eases back to 0 by 0.01. For example, the initial X speed of 3 takes 300 updates
            // to die out.
            if (input.Left)
            {
                velocity.X = Utility.StepTowards(velocity.X, 0.025f, -2);
            }
            else if (input.Right)
            {
                velocity.X = Utility.StepTowards(velocity.X, 0.025f, 2);
            }
            else
            {
                velocity.X = Utility.StepTowards(velocity.X, 0.01f, 0);
            }

            if (input.Up)
            {
                velocity.Y = Utility.StepTowards(velocity.Y, 0.025f, -2);
            }
            else if (input.Down)
            {
                velocity.Y = Utility.StepTowards(velocity.Y, 0.025f, 2);
            }
            else
            {
                velocity.Y = Utility.StepTowards(velocity.Y, 0.01f, 0);
            }

            self.angle += this.rotateSpeed;
            this.pos += this.velocity;
            // The clamps keep the hero 20 pixels inside the left, right and bottom edges of the
            // view and 80 below the top. With a view top of 100, pos.Y never goes above 180.
            if (this.pos.X > level.cam.ViewRect.Right - 20)
            {
                this.pos.X = level.cam.ViewRect.Right - 20;
            }
            if (this.pos.X < level.cam.ViewRect.Left + 20)
            {
                this.pos.X = level.cam.ViewRect.Left + 20;
            }

            if (this.pos.Y > level.cam.ViewRect.Bottom - 20)
            {
                this.pos.Y = level.cam.ViewRect.Bottom - 20;
            }
            if (this.pos.Y < level.cam.ViewRect.Top + 80)
            {
                this.pos.Y = level.cam.ViewRect.Top + 80;
            }
            this.self.SetPosition(this.pos);
        }
    }
}
