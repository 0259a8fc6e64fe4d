/*
 * Spawns background choppers from a pool of 20 at random intervals, updates and draws them, and
 * destroys them once they leave a bounding rectangle. One random ratio per chopper sets its tint,
 * scale, zOrder and speed together. The smaller, slower choppers are also darker and get a lower
 * zOrder. The nested particle flies under constant thrust and drag, with a heading that wavers
 * around angle 0.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MesosChopperSpawner : SpriteManager
    {
        readonly Pool<ReuseSprite> choppers;

        int delay;

        public MesosChopperSpawner(Level level, TextureSprite self) : base(level, self)
        {
            const string definedCloudTexture = "Enemies\\PirateChopper\\spr_PirateChopper_152x96";
            choppers = Pool.Populate<BackgroundChopper>(
                level, 20, definedCloudTexture, 152, 96);
            self.Layer.sortList = true;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            Rectangle boundFactor = self.definedRectangles[0];

            // delay starts at 0, so the first spawn happens on the first active frame.
            delay--;
            if (delay <= 0)
            {
                delay = 60 + Utility.Randomize(120);

                // The spawn point is one sprite width (152) left of the rectangle's corner, and
                // 200 plus a random amount below it.
                var spawnPosition = boundFactor.ToVector2().WithOffset(-152, 200 + Utility.Randomize(300));

                Option<ReuseSprite> spawnedChopper = choppers.PlaceParticle(spawnPosition, this);
                // When no sprite is placed, this spawn is skipped.
                if (spawnedChopper.HasValue)
                {
                    ReuseSprite chopper = spawnedChopper.Value;
                    // A ratio of 0.5 gives scale and SpeedRatio 0.55 and zOrder -50000. A ratio of
                    // 0 gives 0.4, 0.4 and -100000.
                    float speedRatio = Utility.Randomize(1.0f);
                    var colorRange = 
                        Tween.ByFunction(
                            Color.FromNonPremultiplied(70, 70, 70, 255),
                            Color.Gray,
                            speedRatio,
                            Tween.LinearTween);
                    chopper.Tint = colorRange;

                    chopper.SetScale(0.4f + 0.3f * speedRatio);
                    chopper.zOrder = (int) (-100000 + 100000 * speedRatio);

                    var backgroundChopper = chopper.MustGetAnimator<BackgroundChopper>();
                    backgroundChopper.SpeedRatio = 0.4f + 0.3f * speedRatio;
                }
            }

            toDraw.Clear();
            toRemove.Clear();

            foreach (Sprite sprite in managedSprites)
            {
                UpdateSprite(sprite);
                AddToDrawList(sprite);

                // Removal is left to RemoveDestroyedSprites after the loop, not done while
                // iterating managedSprites.
                if (sprite.X > boundFactor.Right || sprite.Y < boundFactor.Top)
                    sprite.destroy();
            }

            RemoveDestroyedSprites();
        }

        class BackgroundChopper : BaseParticle
        {
            float sinstep;

            public float SpeedRatio;

            public BackgroundChopper(Level level, TextureSprite self) : base(level, self)
            {
                self.setOriginMiddle();
                self.angle = 0.2f;
                self.IsFlipped = true;
                var la = new Owlboy.ScreenManagement.Animators.LightweightAnimator(level, self, 8);
                self.AddAnimator(la);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                sinstep += 0.02f;
                float dir = Geometry.Sin(sinstep) * Geometry.Rad(20);

                velocity += Geometry.ToVector(0.04f * SpeedRatio, dir);
                // Thrust plus 0.98 drag settles at about 49 times the thrust. With SpeedRatio 0.5
                // the thrust is 0.02, so top speed is near 0.98.
                velocity *= 0.98f;
                UpdatePos();
            }

            public override void Reset()
            {
                base.Reset();

                // Each reuse restarts from a unit velocity, so earlier flight does not carry over.
                velocity = Geometry.ToVectorFastWrapped(1.0f, Geometry.Rad(90));
            }
        }
    }
}
