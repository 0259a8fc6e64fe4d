/*
 * Draws a translucent waterfall strip whose repeating texture scrolls with the level tick count.
 * It registers itself as an interactor and can fade out through Fade or be removed at once through
 * Remove.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class WaterfallPatch : SpriteAnimator
    {
        public WaterfallPatch(Level level, TextureSprite self) : base(level, self)
        {
            scrollSpeed = 4f;
            self.TexRenderer.Repeat = true;
            self.Alpha = 0.7f;
            // Source and destination heights are set to the sprite's destination height so the
            // repeat covers the whole strip.
            var height = self.DestinationRect.Height;
            self.Height = height;
            self.TexRenderer.Precise = false;
            self.TexRenderer.SetSourceRectHeight(height);
            self.SetDestinationRectHeight(height);
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            self.TexRenderer.SetSourceRectY(offsetY);
            // The offset comes from level.ticks rather than a counter: at ticks 100 and
            // scrollSpeed 4, 400 % 256 is 144, so offsetY is -144, applied on the next update.
            offsetY = -(int)(level.ticks * scrollSpeed % 256f);
            if (fade)
            {
                // From alpha 0.7, fading by 0.005 per update takes 140 updates.
                self.Alpha -= 0.005f;
                if (self.Alpha <= 0f)
                {
                    self.destroy();
                }
            }
        }

        public void Fade()
        {
            fade = true;
        }

        public void Remove()
        {
            self.destroy();
        }

        protected float scrollSpeed;

        private int offsetY;

        private bool fade;
    }
}
