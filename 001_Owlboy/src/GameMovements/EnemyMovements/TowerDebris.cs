/*
 * A pooled debris particle. Each frame it falls with 0.05 of gravity and keeps 99.5% of its
 * velocity as drag. After 60 frames it fades by 0.02 per frame and is destroyed once alpha drops
 * below zero. Requeue restores the delay and full alpha and returns it to its pool, and Place
 * records the sprite position in ob.
 */
using Microsoft.Xna.Framework;
using System;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TowerDebris : BaseParticle, IRecycler
    {
        readonly Pool<TowerDebris> pool;

        int delay;

        public TowerDebris(Level level, 
            TextureSprite self,
            Pool<TowerDebris> pool)
            : base(level, self)
        {
            this.pool = pool;
            this.delay = 60;
            self.angle = (float)Rad.Random;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Nothing moves once the base class has marked the particle inactive.
            if (!this.active)
                return;
            
            this.velocity.Y += 0.05f;
            this.velocity *= 0.995f;
            this.UpdatePos();
            delay--;
            if (delay <= 0) {
                this.self.Alpha -= 0.02f;
                if (self.Alpha < 0) {
                    this.self.destroy();
                }
            }
        }

        public void Requeue() {
            this.delay = 60;
            this.self.Alpha = 1f;
            this.pool.Requeue(this);
        }

        public void Place()
        {
            ob = self.Pos;
        }
    }
}
