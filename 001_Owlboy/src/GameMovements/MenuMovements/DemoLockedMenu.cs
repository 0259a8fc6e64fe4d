/*
 * Shows a pause-menu page made of one centred text label. The constructor builds a
 * SpeechBubbleSprite on the given layer at (253, 180), 143 units wide. The label's
 * PauseMenuMoveWithOffset makes it slide with this page, and Update only runs the base slide
 * logic.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
    public class DemoLockedMenu : PauseSubMenu
    {
        private SpeechBubbleSprite lockedForDemo;
        private readonly SpriteList currentLayer;
        private Level level;

        public DemoLockedMenu(SpriteHandler spriteHandler, TextureSprite tab, string message, SpriteList currentLayer) : base(spriteHandler, tab, null)
        {
            this.level = spriteHandler.level;
            this.currentLayer = currentLayer;
            CreateLabel(message, 253, 180, 143, 0);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        private SpeechBubbleSprite CreateLabel(string displayText, int x, int y, int width, int height)
        {
            var label = new SpeechBubbleSprite(_spriteHandler, "speechBubble", "SpriteFont1");
            label.displayText = displayText;
            label.textColor = Color.Black;
            // The cast assumes the label's renderer is a SpeechBubbleRenderer; otherwise skin is
            // null and the next line throws.
            var skin = label.SpriteRenderer as SpeechBubbleRenderer;
            skin.loadTexture();
            skin.showArrow = false;
            skin.RenderTextSeparately = true;
            skin.SpeechBubbleTileHeight = 13;
            skin.SpeechBubbleTileWidth = 6;
            skin.CenterText = true;
            label.X = x;
            label.Y = y;
            label.Alpha = 1;
            // zOrder 20 becomes the base that the page's CurrentOffsetZ is added to.
            label.zOrder = 20;
            label.AddToLayer(currentLayer);
            label.SetDestinationRectWidth(width);
            label.SetDestinationRectHeight(height);
            // PauseMenuMoveWithOffset records the label's X and zOrder when it is constructed, so
            // both must be set before this line.
            label.AddAnimator(new PauseMenuMoveWithOffset(_spriteHandler, label, this));
            return label;
        }

    }
}
