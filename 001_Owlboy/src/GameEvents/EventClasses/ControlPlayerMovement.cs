/*
 * Gives or takes player control for a cutscene on a sprite that has a PlatformMovement animator.
 * Enabling control clears the bar requests, shows the GUI, hides the bars, sets a hero jump
 * cooldown and unducks the music. Disabling control stops level.heroMove, requests bars under
 * "cutscene" and hides the GUI. Either way, the "cutscene" input-disabled request is added or
 * cancelled, an attack cooldown is set and, unless LeaveAnimsAlone is set, dash and some jump
 * animations are reset. Sprites without PlatformMovement are left untouched.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses
{
    public class ControlPlayerMovement : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        public bool LeaveAnimsAlone { get; set; }
        protected bool canMove;
        protected bool showCutsceneBars;
        string spriteName;
        public ControlPlayerMovement(EventQueue thisQueue, string spriteName, bool inputEnabled, bool showCutsceneBars = true) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.showCutsceneBars = showCutsceneBars;
            canMove = inputEnabled;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Fast forward is switched on whenever this event runs, whether control is given or
            // taken.
            GameInfo.FastForwardEnabled = true;
            Sprite sprite = thisQueue.GetSprite(spriteName);
            var platformMover = sprite.GetAnimator<PlatformMovement>();
            if (platformMover != null)
            {
                if (canMove)
                {
                    // This removes every bar request, not only "cutscene", unlike
                    // CutsceneBarsEvent, which cancels just its own.
                    level.CutsceneManager.RemoveAllCutsceneBarRequests();
                    level.guiRender.appear = true;
                    level.guiRender.ShowCutsceneBars = false;
                    level.heroMove.jumpCooldown = 10;
                    level.guiUpdater.HideSkipCutscenePrompts();
                    AudioManager.UnduckMusic();
                }
                else
                {
                    level.heroMove.Stop();
                    // showCutsceneBars controls only the visible bars; the "cutscene" bar request
                    // is made regardless.
                    if (showCutsceneBars)
                    {
                        level.guiRender.ShowCutsceneBars = true;
                    }
                    level.CutsceneManager.RequestCutsceneBars("cutscene");
                    level.guiRender.appear = false;
                    
                }

                if (canMove)
                {
                    // Input is blocked through a request named "cutscene", the same name cancelled
                    // when control returns.
                    platformMover.InputDisabled.CancelRequest("cutscene");
                }
                else
                {
                    platformMover.InputDisabled.AddRequest("cutscene");
                }

                platformMover.attackCooldown = 5;
                if (!LeaveAnimsAlone)
                {
                    // Leaving a dash sets animation 2; animations 25 and 26 become 2 when the
                    // mover can fly and "jumpDown" otherwise.
                    if (platformMover.isDashing)
                    {
                        platformMover.isDashing = false;
                        platformMover.animator.setAnimation(2);
                    }
                    else if (platformMover.animator.CurrentAnimation == 25 || platformMover.animator.CurrentAnimation == 26)
                    {
                        if (platformMover.CanFly)
                        {
                            platformMover.animator.setAnimation(2);
                        }
                        else
                        {
                            platformMover.animator.setAnimation("jumpDown");
                        }
                    }

                    // If the hero carries the gunner, the gunner's grapple is stopped when its
                    // GunnerSpiderguyMovement animator is present.
                    if (level.heroMove.IsCarryingGunner())
                    {
                        var gunner = thisQueue.GetSprite("gunner");
                        var result = gunner.TryGetAnimator<GameMovements.NPCMovements.GunnerSpiderguyMovement>();
                        if (result.HasValue)
                        {
                            result.Value.StopGrapple();
                        }
                    }
                }
            }
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
