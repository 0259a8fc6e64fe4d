/*
 * Keeps a sprite placed relative to a sliding pause-menu page. On each active update it sets the
 * sprite's X to the recorded origX plus the page's CurrentOffsetX, and its zOrder to origZOrder
 * plus CurrentOffsetZ. Both bases are read from the sprite when the animator is constructed, so
 * later moves must change origX rather than the sprite's X.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.MenuMovements
{
    public class PauseMenuMoveWithOffset : SpriteAnimator
    {

        private readonly PauseSubMenu subMenu;

        public Sprite Self { get; set; }
        private int m_origX;
        public int origX
        {
            get{ return m_origX; }
            set{ m_origX = value; }
        }
        public int origZOrder;

        /// <summary>
        /// When true, only zOrder follows the page and X is left alone.
        /// </summary>
        public bool OnlyAdjustZOrder { get; set; }

        public PauseMenuMoveWithOffset(SpriteHandler spriteHandler, Sprite parent, PauseSubMenu subMenu, bool onlyZOrder = false) : base(spriteHandler)
        {
            this.subMenu = subMenu;
            this.origX = parent.X;
            this.origZOrder = parent.zOrder;
            this.OnlyAdjustZOrder = onlyZOrder;
            this.Self = parent;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            if (!OnlyAdjustZOrder)
            {
                // Uses the parent passed to Update, not Self.
                parent.X = this.origX + subMenu.CurrentOffsetX;
            }            
            parent.zOrder = this.origZOrder + subMenu.CurrentOffsetZ;
        }
    }
}
