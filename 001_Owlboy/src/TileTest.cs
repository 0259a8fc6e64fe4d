/*
 * Plain value type describing one tile with a collision source rectangle, a collision type,
 * fineDetection and slope flags, and an integer textureLookup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;
using Owlboy.Screens;
using Owlboy.ScreenManagement;

namespace Owlboy
{
    public struct TileTest
    {
        public Rectangle colSourceRect;
        public CollisionType colType;
        public bool fineDetection;
        public bool slope;

        public int textureLookup;

    }
}
