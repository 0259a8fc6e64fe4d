/*
 * Static helpers that turn text into numbers, booleans, vectors, rectangles, points, colours and
 * name lists, plus a few collection utilities. Many of them read one argument format: an optional
 * key, a colon, then values separated by semicolons, such as "pos:3;4". `StripArgInfo` drops the
 * key, `SplitToInts` turns the rest into integers, and `ExtractPoint`, `ExtractRect` and
 * `ToPointArray` build on those two. The `As…` methods throw on bad input. The `Maybe…` methods
 * return a default `Option` instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GamedevUtility
{
    public static class Parse
    {
        /// <summary>
        /// Items before the first match go to `before`, and non-matching items after it go to
        /// `after`. Matching items are dropped from both lists. For example, [1,2,0,3,0,4] with
        /// x==0 gives before [1,2] and after [3,4]. If nothing matches, every item lands in
        /// `before`.
        /// </summary>
        public static void Partition<T>( this IEnumerable<T> list, Func<T, bool> compare, out List<T> before, out List<T> after )
        {
            var beforeValidity = false;
            before = new List<T>();
            after = new List<T>();
            foreach ( var item in list )
            {
                if ( compare( item ) )
                {
                    beforeValidity = true;
                    continue;
                }

                if ( beforeValidity )
                {
                    after.Add( item );
                    continue;
                }

                before.Add( item );
            }
        }

        public static List<T> AsList<T>( this T obj ) => new List<T> { obj };

        #region Degree/Radian parsing
        public static Rad AsRad( this float val )
        {
            return new Rad( val );
        }

        public static Rad AsRad( this string val )
        {
            return new Rad( val.AsFloat() );
        }

        public static Deg AsDeg( this float val )
        {
            return new Deg( val );
        }
        #endregion

        #region Int parsing
        public static int AsInt( this string str )
        {
            return Int32.Parse( str );
        }
        
        /// <summary>
        /// The text is parsed as an unsigned 16-bit value and widened to int, so only 0 to 65535 is
        /// accepted. Anything else throws.
        /// </summary>
        public static Int32 AsInt16( this string str )
        {
            return UInt16.Parse( str );
        }
        #endregion

        #region Float parsing
        /// <summary> Culture agnostic float parsing </summary>
        public static float AsFloat( this string str )
        {
            // Only a leading sign and a decimal point are allowed, so "1.5" and "-2" parse, while
            // " 1.5", "1,000" or "1e3" throw `FormatException`. Because the invariant culture is
            // used, '.' is always the decimal separator.
            return float.Parse( str, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture );
        }

        /// <summary> Culture-safe float parsing </summary>
        public static float AsFloatSafe( this string str )
        {
            return float.Parse( str, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture );
        }
        #endregion

        #region Bool parsing
        public static bool AsBool(this string str) => bool.Parse( str );
        #endregion

        #region Vector2D parsing
        public static Vector2 AsVector2( this string str )
        {
            // Empty parts are kept, so "1;" splits into two parts and then fails in `AsFloat`
            // rather than at the length check. For example, "1.5;-2" gives (1.5, -2).
            var vecValues = str.Split( ';' );
            if ( vecValues.Length != 2 )
            {
                throw new Exception( "Expected a vector value on the form x;y. The received value was " + str );
            }

            return new Vector2( vecValues[0].AsFloat(), vecValues[1].AsFloat() );
        }

        public static Rectangle AsRectangle( this string str )
        {
            var recValues = str.Split( ';' );
            if ( recValues.Length != 4 )
            {
                throw new Exception( $"Expected a rectangle value on the form x;y;w;h. The received value was {str}" );
            }

            // These use `Int32.Parse` with its default culture and styles, unlike the invariant
            // float parsing above.
            return new Rectangle( Int32.Parse( recValues[0] ), Int32.Parse( recValues[1] ),
                Int32.Parse( recValues[2] ), Int32.Parse( recValues[3] ) );
        }
        #endregion

        #region Maybe parsing
        public static Option<float> MaybeFloat(this string num)
        {
            // The same restricted styles as `AsFloat`, but a failure returns
            // `default(Option<float>)` instead of throwing.
            return float.TryParse( num, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out float result )
                ? new Option<float>( result )
                : default(Option<float>);
        }
        
        public static Option<int> MaybeInt(this string num)
        {
            // This uses the current culture and default integer styles, so surrounding whitespace
            // is accepted here.
            return Int32.TryParse( num, out int result )
                ? new Option<int>( result )
                : default(Option<int>);
        }
        
        public static Option<bool> MaybeBool(this string num)
        {
            return bool.TryParse( num, out bool result )
                ? new Option<bool>( result )
                : default(Option<bool>);
        }
        #endregion

        public static float ToRadAngle( string arg )
        {
            return Utility.ToRadians( arg.AsFloat() );
        }

        public static Point[] ToPointArray( string[] args )
        {
            // Each entry may carry a "key:" prefix. For example, "p:3;4" becomes Point(3,4).
            Point[] ret = new Point[args.Length];
            for ( int i = 0; i < args.Length; i++ )
            {
                string arg = args[ i ];
                ret[ i ] = ExtractPoint( arg );
            }
            return ret;
        }

        public static Point[] ToPointArray( Rectangle[] args )
        {
            Point[] ret = new Point[args.Length];
            for ( int i = 0; i < args.Length; i++ )
            {
                Rectangle arg = args[ i ];
                ret[ i ] = new Point( arg.X, arg.Y );
            }
            return ret;
        }

        public static Point ToPoint( this Rectangle rect )
        {
            return new Point( rect.X, rect.Y );
        }

        public static Vector2 ToVector2( this Rectangle rect ) => new Vector2( rect.X, rect.Y );

        public static Vector2[] ToVectorArray( Rectangle[] args )
        {
            Vector2[] ret = new Vector2[args.Length];
            for ( int i = 0; i < args.Length; i++ )
            {
                Rectangle arg = args[ i ];
                ret[ i ] = new Vector2( arg.X, arg.Y );
            }
            return ret;
        }

        public static float[] ToFloatArray( string[] args )
        {
            float[] ret = new float[args.Length];
            for ( int i = 0; i < args.Length; i++ )
            {
                string arg = args[ i ];
                // This uses the default float styles, which also accept whitespace, thousands
                // separators and exponents, unlike `AsFloat`.
                ret[ i ] = float.Parse( arg, CultureInfo.InvariantCulture );
            }
            return ret;
        }

        public static Color[] ToColorArray( string[] args )
        {
            Color[] ret = new Color[args.Length];
            for ( int i = 0; i < args.Length; i++ )
            {
                // Each entry needs at least three semicolon-separated integers, or indexing
                // throws. Exactly four parts give an alpha channel. Any other count uses opaque
                // 255. `FromNonPremultiplied` scales RGB by alpha/255, so "255;0;0;128" becomes
                // roughly half-intensity premultiplied red.
                var values = args[ i ].Split( ";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
                int r = values[ 0 ].AsInt();
                int g = values[ 1 ].AsInt();
                int b = values[ 2 ].AsInt();
                if ( values.Length == 4 )
                {
                    ret[ i ] = Color.FromNonPremultiplied( r, g, b, values[ 3 ].AsInt() );
                }
                else
                {
                    ret[ i ] = Color.FromNonPremultiplied( r, g, b, 255 );
                }
            }
            return ret;
        }

        public static Rectangle[] ToRectArray( string[] args )
        {
            Rectangle[] ret = new Rectangle[args.Length];
            for ( int i = 0; i < args.Length; i++ )
            {
                string arg = args[ i ];
                ret[ i ] = ExtractRect( arg );
            }
            return ret;
        }

        public static int ExtractInt( string arg )
        {
            return StripArgInfo( arg ).AsInt();
        }

        public static string ExtractString( string arg )
        {
            return StripArgInfo( arg );
        }

        public static Point ExtractPoint( string arg )
        {
            // Integer parsing tolerates the space in "pos: 3;4". Fewer than two numbers throws
            // `IndexOutOfRangeException`.
            var numbers = SplitToInts( StripArgInfo( arg ) );
            return new Point( numbers[ 0 ], numbers[ 1 ] );
        }

        public static Rectangle ExtractRect( string arg )
        {
            var numbers = SplitToInts( StripArgInfo( arg ) );
            return new Rectangle( numbers[ 0 ], numbers[ 1 ], numbers[ 2 ], numbers[ 3 ] );
        }

        #region Animation animName range parsing
        public static string[] GetNameRange( string name, int min, int max )
        {
            // This produces max-min+1 names. For example, name "walk", min 3, max 5 gives
            // "walk-3", "walk-4", "walk-5". If max equals min-1 the array is empty. If max is any
            // smaller, allocation throws.
            var ret = new string[(max - min) + 1];
            int count = max - min;
            int increment = min;
            for ( int i = 0; i <= count; i++ )
            {
                ret[ i ] = $"{name}-{increment.ToString( CultureInfo.InvariantCulture )}";
                increment++;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Attempts to extract a key: value pair from the provided string.
        /// </summary>
        public static Option<KeyValuePair<string, string>> TryGetKeyValuePair( string arg )
        {
            // Empty pieces are removed, so "a::b" still gives two parts. A single piece, such as a
            // string with no colon, yields `default(Option)`, as does exactly three pieces. Only
            // four or more throw.
            string[] split = arg.Split( new[] { ':' }, StringSplitOptions.RemoveEmptyEntries );
            if ( split.Length == 2 )
            {
                // The returned pair relies on an implicit conversion from `KeyValuePair` to
                // `Option`.
                return new KeyValuePair<string, string>( split[ 0 ].Trim(), split[ 1 ].Trim() );
            }
            if ( split.Length > 3 )
            {
                throw new ArgumentException( "Malformed movement argument. There should not be more than one colon per argument." );
            }
            return default(Option<KeyValuePair<string,string>>);
        }

        /// <summary>
        /// The result always starts with one list, so empty input gives [[]]. Each delimiter starts
        /// a new list. This means consecutive or trailing delimiters produce empty lists: [a,|,b,|]
        /// gives [[a],[b],[]]. Delimiters never appear in the output.
        /// </summary>
        public static List<List<TElement>> Split<TElement>( this IEnumerable<TElement> array, TElement delimiter )
        {
            List<List<TElement>> ret = new List<List<TElement>>();

            List<TElement> current = new List<TElement>();
            ret.Add( current );
            foreach ( var el in array )
            {
                if ( el.Equals( delimiter ) )
                {
                    current = new List<TElement>();
                    ret.Add( current );
                }
                else
                {
                    current.Add( el );
                }
            }

            return ret;
        }

        #region Aux
        private static string GetArgInfo( string arg )
        {
            // This returns the text before the first colon, or the whole string when there is no
            // colon.
            return arg.Contains( ':' ) ? arg.Split( new[] { ':' }, StringSplitOptions.RemoveEmptyEntries )[ 0 ] : arg;
        }

        private static string StripArgInfo( string arg )
        {
            // This returns the piece after the first colon, ignoring anything after a second one.
            // Strings without a colon pass through unchanged.
            return arg.Contains( ':' ) ? arg.Split( new[] { ':' }, StringSplitOptions.RemoveEmptyEntries )[ 1 ] : arg;
        }

        private static string[] SplitBySemiColon( string info )
        {
            return info.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
        }

        private static int[] SplitToInts( string info )
        {
            // Empty pieces are removed, so "3;;4;" yields [3,4]. Each remaining piece goes through
            // `AsInt` and throws if it isn't an integer.
            var split = info.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
            int[] ret = new int[split.Length];

            for ( int i = 0; i < ret.Length; i++ )
            {
                ret[ i ] = split[ i ].AsInt();
            }

            return ret;
        }
        #endregion
    }
}
