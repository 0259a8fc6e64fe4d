/*
 * Draws a menu button made of a left cap, a stretched middle strip and a right cap, with a text
 * label over it. The constructor loads the three textures, measures the label and installs a
 * generated renderer: Generate paints the background into a 200x21 surface and Draw blits that
 * surface and then the label. Update sets the alpha target from the highlight state and calls
 * UpdateLocale, which re-measures the text and rebuilds the renderer when the language or the
 * high-res font option differs from the stored values. A click runs the base behaviour and then
 * sets the screen controller active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Localization;
using GamedevUtility;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.MenuMovements
{
    public class BackButton : Button
    {   
        private readonly Texture2D left;
        private readonly Texture2D repeat;
        private readonly Texture2D right;
        private readonly Font font;
        private Vector2 textSize;
        /// <summary>
        /// The hit area follows the drawn strip, which is the text width plus 43 pixels wide (17 +
        /// text + 20 + 6), so a 40 px label gives an 84 x (height + 5) rectangle.
        /// </summary>
        public override Option<Rectangle> SelectRectangle { 
            get {
                return self.Pos.WithBounds((int)textSize.X + 44, (int)textSize.Y + 5);
            }
        }
        
        public BackButton(MenuScreen screen, TextureSprite self, Arguments args) : base (screen, self, args)
		{
            left = TextureHandler.GetTexture("Menus\\_Start\\backBtnLeft_17x21", CurrentLoadHandle);
            repeat = TextureHandler.GetTexture("Menus\\_Start\\backBtnRepeat_2x21", CurrentLoadHandle);
            right = TextureHandler.GetTexture("Menus\\_Start\\backBtnRight_6x21", CurrentLoadHandle);
            font = Font.GetFont("SpriteFont1");
            targetAlpha = 1f;
            // The generated surface is a fixed 200x21, so any background wider than that (a label
            // over 157 px) falls outside it.
            self.SpriteRenderer = new GeneratedSpriteRenderer(_spriteHandler, self, 200, 21) { GenerateFunction = Generate, DrawFunction = Draw };
            self.Visible = true;
            self.SetDestinationRectBounds(200, 21);
            // Measured after base construction so that Text is already set; SelectRectangle
            // depends on this size.
            textSize = font.Measure(Text);
		}

        protected override void Click()
        {
            base.Click();
            // Runs after base.Click so the controller is set active once the base click handling
            // is done.
            screen.Controller.active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Overrides the opaque start value from the constructor: highlighted buttons aim for
            // 0.8 alpha and all others for 0.4.
            targetAlpha = highlighted ? 0.8f : 0.4f;
            UpdateLocale();
        }

        private void UpdateLocale()
        {
            if(locale != Localizer.Lang.Language || isHighRes != GameInfo.Options.HighResFonts)
            {
                Text = untranslated;
                textSize = font.Measure(Text);
                // The renderer is only rebuilt while the sprite sits on a layer; the new renderer
                // regenerates the background at the new text width.
                if(self.Layer != null)
                    self.SpriteRenderer = new GeneratedSpriteRenderer(_spriteHandler, self, 200, 21) { GenerateFunction = Generate, DrawFunction = Draw };
            }
        }

        private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            // Checked here too, so a language change that happens before the first Update still
            // produces a background of the right width.
            UpdateLocale();
            spriteBatch.GraphicsDevice.Clear(Color.Transparent);
            var rightWidth = (font.Measure(Text).X);
            // The middle strip is 20 px wider than the text; for a 50 px label it spans x 17 to 87
            // and the right cap starts at x 87.
            var repeatWidth = (int)rightWidth + 20;
            spriteBatch.DrawIgnoreScaleAndCamera(left, new Rectangle(0, 0, 17, 21), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
            spriteBatch.DrawIgnoreScaleAndCamera(repeat, new Rectangle(17, 0, repeatWidth, 21), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
            spriteBatch.DrawIgnoreScaleAndCamera(right, new Rectangle(17 + repeatWidth, 0, 6, 21), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
            float textHeight = font.Measure(Text).Y;
        }

        private void Draw (ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            float textHeight = font.Measure(Text).Y;
            render.DrawSpriteAtPosition(spriteBatch, parent, self.X, self.Y);
            // The label starts 22 px in and is vertically centred on y + 10, roughly half the 21
            // px strip; black is multiplied by the sprite alpha so the text fades with the button.
            font.DrawOnMap(spriteBatch, Text, self.Pos.WithOffset(22, 10 - textHeight / 2), Color.Black * self.Alpha, 1, int.MaxValue);
        }

        
    }
}
