/*
 * Implements a pull handle that the hero grabs while flying. Interact hands the hero a hidden
 * carry sprite driven by the nested CarryMove, which pins the hero under the handle. Pressing up
 * plays the handle's 12-frame pull animation; when it finishes, the handle is marked spent and the
 * event named by the first argument starts. The level flag for this sprite chooses the start
 * state: below 1 the handle sits 80 pixels low until Rise lifts it, and above 1 it is already
 * pulled. isGrabbed is shared with CarryMove, and releasing the grab input goes through Release to
 * hand control back.
 */
using System;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class TeleporterActivator : BaseNPCMovement, ICarryItem, ICanGrab
    {
        public bool AdjustAngleOnGrab { get; set; }
        readonly TextureSprite carrySprite;
        private bool isGrabbed;
        private string eventName;
        int origY;
        Vector2 shakeOffset;
        ShakerMovement shakeMove;
        bool isRise;

        public TeleporterActivator(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // This invisible sprite stands in as the hero's carried item while the handle is held.
            carrySprite = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.X, self.Y, self.Layer);
            carrySprite.Visible = false;
            AdjustAngleOnGrab = false;
            IsFlyingInteraction = true;
            Tooltip = "grab";

            var anim = self.CreateCustomTimingAnimations(level, 1, false);
            self.DefineAnimation(12, 0, 0, 0.12f, -1, "");
            // Frame 0 gets a delay of 0.06, frames 2, 4 and 6 get 0.3 each, and frame 8 gets 0.8,
            // which gives the pull its uneven rhythm.
            anim.SetFrameDelay(0, 0, 6f/100f);
            anim.SetFrameDelay(0, 2, 3f/10f);
            anim.SetFrameDelay(0, 4, 3f/10f); 
            anim.SetFrameDelay(0, 6, 3f/10f); 
            anim.SetFrameDelay(0, 8, 8f/10f); 

            level.AddToNpcList(self);
            level.AddToInteractors(this);

            // origY is recorded before the 80-pixel lowering, so Rise brings the handle back to
            // the raised position.
            origY = self.Y;
            if (level.Flags[self.spriteID] < 1)
            {
                this.self.Y += 80;
                
            }

            // A flag above 1 means the pull already happened, so the handle shows its last frame,
            // 11, and can't be grabbed.
            if(level.Flags[self.spriteID] > 1)
            {
                IsInteractable = false;
                self.Animator.CurrentFrame = 11;
            }

            eventName = args[0];
            AddEvent(eventName);

            // The shaker is only triggered when a rise finishes.
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }

        public override void Interact()
        {
            base.Interact();
            // The carry sprite goes on the hero's layer one step above the hero. Update then
            // copies that z order and layer onto the handle.
            carrySprite.zOrder = level.hero.zOrder + 1;
            carrySprite.Layer = level.hero.Layer;

            // The CarryMove constructor sets isGrabbed, so CanPickUp refuses from here until
            // Release or Throw.
            CarryMove carryMove = new CarryMove(level, carrySprite, this);
            carrySprite.AddAnimator(carryMove);
            carrySprite.AddAnimator(this);
            carryMove.Grab();
            level.heroMove.CarryingSprite = carrySprite;
        }

        public void Release()
        {
            // Both sprites drop one step below the hero, and Update keeps the handle matched to
            // the carry sprite.
            carrySprite.zOrder = level.hero.zOrder - 1;
            self.zOrder = level.hero.zOrder - 1;

            level.heroMove.CarryingSprite = null;

            AudioManager.PlaySound("releaseNub", "sndHit");

            level.heroMove.animator.setAnimation(60);
            isGrabbed = false;
        }

        public void StartPullEvent()
        {
            StartEvent(eventName);
        }

        public void Rise()
        {
            AudioManager.PlaySound("RiseTeleporter", "chaintimer01");
            // Five small explosions are scattered up to 16 pixels around the raised position, at
            // random angles. The movement itself happens in Update.
            var basePos = new Vector2(self.X, origY);
            for(int i = 0; i < 5; i ++)
            {
                level.effects.CreateSmallExplosion(basePos + Geometry.ToVector(Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360))), self.Layer, 0f, -1f);
            }
            isRise = true;
        }

        public bool CanPickUp(Rectangle carrierColRect)
        {
            return !isGrabbed && self.CollidesWith(carrierColRect);
        }

        /// <summary>
        /// A pickup is always accepted.
        /// </summary>
        public bool PickUp(Sprite carrySprite)
        {
            isGrabbed = true;
            return true;
        }

        public void Throw(Rad angle)
        {
            isGrabbed = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The handle rises only while it is below origY. Every 3rd tick it jitters by up to
            // about 3 pixels each way, every 6th tick it clicks, and every 2nd tick it climbs 1
            // pixel. The full 80-pixel rise therefore takes about 160 ticks.
            if(isRise && self.Y > origY)
            {
                if(level.ticks % 3 == 0)
                {
                    shakeOffset = new Vector2(3 - Utility.Randomize(6), 3 - Utility.Randomize(6));
                    self.Offset = shakeOffset;
                }
                
                if(level.ticks % 6 == 0)
                {
                   AudioManager.PlaySoundPitched("TeleportNubRise", "click", 0.75f + Utility.Randomize(0.1f));
                }
                
                if(level.ticks % 2 == 0)
                {
                    self.Y -= 1;
                    if(self.Y <= origY)
                    {
                        shakeMove.SetShake(0f, 3f);
                        // The position is snapped to origY, and the shaker gives the landing its
                        // jolt.
                        self.Y = origY;
                        isRise = false;
                        AudioManager.PlaySoundPitched("TeleportNubRisen", "crush", 0.75f);
                    }
                }
            }

            // Frames 3, 5 and 7 of the pull play the same sound at rising pitch, and frame 9 ends
            // it with a different sound.
            if(self.Animator.ChangedFrameTo(3))
            {
                AudioManager.PlaySoundPitched("Nub1", "chaintimer02", 0.2f);
            }
            
            if(self.Animator.ChangedFrameTo(5))
            {
                AudioManager.PlaySoundPitched("Nub1", "chaintimer02", 0.4f);
            }

            if(self.Animator.ChangedFrameTo(7))
            {
                AudioManager.PlaySoundPitched("Nub1", "chaintimer02", 0.6f);
            }
            
            if(self.Animator.ChangedFrameTo(9))
            {
                AudioManager.PlaySoundPitched("Nub1", "chaintimer01", 0.5f);
            }

            self.zOrder = carrySprite.zOrder;
            self.Layer = carrySprite.Layer;
        }

        /// <summary>
        /// This is the hero's carry movement while holding the handle, run on the carry sprite.
        /// </summary>
        class CarryMove : HeroCarryMove
        {
            readonly TeleporterActivator manager;
            private bool grabbed;

            bool pulled;

            public CarryMove(Level level, TextureSprite self, TeleporterActivator manager) : base(level, level.heroMove)
            {
                this.manager = manager;
                this.self = self;
                manager.isGrabbed = true;
            }

            public void Grab()
            {
                grabbed = true;
                level.hero.Animator.PlayAnimation("flyCarry");

                AudioManager.PlaySound("HandleChainPulleyInteract", "sndHit");

                var effect = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprPickupEffect_67x26_strip7",
                    level.hero.X, level.hero.Y - 16, 0.08f, level.spriteLayer);
                effect.setOriginBottom();
                effect.zOrder = 100000000;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                mo.UpdateFlashing();

                var keys = Input.State;
                if (keys.BackPressed)
                    level.heroMove.OpenQuitScreen();

                // Animation index 5, or any finished animation, returns the hero to the looping
                // flyCarry animation.
                if (mo.animator.CurrentAnimation == 5)
                    mo.SetAnim("flyCarry", true, 0);

                // Set back to idle animation after flap animation
                if (mo.animator.AnimationFinished)
                    mo.SetAnim("flyCarry", true, 0);

                // While any game event runs, the rest is skipped, including pinning the hero and
                // reading pull or release input.
                if (!level.gameEvents.isEmpty())
                    return;

                if(grabbed)
                {
                    // The pull hint shows only before pulling and while the handle is live. Mouse
                    // players see the W key and others see up.
                    if(!pulled && manager.IsInteractable)
                    {
                        if (Input.mouseControl)
                        {
                            level.guiUpdater.SetTooltipRight("pull", "key", "w", false, true, false);
                        }
                        else
                        {
                            level.guiUpdater.SetTooltipRight("pull", "up", "", false, true, false);
                        }
                    }
                    // Every update the hero is placed 23 pixels below the centre of the handle's
                    // collision rectangle.
                    level.hero.SetPosition(manager.self.collisionRect.Center.AsVector2().WithOffset(0, 23));

                    
                    var a = manager.self.Animator;

                    if (manager.IsInteractable)
                    {
                        // Up on a live handle starts the pull. The sound plays once per pull, and
                        // input is disabled and cutscene bars shown under request names. The
                        // completion branch cancels these requests using the same names.
                        if (keys.Up)
                        {
                            level.hero.Animator.PlayAnimation("startFlyUpCarry");

                            a.PlayAnimation(0);

                            if(!pulled)
                                AudioManager.PlaySound("ActivatorPull", "chaintimer02");

                            pulled = true;

                            level.heroMove.InputDisabled.AddRequest("teleporteractivator");
                            level.CutsceneManager.RequestCutsceneBars("cutscene");
                        }

                        // The pull completes when the handle's animation 0 finishes. Input is
                        // unlocked, the handle is marked spent, and only then does the event
                        // start.
                        if (pulled && a.CurrentAnimation == 0 && a.AnimationFinished)
                        {
                            level.heroMove.InputDisabled.CancelRequest("teleporteractivator");

                            pulled = false;
                            level.CutsceneManager.CancelCutsceneBarRequest("cutscene");

                            manager.IsInteractable = false;

                            manager.StartPullEvent();
                        }
                    }
                    else
                    {
                        // On a spent handle, up still replays both animations but triggers
                        // nothing.
                        if (keys.Up)
                        {
                            level.hero.Animator.PlayAnimation("startFlyUpCarry");

                            a.PlayAnimation(0);
                        }
                    }

                    bool released;
                    // Release is the right mouse button with mouse control and the left trigger
                    // otherwise. It is ignored mid-pull, so the hero cannot let go before the
                    // event starts.
                    if (Input.mouseControl)
                    {
                        released = keys.RightMouseReleased;
                    }
                    else
                    {
                        released = keys.LTReleased;
                    }

                    if (released && !pulled)
                    {
                        grabbed = false;
                        RestoreHeroControl();
                        manager.Release();
                    }
                }

            }
        }
    }
}
