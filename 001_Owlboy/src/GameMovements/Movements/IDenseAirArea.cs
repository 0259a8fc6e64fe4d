namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// An area of dense air: sprites inside it can fly, an updraft part of it lifts them, and a
    /// large area is one that fills a whole room.
    /// </summary>
    public interface IDenseAirArea
    {
        bool CanFlyWithin(Sprite spr);
        bool Updraft(Sprite spr);
        bool IsLargeArea { get; }
    }
}
