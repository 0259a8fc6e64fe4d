namespace Owlboy.GameMovements.PlayerMovements
{
    /// <summary>
    /// The hero's mood, set by PlatformMovement.SetMood; it picks the walk, run and idle poses.
    /// Serious comes first: it is the mood that SetMood("normal") restores.
    /// </summary>
    public enum Mood
    {
        Serious,
        Blank,
        Sad,
        Stern,
        Nervous
    }
}
