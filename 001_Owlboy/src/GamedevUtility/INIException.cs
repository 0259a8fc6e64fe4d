/*
 * An exception type with public flags that callers set to mark what failed, plus the text of the
 * lines on either side of the failure.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GamedevUtility
{
    public class INIException : Exception
    {
        public bool NoCategoryFound;
        public bool NoNewlineFound;
        public bool FailedToReadFile;
        public bool NoEqualsFound;
        public string lastLine;
        public string nextLine;

        public INIException(string message, string lastLine = null, string nextLine = null) : base(message)
        {
            // Null lines are stored as empty strings, so `lastLine` and `nextLine` are never null
            // after construction.
            this.lastLine = lastLine ?? "";
            this.nextLine = nextLine ?? "";
        }
    }
}
