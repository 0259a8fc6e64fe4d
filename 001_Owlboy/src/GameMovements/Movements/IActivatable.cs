using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Something a script, a trigger or a timing area switches on and off, with an optional
    /// argument.
    /// </summary>
    public interface IActivatable
    {
        void Activate(Option<string> argument);
        void Deactivate(Option<string> argument);
    }
}
