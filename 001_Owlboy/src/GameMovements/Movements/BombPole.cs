/*
 * One-shot bomb pole. After the base class swings it to its target angle, it slides along that
 * angle with a speed that keeps rising. The shake grows and the clicking sound speeds up as it
 * goes. It explodes when it reaches its second defined rectangle or touches the hero. Its position
 * is kept in its own vector and written back to the sprite on each movement step.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ParticleMovements;

namespace Owlboy.GameMovements.Movements {
    public class BombPole : BombPoleBase {
        int delay;
        private Vector2 pos;
        private bool flipped;

        public BombPole(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
            self.SetOrigin(25, 4);
            pos = self.Pos;
            // A pole placed with the flipped texture moves the opposite way, through the
            // 180-degree turn added in UpdateSpeed.
            flipped = self.Texture == "levels\\dungeonpirate\\bombpole\\spr_bombpoleflipped_56x143";
        }

        public override void Update(Sprite parent) {
            // Reaching the second defined rectangle ends the run with an explosion before the base
            // state machine runs.
            if (self.definedRectangles[1].Contains(self.Position)) {
                Explode();
            }

            base.Update(parent);
        }

        protected override void UpdateSpeed() {

            delay--;
            if (delay <= 0) {
                // speedFactor climbs by factorPerStep per frame up to 1. While the hero moves
                // faster than 4, it gains an extra 0.01 per frame and is held at 1.1 once it
                // reaches 1.
                speedFactor = Utility.StepTowards(speedFactor, factorPerStep, 1f);

                if (level.heroMove.horizontalSpeed > 4) {
                    if (speedFactor >= 1f) {
                        speedFactor = 1.1f;
                    }
                    else {
                        speedFactor += 0.01f;
                    }                    
                }

                float speed = targetSpeed * speedFactor;
                float dir = targetAngle;
                if(flipped){
                    dir += Geometry.Rad(180);
                }
                Vector2 mov = Geometry.ToVector(speed, dir);
                pos += mov;
                self.SetPosition(pos);

                // Worked example: at full speed, speed/targetSpeed is 1, so the shake is 2 and the
                // sound interval is 5 ticks. At factor 0.5 the shake is 1.5 and the interval is
                // 10.
                float shakeplus = 1f + speed / targetSpeed * 1f;
                shakeMove.SetShakeAmount(shakeplus, shakeplus, true);

                float freq = 15f - speed / targetSpeed * 10f;
                if (freq < 1) {
                    freq = 1;
                }
                if (level.ticks % (int)freq == 0) {
                    float vol = (speed / targetSpeed * 0.75f);
                    AudioManager.PlaySoundPitched("bombPoleUpdateSpeed", "break", vol, 3f);
                }
            }
        }
    }
}
