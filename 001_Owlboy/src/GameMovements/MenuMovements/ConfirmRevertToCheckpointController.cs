/*
 * Lists the current slot's autosaves as clickable bubbles and reloads the one the player picks
 * after a chain of confirmation clicks. LoadAdditionalContent builds one bubble for each autosave
 * whose map name starts with a number and an underscore, stacked 30 units apart below the camera
 * target. Clicking a bubble calls ShowConfirmPane, which records the save, switches to the
 * "confirmcheckpoint" group and slides a pane in. LoadLastClickedLink then steps through four
 * confirm bubbles and calls LoadGameAction on the last one. Update handles scrolling, back input
 * and the pane ratio, and PostUpdate, registered in the constructor, moves the pane and the
 * sprites attached to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.SavedGames;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.MenuMovements
{
    public class ConfirmRevertToCheckpointController : MenuController
    {
        /// <summary>
        /// Holds each pane-attached sprite's position relative to the pane; captured once in
        /// LoadAdditionalContent and reapplied on every PostUpdate.
        /// </summary>
        private readonly Dictionary<Sprite, Vector2> offsets = new Dictionary<Sprite, Vector2>();
        /// <summary>
        /// A large black quad on the back layer whose alpha follows the screen transition.
        /// </summary>
        private readonly TextureSprite black;

        private SaveGameStructure saveToLoad;
        private Sprite pane;
        private Sprite no;
        private TitleScreenBubble[] confirmBubbles;
        private PaddedLabel headline;
        private PaddedLabel label;
        private Sprite camTarget;
        /// <summary>
        /// min and max bound camTarget.Y, so scrolling stays within the stack of bubbles.
        /// </summary>
        private int min;
        private int max;
        private string originalMenuItem;
        /// <summary>
        /// 0 when the confirm pane is hidden and 1 when it is fully shown; eased into the pane's
        /// vertical offset in PostUpdate.
        /// </summary>
        private float paneRatio;
        private bool inConfirmPane;
        public Action<SaveGameStructure> LoadGameAction;
        /// <summary>
        /// Counts the confirm bubbles clicked so far; reaching confirmBubbles.Length triggers the
        /// load.
        /// </summary>
        private int currentConfirmBubble;

        public ConfirmRevertToCheckpointController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            SpriteList guiLayer = screen.Layers["guiLayer"];
            guiLayer.ZoomWithoutPerspective = true;

            black = TextureSprite.CreateSprite(screen.Sprites, "white", 32, 32, screen.Layers["layerBack"]);
            // At 10000 by 10000 the quad covers the view wherever the camera is.
            black.SetDestinationRectBounds(10000, 10000);
            black.setOriginMiddle();
            black.UpdateOffscreen = true;
            black.Alpha = 0f;
            black.Tint = Color.Black;

            // Registers PostUpdate with the screen, so the pane and its children are repositioned
            // every frame.
            screen.AddPostUpdateAction(PostUpdate);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            camTarget = screen.MenuSprites["CamTarget"];
            screen.Camera.setTarget(camTarget);
            screen.Camera.fixTarget();

            // With no usable autosaves both bounds stay at the camera's starting Y, so the view
            // cannot scroll.
            min = max = camTarget.Y;

            screen.MenuSprites["Return to main menu"].X = camTarget.X;

            TextureSprite confirmPane = (TextureSprite)screen.MenuSprites["confirmPane"];
            confirmPane.Shader = new BlendColorShader(_spriteHandler, Color.FromNonPremultiplied(0, 30, 0, 255), 1f);
            confirmPane.UseEffect = true;
            pane = confirmPane;
            label = screen.MenuSprites["Confirm"].MustGetAnimator<PaddedLabel>();
            headline = screen.MenuSprites["Headline"].MustGetAnimator<PaddedLabel>();

            // This array order is the order in which the player must click the bubbles.
            confirmBubbles = new[] { "Yes", "Really?", "Are you sure?", "Here we go!" }
                .Select(s => screen.MenuSprites[s].MustGetAnimator<TitleScreenBubble>()).ToArray();
            no = screen.MenuSprites["No"];

            // Bubbles and the No button are shifted 20 left and 32 up from their layout spot; the
            // two labels keep their exact offset.
            Vector2 offsetDifference = new Vector2(-20, -32);

            foreach (TitleScreenBubble bubble in confirmBubbles)
            {
                offsets[bubble.self] = bubble.self.Pos - pane.Pos + offsetDifference;
            }
            offsets[no] = no.Pos - pane.Pos + offsetDifference;
            offsets[label.self] = label.self.Pos - pane.Pos;
            offsets[headline.self] = headline.self.Pos - pane.Pos;

            List<SaveGameStructure> autosaves = screen.GameLevel.GetAutosaves(SaveGameManager.CurrentSlot);
            // Walks the list from the end, so the last autosave gets order 0 and the top spot.
            // With 5 saves, z = 4 gives order 0 at camTarget.Y and z = 0 gives order 4 at
            // camTarget.Y + 120.
            for (int z = autosaves.Count - 1; z >= 0; z--)
            {
                int order = autosaves.Count - z - 1;
                SaveGameStructure save = autosaves[z];
                string[] orderGroup = save.mapCommonName.Split(new[] { '_' }, 2);
                int index;
                // Only names of the form number_rest get a bubble; the parsed number is not used
                // for placement.
                if (orderGroup.Length >= 2 && int.TryParse(orderGroup[0], out index))
                {
                    TextureSprite bubbleSprite = TextureSprite.CreateSprite(screen.Sprites, "white", 32, 32, self.Layer);
                    bubbleSprite.spriteID = StripOrder(save.mapCommonName);
                    bubbleSprite.X = camTarget.X;
                    bubbleSprite.Y = camTarget.Y + 30 * order;
                    // The first bubble sets the top bound, and the bubble at order Count - 3 sets
                    // the bottom bound. With 5 saves that is order 2 at camTarget.Y + 60, so the
                    // camera stops two rows above the last bubble.
                    if (order == 0)
                    {
                        min = bubbleSprite.Y;
                    }
                    else if (order == autosaves.Count - 3)
                    {
                        max = bubbleSprite.Y;
                    }

                    // A click calls ShowConfirmPane with this bubble, and the bubble joins the
                    // "checkpoint" group at its order index.
                    string commands = $"onclick:ShowConfirmPane," +
                                      $"show:true,group:checkpoint," +
                                      $"index:{order}";
                    TitleScreenBubble bubble = new TitleScreenBubble(screen, bubbleSprite, (Arguments)commands)
                    {
                        UnderlineColor = Color.DarkGreen,
                        data = save
                    };
                    bubbleSprite.AddAnimator(bubble);
                }
            }

            // Gives every bubble defined in the menu layout the same dark green underline as the
            // generated bubbles.
            foreach (var sprite in screen.MenuSprites.Values)
            {
                var animator = sprite.TryGetAnimator<TitleScreenBubble>();
                if (animator.OrElse(null) is TitleScreenBubble bubble)
                {
                    bubble.UnderlineColor = Color.DarkGreen;
                }
            }

            SetMenuGroup("checkpoint");
            ShowConfirmBubble(0);
        }

        /// <summary>
        /// Takes the part after the first underscore, drops a trailing ".sav" and turns the
        /// remaining underscores into spaces, so "3_Forest_Gate.sav" becomes "Forest Gate". The
        /// name must contain an underscore, or indexing orderGroup[1] throws.
        /// </summary>
        private string StripOrder(string mapCommonName)
        {
            string[] orderGroup = mapCommonName.Split(new[] { '_' }, 2);
            if (orderGroup[1].EndsWith(".sav"))
            {
                orderGroup[1] = orderGroup[1].Remove(orderGroup[1].Length - 4);
            }
            return orderGroup[1].Replace("_", " ");
        }


        /// <summary>
        /// Hides all four confirm bubbles and marks them as shown. After a delay of 2 it makes only
        /// the bubble at index visible, so the next prompt pops in on its own.
        /// </summary>
        private void ShowConfirmBubble(int index)
        {
            foreach (TitleScreenBubble confirmBubble in confirmBubbles)
            {
                confirmBubble.show = true;
                confirmBubble.self.Visible = false;
            }

            // Index is always below confirmBubbles.Length; after the final confirm this is not
            // called.
            Delay(2, () => confirmBubbles[index].self.Visible = true);
        }

        public void ShowConfirmPane(object obj)
        {
            // Every new pick restarts the confirm chain at "Yes".
            currentConfirmBubble = 0;
            ShowConfirmBubble(currentConfirmBubble);
            TitleScreenBubble bubble = (TitleScreenBubble)obj;
            saveToLoad = (SaveGameStructure)bubble.data;
            headline.Tint = Color.Yellow;
            headline.Text = Localizer.Lang.GetString("About to load... ") + Localizer.Lang.GetString(StripOrder(saveToLoad.mapCommonName));
            // Remembers the focused bubble, so HideConfirmPane can return focus to it.
            if (SelectedSprite.HasValue)
            {
                originalMenuItem = SelectedSprite.Value.spriteID;
            }
            SetMenuGroup("confirmcheckpoint");
            inConfirmPane = true;
        }

        public void LoadLastClickedLink(object obj)
        {
            TitleScreenBubble bubble = (TitleScreenBubble)obj;
            // A click on a bubble that is still waiting out its show delay is ignored, so one
            // press cannot skip ahead in the chain.
            if (!bubble.self.Visible)
            {
                return;
            }
            currentConfirmBubble++;
            if (currentConfirmBubble < confirmBubbles.Length)
            {
                ShowConfirmBubble(currentConfirmBubble);
            }
            // After the fourth visible click currentConfirmBubble equals 4 and the chosen save
            // loads; zero transition times hand over at once.
            if (currentConfirmBubble == confirmBubbles.Length && saveToLoad != null)
            {
                LoadGameAction(saveToLoad);
                screen.TransitionOnTime = System.TimeSpan.Zero;
                screen.TransitionOffTime = System.TimeSpan.Zero;
                screen.ExitScreen();
            }
        }

        public void HideConfirmPane(object obj)
        {
            currentConfirmBubble = 0;
            SetMenuGroup("checkpoint");
            inConfirmPane = false;
            // With the save cleared, the load check in LoadLastClickedLink cannot pass until a new
            // bubble is picked.
            saveToLoad = null;

            if (originalMenuItem != null)
            {
                SelectMenuItem(originalMenuItem);
            }
        }

        public void ReturnToMainMenu(object obj)
        {
            // Hides every bubble on the controller's layer, generated and layout ones alike, at
            // speed 0.2 while the screen exits.
            foreach (Sprite sprite in self.Layer)
            {
                var animator = sprite.TryGetAnimator<TitleScreenBubble>();
                if (animator.OrElse(null) is TitleScreenBubble bubble)
                {
                    bubble.show = false;
                    bubble.showHideSpeed = 0.2f;
                }
            }
            inConfirmPane = false;
            screen.ExitScreen();
        }

        public void ClickedBackupLink(object obj)
        {
            // obj must be either a BackupSaveLink or a TitleScreenBubble whose data is a save; a
            // null save does nothing.
            SaveGameStructure save = obj is BackupSaveLink link
                ? link.saveGame
                : (SaveGameStructure)((TitleScreenBubble)obj).data;
            if (save != null)
            {
                LoadGameAction(save);
                screen.TransitionOnTime = System.TimeSpan.Zero;
                // Unlike the confirm chain, this path keeps a one-second transition off.
                screen.TransitionOffTime = System.TimeSpan.FromSeconds(1);
                screen.ExitScreen();
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The pane retracts while the screen exits, and faster: 0.15 per update instead of
            // 0.08, so a full slide takes 7 updates instead of 13.
            float targetPaneRatio = inConfirmPane && !screen.IsExiting ? 1f : 0f;
            float transitionSpeed = !screen.IsExiting ? 0.08f : 0.15f;
            paneRatio = GamedevUtility.Utility.StepTowards(paneRatio, transitionSpeed, targetPaneRatio);

            // Outside the pane the confirm bubbles are forced hidden every frame;
            // ShowConfirmBubble turns them back on.
            if (!inConfirmPane)
            {
                foreach (TitleScreenBubble confirmBubble in confirmBubbles)
                {
                    confirmBubble.show = false;
                }
            }

            no.MustGetAnimator<TitleScreenBubble>().show = inConfirmPane;

            // Dividing by 255 turns the transition alpha into a 0 to 1 sprite alpha.
            black.Alpha = screen.TransitionAlpha / 255f;
            black.SetPosition(camTarget.Pos);

            Input state = Input.State;
            // With keyboard or pad the camera follows the selected bubble; with the mouse, LB and
            // RB scroll by 80 instead. Neither moves the camera while the pane is open.
            if (!Input.mouseControl)
            {
                if (SelectedSprite.HasValue && !inConfirmPane)
                {
                    camTarget.Y = SelectedSprite.Value.Y;
                }
            }
            else if (!inConfirmPane)
            {
                if (state.LB) camTarget.Y += 80;
                if (state.RB) camTarget.Y -= 80;
            }

            // Back or B closes the pane first; a second press leaves the screen.
            if (state.BackPressed || state.BPressed)
            {
                if (inConfirmPane)
                {
                    HideConfirmPane(null);
                }
                else
                {
                    ReturnToMainMenu(null);
                }
            }

            // The clamp comes last, so every move above stays within the bubble stack.
            camTarget.Y = GamedevUtility.Utility.Clamp(camTarget.Y, min, max);
        }

        private void PostUpdate()
        {
            pane.Layer.sortList = true;
            pane.zOrder = -1000;
            // Added to the Y coordinate: 120 at ratio 0, easing to 0 at ratio 1, so the pane
            // slides up by 120 as it opens.
            float xOffset = Tween.ByFunction(120f, 0, paneRatio, Tween.EaseOutSine);
            pane.SetPosition(screen.Camera.Pos + new Vector2(-320f, 110f + xOffset));

            foreach (var offset in offsets)
            {
                Sprite sprite = offset.Key;
                Vector2 amount = offset.Value;
                sprite.SetPosition(pane.Pos + amount);
            }
        }
    }


    /// <summary>
    /// A Link that passes itself to ClickedBackupLink after the base click handling.
    /// </summary>
    public class BackupSaveLink : Link
    {
        private readonly ConfirmRevertToCheckpointController controller;
        public readonly SaveGameStructure saveGame;

        public BackupSaveLink(MenuScreen screen, TextureSprite self, Arguments args, ConfirmRevertToCheckpointController controller,
                              SaveGameStructure saveGame) : base(screen, self, args)
        {
            this.controller = controller;
            this.saveGame = saveGame;
        }

        public override void OnClick()
        {
            base.OnClick();
            controller.ClickedBackupLink(this);
        }
    }
}
