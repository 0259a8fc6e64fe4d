/*
 * Swaps and removes colour palettes on groups of sprites and exposes CurrentTimeLine, the player's
 * death count taken once when the manager is constructed. Sprites are addressed either by a base
 * name with a numeric range resolved through level.storedSprites, or passed in directly. Palettes
 * are looked up by Id in level.ColorSwaps; an unknown palette name makes the Recolor overloads do
 * nothing.
 */
namespace Owlboy.GameMovements.Movements
{
    using System.Collections.Generic;
    using GamedevUtility;
    using Owlboy.ScreenManagement;

    public class TimelineManager
    {
        private readonly Level level;

        public TimelineManager(Level level)
        {
            this.level = level;
            // The death count is read only here, so deaths after construction don't change
            // CurrentTimeLine.
            this.CurrentTimeLine = level.CurrentPlayerInfo.numberOfDeaths;
        }

        public int CurrentTimeLine { get; private set; }

        public void Recolor(string paletteName, string name, int min, int max)
        {
            GetColorSwap(level, paletteName, out var palette, out var index);
            if (palette != null)
            {
                // Each generated name must resolve to a TextureSprite, or the cast throws.
                var names = Parse.GetNameRange(name, min, max);
                foreach (var n in names)
                {
                    var tex = (TextureSprite)level.storedSprites[n];
                    // Any existing recolor is removed first so the new palette is applied to the
                    // sprite's original colours.
                    if (tex.TexRenderer.Recolored == true) tex.RemoveRecolor();
                    tex.Recolor(palette);
                }
            }
        }

        public void Recolor(string paletteName, IEnumerable<TextureSprite> sprites)
        {
             GetColorSwap(level, paletteName, out var palette, out var index);
            if (palette != null)
            {
                foreach (var s in sprites)
                {
                    if (s.TexRenderer.Recolored == true) s.RemoveRecolor();
                    s.Recolor(palette);
                }
            }
        }

        /// <summary>
        /// Removal needs no palette and runs on every named sprite.
        /// </summary>
        public void RemoveRecolor(string name, int min, int max)
        {
            var names = Parse.GetNameRange(name, min, max);
            foreach (var n in names)
            {
                var tex = (TextureSprite)level.storedSprites[n];
                tex.RemoveRecolor();
            }
        }

        public void RemoveRecolor(IEnumerable<TextureSprite> sprites)
        {
            foreach (var s in sprites)
            {
                s.RemoveRecolor();
            }
        }

        /// <summary>
        /// The search is linear and the first ColorSwap whose Id matches exactly wins. palette
        /// stays null and index stays -1 when nothing matches.
        /// </summary>
        private static void GetColorSwap(Level level, string paletteName, out ColorSwap palette, out int index)
        {
            palette = null;
            index = -1;
            for (int i = 0; i < level.ColorSwaps.Count; ++i)
            {
                var curp = level.ColorSwaps[i];
                if (curp.Id == paletteName)
                {
                    palette = curp;
                    index = i;
                    break;
                }
            }
        }
    }
}
