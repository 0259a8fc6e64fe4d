/*
 * Contract whose single RegisterInput method accepts a MenuInput value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
  public interface IInputManager
  {
    void RegisterInput(MenuInput input);
  }
}
