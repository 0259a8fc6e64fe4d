/*
 * Drives the hero's forced descent. The constructor drops any held item, pulls the hero out of
 * dash and teleport, and switches gravity back on. Each Update then steers sideways, builds up
 * gravity force, moves pixel by pixel and checks whether the descent should end. CheckRecovery
 * ends it on landing, in a cutscene that disallows flight, or on a button press. Recover then
 * gives the current sideways speed back to PlatformMovement, restores control and sets Recovered.
 */
using GamedevUtility;
using Steamworks;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class HeroDecendMove : HeroCarryMove
    {
        private readonly Owlboy.GameMovements.Movements.FlightManager flightManager;
        private readonly Gravity grav;
        /// <summary>
        /// Updates left before X may trigger the spin attack. It is set to 180 and counts down only
        /// on updates where the hero has neither landed nor hit the blocking cutscene case.
        /// </summary>
        private int spinDelay;
        private float velX;
        /// <summary>
        /// Gravity force written to grav on every active update. It starts at 0.5 and grows by 0.02
        /// per update while below 1.5, which takes about 50 updates.
        /// </summary>
        private float gravForce;

        public bool Recovered { get; private set; }

        public HeroDecendMove(
            Level level,
            PlatformMovement heroMove,
            FlightManager flightManager,
            float heroXSpeed
            ) : base(level, heroMove)
        {
            if (heroMove.CarryingSprite != null)
            {
                heroMove.DropItem();
            }
            heroMove.SetAnim(73, true);
            this.grav = heroMove.Gravity;
            // The base constructor has just switched gravity off through RemoveHeroControl, so
            // turning it on here is what makes the hero fall during this move.
            heroMove.gravity.active = true;
            //break out of dash
            heroMove.TeleportGunnerOut();
            heroMove.DisableTeleport();
            this.Recovered = false;
            level.focusPointHero.SetStatus(Owlboy.GameMovements.Movements.FocusPointHero.Status.FocusDownwards);
            this.flightManager = flightManager;
            this.velX = heroXSpeed;
            this.gravForce = 0.5f;
            heroMove.additionalHSpeed = 0;
            this.spinDelay = 180;
            heroMove.SetShakeAmount(0f, 3f);
            heroMove.ShaderFlashDelay = 7;
            self.UseEffect = true;
            
            AudioManager.PlaySound("HeroDescendMoveStart", "sndHit");
            AudioManager.SetTimedSound("HeroDescendMoveStart2", "sad1", 1);
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                this.grav.MaxHeight = self.Y + grav.detectorBottom.Y;
                level.col.CheckAndFixBottomObstacles(self, grav);

                mo.UpdateFlashing();
                this.mo.UpdateFlightDelay();
                var input = Input.State;
                // Left and right ease velX toward -2 or 2 in steps of 0.15, and are ignored while
                // a cutscene plays. With neither held, velX eases to 0 in steps of 0.1, so a speed
                // of 2 needs 20 updates to stop.
                if (input.Left && !level.CutsceneIsPlaying)
                {
                    this.velX = Utility.StepTowards(this.velX, 0.15f, -2);
                    this.self.IsFlipped = this.velX < 0;
                }
                else if(input.Right && !level.CutsceneIsPlaying)
                {
                    this.velX = Utility.StepTowards(this.velX, 0.15f, 2);
                    this.self.IsFlipped = this.velX < 0;
                }
                else
                {
                    this.velX = Utility.StepTowards(this.velX, 0.1f, 0);
                }
                if (this.gravForce < 1.5f)
                {
                    this.gravForce += 0.02f;
                }
                this.grav.force = this.gravForce;
                
                // Animation 60, or animation 68 on changing to frame 6, is switched back to 73,
                // the animation set in the constructor.
                if (mo.animator.CurrentAnimation == 60)
                {
                    mo.SetAnim(73, true);
                }
                if (mo.animator.CurrentAnimation == 68 && mo.animator.ChangedFrameTo(6))
                {
                    mo.SetAnim(73, true);
                }

                // Move runs before CheckRecovery, so this update's sideways step is already
                // applied when a landing ends the move.
                this.Move();
                this.CheckRecovery(input);
                level.heroMove.UpdateHat(self);

                if (mo.animator.CurrentAnimation == 73 && mo.animator.ChangedFrameTo(1))
                {
                    mo.PlayFlapSound();
                }

                if (input.BackPressed)
                {
                    level.heroMove.OpenQuitScreen();
                }
            }



            base.Update(parent);
        }

        /// <summary>
        /// Landing, or a cutscene without AllowCutsceneFlight, ends the descent in a fall: not
        /// flying, animation 5, and MaxPull and PullDelay of 0.16. Otherwise X after spinDelay has
        /// run out recovers into a spin attack. A, B, LT or Down recover into the same fall as
        /// landing.
        /// </summary>
        private void CheckRecovery(Input input)
        {
            if (this.grav.CheckBottom(self) || (level.CutsceneIsPlaying && !this.flightManager.AllowCutsceneFlight))
            {
                this.Recover();
                this.mo.IsFlying = false;
                this.mo.SetAnim(5, false);
                this.mo.gravity.MaxPull = 0.16f;
                this.mo.gravity.PullDelay = 0.16f;
            }
            else
            {
                this.spinDelay--;
                if (input.XPressed && this.spinDelay <= 0)
                {
                    this.Recover();
                    this.mo.PerformSpinAttack();
                }
                else if (input.APressed || input.BPressed || input.LTPressed || input.DownPressed)
                {
                    this.Recover();
                    this.mo.IsFlying = false;
                    this.mo.SetAnim(5, false);
                    this.mo.gravity.MaxPull = 0.16f;
                    this.mo.gravity.PullDelay = 0.16f;
                }
            }
                
        }

        /// <summary>
        /// Carries velX over as the hero's horizontal speed unless a cutscene is playing. Teleport
        /// comes back only when the flight manager asks for it.
        /// </summary>
        public void Recover()
        {
            if (!level.CutsceneIsPlaying)
            {
                mo.horizontalSpeed = this.velX;
            }
            this.RestoreHeroControl();
            mo.RestoreAnimation();
            if (this.flightManager.ReenableTeleport)
            {
                mo.EnableTeleport();
            }
            level.focusPointHero.SetStatus(Owlboy.GameMovements.Movements.FocusPointHero.Status.Normal);
            this.Recovered = true;
            self.SpriteAnimators.Remove(this);
        }


        /// <summary>
        /// The int cast truncates toward zero, so velX 1.9 moves one pixel and -0.9 moves none.
        /// Each pixel is tried alone; a hit on that side undoes it and sets amount to 0, which ends
        /// the loop.
        /// </summary>
        private void Move()
        {
            int amount = (int) (this.velX + level.heroMove.additionalHSpeed);
            while(amount>0)
            {
                amount--;
                self.X ++;
                if(this.grav.CheckRight(self))
                {
                    amount = 0;
                    self.X --;
                }
            }

            //inverted goes left
            while(amount<0)
            {
                amount++;
                self.X --;
                if(this.grav.CheckLeft(self))
                {
                    amount = 0;
                    self.X ++;
                }
            }
        }
    }
}
