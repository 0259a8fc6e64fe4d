/*
 * Hides a gawk under snow. It stays off the enemy and pickup lists, with an optional snow-hole
 * backdrop tile hidden, until AppearEffect re-adds it to both lists, shows the hole, and bursts a
 * small explosion and up to 20 pooled snowflakes.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using System;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkHidingSnow : GawkHiding
    {

        private string snowHoleId;
        private int snowHoleIndex;
        private Pool<ReuseSprite> snowflakePool;

        public GawkHidingSnow(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            snowflakePool = level.sharedPools.Get<ReuseSprite>("snowflake", 50, pool => level.effects.PremakeSnowFlake(pool));
            if (self.definedRectangles == default)
                throw new ArgumentException("Add defined rect for " + self.spriteID);
            // The literal string null as the first argument means no snow hole; snowHoleId then
            // stays null and every hole step is skipped.
            if (args[0] != "null")
            {
                snowHoleId = args[0];
            }
        }

        public override void LoadAdditionalContent()
        {
            level.RemoveFromEnemyList(self);
            level.RemoveFromPickupList(self);
            if(Utility.IsNotNull(snowHoleId))
            {
                // The backdrop index is looked up by the layer name, a hyphen, and the hole id.
                snowHoleIndex = level.storedBackdrops[self.Layer.layerName + "-" + snowHoleId];
                self.Layer.tiles[snowHoleIndex].visible = false;
            }
            base.LoadAdditionalContent();
        }

        public override void AppearEffect()
        {
            level.AddToPickupList(self);
            level.AddToEnemyList(self);
            if (Utility.IsNotNull(snowHoleId))
            {
                self.Layer.tiles[snowHoleIndex].visible = true;
                var dest = self.Layer.tiles[snowHoleIndex].destRect;
                // The explosion is placed at the horizontal centre of the hole tile's top edge.
                int x = dest.X + dest.Width / 2;
                int y = dest.Y;
                Vector2 pos = new Vector2(x, y);
                level.effects.CreateSmallExplosion(pos, self.Layer, 0f, -1f);
                AudioManager.PlaySound("GawkHidingSnowAppearEffect", "jumpHard");
                for (int i = 0; i < 20; i++)
                {
                    // PlaceParticle can come back empty when the pool has no sprite to give; that
                    // flake is skipped.
                    var item = snowflakePool.PlaceParticle(self.X + 16 - Utility.Randomize(32), self.collisionRect.Top + Utility.Randomize(8), level.spriteLayer);
                    if (item.HasValue)
                    {
                        var snow = item.Value.MustGetAnimator<SnowFlakeResettable>();
                        // A negative length together with the extra 180 degrees points each flake
                        // along jumpAngle again, and the 45 minus Randomize(90) term spreads the
                        // flakes around that direction.
                        var len = -Utility.Randomize(2f);
                        var ang = jumpAngle + Geometry.Rad(180f) + Geometry.Rad(45f - Utility.Randomize(90f));
                        var vel = GamedevUtility.Geometry.ToVector(len, ang);
                        snow.SetVelocity(vel);
                    }
                }
            }
        }
    }
}
