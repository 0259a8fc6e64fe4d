namespace Owlboy.GameMovements
{
    /// <summary>
    /// Names for the hero's animation slots that the dream intro, the cannon dive and the carrying
    /// guardian use, numbered as AnimationCreator.CreateHeroAnims defines them.
    /// </summary>
    public static class HeroAnim
    {
        public enum Action
        {
            JumpTransition = 2,
            FlyCarry = 6,
            FlyingStartSoar = 28,
            FlyingBack = 33,
            FlyingLeft = 36,
            StartFlyCarryingUp = 76,
            StartFlyCarryDescend = 77,
            Roll = 80
        }
    }
}
