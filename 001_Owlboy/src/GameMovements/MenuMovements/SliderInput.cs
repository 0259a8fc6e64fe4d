/*
 * A menu slider holding a value from 0 to 1, optionally bound by name to a controller variable and
 * to a list of preview sounds. It can change through a mouse drag, the mouse wheel, or held left
 * and right while highlighted. Every change goes through OnParameterChange, which refreshes the
 * percentage label, writes the variable and may play a sound. When the sprite uses the slider
 * texture, it draws a cropped fill, a nub and a label in a linked font sprite; otherwise it draws
 * a plain coloured bar with text. Sliders on one screen check each other so only one drags at a
 * time.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class SliderInput : MenuInput
    {
        private readonly Option<string[]> soundOnChange;
        private readonly Option<string> variable;
        /// <summary>
        /// Null when no variable argument was given; every write checks for that.
        /// </summary>
        protected ControllerVariable<float> parameter;
        protected readonly Texture2D white;
        protected readonly Texture2D nubTexture;
        protected bool dragging;
        protected float sliderValue;
        /// <summary>
        /// The value at the end of the previous update, compared against to detect jumps and to
        /// decide on sounds.
        /// </summary>
        protected float lastSliderValue;
        private string locale;
        protected Color foregroundColor;
        protected Color backgroundColor;
        private Rectangle origBounds;
        private Option<BitmapFontSprite> fontSprite;
        private List<SliderInput> otherSliders;
        /// <summary>
        /// Left mouse state at the end of the previous update; OnParameterChange reads it for its
        /// sound rule.
        /// </summary>
        private bool heldLMBLast;
        private bool hasTexture;

        public SliderInput(MenuScreen screen, TextureSprite self, int width, int selectIndex, List<string> group,
            Option<string> variable, int offsetX = 0) : base(screen, self, width, selectIndex, group, offsetX)
        {
            this.variable = variable;
            white = TextureHandler.GetTexture("white", CurrentLoadHandle);
            nubTexture = TextureHandler.GetTexture("Menus\\_Options\\sliderOverlay_5x22", CurrentLoadHandle);
            self.SetDestinationRectHeight(20);
            TryInitPrettyGraphics();
        }

        public SliderInput(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, 200, 0)
        {
            variable = args.GetMaybe<string>("variable");
            var sounds = args.GetMaybe<List<string>>("soundOnChange");
            // The optional list of sound names becomes an array when present and stays empty
            // otherwise.
            soundOnChange = sounds.Map(list => list.ToArray());
            nubTexture = TextureHandler.GetTexture("Menus\\_Options\\sliderOverlay_5x22", CurrentLoadHandle);
            white = TextureHandler.GetTexture("white", CurrentLoadHandle);
            self.SetDestinationRectHeight(20);
            BackgroundColor = Color.FromNonPremultiplied(100, 90, 70, 255);
            HighlightedColor = Color.FromNonPremultiplied(140, 130, 110, 255);
            ActivatedColor = Color.FromNonPremultiplied(180, 170, 150, 255);
            TryInitPrettyGraphics();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            variable.Try(s =>
            {
                parameter = new ControllerVariable<float>(screen, s);
                // The start value is read from the variable and pushed through OnParameterChange
                // so the label matches.
                sliderValue = parameter.Value;
                OnParameterChange(sliderValue);
            });
            // Collects every SliderInput on the screen, including this one; when this slider is
            // the one already dragging, dragging simply stays true.
            otherSliders = new List<SliderInput>();
            foreach (var sprite in screen.MenuSprites.Values)
            {
                var animator = sprite.TryGetAnimator<SliderInput>();
                if (animator.HasValue)
                    otherSliders.Add(animator.Value);
            }
        }

        private void TryInitPrettyGraphics()
        {
            // Textured mode applies only when the sprite's texture name matches this exact string.
            hasTexture = self.Texture == "menus\\_options\\slider_222x24";
            if (hasTexture)
            {
                self.SetDestinationRectBounds(222, 24);
                self.SetSourceRectBounds(222, 24);
                self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
                // Stores the textured size at the origin so Update can centre the label at half
                // its width and height.
                origBounds = Vector2.Zero.WithBounds(self.DestinationRect.Width, self.DestinationRect.Height);
                var font = BitmapFonts.PaddedFloatFont;
                var fontSprite = new BitmapFontSprite(screen.Sprites, font);
                fontSprite.spriteID = self.spriteID + "PercentageCounter";
                fontSprite.displayText = GetString();
                fontSprite.Layer = self.Layer;
                fontSprite.SetPosition(self.DestinationRect.Center);
                screen.MenuSprites[fontSprite.spriteID] = fontSprite;
                this.fontSprite = fontSprite;
                self.addLinkedSprite(fontSprite);
                UpdateFontOrigin();
            }
            else
            {
                self.SetDestinationRectBounds(width, 20);
            }
        }

        private void UpdateFontOrigin()
        {
            // Sets the label's origin to half its measured size, so placing it at the slider
            // centre centres the text; for example, a 30x10 text gets origin (15, 5).
            fontSprite.Try(uiFontSprite =>
            {
                var text = GetString();
                var textSize = uiFontSprite.MeasureString(text);
                var origin = new Vector2(textSize.X / 2, textSize.Y / 2);
                uiFontSprite.origin = origin;
                uiFontSprite.displayText = text;
            });
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var input = Input.State;
            // Re-measures on a language change, because GetString may add a space before the
            // percent sign.
            if (locale != Localizer.Lang.Language)
            {
                UpdateFontOrigin();
                locale = Localizer.Lang.Language;
            }
            if (Input.mouseControl || forceMouse)
            {
                var heldLMB = input.LeftMouse;
                // Pressing while highlighted starts a drag unless another slider is already
                // dragging, and releasing the button ends it.
                if (highlighted && heldLMB)
                {
                    var otherDragging = false;
                    foreach (var slider in otherSliders)
                    {
                        if (slider.dragging)
                            otherDragging = true;
                    }
                    if (!otherDragging)
                        dragging = true;
                }
                if (!heldLMB)
                    dragging = false;
                if (dragging)
                {
                    // The mouse X relative to the slider, clamped to the width, becomes the value;
                    // for example, X 100, width 222 and mouse 211 give 111 / 222 = 0.5.
                    var mouseX = Input.adjustedMousePos.X;
                    var relMouseX = mouseX - self.X;
                    var clampedMouseX = Utility.Clamp(relMouseX, 0, self.DestinationRect.Width);
                    sliderValue = Utility.Clamp(clampedMouseX /  self.DestinationRect.Width, 0, 1);
                    OnParameterChange(sliderValue);
                }
                else if (highlighted)
                {
                    // Scrolling steps by 1% and is clamped to 0..1.
                    if (input.MouseScrolledDown)
                        sliderValue += 0.01f;
                    if (input.MouseScrolledUp)
                        sliderValue -= 0.01f;
                    sliderValue = Utility.Clamp(sliderValue, 0, 1);
                    var scrolled = input.MouseScrolledDown || input.MouseScrolledUp;
                    if (scrolled)
                        OnParameterChange(sliderValue);
                }
                // Keeps the slider highlighted for the whole drag, even when the cursor leaves it.
                highlighted |= dragging;
            }
            else
            {
                if (highlighted)
                {
                    var shouldCheckAgain = CheckSliderValueChanged();
                    if (shouldCheckAgain)
                        OnParameterChange(sliderValue);
                }
            }
            // When the value has moved more than 0.01 since the last update and a variable is
            // bound, the value is taken back from the variable.
            var changedWithoutSlider = !Utility.IsCloseTo(sliderValue, lastSliderValue, 0.01f);
            if (changedWithoutSlider && parameter != null)
            {
                sliderValue = parameter.Value;
            }
            // Keeps the label centred over the slider as the sprite moves.
            fontSprite.Try(value =>
            {
                var offset = self.Pos.WithOffset(origBounds.Width / 2, origBounds.Height / 2);
                value.SetPosition(offset);
            });
            // Recorded after all of this update's changes, for comparison in the next update and
            // in the sound check.
            lastSliderValue = sliderValue;
            heldLMBLast = input.LeftMouse;
        }

        /// <summary>
        /// Reads held, not newly pressed, directions, so holding moves 0.01 per update. It returns
        /// true whenever a direction is held, even when the value is already clamped at an end.
        /// </summary>
        protected virtual bool CheckSliderValueChanged()
        {
            var input = Input.State;
            if (input.Right || input.DPadRight)
                sliderValue += 0.01f;
            if (input.Left || input.DPadLeft)
                sliderValue -= 0.01f;
            sliderValue = Utility.Clamp(sliderValue, 0, 1);
            if (input.Right || input.DPadRight || input.Left || input.DPadLeft)
                return true;
            return false;
        }

        protected virtual void OnParameterChange(float ratio)
        {
            UpdateFontOrigin();
            if (parameter != null)
                parameter.Value = ratio;
            soundOnChange.Try(arr =>
            {
                // Preview sounds play only while the slider is visible and inside the camera view.
                if (!self.Visible || !self.IsInsideView(screen.Camera))
                    return;

                var hasChanged = !Utility.IsCloseTo(sliderValue, lastSliderValue);
                var otherSoundPlaying = false;
                foreach (var sound in arr)
                {
                    if (AudioManager.isSoundPlaying(sound))
                    {
                        otherSoundPlaying = true;
                        break;
                    }
                }
                // Because && binds tighter than ||, a sound plays in two cases. One is when none
                // of the listed sounds is playing and the value changed. The other is regardless
                // of that: with the mouse, when the button was not held last update; otherwise,
                // when X or A was pressed.
                if (!otherSoundPlaying && hasChanged || (Input.mouseControl ? !heldLMBLast : Input.State.XPressed || Input.State.APressed))
                    AudioManager.PlayRandomSound(self.spriteID + "Preview", arr);
            });
        }

        protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
            if (!hasTexture)
            {
                DrawBackground(spriteBatch, parent);
                // The plain fill width is the configured width times the value; for example, 200 *
                // 0.25 gives 50.
                var drawWidth = (int) (width * sliderValue);
                var drawHeight = self.DestinationRect.Height;
                var destination = new Rectangle(self.X, self.Y, drawWidth, drawHeight);
                var source = new Rectangle(0, 0, 32, 32);
                var lightness = highlighted ? 20 : 0;
                var color = Color.FromNonPremultiplied(40 + lightness, 50 + lightness, 120 + lightness, 255);
                spriteBatch.Draw(white, destination, source, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                DrawText(spriteBatch);
            }
            else
            {
                // The source width equals the destination width, so the texture is cropped from
                // the left rather than stretched.
                var drawWidth = (int) (self.DestinationRect.Width * sliderValue);
                var dest = self.Pos.WithBounds(drawWidth, 24);
                var src = new Rectangle(0, 0, drawWidth, 24);
                spriteBatch.Draw(self.TexRenderer._texture[0], dest, src, Color.White, 0f, self.origin,
                    SpriteEffects.None, 0f);
                // The nub sits just inside the fill's right edge, clamped between the slider's
                // inner bounds. If the fill is so short that the nub would start left of
                // leftBound, the nub narrows by that gap, up to 5 pixels. For example, a 2-pixel
                // gap shrinks it by 2.
                var rightExtreme = dest.Right - nubTexture.Width - 1;
                var leftBound = self.X + 1;
                var rightBound = self.DestinationRect.Right - 3 - nubTexture.Width;
                var widthShrink = Utility.Clamp(leftBound - rightExtreme, 0, 5);
                rightExtreme = Utility.Clamp(rightExtreme, leftBound, rightBound);
                var nubDest = dest
                    .WithX(rightExtreme)
                    .WithWidth(nubTexture.Width - widthShrink)
                    .WithHeight(22)
                    .WithOffset(1, 1);
                // The narrowed nub is cut from the right side of the source, so a width of 3
                // starts the source at X 2.
                var nubSrc = new Rectangle(5 - nubDest.Width, 0, nubDest.Width, 22);
                spriteBatch.Draw(nubTexture, nubDest, nubSrc, Color.White, 0f, self.origin, SpriteEffects.None,
                    0f);
                // An overlay with alpha 0 when highlighted and 50 otherwise dims the slider when
                // it is not selected.
                var offColor = highlighted ? 0 : 50;
                var extra = Color.FromNonPremultiplied(255, 255, 255, offColor);
                spriteBatch.Draw(white, self.DestinationRect, new Rectangle(0, 0, 32, 32), extra, 0f, self.origin,
                    SpriteEffects.None, 0f);
            }
        }

        protected override string GetString()
        {
            // The percentage is truncated, so 0.999 shows 99. Some languages put a space before
            // the percent sign.
            if (Localizer.Lang.langConfig.SpaceBeforePercent)
                return ((int) (sliderValue * 100)) + " %";
            return ((int) (sliderValue * 100)) + "%";
        }
    }
}
