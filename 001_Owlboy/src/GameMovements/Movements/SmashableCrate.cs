/*
 * A wooden crate that uses its drawn rectangle as its hit box. A missile or explosion hit, or a
 * direct call to Crush, breaks it into 20 wood debris pieces at random points inside that
 * rectangle and then destroys the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SmashableCrate : BaseEnemyMovement
    {
        public SmashableCrate(Level level, TextureSprite self) : base(level, self)
        {
            var collisionRect = self.DestinationRect;
            // DestinationRect is in level coordinates, and subtracting the position makes it
            // relative, which is the form SetCollisionDefinition is given here.
            collisionRect.Offset(-self.X, -self.Y);
            self.SetCollisionDefinition(collisionRect);

            self.spriteID = GameInfo.UniqueSpriteId;
            level.AddToEnemyList(self);
        }

        public void Crush()
        {
            MakeParticles(20);
        }

        /// <summary>
        /// A missile or an explosion crushes the crate and returns true; any other action leaves it
        /// whole and returns false.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "missle")
            {
                Crush();
                return true;
            }

            if (action == "explode")
            {
                Crush();
                return true;
            }

            return false;
        }

        private void MakeParticles(int count)
        {
            for (int index = 0; index < count; ++index)
            {
                Point point = Utility.RandomPosition(self.DestinationRect);
                level.effects.CreateWoodDebris(point.X, point.Y, self.Layer, 0.0f, 1, 0.0f, (float)Rad.Random, 8f, 0.0f);
            }

            // The sprite is destroyed after the loop, so every debris position still comes from
            // the crate's rectangle.
            self.destroy();
        }
    }
}
