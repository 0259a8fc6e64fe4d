/*
 * Moves the camera focus while the hero is inside a given rectangle: entering calls
 * ActivateAndFocus on the focus point, and leaving calls Deactivate.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SaveFishMovement : SpriteAnimator
    {
        private Rectangle focusRect = Rectangle.Empty;

        private FocusPointMovement focusPoint;
        /// <summary>
        /// Whether the hero was inside on the last update. Each focus call happens only when this
        /// state changes, not every tick.
        /// </summary>
        private bool isInside;

        public SaveFishMovement ( Level level, TextureSprite self, Rectangle focusRect, FocusPointMovement focusPoint)
            : base ( level, self )
        {
            this.focusRect = focusRect;
            this.focusPoint = focusPoint;

            self.zOrder = int.MaxValue;
        }

        public override void Update ( Sprite parent )
        {
            // Does nothing when the rectangle is empty or no focus point was given.
            if ( active && focusRect != Rectangle.Empty && focusPoint != null ) {

                if ( isInside ) {
                    if ( !level.hero.collisionRect.Intersects ( focusRect ) ) {
                        isInside = false;
                        focusPoint.Deactivate ();
                    }
                }
                else {
                    if ( level.hero.collisionRect.Intersects ( focusRect ) ) {
                        isInside = true;
                        focusPoint.ActivateAndFocus ();
                    }
                }
            }

            base.Update ( parent );
        }
    }
}
