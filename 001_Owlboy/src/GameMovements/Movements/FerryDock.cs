/*
 * Marks a sprite as a ferry dock: the sprite must have a spriteID, and it registers in the NPC
 * list, where Ferry and FerryBell look it up by that id.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FerryDock : SpriteAnimator
    {
        public FerryDock(Level level, TextureSprite self) : base(level, self)
        {
            if (Utility.IsNull(self.spriteID))
            {
                throw new System.ArgumentException("Dock needs sprite id");
            }
            
            level.AddToNpcList(self);
        }
    }
}
