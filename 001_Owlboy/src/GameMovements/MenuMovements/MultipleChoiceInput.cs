/*
 * A menu input that steps through a list of text choices and shows the current one between a left
 * and a right arrow sprite. The constructor builds both arrows, stores them in the screen's sprite
 * table and gives each a nested clickable animator that calls back into this input. While the
 * input is highlighted and mouse control is off, keyboard or pad left and right do the same. Next
 * and Previous wrap the index at both ends, and the shown text is the choice at that index,
 * falling back to "N/A".
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class MultipleChoiceInput : MenuInput
    {
        private readonly List<string> choices;
        protected int current;

        public MultipleChoiceInput(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, 100, 50)
        {
            choices = new List<string>();
            self.SetDestinationRectBounds(200, 20);
            var leftArrow = new TextureSprite(_spriteHandler);
            leftArrow.X = self.X;
            leftArrow.Y = self.Y;
            leftArrow.SetDestinationRectBounds(30, 20);
            leftArrow.Layer = self.Layer;
            // Arrow sprites are keyed by this input's sprite ID plus a suffix, so each input gets
            // its own pair of entries.
            screen.MenuSprites[self.spriteID + "LeftArrow"] = leftArrow;
            var leftAnimator = new SideArrow(screen, leftArrow, this, false);
            leftArrow.AddAnimator(leftAnimator);

            var rightArrow = new TextureSprite(_spriteHandler);
            // The right arrow sits 170 pixels right of the input; for example, self.X 100 puts it
            // at 270.
            rightArrow.X = (self.X + 150) + 20;
            rightArrow.Y = self.Y;
            rightArrow.SetDestinationRectBounds(30, 20);
            rightArrow.Layer = self.Layer;
            screen.MenuSprites[self.spriteID + "RightArrow"] = rightArrow;
            var rightAnimator = new SideArrow(screen, rightArrow, this, right:true);
            rightArrow.AddAnimator(rightAnimator);
        }

        /// <summary>
        /// Falls back to "N/A" when the lookup at current yields no value.
        /// </summary>
        public string CurrentChoice =>
            choices.GetMaybe(current).OrElse("N/A");

        public void AddChoice(string choice)
        {
            choices.Add(choice);
        }

        protected override string GetString()
        {
            return CurrentChoice;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            if (!Input.mouseControl && highlighted)
            {
                var input = Input.State;
                if (input.RightPressed)
                    Next();
                if (input.LeftPressed)
                    Previous();
            }
        }

        /// <summary>
        /// Wraps forward: with 3 choices, current 2 becomes 3 and resets to 0.
        /// </summary>
        public void Next()
        {
            current++;
            if (current >= choices.Count)
                current = 0;
        }

        /// <summary>
        /// Wraps backward: from 0 it goes to Count - 1, so 2 for three choices; with no choices it
        /// becomes -1.
        /// </summary>
        public void Previous()
        {
            current--;
            if (current < 0)
                current = choices.Count - 1;
        }
        
        /// <summary>
        /// A text-less button whose click moves the owning input forward when right is set and back
        /// otherwise.
        /// </summary>
        private class SideArrow : InputButton
        {
            private readonly MultipleChoiceInput parent;
            private readonly bool right;

            public SideArrow(MenuScreen screen, TextureSprite self, MultipleChoiceInput parent, bool right) : base(screen, self, "group:none,index:0")
            {
                this.parent = parent;
                this.right = right;
            }

            protected override string GetString()
            {
                return "";
            }

            protected override void OnClick()
            {
                if (right)
                    parent.Next();
                else
                    parent.Previous();
            }
        }
    }
}
