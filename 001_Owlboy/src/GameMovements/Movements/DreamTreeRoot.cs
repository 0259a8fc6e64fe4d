/*
 * Root sprite that sways like WaveOut but only when DreamTree calls Tick, which enables it for a
 * single Update; it registers as an interactor so the tree can find it.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class DreamTreeRoot : WaveOut, ITickable
    {
        public DreamTreeRoot(Level level, TextureSprite self) : base(level, self, amplitude: 0.02f, inverseWaveLength: 30)
        {
            level.AddToInteractors(this);
        }

        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
    }
}
