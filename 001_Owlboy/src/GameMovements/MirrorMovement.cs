using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements
{
    /// <summary>
    /// Map movement "Mirror" (MovementCreator.CreateMirrorMovement). Nothing in the code says more
    /// about it than its name, so it only marks its sprite.
    /// </summary>
    public class MirrorMovement : SpriteAnimator
    {
        public MirrorMovement(Level level, TextureSprite self) : base(level, self)
        {
        }
    }
}
