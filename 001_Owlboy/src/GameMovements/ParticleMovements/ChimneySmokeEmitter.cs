/*
 * Emits smoke puffs from a fixed point at a fixed interval while its parent sprite is inside the
 * view, playing a sound with each puff.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class ChimneySmokeEmitter : SpriteAnimator
    {
        SmokeParticleController _particleController;
        int _fequency, _timer, _emitX, _emitY;
        float _angle;

        public ChimneySmokeEmitter(Level level, SmokeParticleController particleController, int frequency, int emitX, int emitY, float angle) : base(level)
        {
            this.movementType = "ChimneySmoke";

            this._particleController = particleController;
            this._fequency = frequency;
            this._timer = 0;
            this._emitX = emitX;
            this._emitY = emitY;
            this._angle = angle;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active && parent.IsInsideView(level))
            {
                // The countdown only runs while the sprite is in view, so the interval pauses
                // off-screen. Because the timer starts at 0, the first in-view frame emits a puff;
                // after that one comes every frequency frames, e.g. every 90 frames for a
                // frequency of 90.
                this._timer--;

                if (this._timer <= 0)
                {
                    AudioManager.PlaySound("SmokePoof", "poof", -12f);
                    this._particleController.CreateNewParticle(_angle, _emitX, _emitY, 0.3f, 150f, 0);
                    this._timer = this._fequency;
                }
            }
        }
    }
}
