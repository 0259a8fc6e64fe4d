/*
 * Shows a localized map name: it waits, slides up while fading in, holds, then slides back while
 * fading out. SetText starts the sequence only for a name different from the one last shown,
 * storing the localized text and reloading the renderer. Update steps a three-state machine that
 * moves offset between 0 and -30. Generate renders the text into the render target, and Draw
 * places it with an alpha taken from offset, re-localizing first if the language changed.
 */
using System;
using System.Text;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static Owlboy.ScreenManagement.BitmapFonts;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements {
    /// <summary>
    /// Visualization of a map's name being transitioned on
    /// </summary>
    public class MapNameText : SpriteAnimator {
        /// <summary>
        /// Its length, 39 characters, is the limit SetText enforces on the unlocalized name.
        /// </summary>
        const string ALongString = "No map names should be longer than this";
        readonly Font font;
        enum State { WaitToTransitionOn, MoveOn, MoveOff }
        Option<string> displayText;
        bool invalidated;
        int moveDelay;
        /// <summary>
        /// 0 when hidden and -30 when fully shown. Draw turns it into both alpha and a vertical
        /// shift.
        /// </summary>
        float offset;
        string locale;

        State state;

        public MapNameText(Level level, TextureSprite self) : base(level, self) {
            font = TextureHandler.GetFont("SpriteFont1", CurrentLoadHandle);
            Vector2 size = font.MeasureString(ALongString);
            Point rendertargetSize = size.WithOffset(2, 2).AsPoint();
            rendertargetSize = new Point(200, 60);
            GeneratedSpriteRenderer spriteRenderer = new GeneratedSpriteRenderer(_spriteHandler, self, rendertargetSize.X, rendertargetSize.Y);
            spriteRenderer.GenerateFunction = Generate;
            spriteRenderer.DrawFunction = Draw;

            self.SpriteRenderer = spriteRenderer;
            self.SetDestinationRectBounds(rendertargetSize.X, rendertargetSize.Y);
            self.UpdateOffscreen = true;
            self.Layer.RendertargetModifiedSprites.Add(self);
            self.Width = rendertargetSize.X;
            self.Height = rendertargetSize.Y;
            active = false;
            locale = Localizer.Lang.Language;
        }

        public void SetText(string text) {
            if(text.Length > ALongString.Length) {
                throw new Exception("Map names shouldn't be so long!");
            }
            // A name equal to GameInfo.ShownLevelName is ignored, so re-entering the same map
            // doesn't replay the banner.
            if(GameInfo.ShownLevelName.HasValue == false || GameInfo.ShownLevelName.Value != text) {
                GameInfo.ShownLevelName = text;

                string loc = Localizer.Lang.GetString(text);
                this.displayText = loc; //Always asume each map name is unique for now
                invalidated = true;
                moveDelay = 60;
                self.SpriteRenderer.resizeAndReload();
                state = State.WaitToTransitionOn;

                var smallFont = PaddedFloatFont.IsHighRes(loc);
                // Text that PaddedFloatFont reports as high resolution is drawn at half scale.
                self.SetScale((smallFont) ? 0.5f : 1f);
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            switch (state) {
                case State.WaitToTransitionOn:
                    // Timeline: 60 updates of waiting, then 240 updates easing toward -30, then
                    // easing back to 0. Once it is close enough, the text is cleared and Draw
                    // stops showing it. The state stays MoveOff until SetText restarts it.
                    moveDelay--;
                    if(moveDelay <= 0) {
                        moveDelay = 240;
                        state = State.MoveOn;
                    }
                    break;
                case State.MoveOn:
                    offset = offset.EaseTowards(0.1f, -30);
                    moveDelay--;
                    if(moveDelay <= 0) {
                        state = State.MoveOff;
                    }
                    break;
                case State.MoveOff:
                    offset = offset.EaseTowards(0.1f, 0);
                    moveDelay--;
                    if (offset.IsCloseTo(0f)) {
                        offset = 0;
                        displayText = (string)null;
                    }
                    break;
            }
        }

        void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render) {
            if (displayText.HasValue) {
                string text = displayText.Value;

                Vector2 topLeft = Vector2.One;
                Color shadowColor = Color.Black, textColor = Color.White;

                spriteBatch.GraphicsDevice.Clear(Color.Transparent);

                // Restarts the batch with non-premultiplied blending and point sampling so the
                // font draws crisply into the cleared transparent target.
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                PaddedFloatFont.DrawOnScreen(spriteBatch, text, topLeft, textColor, 1f, -1);
            }
        }
        void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render) {
            // Nothing is drawn while the animator is inactive, cutscene bars are showing, or no
            // text is set.
            if (active == false || level.CutsceneManager.AreBarsActive || !displayText.HasValue) return;
            if (invalidated) render.CreateRenderTargets(spriteBatch, parent);
            if (locale != Localizer.Lang.Language) {
                // On a language change, the displayed string is mapped back to its original key
                // and localized again.
                string original = Localizer.Lang.GetOriginal(displayText.Value);
                displayText = Localizer.Lang.GetString(original);
            }

            string text = displayText.Value;
            Vector2 size = PaddedFloatFont.MeasureString(text);
            
            // An offset of -30 gives alpha 1 and an offset of 0 gives 0, so the fade tracks the
            // slide.
            float fade = -offset / 30f;
            Vector2 res = GameInfo.GameResolution;
            // This equals res.X * 0.25 - size.X / 2, which centres the text on a quarter of the
            // game width; a 100-pixel string starts 50 pixels left of that point. The y position
            // rises with offset, up to 30 pixels above mid-height.
            int x = (int)(res.X * 0.25f - size.X + size.X * 0.5f);
            int y = (int)(res.Y * 0.5f + offset - 2);

            parent.Alpha = fade;

            render.DrawSpriteAtPosition(spriteBatch, parent, x, y);
        }
    }
}
