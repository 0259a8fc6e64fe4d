/*
 * Draws a separate arm sprite over the hero while it carries something, and positions and tilts
 * the carried sprite to match. Each Update copies visibility, draw order and alpha from the hero.
 * It then reads the hero animator's current animation and frame and maps them to an overlay
 * animation, per-frame pixel offsets and a tilt in degrees. The overlay copies the hero's
 * position, origin, flip, angle and source X, while the offsets and tilt are applied to the
 * carried sprite. A carried sprite without an ICanGrab animator gets no overlay; it leans by the
 * hero's horizontal speed instead.
 */
using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.PlayerMovements
{
    /// <summary>
    /// Runs on the hero's sprite; heroAnims supplies the frame to match and heroMove supplies the
    /// carried sprite.
    /// </summary>
    public class OtusArmOverlayMovement : AnimationController
    {
        /// <summary>
        /// The animation names defined here are the ones Update selects; the hero's origin is
        /// copied so the overlay lines up before the first update.
        /// </summary>
        public OtusArmOverlayMovement(Level level, TextureSprite self, TextureSpriteAnimator heroAnims, PlatformMovement heroMove, TextureSprite sprArmOverlay)
            :base(level, self)
        {
            this.sprArmOverlay = sprArmOverlay;
            this.heroAnims = heroAnims;
            this.heroMove = heroMove;

            sprArmOverlay.CreateAnimations(level, 6, false);
            sprArmOverlay.DefineAnimation(11, "fly", -1, 0, 0.12f);
            sprArmOverlay.DefineAnimation(8, "up", -1, 0, 0.12f);
            sprArmOverlay.DefineAnimation(6, "down", -1, 0, 0.12f);
            sprArmOverlay.DefineAnimation(3, "descend", -1, 0, 0.12f);
            sprArmOverlay.DefineAnimation(8, "startFly", -1, 0, 0.12f);
            sprArmOverlay.DefineAnimation(9, "turnFly", -1, 0, 0.12f);

            sprArmOverlay.origin = self.origin;
            sprArmOverlay.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            // Visibility starts from the hero's on each tick and may be switched off below; a
            // zOrder 2 above the hero draws the arm in front of it.
            this.sprArmOverlay.Visible = this.self.Visible;
            this.sprArmOverlay.zOrder = this.heroMove.self.zOrder + 2;

            // Only applies while the hero is visible and carrying something; otherwise the overlay
            // is hidden.
            if (this.sprArmOverlay.Visible && this.heroMove.CarryingSprite != null)
            {
                // An ICanGrab animator on the carried sprite decides whether the arm overlay is
                // used and whether the sprite is tilted.
                var inputItem = this.heroMove.CarryingSprite.TryGetAnimator<ICanGrab>();

                bool carriedItemAdjustsAngle = inputItem != null;

                int armOverlayOffsetX = 0;
                int armOverlayOffsetY = 0;

                // Offsets are in pixels and angleOffset is in degrees; all stay zero for frames
                // not listed.
                int heroAnimationFrame = this.heroAnims.CurrentFrame;

                int angleOffset = 0;

                // Each hero animation index selects an overlay animation and a per-frame offset
                // table; any index not listed hides the overlay.
                switch (this.heroAnims.CurrentAnimation)
                {
                    case 6: // flying
                        this.sprArmOverlay.Animator.setAnimation("fly");

                        if (heroAnimationFrame == 3 || heroAnimationFrame == 8)
                            armOverlayOffsetY = 1;

                        if (heroAnimationFrame >= 4 && heroAnimationFrame <= 7)
                            armOverlayOffsetY = 2;

                        break;

                    case 7: // descending
                        this.sprArmOverlay.Animator.setAnimation("descend");
                        break;

                    case 75: // moving forward
                        this.sprArmOverlay.Animator.setAnimation("startFly");

                        switch (heroAnimationFrame)
                        {
                            case 1:
                                armOverlayOffsetX = 1;
                                angleOffset = 2 ;
                                break;
                            case 2:
                                armOverlayOffsetX = 3;
                                armOverlayOffsetY = 3;
                                angleOffset = 5;
                                break;
                            case 3:
                            case 4:
                                armOverlayOffsetX = 4;
                                armOverlayOffsetY = 3;
                                angleOffset = 8;
                                break;
                            case 5:
                                armOverlayOffsetX = 2;
                                armOverlayOffsetY = 2;
                                angleOffset = 8;
                                break;
                            case 6:
                                armOverlayOffsetX = 1;
                                armOverlayOffsetY = 0;
                                angleOffset = 4;
                                break;
                        }
                        break;

                    case 76: // turning
                        this.sprArmOverlay.Animator.setAnimation("turnFly");

                        switch (heroAnimationFrame)
                        {
                            case 0:
                            case 1:
                                armOverlayOffsetX = 6;
                                angleOffset = 8;
                                break;
                            case 2:
                                armOverlayOffsetX = 3;
                                armOverlayOffsetY = 1;
                                angleOffset = 10;
                                break;
                            case 3:
                                armOverlayOffsetX = 3;
                                armOverlayOffsetY = 3;
                                angleOffset = 8;
                                break;
                            case 4:
                            case 5:
                                armOverlayOffsetX = 4;
                                armOverlayOffsetY = 3;
                                angleOffset = 8;
                                break;
                            case 6:
                                armOverlayOffsetX = 2;
                                armOverlayOffsetY = 2;
                                angleOffset = 6;
                                break;
                            case 7:
                                armOverlayOffsetX = 1;
                                armOverlayOffsetY = 0;
                                angleOffset = 3;
                                break;
                        }

                        break;
                    case 77: // flying up
                        this.sprArmOverlay.Animator.setAnimation("up");

                        switch (heroAnimationFrame)
                        {
                            case 0:
                                armOverlayOffsetY = -2;
                                break;
                            case 1:
                                armOverlayOffsetY = -3;
                                break;
                            case 2:
                            case 3:
                                armOverlayOffsetY = 1;
                                break;
                        }
                        break;
                    case 78: // falling down
                        this.sprArmOverlay.Animator.setAnimation("down");
                        switch (heroAnimationFrame)
                        {
                            case 2:
                            case 3:
                            case 4:
                                armOverlayOffsetY = -2;
                                break;
                        }

                        break;
                    default:
                        this.sprArmOverlay.Visible = false;
                        break;
                }

                if (this.sprArmOverlay.Visible)
                {
                    // direction mirrors the X offset and the tilt. Example: turning frame 2 on a
                    // flipped hero puts the carried sprite 3 px right and 1 px down and tilts it
                    // -10 degrees. On an unflipped hero it goes 3 px left and tilts +10 degrees.
                    int direction = -1;
                    if (this.self.IsFlipped)
                        direction = 1;

                    if (carriedItemAdjustsAngle)
                    {
                        this.heroMove.CarryingSprite.offsetX = this.self.offsetX + (armOverlayOffsetX * direction);
                        this.heroMove.CarryingSprite.offsetY = this.self.offsetY + armOverlayOffsetY;
                        this.sprArmOverlay.angle = this.self.angle;
                        this.sprArmOverlay.flipped = this.self.flipped;
                        // Copying the source X keeps the overlay on the frame column matching the
                        // hero's current frame.
                        this.sprArmOverlay.TexRenderer.SetSourceRectX(this.self.TexRenderer.SourceRect.X);
                        this.sprArmOverlay.SetPosition(this.self.Pos);
                        this.sprArmOverlay.Offset = this.self.Offset;
                        this.sprArmOverlay.origin = this.self.origin;

                        // The tilt applies only when the grabbed item asks for it; otherwise the
                        // item's angle is left as it is.
                        if (inputItem != null && inputItem.Value.AdjustAngleOnGrab)
                            this.heroMove.CarryingSprite.angle = angleOffset.ToRadians() * -direction;
                    }
                    else
                    {
                        // Without ICanGrab the carried sprite leans by three times the horizontal
                        // speed, read as degrees. Example: speed 2 gives 6 degrees, about 0.105
                        // radians.
                        this.sprArmOverlay.Visible = false;
                        this.heroMove.CarryingSprite.angle = this.heroMove.horizontalSpeed.ToRadians() * 3f;
                    }
                }
            }
            else
            {
                this.sprArmOverlay.Visible = false;
            }

            // Alpha follows the hero on every tick, whether the overlay is shown or hidden.
            this.sprArmOverlay.Alpha = this.heroMove.self.Alpha;

            base.Update(parent);
        }

        private TextureSprite sprArmOverlay;

        private TextureSpriteAnimator heroAnims;
        private PlatformMovement heroMove;
    }
}
