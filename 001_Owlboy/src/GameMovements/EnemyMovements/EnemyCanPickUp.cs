/*
 * Base for enemies that can carry a PickUpItem, holding the carry flags and the current item;
 * TwigSteal returns null unless a subclass overrides it.
 */
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyCanPickUp : BaseEnemyMovement
    {
        public bool hasObject;
        public bool wantsObject;

        public PickUpItem CurrentItem;

        public EnemyCanPickUp(SpriteHandler sprites) : base(sprites)
        { }

        public EnemyCanPickUp(Level level, TextureSprite self) : base(level, self)
        { }
        
        public virtual PickUpItem TwigSteal()
        {
            return null;
        }
    }
}
