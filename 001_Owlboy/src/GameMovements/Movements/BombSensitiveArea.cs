/*
 * Map area that disappears when exploded. It registers as an interactive object and ignores
 * bullets. When hurt with the "explode" action, it hides the listed backdrop tiles of its layer,
 * removes its collision area and destroys itself.
 */
using System.Linq;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    //Used as rectangle painted on the map, collision area that blows up with bombs
    public class BombSensitiveArea : SpriteAnimator, IShootable
    {
        private string layerId;
        private string[] tileIds;
        public bool IgnoreAim => true;
        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
        }

        public BombSensitiveArea(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            movementType = "BombSensitiveArea";
            // args[0] is the layer id, and every later argument is a tile id in that layer.
            layerId = args[0];
            tileIds = args.Skip(1).ToArray();
            level.interactiveObjectList.Add(this);
        }

        private void Destroy()
        {
            for (int i = 0; i < tileIds.Length; i++)
            {
                // Each tile's index is found through stored backdrop keys of the form
                // layerId-tileId.
                var id = level.storedBackdrops[layerId + "-" + tileIds[i]];
                level.layerDictionary[layerId].tiles[id].visible = false;
            }

            // Removes the area's second defined rectangle from the level collision.
            level.col.RemoveCollisionArea(self.definedRectangles[1]);
            level.interactiveObjectList.Remove(this);
            self.destroy();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            if (action == "explode")
            {
                Destroy();
                return true;
            }

            // Any other action leaves the area intact.
            return false;
        }
    }
}
