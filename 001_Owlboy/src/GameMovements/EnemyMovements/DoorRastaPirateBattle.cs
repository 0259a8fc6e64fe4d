/*
 * Drives a door sprite. The constructor registers six animations on the sprite. Each update checks
 * whether animation 3 has just changed to frame 4 and, if so, plays the gates-closing sound, then
 * lets the base animator run. Any other animation or frame only gets the base update.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.GameMovements.Movements;

    public class DoorRastaPirateBattle : SpriteAnimator
    {
        public DoorRastaPirateBattle(Level level, TextureSprite self) : base(level, self)
        {
           self.CreateAnimations(level, 6, true);
           self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
           self.DefineAnimation(8, 0, 0, 0.12f, -1, "open", null);
           self.DefineAnimation(8, 0, 0, 0.12f, -1, "", null);
           self.DefineAnimation(9, 0, 0, 0.1f, -1, "", null);
           self.DefineAnimation(4, 0, 0, 0.1f, -1, "", null);
           self.DefineAnimation(17, 0, 0, 0.12f, -1, "unlock", null);            
        }

        public override void Update(Sprite parent)
        {
            // Runs before base.Update, so this check and the sound happen ahead of the base
            // animator's own work for the tick.
            if ( self.Animator.CurrentAnimation == 3 && self.Animator.ChangedFrameTo(4) ){
                AudioManager.PlaySound("DoorRastaPirateBattleLocked", "RastaGatesClose");
            }
            base.Update(parent);
        }
     
    }
}
