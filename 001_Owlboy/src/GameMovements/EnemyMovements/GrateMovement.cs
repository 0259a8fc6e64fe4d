/*
 * Animates a grate through four registered animations. When animation 1 changes to frame 5, each
 * update plays the bars-closing sound and shakes the camera. It also calls ChangedFrameTo(3) while
 * animation 2 plays, then defers to the base animator.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.GameMovements.Movements;

    public class GrateMovement : SpriteAnimator
    {
        public GrateMovement(Level level, TextureSprite self) : base(level, self)
        {
           self.CreateAnimations(level, 4, true);
           self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
           self.DefineAnimation(10, 0, 0, 0.1f, -1, "", null);
           self.DefineAnimation(8, 0, 0, 0.1f, -1, "", null);
           self.DefineAnimation(14, 0, 0, 0.1f, 0, "", null);
           
        }

        public override void Update(Sprite parent)
        {
            // Checked before base.Update runs for this tick, the same order DoorRastaPirateBattle
            // uses for its sound.
            if ( self.Animator.CurrentAnimation == 1 && self.Animator.ChangedFrameTo(5) ){
                AudioManager.PlaySound("GrateClosedBars", "RastaGatesClose");
                level.cam.SetShakeAmount(2f, 0.3f);
            }
            if (self.Animator.CurrentAnimation == 2){
                self.Animator.ChangedFrameTo(3);
            }
            base.Update(parent);
        }
     
    }
}
