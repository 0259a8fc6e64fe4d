/*
 * Breaks a floor sprite as soon as a chosen enemy comes near it. Each step it tests the enemy's
 * collision rectangle, grown by 16 pixels on every side, against its own; on contact it shakes the
 * camera, plays a sound and destroys both sprites.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DestructableFloor : SpriteAnimator
    {
        private TextureSprite sprSpriteToLookFor;

        public DestructableFloor(Level level, TextureSprite self, string spriteToLookFor, string spriteLayerToLookIn) : base( level, self)
        {
            movementType = "DestructableFloor";

            // The enemy is looked up by key once, so it must already be in the enemy list when the
            // floor is built.
            sprSpriteToLookFor = level.enemyList[spriteToLookFor] as TextureSprite;
        }

        public override void Update(Sprite parent)
        {
            base.Update( parent );

            var rect = sprSpriteToLookFor.collisionRect;
            // Rectangle is a value type, so inflating this copy leaves the enemy's own box
            // unchanged.
            rect.Inflate(16, 16);
            if (rect.Intersects(self.collisionRect))
            {
                Break();
                sprSpriteToLookFor.destroy();
            }
        }

        public void Break()
        {
            level.cam.SetShakeAmount(3, 0.25f);
            AudioManager.PlaySound("DestructableFloorBreak", "sndBoulderLand");
            self.destroy();
        }
    }
}
