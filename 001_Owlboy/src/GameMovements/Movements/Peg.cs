/*
 * A breakable peg: each Crush call lowers hp and shakes it. When hp reaches zero or less, it
 * scatters 20 pieces of debris from a shared pool over its collision rectangle and destroys
 * itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    class Peg : BaseEnemyMovement
    {
        readonly Pool<AutoParticle> debris;
        /// <summary>
        /// Not assigned in the shown constructor, so it starts at 0 and the first Crush breaks the
        /// peg.
        /// </summary>
        int hp;

        public Peg(Level level, TextureSprite self)
            : base(level, self)
        {
            debris = Pool.SharedAnims<AutoParticle>("d3pegdebris", level, 100, Sprites.BrownRubble);
            self.SetCollisionDefinition(-16, -self.Height, 32, 16);
            level.AddToInteractors(this);
        }

        public bool IsCrushed => hp <= 0;

        public void Crush()
        {
            hp--;
            SetShakeAmount(2, 2f);
            if (hp <= 0)
            {
                debris.PlaceSeveral(self.collisionRect, 20, self.Layer, GiveVelocity);
                self.destroy();
            }
        }

        void GiveVelocity(AutoParticle particle)
        {
            particle.accel = new Vector2(0, 0.06f);
            particle.friction = 0.99f;
            particle.rotation = 0;
            var speed = 2 + Utility.Randomize(5);
            // Each piece gets a random direction between -135 and -45 degrees, plus a constant
            // vertical acceleration of 0.06.
            var angle = Rad.Between(-Geometry.Rad(135), -Geometry.Rad(45));
            particle.SetVelocity(speed, angle);
        }
    }
}
