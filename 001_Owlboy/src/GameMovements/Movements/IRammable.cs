using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Something a heavy object can ram from an angle with a force; Ram returns true when it is
    /// destroyed.
    /// </summary>
    public interface IRammable
    {
        bool Ram(Rad angle, float force);
    }
}
