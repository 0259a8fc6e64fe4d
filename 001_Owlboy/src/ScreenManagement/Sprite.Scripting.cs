/*
 * Script type built from a parent sprite and lines; its constructor and Update do nothing.
 */
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
    public class PythonScript
    {
        public PythonScript(Sprite parent, string[] script)
        {

        }

        public void Update(Sprite parent)
        {

        }
    }
}
