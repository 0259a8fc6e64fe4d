/*
 * Sets up an NPC with gravity, a fixed origin and collision box, and named animations, and picks
 * animation 6 or 5 when walking depending on its current animation.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
  public class Strix : AnimationController
  {
    public Strix(Level level, TextureSprite self) : base(level, self)
    {
      self.SetOrigin(30, 64);
      self.SetCollisionDefinition(-14, -40, 28, 42);
      self.AddAnimator( MovementCreator.CreateGravityMovement(level, self, 0));
      self.CreateAnimations(level, 8, true);
      self.DefineAnimation(1, "idle", -1, 0, 0.12f, -1);
      self.DefineAnimation(9, "talk", -1, 0, 0.12f, -1);
      self.DefineAnimation(3, 0, 0, 0.12f, 4, "idleToAngry");
      self.DefineAnimation(11, "angryTalk", -1, 0, 0.12f, -1);
      self.DefineAnimation(1, "angryIdle", -1, 0, 0.12f, -1);
      self.DefineAnimation(10, "walk", -1, 0, 0.12f, -1);
      self.DefineAnimation(10, "angryWalk", -1, 0, 0.12f, -1);
      self.DefineAnimation(6, "angryRun", -1, 0, 0.12f, -1);
    }

    public override void PlayWalkingAnimation()
    {
      base.PlayWalkingAnimation();
      // Runs after the base call; current animation 2, 3 or 4 leads to animation 6, and anything
      // else leads to 5.
      if (this.self.Animator.CurrentAnimation == 2 || this.self.Animator.CurrentAnimation == 3 || this.self.Animator.CurrentAnimation == 4)
        this.self.Animator.PlayAnimation(6);
      else
        this.self.Animator.PlayAnimation(5);
    }
  }
}
