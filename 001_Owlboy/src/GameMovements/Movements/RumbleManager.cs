/*
 * Periodic rumbling with camera shake and falling dust, active while the hero is inside one of the
 * sprite's defined rectangles; with none defined, the whole map counts. Each update finds the
 * rectangle holding the hero and counts a cooldown down outside cutscenes. When the cooldown
 * expires, a rumble sound plays and an intensity ramp rises past 0.5 and falls back to 0. While
 * the intensity is above zero, the camera's vertical offset flips sign, and above 0.25 dust falls
 * from the top of the current rectangle. Subclasses change only the sound choice.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.EffectCreators;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RumbleManager : SpriteAnimator
    {
        /// <summary>
        /// Colours the falling dust particles are picked from.
        /// </summary>
        public List<Color> ColorList { get; private set; }
        /// <summary>
        /// The defined rectangle the hero was last found in, or Rectangle.Empty when the hero is
        /// outside all of them.
        /// </summary>
        public Rectangle InsideRect { get; private set; } = Rectangle.Empty;

        private bool fadeIn = false;
        /// <summary>
        /// Rumble intensity, from 0 to just over 0.5; it is written directly into the camera's
        /// vertical offset.
        /// </summary>
        private float currentRumble = 0f;

        private int rumbleCooldown = 7 * 60;

        public RumbleManager ( Level level, TextureSprite self )
            : base ( level, self )
        {
            self.UpdateOffscreen = true;

            ColorList = new List<Color> {
                new Color ( 161,158,151 ),
                new Color ( 98,128,109 ),
                new Color ( 81,83,102 ),
                new Color ( 72,60,61 )
            };

            // This replaces the field initializer, so the first rumble comes 120 counted ticks
            // after the hero enters a rectangle.
            rumbleCooldown = 2 * 60;

            AudioManager.PreloadSounds ( "rumble1", "rumble2", "rumble3", "rumble4" );

            if ( self.definedRectangles == null ) {
                self.definedRectangles = new List<Rectangle> {
                    new Rectangle ( 0, 0, (int) GameInfo.mapSize.X, (int) GameInfo.mapSize.Y )
                };
            }
        }

        public override void Update ( Sprite parent )
        {
            if ( active ) {

                TextureSprite hero = level.hero;

                // The current rectangle is kept while the hero still overlaps it, so overlapping
                // rectangles don't flip back and forth. Otherwise the first defined rectangle that
                // overlaps wins, or Empty if none does.
                if ( !hero.collisionRect.Intersects ( InsideRect ) ) {
                    InsideRect = Rectangle.Empty;

                    foreach ( Rectangle definedRect in self.definedRectangles ) {
                        if ( definedRect.Intersects ( hero.collisionRect ) ) {
                            InsideRect = definedRect;
                            break;
                        }
                    }
                }

                if ( InsideRect != Rectangle.Empty) {

                    // The cooldown is frozen during cutscenes, but a ramp that has already started
                    // keeps running.
                    if ( !level.CutsceneIsPlaying ) {
                        rumbleCooldown--;
                        if ( rumbleCooldown <= 0 ) {
                            // The next rumble is (20 + Randomize(10)) * 60 ticks away. Example: a
                            // roll of 3 gives 1380 ticks.
                            rumbleCooldown = ( 20 + Utility.Randomize ( 10 ) ) * 60;
                            fadeIn = true;
                            PlayRumbleSound ();
                        }
                    }

                    // The ramp adds 0.01 per tick until the intensity passes 0.5, about 51 ticks.
                    // It then subtracts 0.01 per tick back to 0, clamped so it never goes
                    // negative.
                    if ( fadeIn ) {
                        currentRumble += 0.01f;
                        if ( currentRumble > 0.5f ) {
                            fadeIn = false;
                        }
                    }
                    else if ( currentRumble > 0 ) {
                        currentRumble -= 0.01f;
                        if ( currentRumble <= 0 ) {
                            currentRumble = 0;
                        }
                    }

                    if ( currentRumble > 0 ) {
                        // Every multiple of 8 is also a multiple of 4, so the later assignment
                        // wins there. Ticks 4, 12 and 20 set -rumble, and ticks 8, 16 and 24 set
                        // +rumble, so the camera bounces every 4 ticks.
                        if ( level.ticks % 4 == 0 ) {
                            level.cam.offsetY = -currentRumble;
                        }

                        if ( level.ticks % 8 == 0 ) {
                            level.cam.offsetY = currentRumble;
                        }

                        // Above 0.25, every other tick spawns one particle with no initial speed.
                        // It appears at a random point across the rectangle's width, within 8
                        // units of its top, then drops under light gravity while fading.
                        if ( currentRumble > 0.25f && level.ticks % 2 == 0 ) {

                            PixelParticleEffect effect = new PixelParticleEffect ( level,
                                                                                   InsideRect.Left + Utility.Randomize ( InsideRect.Width ), InsideRect.Top + Utility.Randomize ( 8 ),
                                                                                   Utility.ToRadians ( Utility.Randomize ( 360 ) ) )
                            {
                                Amount = 1,
                                Colors = ColorList,
                                GravityForce = 0.01f,
                                Friction = 0f,
                                MinSpeed = 0f,
                                MaxSpeed = 0f,
                                FadeOut = 0.01f,
                                Layer = level.spriteLayer
                            };

                            effect.Create ();
                        }
                    }
                }
            }

            base.Update ( parent );
        }

        /// <summary>
        /// The name is "rumble" followed by 1 + Randomize(4); the constructor preloads rumble1 to
        /// rumble4.
        /// </summary>
        protected virtual void PlayRumbleSound ()
        {
            int i = 1 + Utility.Randomize ( 4 );

            string rumbleSound = "rumble" + i;

            AudioManager.PlaySound ( "RumbleManagerRumbleSound", rumbleSound );
        }

        /// <summary>
        /// Sets the counted ticks left before the next rumble. A value of 1 or less fires on the
        /// next update where the hero is inside a rectangle and no cutscene plays.
        /// </summary>
        public void SetRumbleCooldown ( int cooldown )
        {
            rumbleCooldown = cooldown;
        }
    }
}
