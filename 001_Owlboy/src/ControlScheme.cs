using System;
using System.Linq;

namespace Owlboy
{
    /// <summary>
    /// These attributes are primarly used for the Steam Input API to understand which pieces of game logic are responsible for
    /// what functionality.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AnyControlScheme : Attribute { public AnyControlScheme() { } }

    /// <summary>
    /// Marks code tied to mouse and keyboard input; it can be applied more than once to the same
    /// target.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class MouseAndKeyboard : Attribute { public MouseAndKeyboard() { } }

    /// <summary>
    /// Marks code tied to gamepad input; unlike the others it is declared as inherited by derived
    /// targets.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class Controller : Attribute { public Controller() { } }
}
