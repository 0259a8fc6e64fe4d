/*
 * Shows a book page from script data. The constructor reads a texture name, then gathers the
 * following script lines until one starts with ">>" or "->". createEvent runs variable and
 * function processing over those lines and builds a transparent sprite with a private renderer.
 * update keeps the sprite at the camera center and fades it in; pressing X once it is fully
 * visible fades it out. At zero alpha the event fires onFinish and destroys itself.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Owlboy.GameMovements.Input;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
    public class BookEvent : GameEvent
    {
        private readonly List<string> lines;
        private readonly string textureName;
        private Sprite bookSprite;
        private bool fadingOut;
        public override event EventFinishedHandler onFinish;

        public BookEvent(EventQueue thisQueue, EventStringReader re) : base(thisQueue)
        {
            var lineWithTexture = re.ReadLine();
            // Takes the text after the last colon, so "book:pages/intro" gives "pages/intro"; a
            // line with no colon is used whole.
            var textureName = lineWithTexture.Split(':').Last();
            this.textureName = textureName;

            lines = new List<string>();
            // Peeking before reading leaves the terminating ">>" or "->" line in the reader for
            // whatever parses next.
            for (var s = re.PeekLine(); !s.StartsWith(">>") && !s.StartsWith("->"); s = re.PeekLine())
            {
                lines.Add(s);
                re.ReadLine();
            }
        }

        public override void createEvent()
        {
            base.createEvent();
            // The renderer receives this same list object, so it draws the processed lines.
            GameEventCreator.ProcessVariablesAndFunctions(lines);


            bookSprite = new Sprite();
            bookSprite.SpriteRenderer = new BookRenderer(thisQueue.GetSpriteHandler(), bookSprite, textureName, lines);
            // Starting at zero makes update fade the page in.
            bookSprite.Alpha = 0f;
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            var viewRect = level.cam.ViewRect;
            var center = viewRect.Center;
            bookSprite.X = center.X;
            bookSprite.Y = center.Y;
            // The layer is set on the first update rather than in createEvent.
            if (bookSprite.Layer == null) bookSprite.Layer = level.guiLayer;

            var d = fadingOut ? 0 : 1;
            bookSprite.Alpha = Utility.StepTowards(bookSprite.Alpha, 0.05f, d);
            // X counts only once alpha is exactly 1, so presses during the fade-in are ignored.
            if (State.XPressed && bookSprite.Alpha == 1f) fadingOut = true;
            if (fadingOut && bookSprite.Alpha == 0f)
            {
                // Listeners are notified before the sprite and renderer content are released.
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }

        public override void destroy()
        {
            base.destroy();
            bookSprite.destroy();
            bookSprite.SpriteRenderer.unloadContent();
            // Resetting the flag and alpha means a later run fades in again instead of starting a
            // fade-out.
            fadingOut = false;
            bookSprite.Alpha = 0f;
        }

        private class BookRenderer : SpriteRenderer
        {
            private readonly SpriteHandler spriteHandler;
            private List<string> lines;
            private Font font;
            private Texture2D background;

            public BookRenderer(SpriteHandler spriteHandler, Sprite parent, string textureName, List<string> lines)
            {
                this.spriteHandler = spriteHandler;
                this.lines = lines;


                background = TextureHandler.GetTexture(textureName, spriteHandler.GameScreen.LoadHandle);
                parent.SetDestinationRectBounds(background.Width, background.Height);
                // The origin is the texture's center, e.g. (100, 75) for a 200x150 image.
                parent.origin = new Vector2(background.Width / 2, background.Height / 2);
                font = TextureHandler.GetFont("SpriteFont1", spriteHandler.GameScreen.LoadHandle);
            }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                base.Draw(spriteBatch, parent);

                // Text starts 20 right and 40 down from the background corner, at (70, 140), and
                // each line moves down by font.Height.
                var position = new Point(50, 100);
                var destinationRectangle = new Rectangle(position.X, position.Y, background.Width, background.Height);
                var sourceRect = new Rectangle(0, 0, background.Width, background.Height);
                var color = Color.White * parent.Alpha;
                spriteBatch.Draw(background, destinationRectangle, sourceRect, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);

                var p = position.AsVector2();
                p += new Vector2(20, 40);
                var colorBlack = Color.Black * parent.Alpha;
                for (var i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    spriteBatch.DrawString(font, line, p, colorBlack);
                    p.Y += font.Height;
                }
            }

            public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
            {
                // The tint is not applied, so tinted draws look the same as plain ones.
                Draw(spriteBatch, parent);
            }
        }
    }
}
