/*
 * Snapshot of XNA ButtonState values covering face buttons, triggers, shoulders, stick clicks,
 * directions, d-pad, double-tap directions and dodge; each field of a new struct starts as
 * Released, the enum's zero value.
 */
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements
{
  public struct GameButtons
  {
    public ButtonState A;
    public ButtonState B;
    public ButtonState X;
    public ButtonState Y;
    public ButtonState LT;
    public ButtonState RT;
    public ButtonState LB;
    public ButtonState RB;
    public ButtonState Home;
    public ButtonState stickButtonL;
    public ButtonState stickButtonR;
    public ButtonState left;
    public ButtonState right;
    public ButtonState up;
    public ButtonState down;
    public ButtonState start;
    public ButtonState back;
    public ButtonState dpadLeft;
    public ButtonState dpadRight;
    public ButtonState dpadUp;
    public ButtonState dpadDown;
    /// <summary>
    /// Double-tap entries are stored as ButtonState like the physical buttons, so the same Pressed
    /// check applies.
    /// </summary>
    public ButtonState doubleTapLeft;
    public ButtonState doubleTapRight;
    public ButtonState doubleTapUp;
    public ButtonState doubleTapDown;
    public ButtonState dodgeBtn;
  }
}
