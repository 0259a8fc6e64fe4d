/*
 * Spins a sprite by a fixed step on each update, adding Accel to the step every update so the spin
 * can speed up or slow down. The step is stored in radians whichever constructor supplies it, and
 * Tick runs one update on the mover's own sprite.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RotatorMovement : SpriteAnimator, ITickable
    {
        Rad radiansPerStep;

        public RotatorMovement(Level level, TextureSprite self, Rad radPerStep) : base (level, self)
        {
            radiansPerStep = radPerStep;
        }
        public RotatorMovement(Level level, TextureSprite self, Deg degreesPerStep) : base(level, self)
        {
            radiansPerStep = degreesPerStep.Rad;
        }
        public RotatorMovement(Level level, TextureSprite self, float degreePerStep) : base(level, self)
        {
            radiansPerStep = new Deg(degreePerStep).Rad;
        }
        public RotatorMovement(SpriteHandler spriteHandler, float degreePerStep) : base(spriteHandler)
        {
            radiansPerStep = new Deg(degreePerStep).Rad;
        }

        /// <summary>
        /// Added to the step's Angle on every update; leaving it at zero keeps the spin constant.
        /// </summary>
        public float Accel {get; set;}

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            radiansPerStep = new Rad(radiansPerStep.Angle + Accel);
            parent.angle += (float)radiansPerStep;
        }

        public void Tick()
        {
            Update(self);
        }
    }
}
