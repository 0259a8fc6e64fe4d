using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// A falling obstacle that crushes the hero (PlatformMovement.CrushFromAbove): it either pushes
    /// the hero aside or hurts them by GetCrushDamage.
    /// </summary>
    public interface IGravityCrusher
    {
        bool PushesAway { get; }

        int GetCrushDamage(SpriteAnimator sa);
    }
}
