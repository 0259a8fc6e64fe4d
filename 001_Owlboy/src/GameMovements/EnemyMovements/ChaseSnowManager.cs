/*
 * Spawns and moves snowflakes on three parallax layers during the chase, and stretches them into
 * streaks when a layer's camera view moves fast. Each frame, for every layer, Update records the
 * camera view through that layer's scrolling coefficient, how far its top-left corner moved since
 * the last frame, and the guardian's angle. The ChaseSnow animators on the flakes read this
 * through LayerInfoAt. Pools, layers and LayerCamInfo entries share one index: 0 is the 1x1 flake
 * on "para2Layer", 1 the 2x2 on "walls", and 2 the 3x3 on "aboveLayer".
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseSnowManager : SpriteAnimator
    {
        readonly GuardianInChaseScene guardian;

        readonly Pool<ReuseSprite>[] pools;
        readonly SpriteList[] layers;
        readonly LayerCamInfo[] layerCaminfos;

        int spawnDelay;

        public ChaseSnowManager(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self)
        {
            this.guardian = guardian;

            pools = new[]
            {
                new Pool<ReuseSprite>(30, PremakeBackgroundSnow),
                new Pool<ReuseSprite>(30, PremakeMiddleSnow),
                new Pool<ReuseSprite>(30, PremakeForegroundSnow),
            };

            layers = new[] { "para2Layer", "walls", "aboveLayer" }.Select(str => level.layerDictionary[str]).ToArray();
            layerCaminfos = new LayerCamInfo[layers.Length];
        }

        /// <summary>
        /// Per-layer camera snapshot written by Update and read by ChaseSnow. It is a struct, so
        /// changes only stick once copied back into layerCaminfos.
        /// </summary>
        private struct LayerCamInfo
        {
            public Rectangle lastView;
            public Rectangle currentView;
            public float camVelocity;
            public float angle;
        }

        LayerCamInfo LayerInfoAt(int index) => layerCaminfos[index];

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            for (int i = 0; i < layers.Length; i++)
            {
                LayerCamInfo info = layerCaminfos[i];

                var coeff = layers[i].scrollingCoeff;
                int left = level.cam.Left(coeff.X);
                int right = level.cam.Right(coeff.X);
                int top = level.cam.Top(coeff.Y);
                int bottom = level.cam.Bottom(coeff.Y);

                Rectangle prevRect = info.currentView;
                // On the first frame prevRect is the default empty rectangle, so the distance
                // below is measured from (0, 0) to the view's corner.
                info.lastView = prevRect;
                info.currentView = new Rectangle(left, top, right - left, bottom - top);
                info.angle = (float)guardian.Angle;

                float camVelocity = Geometry.PointDistance(prevRect.X, prevRect.Y, left, top);
                info.camVelocity = camVelocity;
                layerCaminfos[i] = info;
            }

            spawnDelay -= 1;
            if (spawnDelay <= 0)
            {
                int index;
                // The returned index also picks the layer, keeping flake size and layer paired.
                var pool = pools.GetRandomItem<Pool<ReuseSprite>>(out index);

                var layer = layers[index];
                var coeff = layer.scrollingCoeff;
                int bottom = level.cam.Bottom(coeff.Y);
                int top = level.cam.Top(coeff.Y);
                int rangeY = bottom - top;
                // Y is a random point in the layer's view height, lifted 400 units; X is the
                // view's left edge. One flake is placed every 10 frames.
                int offsetY = level.cam.Top(coeff.Y) + Utility.Randomize(rangeY) - 400;
                int camX = level.cam.Left(coeff.X);
                pool.PlaceParticle(camX, offsetY, layer);
                spawnDelay = 10;
            }
        }

        ReuseSprite PremakeSnowParticle(Pool<ReuseSprite> pool, string tex, int width, int height, int index)
        {
            var snowFlake = new ReuseSprite(level, pool, tex, width, height);
            snowFlake.setOriginMiddle();
            snowFlake.AddAnimator(new LightweightAnimator(level, snowFlake, 5, 0.12f));
            snowFlake.AddAnimator(new ChaseSnow(level, snowFlake, this, index));
            return snowFlake;
        }

        ReuseSprite PremakeBackgroundSnow(Pool<ReuseSprite> pool)
        {
            return PremakeSnowParticle(pool, "sprSnowFlake_1x1", 1, 1, 0);
        }

        ReuseSprite PremakeMiddleSnow(Pool<ReuseSprite> pool)
        {
            return PremakeSnowParticle(pool, "sprSnowFlake_2x2", 2, 2, 1);
        }

        ReuseSprite PremakeForegroundSnow(Pool<ReuseSprite> pool)
        {
            return PremakeSnowParticle(pool, "sprSnowFlake_3x3", 3, 3, 2);
        }

        class ChaseSnow : SpriteAnimator, IResettable
        {
            readonly ChaseSnowManager manager;
            readonly int layerIndex;

            Vector2 pos;
            Vector2 velocity;

            public ChaseSnow(Level level, TextureSprite self, ChaseSnowManager manager, int layerIndex) : base(level, self)
            {
                this.layerIndex = layerIndex;
                this.manager = manager;
                // Flakes keep updating while off screen, so they can still reach the wrap test
                // below.
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                {
                    return;
                }

                var info = manager.LayerInfoAt(layerIndex);

                // Random walk: each axis changes by -0.04 plus Randomize(0.08) per frame. The step
                // is scaled by the layer's X scrolling coefficient, so slower layers drift less.
                velocity.X += -0.04f + Utility.Randomize(0.08f);
                velocity.Y += -0.04f + Utility.Randomize(0.08f);
                pos += velocity * self.Layer.scrollingCoeff.X;

                // Above 8 units of camera movement the flake stretches by that distance and fades.
                // For example, a 2-wide flake with camVelocity 10 becomes 12 wide with alpha 1/12,
                // about 0.083.
                if (info.camVelocity > 8)
                {
                    int newWidth = (int)(self.Width + info.camVelocity);
                    self.SetDestinationRectWidth(newWidth);
                    self.Alpha = Utility.Min(1f / newWidth, 0.8f);
                }
                else
                {
                    self.Alpha = 1;
                    self.SetDestinationRectWidth(self.Width);
                }
                self.angle = info.angle;

                var currentRect = info.currentView;
                int right = currentRect.Right;
                int left = currentRect.Left;
                int top = currentRect.Top;
                int bottom = currentRect.Bottom;

                var lastRect = info.lastView;
                // Only passing the right or bottom edge by 10 respawns a flake.
                if (pos.X - 10 > right || pos.Y - 10 > bottom)
                {
                    int heightRect = bottom - top;
                    int widthRect = right - left;
                    bool xOrY = Utility.Randomize(1f) < 0.5f;
                    if (xOrY)
                    {
                        // The spread is the larger of the camera's horizontal shift since the last
                        // frame and the view width. With width 640 and shift 12 it is 640, so the
                        // flake lands anywhere across the view.
                        int lastLeft = left - lastRect.Left;
                        lastLeft = Utility.Max(Utility.Abs(lastLeft), widthRect);
                        pos = new Vector2(left + Utility.Randomize(lastLeft), top + Utility.Randomize(heightRect));
                        velocity = new Vector2(1);
                    }
                    else
                    {
                        int lastTop = top - lastRect.Top;
                        lastTop = Utility.Max(Utility.Abs(lastTop), heightRect);
                        pos = new Vector2(left + Utility.Randomize(widthRect), top + Utility.Randomize(lastTop));
                        velocity = new Vector2(1);
                    }
                }

                self.SetPosition(pos);
            }

            /// <summary>
            /// Restarts the walk from the sprite's current position with velocity (2, 2),
            /// discarding the previous motion.
            /// </summary>
            public void Reset()
            {
                pos = self.Pos;
                velocity = new Vector2(2f);
            }
        }
    }
}
