/*
 * A text menu entry that localizes its text, fades with mouse hover and fires a click action. The
 * sprite's ID is the localization key, and every assignment to Text stores the translated string.
 * Update remeasures the hit rectangle only when Text changes, and under mouse control it rebuilds
 * the highlight from the pointer. It then steps alpha toward a target, and on a left press while
 * highlighted it runs the optional onclick call and then the OnClick hook. Rendering goes through
 * a GenericRenderer that calls the virtual Draw, so subclasses can add to it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Localization;

namespace Owlboy.GameMovements.MenuMovements
{
    public class Link : MenuSpriteAnimator, ISelectable
    {
        /// <summary>
        /// Holds a ControllerMethodCall only when the arguments contained "onclick"; otherwise
        /// clicks run just OnClick.
        /// </summary>
        readonly Option<ControllerMethodCall> methodCall;
        public bool hide;
        /// <summary>
        /// Alpha change per update: at 0.015, going from 0.5 to 1 takes 34 updates.
        /// </summary>
        public float fadeSpeed = 0.015f;
        public bool highlighted { get; set; }
        public List<string> group { get; private set; }
        public int selectIndex { get; private set; }
        /// <summary>
        /// Only blocks mouse hover; highlighted can still be set through its public setter.
        /// </summary>
        public bool notSelectable { get; set; }
        /// <summary>
        /// Empty until the first Update measures the text.
        /// </summary>
        public Option<Rectangle> SelectRectangle { get; protected set; }
        public bool forceSpriteFont;

        private string m_text;
        public string Text
        {
            get { return m_text; }
            // Stores the translated string, so the getter returns localized text rather than the
            // key.
            set { m_text = Localizer.Lang.GetString(value); }
        }

        public Link(MenuScreen screen, TextureSprite self, Arguments args) :
            base(screen, self)
        {
            Option<string> gotOnClick = args.GetMaybe<string>("onclick");
            // Index and group are read with Get, unlike onclick, which is optional.
            selectIndex = args.Get<int>("index");
            group = args.Get<List<string>>("group");

            if (gotOnClick.HasValue)
            {
                methodCall = new ControllerMethodCall(screen, gotOnClick.Value, this);
            }

            // Replaces the sprite's renderer so this class's Draw renders it.
            self.SpriteRenderer = new GenericRenderer(self, Draw);
            self.Visible = true;
            self.Alpha = 1f;

            Text = self.spriteID;
        }

        /// <summary>
        /// Starts null so the first Update measures the rectangle.
        /// </summary>
        string lastText = null;
        public virtual void OnClick() { }
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (Text != lastText)
            {
                IFont font = BitmapFonts.PaddedFloatFont;
                Font sp = TextureHandler.GetFont("SpriteFont1", CurrentLoadHandle);
                Vector2 textSize = forceSpriteFont ? sp.MeasureString(Text) : font.MeasureString(Text);
                // The rectangle's bottom-centre sits at Pos, matching Draw's origin: 80x16 text at
                // (200,100) gives a top-left of (160,84).
                SelectRectangle = PositionStructExtensions.WithBounds(self.Pos - new Vector2(textSize.X / 2f, textSize.Y), (int)textSize.X, (int)textSize.Y);
                lastText = Text;
            }

            if (Input.mouseControl)
            {
                // Under mouse control the highlight is rebuilt from the pointer every frame;
                // otherwise it keeps whatever value was set elsewhere.
                highlighted = false;
                Point mouse = Input.GetAdjustedMousePos(screen.Camera, self.Layer).AsPoint();
                if (!notSelectable)
                {
                    if (SelectRectangle.HasValue && SelectRectangle.Value.Contains(mouse))
                    {
                        highlighted = true;
                    }
                }
            }

            // Targets are 1 when highlighted and 0.5 otherwise. Hiding overrides both with 0.
            float destination = highlighted ? 1f : 0.5f;
            if (hide) { destination = 0f; }

            self.Alpha = Utility.StepTowards(self.Alpha, fadeSpeed, destination);

            if (highlighted && Input.State.LeftMousePressed)
            {
                // The configured onclick call runs before the virtual OnClick hook.
                if (methodCall.HasValue) { methodCall.Value.Call(); }

                OnClick();
            }
        }

        protected virtual void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
        {
            IFont font = BitmapFonts.PaddedFloatFont;

            Vector2 textSize = font.MeasureString(Text);
            Vector2 textOrigin = new Vector2(textSize.X/2f, textSize.Y);

            // The text's bottom-centre is placed at the parent's position, in the sprite's drawing
            // colour.
            font.DrawOnMap(sb, Text, parent.Pos - textOrigin, self.DrawingColor);
        }
    }
}
