namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Gives the frame rate that dependent movements scale their speed by; 60 is normal speed.
    /// </summary>
    public interface IFPSProvider
    {
        float FPS { get; }
    }
}
