/*
 * Adds rumble sounds and falling rock pieces to camera shake inside the sprite's defined
 * rectangles. Each update collects the rectangles that overlap the camera view. When at least one
 * does and no game event is running, the shake is the larger of the camera's absolute offsetY and
 * shakeY. A rumble sound plays when the shake first rises above 0.5. While it stays above 0.5,
 * every 10 ticks a rock piece falls in each visible rectangle.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.EffectCreators;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ShakeEffectManager : SpriteAnimator
    {
        /// <summary>
        /// Shake from the last update that passed the checks. It is only updated then, so it holds
        /// its value while no rectangle is in view or an event runs.
        /// </summary>
        private float oldShake = 0;

        public ShakeEffectManager ( Level level, TextureSprite self )
            : base ( level, self )
        {
            self.UpdateOffscreen = true;
        }

        public override void Update ( Sprite parent )
        {
            if ( active ) {

                CameraMovement cam = level.cam;
                Rectangle view = cam.ViewRect;
                List<Rectangle> inside = new List<Rectangle>();
                foreach ( Rectangle r in self.definedRectangles ) {
                    if ( view.Intersects ( r ) ) {
                        inside.Add ( r );
                    }
                }

                if ( inside.Count > 0 && level.gameEvents.isEmpty () ) {
                    float shake = Utility.Abs ( cam.offsetY );

                    if ( Utility.Abs ( cam.shakeY ) > Utility.Abs ( cam.offsetY ) ) {
                        shake = Utility.Abs ( cam.shakeY );
                    }

                    // Edge check, so the sound plays only on the update where the shake crosses
                    // above 0.5, not on every tick.
                    if ( oldShake <= 0.5f && shake > 0.5f ) {
                        int i = 1 + Utility.Randomize ( 4 );

                        string rumbleSound = "rumble" + i;

                        AudioManager.PlaySound ( "ShakeEffectManagerRumbleSound", rumbleSound );
                    }

                    if ( shake > 0.5f && level.ticks % 10 == 0 ) {
                        foreach ( Rectangle rect in inside ) {

                            // X is picked inside the on-screen part of the rectangle. Example:
                            // rectangle 0 to 200 and view 150 to 470 give 150 to 200.
                            float leftMost = MathHelper.Max ( rect.Left, view.Left );
                            float rightMost = MathHelper.Min ( rect.Right, view.Right );

                            float chosenX = leftMost + Utility.Randomize ( rightMost - leftMost );

                            int i = 1 + Utility.Randomize ( 3 );

                            TextureSprite tp = TextureSprite.CreateSprite ( level, "Effects\\RockWallPiece\\" + i, 8, 7, (int) chosenX, rect.Top + Utility.Randomize ( 8 ), self.Layer, true );
                            tp.setOriginMiddle ();



                            float speed = Utility.ToRadians (-3 + Utility.Randomize(6));
                            tp.AddAnimator ( new ParticleMovement ( level, tp, false, 0, 0, speed, 0.01f ) );
                            tp.AddAnimator ( new FadeOutAndDestroy ( level, tp, 0.01f, 0, false ) );
                        }
                    }

                    oldShake = shake;
                }
            }

            base.Update ( parent );
        }
    }
}
