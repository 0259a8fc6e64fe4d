/*
 * Darkens the screen as the hero falls into a pit region set in map data, then reloads the last
 * checkpoint save once the screen is fully black. The constructor stretches a transparent-to-black
 * gradient over the first defined rectangle. If a second rectangle exists, it also adds a plain
 * black sprite that fills the space below the gradient. Each Update turns the hero's depth inside
 * the region into a 0..1 fraction and uses it to set the screen fade. When the fraction reaches
 * about 1, Update starts a loading screen that moves to the checkpoint, and the loadedMap flag
 * keeps this to a single request.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Fades the screen to black as the hero falls into it, then respawns the hero at the last checkpoint.
    /// </summary>
    public class Abyss : SpriteAnimator
    {

        /// <summary>
        /// Black sprite that fills from the bottom of the gradient down to the bottom of the second
        /// defined rectangle; it stays null when the map gives only one rectangle.
        /// </summary>
        private readonly TextureSprite bottomPadding;
        private readonly Rectangle insideRect;
        private readonly bool doRespawn;
        /// <summary>
        /// Set after the first reload request, so later frames that still measure a fraction near 1
        /// do not start more loading screens.
        /// </summary>
        private bool loadedMap = false;

        public Abyss(Level level, TextureSprite self, Arguments args) : base(level, self)
        {

            var sDoRespawn = args.GetMaybe<bool>("doRespawn");
            // Defaults to true when the argument is absent; when false, Update never fades the
            // screen or reloads.
            doRespawn = sDoRespawn.OrElse(true);

            var sGradient = TextureHandler.GetMaybeTexture("abyssGradient", CurrentLoadHandle);
            // CreateGradient runs only when no "abyssGradient" texture is found under the current
            // load handle.
            Texture2D gradient = sGradient.OrCreate(CreateGradient);

            self.SetNewTexture(gradient);

            //setup the inner rect for the "abyssGradient" animator from tiled map data
            insideRect = self.definedRectangles[0];
            self.DestinationRect = insideRect;
            self.Visible = true;
            self.origin = Vector2.Zero;

            var sBottomPaddingArea = self.definedRectangles.GetMaybe(1);
            if (sBottomPaddingArea.HasValue)
            {
                Rectangle pad = sBottomPaddingArea.Value;
                Rectangle anim = this.self.DestinationRect;

                int animBottom = anim.Y + anim.Height;
                // Example: anim.Y 100 and Height 200 give animBottom 300; with pad.Bottom 400 the
                // black sprite is 100 high and starts at y 300.
                int padHeight = pad.Bottom - animBottom;
                bottomPadding = TextureSprite.CreateSprite(level, "black", anim.Width, padHeight, anim.X, animBottom, this.self.Layer);
                // Copies the zero origin so both sprites are positioned from their top-left
                // corners and line up.
                bottomPadding.origin = this.self.origin;
            }

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            Room room = level.cam.currentRoom;

            int top = insideRect.Top;
            // Takes the larger Y of the rectangle bottom and the room's maxY, so the fade runs
            // down to whichever lies lower.
            int bottom = Utility.Max(insideRect.Bottom, room.maxY);

            bool heroInside = level.cam.IsInCurrentView(insideRect);
            bool inRange = level.hero.X.IsWithinRange(insideRect.Left, insideRect.Right);

            if ((heroInside && inRange) && doRespawn)
            {
                // Example: top 100, bottom 500 and hero Y 300 give 0.5, so ScreenFade is 127; a
                // hero above the top gives a negative value and the fade is skipped.
                float percent = (float)(level.hero.Y - top) / (bottom - top);

                
                if (percent > 0)
                {
                    percent = Utility.Clamp(percent, 0, 1f);
                    level.MainGameFrame.BackBufferColor = Color.Black;
                    level.MainGameFrame.ScreenFade = (int)Utility.Clamp(255f * percent, 0, 255f);

                    // A hero at or below the bottom is clamped to 1 above, so falling past the
                    // region still triggers the reload.
                    if(percent.IsCloseTo(1) && !loadedMap)
                    {
                        level.MainGameFrame.TransitionOffTime = new System.TimeSpan(0);
                        LoadingScreen.Load(GameInfo.ScreenManager, ReloadFromLastCheckpoint, true, false, false);
                        loadedMap = true;
                    }
                    
                }
            }
        }

        private void ReloadFromLastCheckpoint(object o, EventArgs e)
        {
            LevelCreator.MoveToMap(GameInfo.LastCheckPointSave, null, null, false, null, null, false, null, Transitions.CircleFade);
        }

        private Texture2D CreateGradient()
        {
            Texture2D gradient = TextureHandler.GenerateTexture(1, 30, CurrentLoadHandle);
            Color[] colors = new Color[30];
            for (int i = 0; i < 30; i++)
            {
                // i runs 0..29, so alpha goes from 0 in the top pixel row to 246 in the bottom
                // one; the 1x30 texture is stretched over DestinationRect.
                float percent = i / 30f; //from 0 to 1
                int alpha = (int)(255 * percent);
                Color col = Color.FromNonPremultiplied(0, 0, 0, alpha);
                colors[i] = col;
            }
            gradient.SetData<Color>(colors);
            return gradient;
        }

    }
}
