/*
 * Carries a debris sprite sideways at a fixed speed and spins it while the shared Gravity reports
 * no bottom collision. Once it does, the sprite gets a fade-out-and-destroy animator.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class BrickParticleMovement : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        Gravity gravity;
        float horizontalSpeed;
        /// <summary>
        /// A float copy of X, so fractional speeds add up; e.g. 0.4 per frame moves the sprite one
        /// pixel on the third frame.
        /// </summary>
        float x;

        public BrickParticleMovement(SpriteHandler sprites, Gravity g, float originalX, float horizontalSpeed)
            : base(sprites)
        {
            gravity = g;
            x = originalX;
            this.horizontalSpeed = horizontalSpeed;
            active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                if (!gravity.collision[3])
                {
                    x += horizontalSpeed;
                    parent.X = (int) x;
                    parent.angle += 0.03f;
                }
                else
                {
                    FadeOutAndDestroy fade = new FadeOutAndDestroy(this._spriteHandler, 0.1f, parent);
                    parent.AddAnimator(fade);
                }
            }
        }
    }
}
