/*
 * A background ship on a parallax layer, scaled to the layer's horizontal scrolling coefficient,
 * that bobs gently in place. When the hero touches its first defined rectangle, a small bullet is
 * spawned well below it and flies straight at the ship. Once the bullet is within 10 units, the
 * ship explodes and enters a falling state. In that state it drifts, rotates away from its motion
 * and leaves a dust puff every 20 ticks.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Geometry;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BackgroundShip : SpriteAnimator
    {
        private bool shotDown;
        private Option<TextureSprite> approachingBullet;
        private Vector2 bulletPos;
        private Vector2 bulletMove;
        private float sinStep;
        private Vector2 pos;
        private Vector2 velocity;
        private SmokeCreator smokeCreator;

        public BackgroundShip(Level level, TextureSprite self) : base(level, self)
        {
            var scrollingCoeff = self.Layer.scrollingCoeff.X;
            self.SetScale(scrollingCoeff);
            self.SetOrigin(self.DestinationRect.Width / 2, self.DestinationRect.Height / 2);
            pos = self.Pos;
            smokeCreator = SmokeCreator.GetOrNew(level);
            // The layer keeps updating offscreen and is sorted, so the very large zOrder places
            // this ship relative to its layer-mates.
            self.Layer.UpdateSpritesOffscreen = true;
            self.Layer.sortList = true;
            self.zOrder = 464654656;
        }

        public void ShootDown()
        {
            // Only one bullet can be in flight at a time.
            if (!approachingBullet.HasValue)
            {
                // The spawn point lies 1200 below the ship, with a random horizontal offset of
                // Randomize(1200) minus 600.
                int x = self.X - 600 + Utility.Randomize(1200);
                int y = self.Y + 1200;
                approachingBullet = TextureSprite.CreateSprite(level, "Levels\\Advent\\sprAdventBulletSmallest_6x12", 6, 12, x, y, self.Layer, true);
                bulletPos = approachingBullet.Value.Pos;
                float angle = approachingBullet.Value.PointDirection(self);
                // The bullet moves 7 units per frame along the fixed angle aimed at spawn time; it
                // does not home.
                bulletMove = Geometry.ToVector(7, angle);
                approachingBullet.Value.angle = Geometry.Rad(120) + angle;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            TextureSprite hero = level.hero;
            if (self.definedRectangles != null)
            {
                if (self.definedRectangles[0].Intersects(hero.collisionRect))
                {
                    ShootDown();
                }
            }
            if (!shotDown)
            {
                // Bobs 2 units around the stored position; at 0.02 radians per frame, one cycle
                // takes about 314 frames.
                float y = pos.Y + (float)Math.Sin(sinStep) * 2;
                self.Y = (int)y;
                sinStep += 0.02f;
            }
            else
            {
                float destAngle = velocity.GetAngle() - Geometry.Rad(180);
                // Each velocity component steps 0.005 per frame toward (-0.1, 0.2), a slow drift
                // left and down.
                velocity = velocity.StepTowards(0.005f, 0.005f, new Vector2(-0.1f, 0.2f));
                pos += velocity;
                self.SetPosition(pos);
                self.angle = self.angle.StepTowards(0.004f, destAngle);
                if (level.ticks % 20 == 0) CreateDust();
            }

            if (approachingBullet.HasValue)
            {
                var bullet = approachingBullet.Value;
                bulletPos += bulletMove;
                bullet.SetPosition(bulletPos);
                // A squared distance under 100 means the bullet is within 10 units of the ship's
                // base position.
                float dist = Vector2.DistanceSquared(bulletPos, pos);
                if (dist < 100)
                {
                    bullet.destroy();
                    approachingBullet = (TextureSprite)null;
                    shotDown = true;
                    level.effects.CreateExplosionEffect(self.X, self.Y, self.Layer);
                }
            }
        }

        private void CreateDust()
        {
            var maybeDust = smokeCreator.PutSpriteOnLayer(self.X + 5, self.Y - 10, self.Layer);
            if (maybeDust.HasValue)
            {
                var dust = maybeDust.Value;
                // Dust inherits the ship's current speed and heading.
                dust.SetSpeedAndAngle(velocity.Length(), new Rad(velocity.GetAngle()));
                dust.self.SetScale(0.5f);
            }
        }
    }
}
