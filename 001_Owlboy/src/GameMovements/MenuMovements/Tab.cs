/*
 * Draws one tab header on an options screen and switches that screen's menu group and pane when
 * the tab is selected. The tab registers itself with the screen's OptionScreenController in
 * LoadAdditionalContent, which must run before Select, since Select calls the controller. Select
 * does its work only when the tab is not already selected, and Unselect only clears the flag.
 * Generate paints a three-piece tab background, Draw tints it and centres the translated label,
 * and Update sets highlighting from the mouse and re-translates the label when the language
 * changes.
 */
using System;
using System.Linq;
using System.Text;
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
    public class Tab : UIElement
    {
        /// <summary>
        /// Public so other code can set it; Update overwrites it from the mouse only while mouse
        /// control is on.
        /// </summary>
        public bool highlighted;
        private readonly Texture2D tabTexture;
        private readonly Font font;
        private Point size;
        private string text;
        private string group;
        private string untranslated;
        private string currentLocale;

        /// <summary>
        /// Optional pane name; Select reads it through Value.
        /// </summary>
        private readonly Option<string> mPaneName;
        OptionScreenController controller;
        /// <summary>
        /// Highlight blend from 0 to 1, stepped by 0.15 on each Draw.
        /// </summary>
        float ratio;

        /// <summary>
        /// Blocks a repeat Select from replaying the switch and the sound until Unselect clears it.
        /// </summary>
        bool selected;
        public Tab(MenuScreen screen, TextureSprite self, Arguments args) : base (screen, self, 100, 26)
		{
            group = args.Get<string>("group");
            tabTexture = TextureHandler.GetTexture("Menus\\_Start\\rightBorder_20x65", CurrentLoadHandle);
            mPaneName = args.GetMaybe<string>("paneName");
            font = Font.GetFont("SpriteFont1");
            // The sprite ID is used both as the first label text and as the key for later
            // translation.
            text = self.spriteID;
            untranslated = self.spriteID;
            size = font.Measure(text).AsPoint();
            int width = 100;
            // The collision box is 100 wide and the label height plus 26 tall.
            int height = size.Y + 26;
            // The renderer comes from the UIElement base, built at 100x26.
            renderer.GenerateFunction = Generate;
            renderer.DrawFunction = Draw;
            self.SpriteRenderer = renderer;
            self.SetCollisionDefinition(0, 0, width, height);
		}

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // A direct cast, so a screen whose controller is not an OptionScreenController throws
            // an InvalidCastException here.
            controller = (OptionScreenController)screen.Controller;
            controller.RegisterTab(this);
        }

        public void Select ()
        {
            if(!selected)
            {
                selected = true;
                controller.SetMenuGroup(group);
                controller.SetActiveContainer(mPaneName.Value);
                AudioManager.PlaySound("TabFlick", "tabFlick");
            }
        }

        public void Unselect ()
        {
            selected = false;
        }

        private void Generate (ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
            spriteBatch.GraphicsDevice.Clear(Color.Transparent);
            // Re-translated and re-measured here so a regenerated background is paired with a
            // current label size.
            text = Localizer.Lang.GetString(untranslated);
            size = font.Measure(text).AsPoint();
            var length = font.Measure(text).X;
            // The left cap is 20 px, the middle copies a 20 px slice starting at x 5 and stretches
            // it over 60 px, and the right cap mirrors the left, giving 100 px in all.
            DrawTabPart(spriteBatch, new Rectangle(0, 0, 20, 20), new Rectangle(0, 0, 20, 20));
            DrawTabPart(spriteBatch, new Rectangle(20, 0, 60, 20), new Rectangle(5, 0, 20, 20));
            DrawTabPart(spriteBatch, new Rectangle(80, 0, 20, 20), new Rectangle(0, 0, 20, 20), true);

        }

        private void DrawTabPart(ScaledSpriteBatch spriteBatch, Rectangle dest, Rectangle src, bool flip = false)
        {
            spriteBatch.DrawIgnoreScaleAndCamera(tabTexture, dest,
                        src, Color.White, 0f, Vector2.Zero, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
        }

        private void Draw (ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
            var verticalOffset = 0;
            var color = Color.White;
            int target = 0;
            if(highlighted)
                target = 1;
            // Moves 0.15 toward the target on each draw, so a full fade takes about seven draws.
            ratio = Utility.StepTowards(ratio, 0.15f, target);
            if(!selected) color = Color.Gray;
            // The tint blends from gray (unselected) or white toward white by ratio, so an
            // unselected tab brightens as it is highlighted and a selected tab stays white.
            self.Tint = Tween.ByFunction(color, Color.White, ratio, Tween.LinearTween);
            renderer.DrawSprite(spriteBatch, parent, 0, 0);

            // Centres the label in the 100 px tab; a 40 px label starts at x 30. The sprite
            // offsets are included so the label moves with the lowered selected tab.
            var pos = new Vector2(50 - size.X / 2 + self.offsetX, 6 + verticalOffset + self.offsetY);
            font.DrawOnMap(spriteBatch, text, self.Pos + pos,
                    Color.Black, 1, int.MaxValue, -1, false, false);
            
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(Input.mouseControl)
            {
                var point = Input.adjustedMousePos.AsPoint();
                highlighted = self.collisionRect.Contains(point);
            }
            // A selected tab is drawn 3 px lower than the others.
            self.offsetY = selected ? 3 : 0;
            // Re-translates and re-measures whenever the language differs from currentLocale.
            if(currentLocale != Localizer.Lang.Language)
            {
                text = Localizer.Lang.GetString(untranslated);
                size = font.Measure(text).AsPoint();
            }
        }
    }
}
