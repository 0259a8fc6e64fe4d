using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.Screens
{
    public abstract class DebugPanelBuilder
    {
        /// <summary>
        /// Stays null until the code building the UI sets it, and TopLevelPanel calls through it
        /// without a check.
        /// </summary>
        public DebugScreen parentScreen; // has to be set by the thing constructing the UI

        /// <summary>
        /// Returns what DebugPanel should look like in its default, unclicked state.
        /// </summary>
        /// <returns>The default menu.</returns>
        public virtual List<Widget> GetDefaultMenu() => null;
    }
}
