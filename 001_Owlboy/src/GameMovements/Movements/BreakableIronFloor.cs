/*
 * An iron floor piece takes its hit box from its first defined rectangle. Only an explosion
 * destroys it. When destroyed, it scatters pooled iron debris and removes its collisions from the
 * level. The pool builds each debris sprite on demand through CreateBit, and OnDestroy draws
 * pieces from that pool.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BreakableIronFloor : BaseEnemyMovement
    {
        /// <summary>
        /// Holds up to 20 debris sprites built by CreateBit. When none is available, PlaceParticle
        /// returns an empty value and that piece is skipped.
        /// </summary>
        private readonly Pool<ReuseSprite> bits;

        public BreakableIronFloor(Level level, TextureSprite self) : base(level, self)
        {
            bits = new Pool<ReuseSprite>(20, CreateBit);
            self.origin = Vector2.Zero;
            Rectangle collisionRect = self.definedRectangles[0];
            // The defined rectangle is in level coordinates, so shifting by the sprite position
            // makes it relative. With the origin at zero, a rect at (320, 96) on a sprite at (300,
            // 80) becomes (20, 16).
            collisionRect.Offset(-self.X, -self.Y);

            self.SetCollisionDefinition(collisionRect);
            level.AddToEnemyList(self);
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            // Destruction in the first five level ticks spawns no debris, but the collision
            // removal below still runs.
            if (level.ticks > 5U)
            {
                for (var index = 0; index < 7; ++index)
                {
                    var maybePowder = bits.PlaceParticle(self.definedRectangles[0], self.Layer);
                    if (maybePowder.HasValue)
                    {
                        var bit = maybePowder.Value;
                        var dust = bit.MustGetAnimator<ParticleMovement>();
                        // Each piece gets a speed of 1 plus Utility.Rand(1f), a random direction
                        // in radians and a randomized spin.
                        dust.SetSpeed(1f + Utility.Rand(1f), (float)Rad.Random, 0.02f, 0f);
                        dust.rotateSpeed = Utility.Randomize(10.0f);
                    }
                }
            }

            level.RemoveCollisions(self.definedRectangles[0]);
        }

        private ReuseSprite CreateBit(Pool<ReuseSprite> pool)
        {
            const string loc = @"Destructables\Debris\PirateIron\";
            var texture = loc;
            int width, height;
            // Picks one of the two debris textures with about equal odds. The width and height set
            // here must match the size written in the texture name.
            if (Utility.Rand(1.0f) > 0.5f)
            {
                texture += "28x20";
                width = 28;
                height = 20;
            }
            else
            {
                texture += "37x27";
                width = 37;
                height = 27;
            }

            var bit = new ReuseSprite(level, pool, texture, width, height);

            bit.setOriginMiddle();

            // The animators are built with the new bit.
            var p = new ParticleMovement(level, bit, false, 0f, 0f, Deg.Random.AngleAsDeg, 0.12f);
            var dead = new DeleteOffScreen(level, bit);

            bit.AddAnimators(dead, p);

            return bit;
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Only an explosion destroys the floor. A missile hit is reported as handled (true)
            // without any damage, and any other action returns false.
            if (action == "explode")
            {
                self.destroy();
                return true;
            }
            else if (action == "missle")
            {
                return true;
            }
            
            return false;
        }
    }
}
