/*
 * Runs a level cannon that the hero opens, climbs into and is shot out of, with the animation
 * index driving the cycle. Interact moves state 0 to 1, which plays into 2. Finishing state 2
 * makes the cannon enterable and stores a level flag, so LoadAdditionalContent can restore the
 * open state later. EnterCannon hides and freezes the hero and moves to 3 and then 4, where a
 * button press or a 30-update countdown calls Fire. Fire hands the hero to a HeroLaunched
 * animator, and the fire animation then returns the cannon to 2. Optional args name events for
 * entering, launching, repair, and the launched hero landing on top.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using GamedevUtility;
namespace Owlboy.GameMovements.Movements
{
    public class CannonLauncher : BaseNPCMovement
    {
        /// <summary>
        /// Shared pool of smoke sprites; Fire places up to 15 of them around the cannon on each
        /// shot.
        /// </summary>
        protected Pool<ReuseSprite> smokeParticles;
        /// <summary>
        /// Event names come from args[1] to args[4]. Each stays null when its argument is absent,
        /// and the entering and launching events are only started when set.
        /// </summary>
        protected string eventOnEnter, eventOnLaunch, eventOnRepair, eventHeroOnTop;
        protected ShakerMovement shakeMove;
        /// <summary>
        /// Height passed to HeroLaunched as the launch target, read from args[0].
        /// </summary>
        protected int targetY;
        /// <summary>
        /// Repair points still needed. AddRepairPiece subtracts from it and starts the repair event
        /// once it reaches zero or below.
        /// </summary>
        protected int repairHp;

        /// <summary>
        /// Counts down once per active Update, and 0 means no countdown is pending.
        /// </summary>
        protected int fireTimer; //Delayed for fire animation

        protected Rectangle goalRect;
        protected string goalEvent;

        public CannonLauncher(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.AddTextures(level, @"Misc\Cannon\", "turnHatch_strip6", "openHatch_strip6", "closeHatch_strip4", "aim_strip11", "fire_strip5");
            self.CreateAnimations(level, 6, true);
            self.DefineAnimation(1, "idle", -1, 0);
            self.DefineAnimation(6, "turnHatch", 2, 2);
            self.DefineAnimation(6, "openHatch", 0, 0);
            self.DefineAnimation(4, "closeHatch", 0, 0);
            self.DefineAnimation(11, "aim", 0, 0);
            self.DefineAnimation(5, "fire", 0, 0);

            // args[0] is required. The other arguments are positional, so an event at a later
            // index needs every earlier one to be given.
            targetY = args[0].AsInt();

            IsFlyingInteraction = false;
            Tooltip = "open";

            smokeParticles = Pool.SharedSprites<CannonSmokeParticle>("cannonSmoke", level, 15, @"Effects\Explosions\smallGreen_61x54_strip18", 61, 54);

            if (args.Length > 1)
            {
                eventOnEnter = args[1];
                AddEvent(eventOnEnter);
            }
            if (args.Length > 2)
            {
                eventOnLaunch = args[2];
                AddEvent(eventOnLaunch);
            }
            if (args.Length > 3)
            {
                eventOnRepair = args[3];
                AddEvent(eventOnRepair);
            }
            // A cannon given a repair event waits for Repair(); one without it has nothing to
            // repair and is usable from the start.
            IsInteractable = eventOnRepair.IsNull();
            if (args.Length > 4)
            {
                eventHeroOnTop = args[4];
                AddEvent(eventHeroOnTop);
            }

            // Registers the cannon with the level so the hero can reach Interact on it.
            level.AddToInteractors(this);

            repairHp = 1;

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
        }

        public override void LoadAdditionalContent()
        {
            // A stored 1 means the hatch was opened earlier. The cannon then goes straight to the
            // open, enterable state instead of replaying the opening sequence.
            if (level.Flags[level.fileName + self.spriteID] == 1)
            {
                IsInteractable = true;
                Tooltip = "enter";
                self.Animator.setAnimation("openHatch", true, 5);
            }

            base.LoadAdditionalContent();
        }

        public void AddRepairPiece(int hp)
        {
            // Starting from 1, one piece worth 1 brings this to 0 and starts the repair event,
            // while a piece worth 0 only shakes the cannon.
            repairHp -= hp;
            shakeMove.SetShakeAmount(0, 3, true);
            
            if (repairHp <= 0)
            {
                StartEvent(eventOnRepair);
            }
        }

        public void Repair()
        {
            IsInteractable = true;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (fireTimer > 0)
                {
                    fireTimer--;
                    if (fireTimer <= 0)
                    {
                        Fire();
                    }
                }

                switch (self.Animator.CurrentAnimation)
                {
                    // Opening state: plays a sound at frame 5 and chains into state 2 when done.
                    case 1:
                        if (self.Animator.ChangedFrameTo(5))
                        {
                            AudioManager.PlaySound("cannonLauncherCrush1", "crushSmall");
                        }

                        if (self.Animator.AnimationFinished)
                        {
                            self.Animator.setAnimation(2);
                            AudioManager.PlaySound("cannonLauncherCrush2", "crush2");
                        }

                        break;
                    // When state 2 finishes, the cannon becomes enterable and saves the flag that
                    // LoadAdditionalContent reads, keyed by level file name plus sprite id.
                    case 2:
                        if (self.Animator.ChangedFrameTo(4))
                        {
                            shakeMove.SetShake(3, 0);
                            AudioManager.PlaySound("CannonOpen", "click");
                        }

                        if (self.Animator.AnimationFinished)
                        {
                            IsInteractable = true;
                            Tooltip = "enter";
                            level.Flags[level.fileName + self.spriteID] = 1;
                        }
                        break;
                    // In states 3 and 4, CheckPreFire runs every update, so the player can fire
                    // before the countdown ends.
                    case 3:
                        if (self.Animator.ChangedFrameTo(2))
                        {
                            AudioManager.PlaySound("cannonLauncherClick", "click");
                        }

                        if (self.Animator.AnimationFinished)
                        {
                            self.Animator.setAnimation(4);
                        }
                        CheckPreFire();
                        break;
                    case 4:
                        if (self.Animator.ChangedFrameTo(3))
                        {
                            AudioManager.PlaySound("cannonLauncherCrush3", "crushSmall");
                        }
                        if (self.Animator.ChangedFrameTo(7))
                        {
                            AudioManager.PlaySound("cannonLauncherCrush4", "crush");
                        }

                        // The fireTimer check arms the countdown only once, so a finished
                        // animation does not reset it on every update. Example: armed at 30, Fire
                        // runs on the 30th following active update unless a button press fires
                        // first.
                        if (self.Animator.AnimationFinished && fireTimer <= 0)
                        {
                            fireTimer = 30;
                        }
                        CheckPreFire();
                        break;
                    // After the shot the cannon returns to state 2, so it can be entered again.
                    case 5:
                        if (self.Animator.AnimationFinished)
                        {
                            self.Animator.setAnimation(2);
                        }
                        break;
                }
            }
            base.Update(parent);
        }

        /// <summary>
        /// Shows the launch prompt for mouse or pad. It then fires at once if any face, shoulder or
        /// trigger button was pressed this update.
        /// </summary>
        protected void CheckPreFire()
        {
            if (Input.mouseControl)
            {
                level.guiUpdater.SetTooltipLeft("launch", "mouseLeft", "", false);
            }
            else
            {
                level.guiUpdater.SetTooltipLeft("launch", "B", "", false);
            }

            var inputState = Input.State;
            if (inputState.XPressed || inputState.APressed || inputState.BPressed || inputState.YPressed || inputState.LBPressed ||
                inputState.RBPressed || inputState.LTPressed || inputState.RTPressed)
            {
                Fire();
            }
        }

        protected void Fire()
        {
            // Clearing the timer stops a pending countdown from calling Fire a second time after
            // an early button-press shot.
            fireTimer = 0;

            self.Animator.setAnimation("fire", false);
            level.cam.SetWildShake(12, 1f, 3);
            level.cam.setWeightY(.1f); //move much faster, prevent players from missing the goal

            // Undoes the hiding done in EnterCannon and sets the hero up for flight. The hero is
            // turned upside down (180 degrees), its origin and offset move by 48, and it faces
            // opposite to the cannon.
            level.hero.Alpha = 1;
            level.hero.AddAnimator(new HeroLaunched(level, level.heroMove, targetY, eventHeroOnTop, goalRect, goalEvent));
            level.heroMove.animator.setAnimation("fall", false);
            level.heroMove.animator.active = true;
            level.hero.angle = Geometry.Rad(180);
            level.heroMove.flashingDelay = 0;
            level.hero.Visible = true;
            level.hero.SetOriginY(48);
            level.hero.offsetY = -48;
            level.heroMove.StopShake();
            level.hero.IsFlipped = !self.IsFlipped;

            AudioManager.PlaySoundPitched("cannonLauncherFire", "launch", -4, 0, true);
            AudioManager.PlaySound("cannonLauncherFire", "sndExplosionSmall", 2);
            AudioManager.PlaySoundPitched("cannonLauncherFire", "sndGustyWindLoop", 1, 6, true);

            for (int i = 0; i < 15; i++)
            {
                // Each puff starts at self.X + 64 minus Randomize(128) and self.Y - 128 plus
                // Randomize(32), which scatters them above the cannon.
                Vector2 sparkPos = new Vector2(self.X + 64 - Utility.Randomize(128), self.Y - 128 + Utility.Randomize(32));

                Option<ReuseSprite> effectSprite = smokeParticles.PlaceParticle(sparkPos, self.Layer);
                // When the pool has no free sprite, that puff is skipped.
                if (effectSprite.HasValue)
                {
                    effectSprite.Value.Alpha = 0.75f + Utility.Randomize(0.25f);
                }
            }
            if (eventOnLaunch.IsNotNull())
            {
                StartEvent(eventOnLaunch);
            }
        }

        public override void Interact()
        {
            // State 0 is idle, and the first interaction plays the opening state 1. State 2 lets
            // the hero enter, and other states only pass through to base.Interact.
            if (self.Animator.CurrentAnimation == 0)
            {
                //if must wait press, do animations before starting cutscene
                self.Animator.setAnimation(1); //open
                AudioManager.PlaySound("cannonLauncherInteract", "break");
            }
            else if (self.Animator.CurrentAnimation == 2)
            {
                EnterCannon();
            }
            base.Interact();
        }

        public void EnterCannon()
        {
            AudioManager.StopMusic();

            // Places the hero 32 pixels above the cannon's position, where the launch starts.
            Vector2 heroPos = new Vector2(self.Pos.X, self.Pos.Y - 32);
            level.heroMove.SetPosition(heroPos);

            self.Animator.setAnimation(3); //cannon turn
            level.CutsceneManager.RequestCutsceneBars("cutscene");
            
            // The hero is hidden, input is blocked under the "cutscene" request, and movement and
            // gravity are switched off. This holds the hero in place until Fire attaches
            // HeroLaunched.
            level.hero.Alpha = 0;
            level.heroMove.InputDisabled.AddRequest("cutscene");
            level.heroMove.active = false;
            level.heroMove.gravity.active = false;

            if (eventOnEnter.IsNotNull())
            {
                StartEvent(eventOnEnter);
            }
        }

        /// <summary>
        /// Ends any dive in progress by resetting the camera focus to normal and turning the dive
        /// movement off. If a HeroDiveFaint animator is attached, control is given back before it
        /// is removed.
        /// </summary>
        public void RemoveHeroDiveMovements()
        {
            level.heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.NormalFocus);
            level.heroMove.DiveMove.active = false;

            var faint = level.hero.TryGetAnimator<HeroDiveFaint>();
            if (faint.HasValue)
            {
                faint.Value.RestoreHeroControl();
                level.hero.RemoveAnimator<HeroDiveFaint>();
            }
        }
    }
}
