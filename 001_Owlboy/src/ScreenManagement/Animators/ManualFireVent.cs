/*
 * Lets other code control a FireVent. It starts inactive in Manual mode and is switched with
 * SetManual, SetActive and SetActiveForever. Automatic hands each tick to the base vent; Manual,
 * once active, waits out warningDelay with dust puffs and then fires particles; SpewingForever
 * fires on every countdown without checking active. Manual and SpewingForever skip the base's
 * hero-zone check, sounds and particle counting.
 */
using GamedevUtility;

namespace Owlboy.ScreenManagement.Animators {
    public class ManualFireVent : FireVent {

        private Mode mode;
        private int warningDelay;
        
        public ManualFireVent(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
            mode = Mode.Manual;
            active = false;
        }
        
        public void SetManual(bool manual) {
            mode = manual ? Mode.Manual : Mode.Automatic;
        }

        /// <summary>
        /// The timer is set to 3, so the first particle comes 3 ticks after the warning ends.
        /// </summary>
        public void SetActive(bool active, int warningDelay = 0) {
            this.active = active;
            this.warningDelay = warningDelay;
            fireTimer = 3;
        }

        /// <summary>
        /// Only SetManual leaves this mode; SetActive alone keeps it spewing.
        /// </summary>
        public void SetActiveForever() {
            active = true;
            mode = Mode.SpewingForever;
        }
        
        public override void Update(Sprite parent) {
            switch (mode) {
                // Any other mode value does nothing.
                default: return;
                case Mode.Automatic:
                    base.Update(parent);
                    break;
                case Mode.Manual:
                    if (!active) return;
                    // Example: warningDelay 30 puffs dust on ticks where 1 to 29 remain and
                    // level.ticks is a multiple of 10, up to three puffs.
                    if (warningDelay > 0) {
                        warningDelay--;
                        if (warningDelay > 0 
                                && level.ticks % 10 == 0) {
                            CreateDustParticle();
                        }
                    } else {
                        fireTimer--;
                        if (fireTimer <= 0) {
                            CreateFireParticle(parent);
                            // fireParticles is not decremented in this branch, so with a positive
                            // count particles keep coming every 3 ticks.
                            if (fireParticles <= 0) {
                                fireTimer = frequencyTimer;
                            } else {
                                fireTimer = 3;
                            }
                        }  
                    }
                    break;
                case Mode.SpewingForever:
                    fireTimer--;
                    if (fireTimer <= 0) {
                        CreateFireParticle(parent);
                        if (fireParticles <= 0) {
                            fireTimer = frequencyTimer;
                        } else {
                            fireTimer = 3;
                        }
                    }  
                    break;
            }
            
        }

        private enum Mode {
            Automatic,
            Manual,
            SpewingForever
        }
        
    }
}
