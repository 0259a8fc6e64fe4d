namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// An animator that scripted walks drive: it plays the walking animation while the sprite is
    /// moved and restores its own animation afterwards.
    /// </summary>
    public interface IAnimationController
    {
        void PlayWalkingAnimation();
        void RestoreAnimation();
    }
}
