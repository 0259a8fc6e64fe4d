/*
 * Tracks which menu item is highlighted and whether one has been confirmed. Each update either
 * follows the mouse, where hovering picks the item and LB or RB scroll long lists, or follows
 * directional input with wrap-around and a repeat delay. A confirm press then sets selected, but
 * only once the highlighted item has stopped sliding and is visible. MenuOffset eases toward a
 * target in steps of 44 units for scrolling.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.MenuMovements
{
    public class MenuControl : SpriteAnimator
    {

        /// <summary>
        /// Once true, the highlight stops changing and, with ZoomOutOnClick, the parent moves up 10
        /// units per update.
        /// </summary>
        public bool selected;
        /// <summary>
        /// Index into MenuItems, or -1 for none; it starts at 1, so StartSlide needs at least two
        /// items.
        /// </summary>
        public int selectedItem;
        /// <summary>
        /// Last highlight applied in keyboard mode; any difference from selectedItem triggers the
        /// alpha refresh and the repeat delay.
        /// </summary>
        public int selectedItemLast;
        public bool overflow;
        public List<MenuItem> MenuItems { get; private set; }
        public Rectangle clickOffsets = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// When false, keyboard moves also scroll MenuOffset to follow the highlight, 44 units per
        /// index.
        /// </summary>
        public bool Stationary = true;

        public bool detectOverflow;

        /// <summary>
        /// Repeat delays in updates: firstDelay when the highlight changed without a held
        /// direction, secondDelay while a direction is held.
        /// </summary>
        private int firstDelay = 20;
        private int secondDelay = 10;
        private int currentDelay;

        public Vector2 MenuOffset { get; private set; }
        /// <summary>
        /// Tween progress, where 1 means idle; Update adds 0.1 per update, so a scroll takes 10
        /// updates.
        /// </summary>
        private float menuOffsetFactor = 1;
        private int menuOffsetIndex;
        private Vector2 origMenuOffset;
        private Vector2 targetMenuOffset;

        public MenuControl(SpriteHandler spriteHandler) : base(spriteHandler)
        {
            active = true;
            selectedItem = 1;
            selectedItemLast = 1;
            selected = false;
            ZoomOutOnClick = true;
            MenuItems = new List<MenuItem>();
        }

        public MenuControl(SpriteHandler spriteHandler, bool detectOverflow) : this(spriteHandler)
        {
            this.detectOverflow = detectOverflow;
        }
        public Sprite Self { get; set; }

        public void AddMenuItem(MenuItem btn)
        {
            MenuItems.Add(btn);
        }

        /// <summary>
        /// Starts every item's slide, then brightens the highlighted item if there is one.
        /// </summary>
        public void StartSlide()
        {
            foreach (var item in MenuItems)
            {
                item.StartSlide();
            }

            if (selectedItem != -1)
            {
                MenuItems[selectedItem].Self.Alpha = 1;
            }
        }




        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            var currInput = Input.State;

            if (menuOffsetFactor < 1)
            {
                menuOffsetFactor = Utility.StepTowards(menuOffsetFactor, 0.1f, 1f);
                this.MenuOffset = Tween.ByFunction(origMenuOffset, targetMenuOffset, menuOffsetFactor, Tween.EaseOutSine);
            }


            if (!selected)
            {
                if (Input.mouseControl)
                {
                    var mouse = Input.State;
                    Vector2 mousePos = Input.adjustedMousePos;
                    selectedItem = -1;
                    // There is no break, so with overlapping hit areas the last matching item
                    // wins; with nothing under the cursor the highlight is -1.
                    for (int i = 0; i < MenuItems.Count; i++)
                    {
                        var button = MenuItems[i];
                        if (button.CheckMouseOver(mousePos, clickOffsets))
                        {
                            selectedItem = i;
                        }
                    }

                    // Scrolling needs at least seven items; the index can reach Count - 5, each
                    // step moving the menu 44 units up.
                    var maxVisible = MenuItems.Count - 5;
                    if (maxVisible > 1)
                    {
                        if (mouse.LB && menuOffsetIndex < maxVisible)
                        {
                            origMenuOffset.Y = menuOffsetIndex * -44;
                            menuOffsetIndex++;
                            targetMenuOffset.Y = menuOffsetIndex * -44;
                            // A press during a tween moves its endpoints without restarting it, so
                            // the offset carries on from the current progress toward the new
                            // target.
                            if (menuOffsetFactor >= 1)
                            {
                                menuOffsetFactor = 0;
                            }
                        }
                        if (mouse.RB && menuOffsetIndex > 0)
                        {
                            origMenuOffset.Y = menuOffsetIndex * -44;
                            menuOffsetIndex--;
                            targetMenuOffset.Y = menuOffsetIndex * -44;
                            if (menuOffsetFactor >= 1)
                            {
                                menuOffsetFactor = 0;
                            }
                        }
                    }
                }
                else
                {

                    if (currentDelay > 0)
                    {
                        currentDelay--;
                    }
                    // While Down is held, a move sets currentDelay to 10, which reaches 0 ten
                    // updates later and moves again, so the highlight steps once every 10 updates.
                    var waitTime = firstDelay;
                    var wasDown = currInput.Down || currInput.Right;
                    var wasUp = currInput.Up || currInput.Left;
                    if (wasDown | wasUp)
                    {
                        waitTime = secondDelay;
                    }
                    if (currentDelay == 0)
                    {
                        if (wasDown)
                        {
                            selectedItem++;
                            if (selectedItem > MenuItems.Count - 1)
                            {
                                selectedItem = 0;
                            }
                        }
                        else if (wasUp)
                        {
                            selectedItem--;
                            if (selectedItem < 0)
                            {
                                selectedItem = MenuItems.Count - 1;
                            }
                        }
                    }
                    // Also catches a highlight set by the mouse branch, because that branch
                    // doesn't update selectedItemLast.
                    if (selectedItem != selectedItemLast && selectedItem != -1)
                    {
                        currentDelay = waitTime;
                        if(!Stationary)
                        {
                            origMenuOffset.Y = selectedItemLast * -44;
                            targetMenuOffset.Y = selectedItem * -44;
                            menuOffsetFactor = 0;
                        }
                        
                        foreach (var item in MenuItems)
                        {
                            item.Self.Alpha = 0.5f;
                        }
                        MenuItems[selectedItem].Self.Alpha = 1;
                        selectedItemLast = selectedItem;
                    }
                }
            }


            var selectInput = currInput.APressed;
            var pressA = currInput.LTPressed;

            var clickedFlux = currInput.XPressed;

            if (selected && ZoomOutOnClick)
            {
                parent.Y -= 10;
            }

            // Confirm accepts A, LT or X presses, and only for a highlighted item whose Y is under
            // 1000.
            if (!selected && selectedItem >= 0 && (selectInput || pressA || clickedFlux) && MenuItems.Count > 0 && MenuItems[selectedItem].Self.Y < 1000)
            {
                if (MenuItems == null)
                {
                    selected = true;

                    AudioManager.PlaySound("MenuControlStartGame", "sndStartGame");

                }
                else
                {
                    if (MenuItems[selectedItem].IsStopped() && MenuItems[selectedItem].Self.Visible)
                    {

                        selected = true;


                        AudioManager.PlaySound("MenuControlStartGame", "sndStartGame");

                    }
                }
            }
        }

        public bool ZoomOutOnClick { get; set; }

        /// <summary>
        /// Clears the highlight and dims every item to alpha 0.5.
        /// </summary>
        public void DeselectAll()
        {
            selectedItem = -1;
            foreach (var item in MenuItems)
            {
                item.self.Alpha = 0.5f;
            }
        }
        private void OverflowCheck()
        {
            if (detectOverflow)
            {
                overflow = true;
                DeselectAll();
            }
        }

        /// <summary>
        /// Sets selectedItemLast too, so the next keyboard update sees no change and applies no
        /// delay or offset tween; other items keep their alpha, and index must be a valid item.
        /// </summary>
        public void SelectItem(int index)
        {
            selectedItem = index;
            selectedItemLast = index;
            MenuItems[index].Self.Alpha = 1;
        }
    }

}
