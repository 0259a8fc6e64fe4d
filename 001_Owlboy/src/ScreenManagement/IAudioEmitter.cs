using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// Where a positioned sound comes from, as AudioManager reads it for 3D playback.
    /// </summary>
    public interface IAudioEmitter
    {
        Vector3 Position { get; }
        Vector3 Forward { get; }
        Vector3 Up { get; }
        Vector3 Velocity { get; }
    }
}
