/*
 * Moves one pooled glass shard. The constructor picks a random frame column of its texture and a
 * random scale. Each update applies gravity and drag scaled by the level's SlowdownController,
 * bounces on obstacle tiles, spins and fades once the shard is slow. Reset restarts the spin and
 * alpha, and Requeue hands the shard back to its pool.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    class WindowShard : EnemyParticle
    {
        readonly Pool<WindowShard> pool;
        SlowdownController slowdownController;

        float rotateSpeed;

        public WindowShard(Level level, TextureSprite self, Pool<WindowShard> pool)
            : base(level, self)
        {
            this.pool = pool;

            self.LoadTexture();
            var width = self.Width;
            var height = self.Height;
            // Texture width divided by frame width gives the number of columns. For example, a
            // 20-pixel texture with 2-pixel frames gives 10 columns, and the source rectangle
            // starts at 2 * sourceX.
            var sourceYWidth = self.TexRenderer._texture[0].Width / width;
            var sourceX = Utility.Randomize(sourceYWidth);
            self.SetSourceRect(width * sourceX, 0, width, height);
            self.SetScale(0.9f + Utility.Randomize(1.5f));
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            slowdownController = level.Interactors.Is<SlowdownController>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            var multiplier = slowdownController.SpeedMultiplier;

            velocity.Y += .16f * multiplier;
            velocity *= (1 - .01f * multiplier);

            // On an obstacle tile, horizontal speed drops to 40% and vertical speed reverses,
            // scaled by a random factor from Utility.Randomize(0.6).
            if (level.col.IsObstacleTile((int)ob.X, (int)ob.Y))
            {
                velocity.X *= .4f;
                velocity.Y *= (-Utility.Randomize(.6f));

                var rand = Utility.Randomize(Utility.Abs(rotateSpeed * .8f));
                this.rotateSpeed = (float)Rad.Between(rand, rand);
            }
            self.angle += rotateSpeed * multiplier;
            ob += velocity * multiplier;
            self.SetPosition(ob);
            // Below a squared speed of 5 the shard fades 0.04 per update; from the Alpha of 4 set
            // in Reset, that takes 100 updates.
            if (velocity.LengthSquared() < 5)
            {
                self.Alpha -= .04f;
                if (self.Alpha <= 0)
                {
                    self.destroy();
                }
            }
        }

        public override void Requeue() => pool.Requeue(this);

        public override void Reset()
        {
            base.Reset();
            this.rotateSpeed = (float)Rad.Between(-.2f, .2f);
            self.Alpha = 4;
        }
    }
}
