/*
 * Drives a boss spark in two phases. First it glides from a spot near the bottom center of the
 * boss room toward the first obstacle tile along a given angle. After Chase is called it drops
 * under growing speed, turns back upward once it passes three quarters of the room's height, and
 * explodes when it reaches the top. The explosion can also be triggered by touching the hero or by
 * a cutscene starting. Both endpoints of the glide are clamped 32 pixels inside the room, so the
 * spark never settles against a room edge.
 */
using System;

using GamedevUtility;

using Microsoft.Xna.Framework;

using Owlboy.GameMovements.EnemyMovements;

using Owlboy.GameMovements.Movements;

using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class MinibossSecondStageSpark : BaseEnemyMovement
    {
        /// <summary>
        /// Not referenced anywhere in this class.
        /// </summary>
        private readonly MinibossSparkSheen sheen;
        private readonly Pool<ReuseSprite> sparkPool;
        private readonly Vector2 startPosition;
        private readonly Vector2 endPosition;
        private readonly int soundIndex;
        /// <summary>
        /// Glide progress from 0 to 1, fed to an ease-out-sine tween between the two endpoints.
        /// </summary>
        private float ratio;
        /// <summary>
        /// Stays null until Chase runs. Null selects the glide branch in Update, and any value
        /// selects the chase branches.
        /// </summary>
        private float? chaseAngle;
        /// <summary>
        /// Signed vertical speed in the chase. It grows while falling and shrinks, turning
        /// negative, while leaving.
        /// </summary>
        private float speed;
        private Vector2 chasePos;
        private Rectangle bossRoom;
        private bool destroyed;
        /// <summary>
        /// The tick countdown branch in Update only runs while this is above 0, and Chase resets it
        /// to 0.
        /// </summary>
        private uint timer;
        private int flashingDelay;
        private bool leaving;
        public MinibossSecondStageSpark(Level level, TextureSprite self, Rectangle bossRoom, float angle, Pool<ReuseSprite> sparkPool) : base(level, self)
        {
            this.bossRoom = bossRoom;
            // A random suffix for the sound name stopped in OnDestroy.
            soundIndex = Utility.Randomize(5) + 1;
            self.setOriginMiddle();
            self.spriteID = GameInfo.UniqueSpriteId;
            self.X = bossRoom.X + bossRoom.Width / 2;
            self.Y = bossRoom.Y + bossRoom.Height - 32;
            startPosition = new Vector2(self.X, self.Y);

            endPosition = new Vector2(self.X, self.Y);

            // Marches out from the start in 16-pixel steps along the angle until it lands on an
            // obstacle tile or leaves the room. The endpoint is therefore the first blocked or
            // outside point, and the clamp below pulls it back inside.
            while (!level.col.IsObstacleTile((int)endPosition.X, (int)endPosition.Y) && bossRoom.Contains(endPosition.AsPoint()))
            {
                endPosition += Geometry.ToVector(16, angle);
            }

            int minX = bossRoom.X + 32;
            int maxX = (bossRoom.X + bossRoom.Width) - 32;
            int minY = bossRoom.Y + 32;
            int maxY = (bossRoom.Y + bossRoom.Height) - 32;

            // Keeps both glide endpoints at least 32 pixels from every room edge. For a room at X
            // 0 with width 640, X is held in the range 32 to 608.
            startPosition = new Vector2(Utility.Clamp(startPosition.X, minX, maxX), Utility.Clamp(startPosition.Y, minY, maxY));
            endPosition = new Vector2(Utility.Clamp(endPosition.X, minX, maxX), Utility.Clamp(endPosition.Y, minY, maxY));

            self.SetCollisionDefinition(-self.Width / 2, -self.Height / 2, self.Width, self.Height);
            // Player bullets pass through with no effect, and health is set to 1.
            bulletCollision = BulletCollisionType.Nothing;
            AudioManager.PlaySound("MinibossSecondStageSparkCharge", "sndBulletChargeShot");
            health = 1;
            this.sparkPool = sparkPool;
        }

        public bool Chasing { get; private set; }

        /// <summary>
        /// Switches the spark from gliding to falling, starting from wherever the glide left it.
        /// The angle toward the hero is stored, but only its non-null state matters to Update.
        /// </summary>
        public void Chase()
        {
            Chasing = true;
            chaseAngle = Geometry.PointDirection(self.X, self.Y, level.hero.X, level.hero.Y);
            chasePos = new Vector2(self.X, self.Y);
            timer = 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            // A cutscene starting ends the spark at once, so it cannot linger through the
            // cutscene.
            if (level.CutsceneIsPlaying)
            {
                Explode();
            }

            if (chaseAngle == null)
            {
                Vector2 pos = Tween.ByFunction(startPosition, endPosition, ratio, Tween.EaseOutSine);
                self.SetPosition(pos);
                ratio += 0.02f;
                ratio = Utility.Clamp(ratio, 0, 1);
                // Fades in twice as fast as the glide. At 0.02 per frame the ratio reaches 0.5
                // after 25 frames, which is when alpha reaches 1, and the glide finishes after 50
                // frames.
                self.Alpha = ratio * 2f;
            }
            else if (timer <= 0)
            {
                if (!leaving)
                {
                    // Falls with a growing speed of 0.04 per frame. The switch to leaving happens
                    // once the sprite's Y passes three quarters of the room's height.
                    speed += .04f;
                    chasePos.Y += speed;

                    if (self.Y > bossRoom.Y + bossRoom.Height / 2 + bossRoom.Height / 4)
                    {
                        leaving = true;
                    }
                }
                else
                {
                    // Decelerates by 0.12 per frame, three times the fall rate, so the downward
                    // motion soon reverses. The spark explodes once its top edge rises above the
                    // room's top.
                    speed -= .12f;
                    chasePos.Y += speed;

                    if (self.Y - self.Height / 2 < bossRoom.Y)
                    {
                        Explode();
                    }
                }

                if (level.hero.CollidesWith(self))
                {
                    Explode();
                    level.heroMove.HurtPlayer(10, true, false, true, 30, null);
                }
                // The spark's position is driven from chasePos, which only moves vertically, so
                // the spark keeps the X it had when Chase was called.
                self.SetPosition(chasePos);
            }
            else if (timer > 0)
            {
                timer--;
                // Fires once, when the countdown passes 30. It shakes the spark, sets the base
                // flash delay, plays a sound and draws a white circle at the spark.
                if (timer == 30)
                {
                    SetShakeAmount(6, 6, true);
                    flashDelay = 20;
                    AudioManager.PlaySound("MinibossSecondStageSparkCircleEffect", "throw", 4);
                    level.effects.CreateWhiteCircleEffect(self.X, self.Y, .75F);
                }
            }

            self.Tint = flashingDelay > 0 ? Color.Red : Color.White;
            if (flashingDelay > 0)
            {
                flashingDelay--;
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            // Stops the spark sound picked by the random index chosen in the constructor.
            AudioManager.stopSound("spark" + soundIndex);
        }

        private void Explode()
        {
            // Clears Chasing so callers stop treating the spark as an active chaser once it has
            // blown up.
            Chasing = false;
            for (var i = 0; i < 15; i++)
            {
                Vector2 sparkPos = self.Pos + Geometry.ToVector(Utility.Randomize(32), Geometry.Rad(Utility.Randomize(360f)));
                sparkPool.PlaceParticle(sparkPos, (NonNull<SpriteList>)self.Layer);
            }

            level.cam.SetWildShake(6, .5f, 3);
            AudioManager.PlaySound("MinibossSecondStageSparkExplode", "impact");
            self.destroy();
        }
    }
}
