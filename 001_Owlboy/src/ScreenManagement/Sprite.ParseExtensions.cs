using System.Collections.Generic;
using System.Text.RegularExpressions;
using GamedevUtility;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// Size and frame count read from a sprite name; each field can be missing.
    /// </summary>
    public struct SpriteInfo
    {
        public Option<int> Width;
        public Option<int> Height;
        public Option<int> Frames;

        public SpriteInfo(int width, int height, Option<int> frames)
        {
            Width = width;
            Height = height;
            Frames = frames;
        }
    }

    public static class ParseExtensions
    {
        // Splits on '_' and on the 'x' between the two sizes, so an 'x' in the name splits nothing.
        private static readonly Regex NameParts = new Regex(@"_|(?<=_\d+)x(?=\d+(?:_|$))");

        /// <summary>
        /// Forgiving version: parts that are absent or not numbers stay None instead of throwing.
        /// </summary>
        public static SpriteInfo TryAsSpriteInfo(this string sprName)
        {
            // A name like "spr_name_32x16" gives the parts spr, name, 32, 16.
            string[] splitted = NameParts.Split(sprName);
            int index = 0;

            var info = new SpriteInfo();

            // (Some Tiled sprites don't start with '_', and it makes things complicated. This is a hackish method for that.)
            index += (splitted[0] == "spr" ? 2 : 1);

            info.Width = Option.GetMaybe(splitted, index++).Map(Parse.MaybeInt).Value;
            info.Height = Option.GetMaybe(splitted, index++).Map(Parse.MaybeInt).Value;

            // The frames part must be longer than 5 characters; its first 5 characters are dropped
            // and the rest is parsed as the count.
            info.Frames = Option.GetMaybe(splitted, index)
                    .SuchThat((string val) => val.Length > 5)
                    .Map((string val) => Parse.MaybeInt(val.Remove(0, 5))).OrElse(Option<int>.None);

            return info;
        }

        /// <summary>
        /// Strict version: int.Parse throws when a size part is missing or is not a number.
        /// </summary>
        public static SpriteInfo AsSpriteInfo(this string sprName)
        {
            string[] splitted = NameParts.Split(sprName);

            Option<int> frames = Option<int>.None;

            int x, y;
            if (splitted[0] == "spr")
            {
                x = int.Parse(splitted[2]);
                y = int.Parse(splitted[3]);
                if (splitted.Length > 4)
                {
                    frames = Parse.MaybeInt(splitted[4].Remove(0, 5));
                }
            }
            else
            {
                x = int.Parse(splitted[1]);
                y = int.Parse(splitted[2]);
                if (splitted.Length > 3)
                {
                    frames = Parse.MaybeInt(splitted[3].Remove(0, 5));
                }
            }

            return new SpriteInfo(x, y, frames);
        }
    }
}
