/*
 * Holds plain data for input setup. It has a key binding record, a row type that pairs an action
 * with the button that triggers it and the sprite that shows that button, and three fixed tables
 * of such rows for Xbox, PS4 and Steam controllers. All three tables have 18 rows in the same
 * action order, so index i describes the same action on every pad. None of this code reads input;
 * the tables only describe it.
 */
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
    public class KeyMappingInfo
    {
        /// <summary>
        /// Keeping defaultKey beside currentKey lets a remapped binding be compared with its
        /// default or reset to it.
        /// </summary>
        public Keys defaultKey, currentKey;
        public string name;

        /// <summary>
        /// When no current key is given, the binding starts at its default.
        /// </summary>
        public KeyMappingInfo(string name, Keys defaultKey) : this(name, defaultKey, defaultKey) { }

        public KeyMappingInfo(string name, Keys defaultKey, Keys currentKey)
        {
            this.name = name;
            this.defaultKey = defaultKey;
            this.currentKey = currentKey;
        }
    }

    /// <summary>
    /// action and button are display text; spriteName names the sprite that pictures the button,
    /// and several rows can share one sprite.
    /// </summary>
    public struct ControlMapping
    {
        public string action;
        public string button;
        public string spriteName;

        public ControlMapping(string action, string button, string spriteName)
        {
            this.action = action;
            this.button = button;
            this.spriteName = spriteName;
        }
    }


    /// <summary>
    /// readonly only fixes which array each field points to; the entries inside the arrays can
    /// still be assigned.
    /// </summary>
    internal static class ControllerSetup
    {
        /// <summary>
        /// Five rows point at xboxLT, because pick up, throw, throw aim, drop and talk all use the
        /// left trigger. The double-tap Jump Down row reuses the stick-down sprite.
        /// </summary>
        public static readonly ControlMapping[] xboxSetup = new[]{
            new ControlMapping("Move Left", "L. Stick Left", "xboxLSleft"),
            new ControlMapping("Move Right", "L. Stick Right", "xboxLSright"),
            new ControlMapping("Move Down", "L. Stick Down", "xboxLSdown"),
            new ControlMapping("Move Up", "L. Stick Up", "xboxLSup"),
            new ControlMapping("Jump Down", "L. Stick Down(Double)", "xboxLSdown"),
            new ControlMapping("Pick Up Item", "LT", "xboxLT"),
            new ControlMapping("Next Gunner", "RB", "xboxRB"),
            new ControlMapping("Previous Gunner", "LB", "xboxLB"),
            new ControlMapping("Aim", "Right Thumbstick", "xboxRS"),
            new ControlMapping("Fly(while jumping)", "A", "xboxA"),
            new ControlMapping("Throw", "Left Trigger", "xboxLT"),
            new ControlMapping("Throw Aim", "Left Trigger(Hold)", "xboxLT"),
            new ControlMapping("Shoot(with gunner)", "Right Trigger", "xboxRT"),
            new ControlMapping("Drop(while carrying)", "Left Trigger", "xboxLT"),
            new ControlMapping("Spin", "X", "xboxX"),
            new ControlMapping("Dash", "B", "xboxB"),
            new ControlMapping("Teleport", "Y", "xboxY"),
            new ControlMapping("Talk/Examine", "LT", "xboxLT")
            };

        /// <summary>
        /// Same rows as the Xbox table, with the D-pad for movement and L2 for the five trigger
        /// actions.
        /// </summary>
        public static readonly ControlMapping[] ps4Setup = new[]{
            new ControlMapping("Move Left", "D-Pad Left", "ps4dpadleft"),
            new ControlMapping("Move Right", "D-Pad Right", "ps4dpadright"),
            new ControlMapping("Move Down", "D-Pad Down", "ps4dpaddown"),
            new ControlMapping("Move Up", "D-Pad Up", "ps4dpadup"),
            new ControlMapping("Jump Down", "D-Pad Down(Double Tap)", "ps4dpaddown"),
            new ControlMapping("Pick Up Item", "L2", "ps4LT"),
            new ControlMapping("Next Gunner", "R1", "ps4RB"),
            new ControlMapping("Previous Gunner", "L1", "ps4LB"),
            new ControlMapping("Aim", "Right Analog Stick", "ps4RS"),
            new ControlMapping("Fly(while jumping)", "Cross", "ps4x"),
            new ControlMapping("Throw", "L2", "ps4LT"),
            new ControlMapping("Throw Aim", "L2(Hold)", "ps4LT"),
            new ControlMapping("Shoot(with gunner)", "R2", "ps4RT"),
            new ControlMapping("Drop(while carrying)", "L2", "ps4LT"),
            new ControlMapping("Spin", "Square", "ps4square"),
            new ControlMapping("Dash", "Circle", "ps4circle"),
            new ControlMapping("Teleport", "Triangle", "ps4triangle"),
            new ControlMapping("Talk/Examine", "L2", "ps4LT")
            };

        /// <summary>
        /// Same order again, with trackpads for movement and aim; its first four action labels read
        /// "Left", "Right", "Down" and "Up".
        /// </summary>
        public static readonly ControlMapping[] steamSetup = new[]{
            new ControlMapping("Left", "L. Trackpad Left", "steamLPadLeft"),
            new ControlMapping("Right", "L. Trackpad Right", "steamLPadRight"),
            new ControlMapping("Down", "L. Trackpad Down", "steamLPadDown"),
            new ControlMapping("Up", "L. Trackpad Up", "steamLPadUp"),
            new ControlMapping("Jump Down", "L. Trackpad Down(Double Tap)", "steamLPadDown"),
            new ControlMapping("Pick Up Item", "Left Trigger", "steamLT"),
            new ControlMapping("Next Gunner", "Right Bumper", "steamRB"),
            new ControlMapping("Previous Gunner", "Left Bumper", "steamLB"),
            new ControlMapping("Aim", "Right Trackpad", "steamRPad"),
            new ControlMapping("Fly(while jumping)", "A", "steamA"),
            new ControlMapping("Throw", "Left Trigger", "steamLT"),
            new ControlMapping("Throw Aim", "Left Trigger(Hold)", "steamLT"),
            new ControlMapping("Shoot(with gunner)", "Right Trigger", "steamRT"),
            new ControlMapping("Drop(while carrying)", "Left Trigger", "steamLT"),
            new ControlMapping("Spin", "X", "steamX"),
            new ControlMapping("Dash", "B", "steamB"),
            new ControlMapping("Teleport", "Y", "steamY"),
            new ControlMapping("Talk/Examine", "Left Trigger", "steamLT")
            };
    }

}
