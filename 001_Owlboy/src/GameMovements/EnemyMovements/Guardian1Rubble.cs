/*
 * Simulates one pooled piece of rubble. Reset launches it. Each active Update applies gravity,
 * bounces it off obstacle tiles below, above and to the sides, spins it, and after a delay fades
 * it until it is destroyed. A piece flagged BreakOnImpact instead asks the spawner that made it
 * for a breakage particle on its first floor contact, then destroys itself. Placing code sets
 * YOffset, Tint, BreakOnImpact or velocity after placement.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;

    public class Guardian1Rubble : BaseParticle
    {
        /// <summary>
        /// Shifts the floor probe, which tests the tile at ob.Y - YOffset. A YOffset of -10 probes
        /// 10 pixels below ob, so the fall ends sooner.
        /// </summary>
        public float YOffset;

        private float rotateSpeed;
        private int fadeDelay;

        public bool BreakOnImpact;

        private Guardian1RubbleSpawner spawner;

        public Guardian1Rubble(Level level, TextureSprite self, Guardian1RubbleSpawner spawner)
            : base(level, self)
        {
            this.spawner = spawner;
            // Box centred on zero with half-extents of Width/2 - 2 and Height/2 - 2, for example 6
            // for a 16-pixel-wide sprite.
            Rectangle collision = Vector2.Zero.WithInflate(self.Width / 2 - 2, self.Height / 2 - 2);
            self.SetCollisionDefinition(collision);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // When the piece is inactive after base.Update, none of the physics below runs.
            if (!active)
            {
                return;
            }

            // Gravity of 0.3 per tick, applied before the floor test.
            velocity.Y += 0.3f;

            // A falling piece, with positive Y, probes at ob.Y - YOffset. A rising or still piece
            // probes 20 pixels above ob.
            if (velocity.Y > 0)
            {
                if (level.col.IsObstacleTile((int)ob.X, (int)(ob.Y - YOffset)))
                {
                    // A breaking piece is destroyed on its first floor hit and never bounces.
                    if (this.BreakOnImpact)
                    {
                        this.CreateBreakEffect();

                        this.self.destroy();

                        return;
                    }

                    // A squared speed above 1 bounces: Y is reversed at 60%, X is kept at 80%, and
                    // spin is nudged by X. For example, (2,3) becomes (1.6,-1.8). Slower pieces
                    // settle: Y becomes 0, X drops to 20% and spin halves.
                    if (velocity.LengthSquared() > 1)
                    {
                        velocity.Y *= -0.6f;
                        velocity.X *= 0.8f;
                        rotateSpeed += velocity.X * 0.01f;
                    }
                    else
                    {
                        velocity.Y = 0;
                        velocity.X *= 0.2f;
                        rotateSpeed *= 0.5f;
                    } 
                } 
            }
            else
            {
                if (level.col.IsObstacleTile((int)ob.X, (int)(ob.Y - 20)))
                {
                    if (velocity.LengthSquared() > 1)
                    {
                        velocity.Y *= -0.6f;
                        velocity.X *= 0.8f;
                        rotateSpeed += velocity.X * 0.01f;
                    }
                    else
                    {
                        velocity.Y = 0;
                        velocity.X *= 0.2f;
                        rotateSpeed *= 0.5f;
                    }
                }
            }            

            // Side probes sit 10 pixels right or left and 10 up. A hit turns X away from the wall
            // at 80% of its speed.
            if (velocity.X > 0)
            {
                if (level.col.IsObstacleTile((int)ob.X + 10, (int)ob.Y - 10))
                    velocity.X = -Utility.Abs(velocity.X) * 0.8f;
            }
            else if (velocity.X < 0)
            {
                if (level.col.IsObstacleTile((int)ob.X - 10, (int)ob.Y - 10))
                    velocity.X = Utility.Abs(velocity.X) * 0.8f;
            }

            float angle = self.angle;
            self.UnsafeSetAngle(angle + this.rotateSpeed);

            // Once fadeDelay runs out, alpha drops by 0.01 per tick, so a full fade takes 100
            // ticks before destroy.
            fadeDelay--;
            if (fadeDelay <= 0)
            {
                self.Alpha -= 0.01f;
                if (self.Alpha <= 0)
                {
                    self.destroy();
                }
            }

            UpdatePos();
        }

        /// <summary>
        /// Launches at 3 to 9 speed along -45 to -20 degrees, then subtracts 3 from Y. It also sets
        /// a spin of 0.01 to 0.05, full alpha and a fade delay of 80 plus up to 10 ticks.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            Rad dir = Rad.Between(Rad.FromDeg(-45f), Rad.FromDeg(-20f));
            float val = 3f + Utility.Randomize(6f);
            this.velocity = Geometry.ToVector(val, dir);
            this.velocity.Y -= 3;

            this.rotateSpeed = .01f + Utility.Randomize(.04f);

            self.Alpha = 1f;
            fadeDelay = (80 + Utility.Randomize(10));
        }

        /// <summary>
        /// Passes the piece's position and layer to the spawner that built it.
        /// </summary>
        private void CreateBreakEffect()
        {
            this.spawner.CreateRubbleBreakageEffect(self.X, self.Y, self.Layer);
        }
    }
}
