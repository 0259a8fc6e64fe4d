/*
 * Controls Bonacci's jumps, flapping flight and landing on top of a gravity movement. Jump sets a
 * horizontal speed and a vertical gravity force, and Update moves the sprite by that speed each
 * tick until gravity reports ground. On touchdown it plays animation 8, shakes and switches to
 * lighter gravity settings. SetFlyingTarget pushes the sprite upward on each flap frame until it
 * rises above a target Y. Land lets it fall and restores its default animation on touchdown.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using GameMovements.EnemyMovements;
  using GameMovements.Movements;
  using GamedevUtility;
  using Microsoft.Xna.Framework;
  using Owlboy.ScreenManagement;
  using Owlboy.ScreenManagement.Animators;

  public class Bonacci : AnimationController
  {
    /// <summary>
    /// This is null when the sprite is not flying upward toward a target height.
    /// </summary>
    private int? flyingTarget;

    /// <summary>
    /// A float copy of X lets fractional speeds accumulate instead of being lost to the integer
    /// sprite position.
    /// </summary>
    private float xPos;

    private float xSpeed;

    private float force;

    private bool isJumping;

    private bool isLanding;

    private ShakerMovement shakeMove;

    public Bonacci(Level level, TextureSprite self) : base(level, self)
    {
      self.SetCollisionDefinition(-14, -53, 20, 22);
      Animator = self.Animator;
      Gravity = MovementCreator.CreateGravityMovement(self, level);
      Gravity.ShadowRender = level.shadowRender;
      self.AddAnimator(Gravity);
      shakeMove = new ShakerMovement(level, self);
      shakeMove.AddTo(self);
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      // Animation 8 is started on touchdown; once it finishes, the sprite returns to idle.
      if (Animator.CurrentAnimation == 8 && Animator.AnimationFinished)
      {
        Animator.setAnimation("idle", false, 0);
      }

      if (isJumping)
      {
        xPos += xSpeed;
        self.X = (int) xPos;
        // Touchdown ends the jump: horizontal speed stops, a short vertical shake plays, and
        // gravity drops to a 7 fall cap and 0.16 pull, from the 12 and 0.4 that a jump sets.
        if (Gravity.CheckBottom(self))
        {
          isJumping = false;
          Animator.setAnimation(8, true, 2);
          xSpeed = 0f;
          shakeMove.SetShakeAmount(0f, -3f);
          Gravity.MaxFallSpeed = 7f;
          var pull = Gravity.MaxPull = .16f;
          Gravity.PullDelay = pull;
          AudioManager.PlaySound("bonacciJump", "jumpHard");
        }
        else if (Animator.ChangedFrameTo(0) && Animator.CurrentAnimation == 7)
        {
          Animator.setAnimation(7, true, 0);
          Animator.FreezeFrame = 0;
        }
      }
      else if (Animator.AnimationPlaying == "fly" && Animator.ChangedFrameTo(3))
      {
        AudioManager.PlaySoundPitched("BonacciFlap", $"flap{1 + Utility.Randomize(3)}");
      }

      CheckFlight();
      // Land only clears the flight target and the upward force; the default animation is restored
      // once gravity reports ground.
      if (isLanding && Gravity.CheckBottom(null))
      {
        RestoreAnimation();
        isLanding = false;
      }
    }

    public void Land()
    {
      flyingTarget = null;
      isLanding = true;
      Gravity.force = 0f;
    }

    public void Jump(float angle, float speed)
    {
      var vector = Geometry.ToVector(speed, Geometry.Rad(angle));
      xSpeed = vector.X;
      Gravity.force = vector.Y;
      Gravity.MaxFallSpeed = 12f;
      var pull = Gravity.MaxPull = .4f;
      Gravity.PullDelay = pull;
      xPos = self.X;
      isJumping = true;
      Animator.setAnimation(7, true, 2);
    }

    /// <summary>
    /// This does the same as Jump but keeps whatever animation is already playing.
    /// </summary>
    public void JumpNoAnim(float angle, float speed)
    {
      var vector = Geometry.ToVector(speed, Geometry.Rad(angle));
      xSpeed = vector.X;
      Gravity.force = vector.Y;
      Gravity.MaxFallSpeed = 12f;
      var pull = Gravity.MaxPull = .4f;
      Gravity.PullDelay = pull;
      xPos = self.X;
      isJumping = true;
    }

    /// <summary>
    /// Returns true once the sprite is at or to the right of x.
    /// </summary>
    public bool IsAtX(int x)
    {
      return self.X >= x;
    }

    private void CheckFlight()
    {
      // The upward force is reapplied while flap frame 3 is shown. Flight ends once Y is above the
      // target (a smaller Y), after which gravity alone acts.
      if (flyingTarget != null)
      {
        if (self.Animator.CurrentFrame == 3)
        {
          Gravity.force = -force;
        }

        if (self.Y < flyingTarget)
        {
          flyingTarget = null;
        }
      }
    }

    public void CancelFlight()
    {
      flyingTarget = null;
      Animator.setAnimation("idle", false, 0);
    }

    public void SetFlyingTarget(int newY, float force)
    {
      flyingTarget = newY;
      this.force = force;
      Gravity.force = -force;
      self.Animator.PlayAnimation(7);
    }

    public override void PlayFlyingAnimation()
    {
      base.PlayFlyingAnimation();
      self.Animator.PlayAnimation(7);
    }

    public override void PlayDescendAnimation()
    {
      base.PlayDescendAnimation();
      self.Animator.setAnimation(8, true, 0);
      // The descend pose is held on frame 1 by stopping the animator.
      self.Animator.CurrentFrame = 1;
      self.Animator.active = false;
    }

    public override void RestoreAnimation()
    {
      base.RestoreAnimation();
      self.Animator.setAnimation(0, true, 0);
      self.Animator.active = false;
    }
  }
}
