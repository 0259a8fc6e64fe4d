/*
 * Sprite animators that set a sprite's palette or visibility once, in the constructor, from
 * level.TimelineManager.CurrentTimeLine. The TimelineManager must therefore exist before these
 * sprites load. Each unnamed argument names a multiple, and a death count divisible by it triggers
 * the effect. A count of 0 matches every multiple. A multiple of 0 throws DivideByZeroException.
 */
using System;

using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public abstract class Shifted : SpriteAnimator
    {
        protected Shifted(Level level, TextureSprite self) : base(level, self)
        {

        }

        protected void Recolor(string paletteName)
        {
            // The name none, in any letter case, clears the recolor. Other names are matched
            // case-sensitively, and an unknown one leaves the sprite unchanged. Unlike
            // TimelineManager, an existing recolor isn't removed before the new palette is
            // applied.
            if (paletteName.ToLowerInvariant() == "none")
            {
                if(self.TexRenderer.Recolored == true)
                {
                    self.RemoveRecolor();
                }
                return;
            }
            GetPalette(paletteName, out var cindex, out var palette);
            if (palette != null && cindex != -1)
            {
                self.Recolor(palette);
            }
        }

        private void GetPalette(string paletteName, out int index, out ColorSwap palette)
        {
            index = -1;
            palette = null;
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

    public class ShiftedAtMultiples : Shifted
    {
        public ShiftedAtMultiples(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var nargs = args.UnnamedArgs;
            var deaths = level.TimelineManager.CurrentTimeLine;
            foreach (var narg in nargs)
            {
                // Each argument has the form multiple|palette. For example, 3|night applies at 6
                // deaths but not at 7. An argument without the bar throws on split[1].
                var split = narg.Split('|');
                var multi = Parse.AsInt(split[0]);
                var pal = split[1];
                // Several matching arguments are applied one after another in argument order.
                if (deaths % multi == 0)
                {
                    Recolor(pal);
                }
            }
        }
    }

    public abstract class VisibilityAtMultiples : SpriteAnimator
    {
        public VisibilityAtMultiples(Level level, TextureSprite self, Arguments args, bool defaultVisibility, bool visibilityAtMultiple) : base(level, self)
        {
            var nargs = args.UnnamedArgs;
            var deaths = level.TimelineManager.CurrentTimeLine;
            // The default comes first, and any matching multiple switches it. For HideAtMultiples
            // with arguments 2 and 5, the sprite is hidden at 10 deaths and visible at 7.
            self.Visible = defaultVisibility;
            foreach (var narg in nargs)
            {
                var multi = Parse.AsInt(narg);
                if (deaths % multi == 0)
                {
                    self.Visible = visibilityAtMultiple;
                }
            }
        }
    }

    public class HideAtMultiples : VisibilityAtMultiples
    {
        public HideAtMultiples(Level level, TextureSprite self, Arguments args) : base(level, self, args, defaultVisibility: true, visibilityAtMultiple: false)
        {

        }
    }

    public class ShowAtMultiples : VisibilityAtMultiples
    {
        public ShowAtMultiples(Level level, TextureSprite self, Arguments args) : base(level, self, args, defaultVisibility: false, visibilityAtMultiple: true)
        {

        }
    }
}
