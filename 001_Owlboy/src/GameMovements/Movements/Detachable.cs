/*
 * A free-moving particle: each update adds a constant acceleration, scales velocity by a friction
 * factor and turns the sprite slightly while it moves.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class Detachable : Particle
    {
        Vector2 accel;
        float friction = 1f;

        public Detachable( Level level, TextureSprite self )
            : base( level, self )
        {
            // The origin is cleared before re-centring, and pos is copied from the sprite so
            // motion starts where the sprite was placed.
            self.origin = Vector2.Zero;
            MoveHelper.SafeSetOriginMiddle( self );
            pos = self.Pos;
        }

        public void SetAccel( float accelX, float accelY )
        {
            this.accel = new Vector2(accelX,accelY);
        }

        /// <summary>
        /// Applied by multiplication every update: 1 keeps full speed, while 0.9 removes 10% per
        /// update.
        /// </summary>
        public void SetFriction( float friction )
        {
            this.friction = friction;
        }

        public override void Update( Sprite parent )
        {
            base.Update( parent );
            velocity += accel;
            velocity *= friction;

            if(velocity.Length() > 0.1f)
                self.angle += 0.00025f;

            UpdatePos();
        }

        /// <summary>
        /// Left empty, so this particle is never handed back to a pool.
        /// </summary>
        public override void Requeue()
        {
        }
    }
}
