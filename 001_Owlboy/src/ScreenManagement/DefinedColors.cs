/*
 * Shared RGB colours reused across screens. The fields are static but not readonly, so assigning
 * one changes it for every later reader.
 */
using Microsoft.Xna.Framework;

//Static Colors that are conistently used.
namespace Owlboy.ScreenManagement
{
    public static class DefinedColors
    {
        public static Color ReflectColor = new Color(173,230,255);
        public static Color RedSoup = new Color(255, 0, 0);
        public static Color GreenSoup = new Color(0, 255, 0);
        public static Color BlueSoup = new Color(0, 0, 255);
        public static Color ExplosionBlue = new Color(80,80,152);
        public static Color bubbleText = new Color(69, 41, 43);
    }
}
