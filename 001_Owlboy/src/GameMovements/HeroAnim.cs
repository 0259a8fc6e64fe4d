namespace Owlboy.GameMovements
{
    /// <summary>
    /// Names for the hero's animation slots that the dream intro and the cannon dive use, numbered as
    /// AnimationCreator.CreateHeroAnims defines them.
    /// </summary>
    public static class HeroAnim
    {
        public enum Action
        {
            JumpTransition = 2,
            FlyingStartSoar = 28,
            FlyingBack = 33,
            FlyingLeft = 36,
            Roll = 80
        }
    }
}
