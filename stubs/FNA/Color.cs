// Stand-in for FNA's Microsoft.Xna.Framework.Color (FNA is served by no registry here):
// four bytes, red, green, blue and alpha, premultiplied as the game's callers expect.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// The channels are public fields in this stub, whereas FNA's Color exposes R, G, B and A
        /// as properties over one packed uint.
        /// </summary>
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            R = ToByte(r); G = ToByte(g); B = ToByte(b); A = ToByte(a);
        }

        /// <summary>Channels from 0 to 1, alpha 1.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        /// <summary>Channels from 0 to 1.</summary>
        public Color(float r, float g, float b, float a)
            : this((int)Math.Round(r * 255f), (int)Math.Round(g * 255f), (int)Math.Round(b * 255f), (int)Math.Round(a * 255f)) { }

        static byte ToByte(int value) { return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value)); }

        /// <summary>Scales the colour channels by alpha / 255.</summary>
        public static Color FromNonPremultiplied(int r, int g, int b, int a)
        {
            return new Color(r * a / 255, g * a / 255, b * a / 255, a);
        }

        // The named colours, with their usual web values.
        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color Gold { get { return new Color(255, 215, 0, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
        public static Color LightGreen { get { return new Color(144, 238, 144, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47, 255); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0, 255); } }
        public static Color Brown { get { return new Color(165, 42, 42, 255); } }
        public static Color DarkRed { get { return new Color(139, 0, 0, 255); } }
        public static Color LightYellow { get { return new Color(255, 255, 224, 255); } }
        public static Color IndianRed { get { return new Color(205, 92, 92, 255); } }
        public static Color DarkGray { get { return new Color(169, 169, 169, 255); } }
        public static Color YellowGreen { get { return new Color(154, 205, 50, 255); } }
        public static Color Wheat { get { return new Color(245, 222, 179, 255); } }
        public static Color Pink { get { return new Color(255, 192, 203, 255); } }
        public static Color Magenta { get { return new Color(255, 0, 255, 255); } }
        public static Color Lime { get { return new Color(0, 255, 0, 255); } }
        public static Color DarkBlue { get { return new Color(0, 0, 139, 255); } }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        // Every channel, alpha too, is scaled: the premultiplied way of fading a colour.
        public static Color operator *(Color color, float scale)
        {
            return new Color((int)(color.R * scale), (int)(color.G * scale), (int)(color.B * scale), (int)(color.A * scale));
        }

        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }

        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return R | G << 8 | B << 16 | A << 24; }
        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }
}
