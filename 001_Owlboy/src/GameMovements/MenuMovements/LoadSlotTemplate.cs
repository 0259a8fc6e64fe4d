/*
 * Marks a slot layout area: on content load it calls destroy on every other menu sprite on its
 * layer whose position lies inside its rectangle.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.MenuMovements
{
    public class LoadSlotTemplate : MenuSpriteAnimator
    {
        public LoadSlotTemplate(MenuScreen screen, TextureSprite self) : base(screen, self) {}

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach(Sprite sprite in screen.MenuSprites.Values)
            {
                if (sprite.Layer == self.Layer && self != sprite)
                {
                    // Only the position point is tested, so a sprite positioned outside the
                    // rectangle survives even if it overlaps it.
                    if (self.DestinationRect.Contains(sprite.Position))
                        sprite.destroy();
                }
            }
        }
    }
}
