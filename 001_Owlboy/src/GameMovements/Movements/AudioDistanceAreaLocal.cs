/*
 * A distance sound area whose sprite is not updated offscreen: it clears the UpdateOffscreen flag
 * that the base constructor sets.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// An AudioDistanceArea that is not updated while offscreen
    /// </summary>
    public class AudioDistanceAreaLocal : AudioDistanceArea
    {
        public AudioDistanceAreaLocal(Level level, TextureSprite self, string[] args) : 
            base(level, self, args)
        {
            self.UpdateOffscreen = false;
        }

        public override void SetMaxVolume(float maxVolume)
        {
            base.SetMaxVolume(maxVolume);
        }
    }
}
