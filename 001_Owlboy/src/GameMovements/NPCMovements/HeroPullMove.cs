/*
 * Takes over hero control while the hero grabs a pulley object: left and right turn the hero, up
 * pulls, and releasing the grab button lets go. Each pull on a limited object spends one of its
 * pull points and eases it up by its pull height over twenty updates. When the points run out, the
 * object pops and control returns to the hero. While the object is held, the hero is placed at its
 * position plus its offsets on every update.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using GamedevUtility;
  using GameMovements.PlayerMovements;
  using Movements;
  using Owlboy.ScreenManagement;
  using Owlboy.ScreenManagement.Animators;

  public class HeroPullMove : HeroCarryMove
  {
    public HeroPullMove(Level level, PlatformMovement heroMove, PulleyObject pulleyObject) : base(level, heroMove)
    {
      this.pulleyObject = pulleyObject;
      this.heroMove = heroMove;
      // This local copy is taken at grab time. Pull decrements it together with the object's own
      // count, so the object's count survives a release and a later grab.
      pullHp = pulleyObject.CurrentPullHp;
    }

    private readonly PlatformMovement heroMove;

    private readonly PulleyObject pulleyObject;

    private int pullHp;

    private float origAngle;

    /// <summary>
    /// A value of 1 means no pull is animating. Pull sets it to 0 and Update steps it back up, and
    /// no new input is read until it returns to 1.
    /// </summary>
    private float pullFactor = 1f;

    /// <summary>
    /// The release check is skipped on the first update after the grab.
    /// </summary>
    private int releaseDelay = 1;

    private float targetAngle;

    private float origY;

    private float targetY;

    /// <summary>
    /// The first grab-button release seen after the delay is consumed without letting go; only a
    /// later release drops the object.
    /// </summary>
    public bool checkReleaseBtn = true;

    public override void Update(Sprite parent)
    {
      if (active)
      {
        heroMove.UpdateFlashing();
        heroMove.UpdateHat(level.hero);
        var state = Input.State;
        if (state.BackPressed)
        {
          level.heroMove.OpenQuitScreen();
        }

        if (pulleyObject.IsGrabbed())
        {
          // The carry loop resumes after any one-shot animation ends, and straight away from a
          // downward jump.
          if (heroMove.animator.AnimationFinished)
          {
            heroMove.SetAnim("flyCarry");
          }

          if (heroMove.animator.AnimationPlaying == "jumpDown")
          {
            heroMove.SetAnim("flyCarry");
          }

          if (pullFactor >= 1f)
          {
            if (state.LeftPressed || state.RightPressed)
            {
              if (state.RightPressed)
              {
                if (heroMove.self.IsFlipped)
                {
                  heroMove.self.IsFlipped = false;
                  heroMove.SetAnim("turnFlyCarry");
                }
                else
                {
                  heroMove.SetAnim("startFlyCarry");
                }
              }
              else if (!heroMove.self.IsFlipped)
              {
                heroMove.self.IsFlipped = true;
                heroMove.SetAnim("turnFlyCarry");
              }
              else
              {
                heroMove.SetAnim("startFlyCarry");
              }
            }
            else
            {
              var animator = heroMove.animator;
              var animationPlaying = animator.AnimationPlaying;
              // Holding up keeps pulling while the carry loop plays or once the pull animation
              // reaches frame 7, so repeated pulls need no repeated presses.
              var up = state.Up && (animationPlaying == "flyCarry" ||
                                    (animationPlaying == "startFlyUpCarry" && animator.CurrentFrame >= 7));
              if (state.UpPressed || up)
              {
                heroMove.SetAnim("startFlyUpCarry");
                Pull();
              }
            }

            if (releaseDelay > 0)
            {
              releaseDelay--;
            }
            else
            {
              var releaseGrab = Input.mouseControl ? state.RightMouseReleased : state.LTReleased;
              if (releaseGrab)
              {
                if (checkReleaseBtn)
                {
                  checkReleaseBtn = false;
                }
                else
                {
                  RestoreHeroControl();
                  pulleyObject.ReleaseGrab();
                }
              }
            }
          }
          else
          {
            // pullFactor rises by 0.05 per update, so the ease from origY to targetY takes 20
            // updates; when it reaches 1, the exact target values are written.
            pullFactor = Utility.StepTowards(pullFactor, .05f, 1f);
            if (pulleyObject.RotateOnPull)
            {
              pulleyObject.self.angle = Tween.ByFunction(origAngle, targetAngle, pullFactor, Tween.EaseOutSine);
            }

            pulleyObject.self.Y = (int) Tween.ByFunction(origY, targetY, pullFactor, Tween.EaseOutSine);
            if (pullFactor >= 1f)
            {
              if (pulleyObject.RotateOnPull)
              {
                pulleyObject.self.angle = targetAngle;
              }

              pulleyObject.self.Y = (int) targetY;
            }
          }

          // The hero stays attached during the ease, so it rises with the object.
          self.SetPosition(pulleyObject.self.X + pulleyObject.HeroOffsetX,
            pulleyObject.self.Y + pulleyObject.HeroOffsetY);
        }
      }

      base.Update(parent);
    }

    /// <summary>
    /// This does nothing once the object has already been let go.
    /// </summary>
    public void ReleaseGrab()
    {
      if (pulleyObject.IsGrabbed())
      {
        pulleyObject.ReleaseGrab();
      }
    }

    private void Pull()
    {
      // With the defaults of 3 points and 8 pixels, a fresh object is lifted 8 pixels by each of
      // the first two pulls and pops on the third. An object with MaxPullHp of -1 never pops and
      // never moves; it only creates the pull effect.
      pullHp--;
      pulleyObject.CurrentPullHp--;
      if (pullHp <= 0 && pulleyObject.MaxPullHp != -1)
      {
        pulleyObject.Pop();
        RestoreHeroControl();
      }
      else
      {
        pulleyObject.CreatePullEffect();
        if (pulleyObject.MaxPullHp != -1)
        {
          origY = pulleyObject.self.Y;
          targetY = pulleyObject.self.Y - pulleyObject.PullHeight;
          pullFactor = 0f;
          if (pulleyObject.ShakeOnPull)
          {
            pulleyObject.ShakeMove.SetShakeAmount(3f, 0f, true);
          }

          if (pulleyObject.RotateOnPull)
          {
            // The object tilts toward the side opposite its current angle, so repeated pulls rock
            // it back and forth.
            if (pulleyObject.self.angle > 0f)
            {
              targetAngle = -Geometry.Rad(4 + Utility.Randomize(2));
            }
            else
            {
              targetAngle = Geometry.Rad(4 - Utility.Randomize(2));
            }
          }

          AudioManager.PlaySound("HeroPullPull", "break");
        }
      }
    }
  }
}
