/*
 * A pooled bridge rock that rises Speed px per tick from where it was placed. It registers as an
 * obstacle when placed and explodes once it is more than 60 px above the camera's top. Destroying
 * it for any reason returns it to its pool.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PassingBridgeRock : BridgeRock, IRecycler
    {
        readonly Pool<PassingBridgeRock> pool;
        /// <summary>
        /// Holds the vertical position that Update lowers by Speed each tick; Place sets it.
        /// </summary>
        float y;
        public float Speed;
        
        public PassingBridgeRock(Level level, TextureSprite self, Pool<PassingBridgeRock> pool) : base(level, self)
        {
            this.pool = pool;
            Speed = 1f;
            self.UpdateOffscreen = true;
            self.setOriginMiddle();
            // Gives each instance a unique id.
            self.spriteID = "PassingBridgeRock" + GameInfo.UniqueSpriteId;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!active)
                return;
            y -= Speed;
            pos.Y = y;
            self.SetPosition(pos);
            if (self.Y < level.cam.Top() - 60)
            {
                level.effects.CreateSmallExplosion(self.Pos, self.Layer);
                self.destroy();
            }
        }

        /// <summary>
        /// Requeueing here hands the rock back whether it left the screen or was broken by
        /// DestroyRemainingRocks.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }

        public void Requeue()
        {
            pool.Requeue(this);
        }

        /// <summary>
        /// Syncs pos and y from the sprite; without this, Update would move the rock from stale
        /// coordinates.
        /// </summary>
        public void Place()
        {
            pos = self.Pos;
            y = self.Y;
            self.AddToObstacleList(level);
        }
    }
}
