/*
 * Describes a colour swap as a named set of from/to colour pairs kept in two parallel lists, where
 * FromColors[i] is replaced by ToColors[i]. AddColorPair and RemoveAt always change both lists
 * together, so the indices stay aligned.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
    public class ColorSwap
    {
        public int Index { get; set; }
        public string Id { get; set; }
        public List<Color> FromColors { get; set; }
        public List<Color> ToColors { get; set; }

        /// <summary>
        /// This constructor leaves both lists null, so they must be assigned before AddColorPair or
        /// RemoveAt is called.
        /// </summary>
        public ColorSwap()
        {
        }

        public ColorSwap(string id)
        {
            Id = id;
            FromColors = new List<Color>();
            ToColors = new List<Color>();
            Index = -1;
        }

        public void RemoveAt(int index)
        {
            FromColors.RemoveAt(index);
            ToColors.RemoveAt(index);
        }

        public void AddColorPair(Color from, Color to)
        {
            FromColors.Add(from);
            ToColors.Add(to);
        }
    }
}
