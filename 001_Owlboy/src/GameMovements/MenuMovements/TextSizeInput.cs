/*
 * Turns left and right presses into a 0 to 1 text-size slider, snaps the value passed on to
 * quarters, and labels it as a multiplier.
 */
using Owlboy;

namespace Owlboy.GameMovements.MenuMovements
{
    public class TextSizeInput : SliderInput
    {
        public TextSizeInput(Screens.MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args) { }
        protected override bool CheckSliderValueChanged()
        {
            var input = Input.State;
            var increment = 0.2f;
            
            if (input.RightPressed || input.DPadRightPressed) sliderValue += increment;
            if (input.LeftPressed || input.DPadLeftPressed) sliderValue -= increment;
            // Keeps repeated presses within 0 to 1.
            sliderValue = GamedevUtility.Utility.Clamp(sliderValue, 0f, 1f);

            // Any left or right press counts as a change, even when clamping kept the value.
            return input.RightPressed || input.DPadRightPressed || input.LeftPressed || input.DPadLeftPressed;
        }

        protected override void OnParameterChange(float ratio)
        {
            // Snap the ratio to quarter steps
            var roundedRatio = GamedevUtility.Utility.Round(ratio * 4);
            var value = roundedRatio / 4f;

            base.OnParameterChange(value);
        }

        protected override string GetString()
        {
            var roundedRatio = GamedevUtility.Utility.Round(sliderValue * 4);
            
            // Quarter steps 0 to 4 halve to 0 to 2, so the label runs from x1 to x3.
            var value = roundedRatio / 2f;
            value += 1f;
            return "x" + value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
