/*
 * Runs the pause/quit menu. Once content is loaded, it sets up the camera target and the bubble
 * mover. It reacts to back and start input and to menu actions, and it can slide over to a
 * reusable options popup and back. Each action exits the screen. Follow-up work either runs at
 * once through OnExitGame or is queued on screen.OnClose. BubbleMover collects the bubble
 * animators of sprites inside its rectangle and slides them sideways together by an eased offset.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    internal class QuitScreenMenuController : MenuController
    {
        /// <summary>
        /// Created in LoadAdditionalContent and null until then, which is why PanInFrom and
        /// PanAwayTo check it.
        /// </summary>
        public MenuCamTarget camTarget;
        public bool initialized;
        /// <summary>
        /// Built once in the constructor and added again on each GoToOptions call.
        /// </summary>
        private readonly PopupMenuScreen optionScreen;
        private BubbleMover mover;
        private bool inOptionsScreen;
        private bool panningAway;
        public EnemyMovements.Action OnPanAway;
        public EnemyMovements.Action OnExitGame;

        public QuitScreenMenuController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            optionScreen = new PopupMenuScreen("Menus/optionScreen", screen.LoadHandle, false);
            optionScreen.neverReload = true;
            optionScreen.StealsFocus = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            mover = screen.MenuSprites["MenuMover"].MustGetAnimator<BubbleMover>();
            var targetSprite = (TextureSprite) screen.MenuSprites["CamTarget"];
            camTarget = new MenuCamTarget(screen, targetSprite);
            // With both weights at 1, the view is fixed 60 above the target sprite and then moves
            // to 15 below it, so the menu drifts in from above.
            screen.Camera.setWeightX(1);
            screen.Camera.setWeightY(1);
            var pos = camTarget.self.Pos;
            camTarget.FixAt(pos + new Vector2(0, -60));
            camTarget.MoveTo(pos + new Vector2(0, 15));
            SetMenuGroup("quitMenu");
            SelectMenuItem("Return to title screen");
            // The second selection call leaves "Return to game" as the selected item.
            SelectMenuItem("Return to game");
            initialized = true;
            // The earlier-checkpoint entry is hidden when the current slot has no autosaves, so the
            // selection, already gathered above, skips it.
            if (screen.GameLevel.GetAutosaves(SaveGameManager.CurrentSlot).Count <= 0)
                screen.MenuSprites["Load from earlier checkpoint"].Visible = false;
        }

        public void SetState(PauseMenuState state)
        {
            // The same "Skip cutscene" sprite serves the cutscene and level states. It is hidden
            // for the item and quit menus, and left unchanged for the coin menu.
            var buttonSprite = screen.MenuSprites["Skip cutscene"];
            switch (state)
            {
                case PauseMenuState.ItemMenu:
                case PauseMenuState.QuitMenu:
                    buttonSprite.Visible = false;
                    break;
                case PauseMenuState.SkipCutscene:
                    buttonSprite.Visible = true;
                    break;
                case PauseMenuState.SkipLevel:
                    buttonSprite.Visible = true;
                    var bubbleMove = buttonSprite.MustGetAnimator<TitleScreenBubble>();
                    // After Delay(1, ...), the bubble's click is rebound to SkipLevel by method
                    // name.
                    Delay(1, () =>
                    {
                        bubbleMove.SetOnClick(nameof(SkipLevel));
                    });
                    break;
                case PauseMenuState.CoinMenu:
                    break;
            }
        }

        public override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            AudioManager.PlaySound("TitleScreenSelectionChanged", "brightSelection", -20f);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var input = Input.State;
            // Back or Start acts the same as choosing Return.
            if (input.BackPressed || input.StartPressed)
                Return(null);
            // Once PanAwayTo has set panningAway, the screen closes as soon as the camera target
            // nears its destination, right after OnPanAway runs.
            if (panningAway && camTarget.IsCloseToTarget())
            {
                OnPanAway?.Invoke();
                screen.ExitScreen();
            }
        }

        public void LoadFromEarlierCheckpoint(object obj)
        {
            var confirmationScreen = new PopupMenuScreen("Menus/previousCheckpointMenu", CurrentLoadHandle, true);
            GameInfo.ScreenManager.AddScreen(confirmationScreen, -1);
            var confirmationController = (ConfirmRevertToCheckpointController) confirmationScreen.Controller;
            // The confirmation popup's controller calls LoadGame with whichever save is chosen
            // there.
            confirmationController.LoadGameAction = LoadGame;
        }

        private void LoadGame(SaveGameStructure save)
        {
            // Loading is queued on OnClose so it runs when this screen closes, not while it is
            // still open.
            screen.OnClose += () => { screen.GameLevel.LoadGame(save); };
            screen.ExitScreen();
        }

        public void LoadFromLastCheckpoint(object obj)
        {
            screen.ExitScreen();
            // Restarting at the checkpoint is queued on OnClose the same way as LoadGame.
            screen.OnClose += () => { screen.GameLevel.heroMove.RestartFromCheckpoint(); };
        }

        public void QuitToTitleScreen(object obj)
        {
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34 );
            GameInfo.ScreenManager.GameSession.ClearSkipFlags();
            screen.ExitScreen();
            // Besides closing the screen, this sets the global exitGame flag before notifying
            // OnExitGame.
            GameInfo.exitGame = true;
            OnExitGame?.Invoke();
        }

        public void SkipCutscene(object obj)
        {
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34 );
            screen.GameLevel.SkipCurrentCutscene = true;
            screen.ExitScreen();
            OnExitGame?.Invoke();
        }

        public void SkipLevel(object obj)
        {
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34 );
            screen.GameLevel.SkipCurrentLevel = true;
            screen.ExitScreen();
            OnExitGame?.Invoke();
        }

        public void GoToOptions(object obj)
        {
            // Prevents opening the options popup a second time while it is already shown.
            if (inOptionsScreen)
                return;
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34 );
            inOptionsScreen = true;
            var menuTarget = new Vector2(0, screen.Camera.getRealScreenHeight());
            mover.SetTargetOffset(menuTarget);
            GameInfo.ScreenManager.AddScreen(optionScreen, -1);
            var opturuner = (OptionScreenController) optionScreen.Controller;
            // The options screen pans in from below. When it pans away, BackToMainMenu eases the
            // bubbles back. When it is removed, the flag clears and the quit menu group becomes
            // active again.
            opturuner.PanInFromBottom();
            opturuner.OnPanAway = () => BackToMainMenu(null);
            opturuner.OnRemoveScreen = () =>
            {
                inOptionsScreen = false;
                SetMenuGroup("quitMenu");
            };
            SetMenuGroup("optionsMenu");
        }

        /// <summary>
        /// Brings the menu back. The camera target starts at OrigPos + offset and moves to OrigPos.
        /// The code clears panningAway and IsExiting so a screen that was leaving stays. A given
        /// speed coefficient sets both camera weights.
        /// </summary>
        public void PanInFrom(Vector2 offset, float? speedCoefficient = null)
        {
            if (camTarget != null)
            {
                camTarget.FixAt(camTarget.OrigPos + offset);
                camTarget.MoveTo(camTarget.OrigPos);
            }

            panningAway = false;
            screen.IsExiting = false;
            if (speedCoefficient.HasValue)
            {
                screen.Camera.setWeightX(speedCoefficient.Value);
                screen.Camera.setWeightY(speedCoefficient.Value);
            }

            SetMenuGroup("quitMenu");
            SelectMenuItem("Return to title screen");
            SelectMenuItem("Return to game");
        }

        /// <summary>
        /// Starts leaving: the target moves to OrigPos + offset and panningAway lets Update close
        /// the screen on arrival.
        /// </summary>
        public void PanAwayTo(Vector2 offset, float? speedCoefficient = null)
        {
            if (camTarget != null)
                camTarget.MoveTo(camTarget.OrigPos + offset);
            panningAway = true;
            if (speedCoefficient.HasValue)
            {
                screen.Camera.setWeightX(speedCoefficient.Value);
                screen.Camera.setWeightY(speedCoefficient.Value);
            }
        }

        public void Return(object obj)
        {
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34 );
            // Closes the options popup as well, so it does not stay open after the quit menu.
            optionScreen.ExitScreen();
            screen.ExitScreen();
            OnExitGame?.Invoke();
        }

        public void BackToMainMenu(object obj)
        {
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34 );
            // Eases the bubbles back to their original X positions.
            mover.SetTargetOffset(Vector2.Zero);
        }
    }

    internal class BubbleMover : MenuSpriteAnimator
    {
        private readonly List<TitleScreenBubble> bubbles;
        private List<Vector2> origPositions;
        private Vector2 previousOffset, targetOffset;
        private float ratio;
        private readonly Rectangle insideRect;

        public BubbleMover(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            // Sprites whose collision touches this rectangle are the ones moved.
            insideRect = self.definedRectangles[0];
            bubbles = new List<TitleScreenBubble>();
            ratio = 1f;
        }

        public override void LoadAdditionalContent()
        {
            var sprites = screen.MenuSprites.Values;
            foreach (var sprite in sprites)
            {
                if (sprite.CollidesWith(insideRect))
                {
                    var maybeBubble = sprite.TryGetAnimator<TitleScreenBubble>();
                    if (maybeBubble.HasValue)
                        bubbles.Add(maybeBubble.Value);
                }
            }

            origPositions = new List<Vector2>();
            // Start positions are stored in the same order as bubbles, so index i in both lists
            // refers to the same bubble.
            origPositions.AddRange(bubbles.Select(bubble => bubble.self.Pos));
        }

        public void SetTargetOffset(Vector2 offset)
        {
            // The tween restarts from the previous target offset, not from wherever the bubbles
            // are partway through the last move.
            previousOffset = targetOffset;
            targetOffset = offset;
            ratio = 0f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The ratio advances by 0.04 per update and feeds the ease-out-sine tween below.
            ratio += 0.04f;
            ratio = Utility.Max(ratio, 1f);
            for (var i = 0; i < bubbles.Count; i++)
            {
                var bubble = bubbles[i];
                var origPos = origPositions[i];
                var relTargetOffset =
                    Tween.ByFunction(previousOffset, targetOffset, ratio, Tween.EaseOutSine);

                // Only the X part of the offset is applied; each bubble is shown and placed at its
                // stored X plus the eased offset.
                var finalX = origPos.X + relTargetOffset.X;
                bubble.show = true;
                bubble.self.PreciseX = finalX;
            }
        }
    }
}
