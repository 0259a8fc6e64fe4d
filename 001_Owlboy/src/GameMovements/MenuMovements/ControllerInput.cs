/*
 * Shows one controller button binding as a menu row that cannot be rebound: clicking it only posts
 * a message through the grid that owns it. The row's own sprite is made invisible and given a
 * renderer whose Draw does nothing, so what the player sees is a separate right-aligned shadow
 * label that the Text property keeps in step. Each Update recomputes whether the row can be
 * selected and its select and collision area, and while highlighted it shows the ControllerButton
 * animator of the sprite named by the mapping.
 */
using GamedevUtility;

using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using System;
using System.Linq;

using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.MenuMovements
{
    public class ControllerInput : MenuInput
    {
        public ControlMapping mapping { get; set; }

        private readonly Label label;
        private readonly InputGrid<ControllerInput> manager;

        public override Option<Rectangle> SelectRectangle => selectRect;

        private Rectangle selectRect;

        private string m_text;

        public ControllerInput(MenuScreen screen, TextureSprite self, Arguments args, InputGrid<ControllerInput> manager, ControlMapping mapping) : 
            base(screen, self, args, self.DestinationRect.Width, 0)
        {
            this.manager = manager;
            this.mapping = mapping;

            // The label does not exist yet at this point, so the setter only stores the text; it
            // is copied to the label once the label is built below.
            this.Text = mapping.button;

            var labelSprite = new TextureSprite(_spriteHandler);
            labelSprite.SetPosition(self.X, self.Y);
            labelSprite.Layer = self.Layer;
            labelSprite.spriteID = self.spriteID + "Label";

            label = new ShadowLabel(screen, labelSprite);
            label.TextAlign = Align.Right;
            label.Text = Text;
            label.Tint = new Color(255, 255, 255);
            labelSprite.AddAnimator(label);

            // X is moved after the animator is attached, so the label ends up 100 pixels right of
            // the row while keeping the row's Y.
            labelSprite.X = self.X + 100;

            self.Alpha = 0.0f;
            self.SpriteRenderer = new GenericRenderer(self, Draw);
        }

        public string Text
        {
            get
            {
                return m_text;
            }

            set
            {
                m_text = value;

                if (label != null)
                {
                    label.Text = Text;
                }
            }
        }

        protected override string GetString()
        {
            return Text;
        }

        protected override void OnClick()
        {
            base.OnClick();
            manager.SendInstantMessage("Button layout cannot be altered.");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (Input.mouseControl)
            {
                // With the mouse, the row is selectable only while its rect lies wholly inside the
                // grid's rect; otherwise only after the grid has been entered.
                notSelectable = !manager.self.RealDestRect.Contains(self.RealDestRect);
            }
            else
            {
                notSelectable = !manager.enteredMenu;
            }
            // The select area is the sprite rect shifted 65 pixels left and widened by
            // WithInflate(75, 0); subtracting Pos makes it relative to the sprite before it is set
            // as the collision definition.
            selectRect = self.RealDestRect.WithOffset(-65, 0).WithInflate(75, 0);
            self.SetCollisionDefinition(selectRect.WithOffset(-self.Pos));

            if (highlighted)
            {
                // Show is called again on every Update for as long as the row stays highlighted.
                var sprite = screen.MenuSprites[mapping.spriteName];
                var btn = sprite.MustGetAnimator<ControllerButton>();
                btn.Show();
            }
        }

        protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
        }
    }
}
