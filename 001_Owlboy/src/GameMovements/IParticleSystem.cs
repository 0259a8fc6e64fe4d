namespace Owlboy.GameMovements
{
  public interface IParticleSystem
  {
    /// <summary>
    /// Sets the system up. It takes no arguments, so each system configures itself.
    /// </summary>
    void InitSystem();
  }
}
