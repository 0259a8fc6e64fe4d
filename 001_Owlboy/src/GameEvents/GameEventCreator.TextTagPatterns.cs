/*
 * Holds compiled patterns for inline text tags: positive whole numbers in angle or square
 * brackets, plus a literal <b> tag.
 */
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Localization;
using Owlboy.GameMovements;
using Owlboy.Screens;
using Owlboy.GameEvents.EventClasses;

namespace Owlboy.GameEvents
{
    /// <summary>
    /// Turns in-game event text files into playable events.
    /// </summary>
    public partial class GameEventCreator
    {
        /// <summary>
        /// Leading zeros are allowed, but a nonzero digit is required, so "&lt;007&gt;" matches
        /// while "&lt;0&gt;" and "&lt;00&gt;" do not.
        /// </summary>
        private static readonly Regex pauseRegEx = new Regex(@"<0*[1-9][0-9]*>", RegexOptions.Compiled);
        private static readonly Regex colorSwitchRegEx = new Regex(@"<b>", RegexOptions.Compiled);
        /// <summary>
        /// Uses the same number rule in square brackets, e.g. "[3]".
        /// </summary>
        private static readonly Regex longPauseRegEx
            = new Regex(@"\[0*[1-9][0-9]*\]", RegexOptions.Compiled);
        /// <summary>
        /// Unanchored, so it finds the digits inside a tag, e.g. "012" in "&lt;012&gt;".
        /// </summary>
        private static readonly Regex numRegEx = new Regex(@"0*[1-9][0-9]*", RegexOptions.Compiled);
    }
}
