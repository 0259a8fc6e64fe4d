/*
 * Runs the pause menu as a row of five top-bar tabs: system/quit, options, coins, the main pause
 * page, and an empty slot that leads back to the game. The pause controller creates the option,
 * quit and coin popup screens up front but adds each to the screen manager only the first time its
 * tab is opened. Switching tabs moves camera targets sideways and pans the other popups away by
 * fixed offsets. The top-bar index is shared state: it is read by Update, by GoToScreen and by
 * every tab method, and it is written by them too. Leaving the menu pans every camera downward
 * before exiting all four screens together. MenuCamTarget wraps the sprite that a screen's camera
 * follows, and PauseIcon is the base for highlightable icons that fill a shared description pane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Localization;

using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using System.Globalization;
using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements
{
    /// <summary>
    /// Top-bar indices used throughout: 0 system/quit, 1 options, 2 coins, 3 pause page, 4 return
    /// to game. currentTopBarItem is the tab on show, and targetTopBarItem is the tab opened by the
    /// deferred GoToTargetScreen.
    /// </summary>
    public class PauseScreenController : MenuController
    {
        private readonly QuitScreenMenuController quitController;
        private readonly OptionScreenController optionController;
        private readonly CoinMenuController coinController;

        private readonly Cursor cursor;
        private readonly float panWeight;
        private readonly TextureSprite overlay;
        /// <summary>
        /// Not readonly because FlashScreen replaces it; Update steps the overlay alpha toward zero
        /// by this amount.
        /// </summary>
        private float overlayFadespeed;

        /// <summary>
        /// Sorted by screen X in LoadAdditionalContent so that list index matches the left-to-right
        /// tab index; Update indexes it with values 0 to 4.
        /// </summary>
        private List<TopBarBubble> topBarBubbles;
        private MenuCamTarget camTarget;
        private Link reminderButton;
        private PaddedLabel hintText;
        private TextureSprite lb, rb;

        private bool showReminder;
        private int currentTopBarItem, targetTopBarItem;

        public PauseScreenController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            // The popups are created with StealsFocus off so the pause screen keeps reading input
            // while they are visible; they join the screen manager later, on demand.
            var optionScreen = new PopupMenuScreen("Menus\\optionScreen", screen.LoadHandle, false);
            optionScreen.neverReload = true;
            optionScreen.StealsFocus = false;
            optionController = (OptionScreenController)optionScreen.Controller;

            optionController.RemoveBackButton();
            optionController.UseTriggerButtons = true;

            var quitScreen = new PopupMenuScreen("Menus\\quitMenu", screen.LoadHandle, false);
            quitScreen.StealsFocus = false;
            quitController = (QuitScreenMenuController)quitScreen.Controller;
            // Exiting from the quit menu goes through the same teardown as backing out of the
            // pause menu.
            quitController.OnExitGame = ExitAllScreens;

            var coinScreen = new DebugPopupScreen("Menus\\coinScreen", screen.LoadHandle, false);
            coinScreen.StealsFocus = false;

            coinController = (CoinMenuController)coinScreen.Controller;

            this.cursor = new Cursor(screen, self, this);
            // The controller's own sprite is drawn by the cursor, so fading self.Alpha in Update
            // fades the cursor.
            self.SpriteRenderer = new GenericRenderer(self, this.cursor.Draw);
            self.Visible = true;

            // A full 1280x720 white quad centred on the origin, used by FlashScreen as a tinted
            // flash; it starts invisible.
            overlay = TextureSprite.CreateSprite(_spriteHandler, "white", 1280, 720, -640, -360, screen.Layers["guiLayer"], true);
            overlay.Alpha = 0;

            this.panWeight = 0.2f;
            overlayFadespeed = 0.02f;
            // Both start on the pause page (3); SetQuitScreenState can change the target before
            // GoToTargetScreen runs.
            currentTopBarItem = targetTopBarItem = 3;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            topBarBubbles = new List<TopBarBubble>();
            // Every menu sprite carrying a TopBarBubble animator becomes a tab, and highlighting
            // any of them plays the selection-changed sound.
            foreach (var item in screen.MenuSprites.Values) {
                var animator = item.TryGetAnimator<TopBarBubble>();
                if (animator.HasValue) {
                    animator.Value.OnHighlighted = OnSelectionChanged;
                    topBarBubbles.Add(animator.Value);
                }
            }

            // Sorting by X ties tab order to layout rather than to dictionary order, so the
            // leftmost bubble is index 0.
            topBarBubbles.Sort((a, b) => {
                return a.self.X.CompareTo(b.self.X);
            });

            var camTargetSprite = (TextureSprite)screen.MenuSprites["CamTarget"];
            camTarget = new MenuCamTarget(screen, camTargetSprite);
            camTargetSprite.AddAnimator(camTarget);

            var healthbar = screen.MenuSprites["HealthBar"].MustGetAnimator<LoadMenuHealthbar>();
            healthbar.SetSave(screen.GameLevel.CurrentPlayerInfo);

            var coinCount = screen.MenuSprites["MoneyText"];
            var moneyText = coinCount.MustGetAnimator<BitmapFontLabel>();
            moneyText.Text = screen.GameLevel.CoinsPickedUp.ToString(CultureInfo.InvariantCulture);
            moneyText.self.Visible = true;
            moneyText.self.Alpha = 1;
            moneyText.TextAlign = Align.Right;

            var coinLabel = screen.MenuSprites["BigCoinText"];
            var bigCoinText = coinLabel.MustGetAnimator<BitmapFontLabel>();
            bigCoinText.Text = screen.GameLevel.Flags["BigCoins"].Min(0).ToString();
            bigCoinText.self.Visible = true;
            bigCoinText.self.Alpha = 1;
            bigCoinText.TextAlign = Align.Right;

            lb = (TextureSprite)screen.MenuSprites["lb"];
            rb = (TextureSprite)screen.MenuSprites["rb"];

            // In mouse mode the LB/RB prompts are hidden and the crosshair shows only while
            // unlocked; with a pad they show only when unlocked. Update keeps easing them
            // afterwards.
            if (Input.mouseControl == true) {
                lb.Alpha = 0;
                rb.Alpha = 0;
                screen.Camera.CrossHairSprite.Alpha = locked ? 0 : 1;
            }
            else if (locked == false) {
                lb.Alpha = 1;
                rb.Alpha = 1;
            }

            var headline = screen.MenuSprites["Headline"];
            var text = screen.MenuSprites["Text"];
            headline.Visible = false;
            text.Visible = false;

            // Snapping the camera 250 units above its rest point and then moving to the rest point
            // makes the menu slide down into view on open.
            camTarget.FixAt(camTarget.OrigPos + new Vector2(0f, -250f));
            camTarget.MoveTo(camTarget.OrigPos);

            screen.Camera.setWeightX(panWeight);
            screen.Camera.setWeightY(panWeight);

            reminderButton = screen.MenuSprites["Reminder"].MustGetAnimator<Link>();
            // With no level loaded there is nothing to remind the player of, so the reminder link
            // is removed.
            if (screen.GameLevel == null) reminderButton.self.destroy();

            var hintTextString = GetHintText();
            // An empty hint option, returned for progress values outside the handled range,
            // removes both the reminder link and its frame.
            if (hintTextString.HasValue == false) {
                reminderButton.self.destroy();
                screen.MenuSprites["hintFrame"].destroy();
            }

            hintText = screen.MenuSprites["HintText"].MustGetAnimator<PaddedLabel>();
            // The hint starts fully transparent; Update fades it in once showReminder is set.
            hintText.mBitmapFont.Value.Alpha = 0;
            hintText.TextAlign = Align.Center;

            Owlboy.ScreenManagement.AudioManager.Pause("pauseScreen");
            Owlboy.ScreenManagement.AudioManager.PlaySound("EnterPauseMenu", "flutterSelection");
            // Opening the requested tab is deferred through Delay rather than done during loading,
            // so that SetQuitScreenState calls can still change targetTopBarItem before it runs.
            Delay(1, GoToTargetScreen);
        }

        public override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            Owlboy.ScreenManagement.AudioManager.PlaySound("PauseScreenSelectionChanged", "brightSelection", -20);
        }

        /// <summary>
        /// Passes the state on to the quit controller and picks the tab GoToTargetScreen will open:
        /// coin menu goes to 2, item menu to 3, and the three quit or skip states to 0. Any other
        /// state leaves the target unchanged.
        /// </summary>
        public void SetQuitScreenState(PauseMenuState pauseMenuState)
        {
            quitController.SetState(pauseMenuState);

            switch (pauseMenuState)
            {
                case PauseMenuState.CoinMenu: targetTopBarItem = 2; break;
                case PauseMenuState.ItemMenu: targetTopBarItem = 3; break;
                case PauseMenuState.QuitMenu:
                case PauseMenuState.SkipCutscene:
                case PauseMenuState.SkipLevel: targetTopBarItem = 0; break;
            }
        }

        public void UnlockTeleporter()
        {
            screen.MenuSprites["teleporter"].MustGetAnimator<PauseTeleporter>().Unlock();
        }

        /// <summary>
        /// Matching ignores case, e.g. "Mechanic" becomes "mechanic" and resolves to GeddyIcon. The
        /// sprite must carry an IUnlockable animator, and unknown ids throw ArgumentException.
        /// </summary>
        public void Unlock(string id)
        {
            var str = id.ToLowerInvariant();
            Sprite sprite;
            switch (str)
            {
                case "geddy": case "mechanic":
                    sprite = screen.MenuSprites["GeddyIcon"];
                    break;
                case "alphonse":
                    sprite = screen.MenuSprites["AlphonseIcon"];
                    break;
                case "twig": case "spiderguy":
                    sprite = screen.MenuSprites["TwigIcon"];
                    break;
                case "geddyunlock": case "alphonseunlock": case "twigunlock": case "shellitem":
                case "keyitem": case "cloakunlock":
                    // For these ids the lowercased id is itself the menu sprite key.
                    sprite = screen.MenuSprites[id.ToLowerInvariant()];
                    break;
                default:
                    throw new ArgumentException($"Can't unlock the gunner {id}");
            }
            sprite.MustGetAnimator<IUnlockable>().Unlock();
        }

        public void IncrementBigCoins()
        {
            var item = screen.MenuSprites["bigcoin"];
            var indicator = item.MustGetAnimator<BigCoinIndicator>();
            indicator.Increment();
        }

        /// <summary>
        /// Hides the reminder link at a faster fade and loads the localized hint into the label.
        /// With no hint available it looks up "..." instead, so the label is always filled.
        /// </summary>
        public void ShowReminder(object obj)
        {
            reminderButton.fadeSpeed = 0.08f;
            reminderButton.hide = true;

            // The local shadows the hintText field, hence the explicit this. below.
            var hintText = GetHintText();
            var str = hintText.OrElse("...");
            var text = Localizer.Lang.GetString(str);

            this.hintText.Text = text;
            this.hintText.TextAlign = Align.Center;

            showReminder = true;
        }

        /// <summary>
        /// Picks the objective hint from the VellieProgress flag, refined by other flags and the
        /// current level file name. The strings are localization keys that ShowReminder passes to
        /// Localizer, and "..." marks stages with nothing to say. Example: progress 11,
        /// TwigAccepted 0, Mesos/foundPirateBase 1 gives the warn-the-family hint; at 2, in
        /// mesosVillage with hero X of 10100 (not above 10100), the base-entrance hint is returned.
        /// </summary>
        private Option<string> GetHintText()
        {
            var flags = screen.GameLevel.Flags;
            var levelName = screen.GameLevel.fileName;
            var line = flags["VellieProgress"];

            switch (line)
            {
                // Progress 2 to 4: a non-positive VellieDungeonOpen flag gives the patrol hint
                // before either troublemaker hint is considered.
                case 2: case 3: case 4:
                    if (flags["VellieDungeonOpen"] <= 0)
                        return "Asio has told you to patrol for pirates today.";
                    if (levelName == "DungeonVellie")
                        return "The troublemaker went into this cave...";
                    return "Chase the troublemaker! He escaped downwards!";
                case 5:
                    if (flags["crisis"] < 0)
                        return "You found something the Professor might be interested in.";
                    return "Find the Professor and Asio, and stay safe!";
                case 6:
                    return "Are the other villagers OK?";
                case 7: case 8:
                    if (levelName == "Vellie")
                        return "Go up and out of Vellie, and find the Owl temple.";
                    if (flags["Dungeon1\\discoverWindMachine"] < 0)
                        return "Find the Owl temple's control room and shut it down!";
                    if (flags["schoolSceneHasEnded"] < 0)
                    {
                        if (levelName != "school") return "The control room is broken! Go upwards, warn Advent!";
                        return "...";
                    }
                    if (flags["AlphonseSavedTheDay"] < 0) return "...";
                    if (levelName != "molstromBeforeAdvent") return "Blow the pirate dreadnought up from within!";
                    return "...";
                case 9: case 10:
                    if (flags["Vellie/Graveyard/meetGeddyAfterAdvent"] < 4 || flags["AsioProgress"] < 3) return "...";
                    if (flags["EnterTroposAfterAdvent"] < 0) return "Alphonse wanted to talk at the house...";
                    if (levelName != "dungeon2_jungle" && levelName != "dungeon2_lava" && flags["D2TeleporterActive"] < 0)
                        return "Fly up above Tropos, towards the Floating Continent!";
                    if (levelName == "dungeon2_boss" || levelName == "dungeon2_chase") return "!!!";
                    if (levelName != "mesosVillage") return "Get the final Relic!";
                    return "...";
                case 11:
                    if (flags["TwigAccepted"] < 0) return "...";
                    if (flags["Mesos/foundPirateBase"] < 0) return "Twig just joined. Try to find a path back to Vellie.";
                    if (flags["Mesos/foundPirateBase"] <= 1) return "There's a pirate base in Mesos! Warn Twig's family!";
                    // The base counts as reached either past X 10100 in mesosVillage or inside one
                    // of the listed pirate levels.
                    var pirateOutside = levelName == "mesosVillage" && screen.GameLevel.hero.X > 10100;
                    var pirateInside = levelName.Is(new[] { "dungeonPirate", "dungeonPirate_RastaBattle",
                        "DungeonPirate_CaptainsQuarters", "relicRoom" });
                    if (!pirateOutside && !pirateInside)
                        return "You have to find the entrance to the pirate base, in Tropos.";
                    if (flags["RelicRoom/findRelic"] < 0) return "Stop the pirates from using the Relics!";
                    return "...";
                case 12: case 13: case 14: case 15:
                    if (flags["GeddyRejoined"] < 0) return "...";
                    if (flags["Vellie/hadRocketConversation"] < 0) return "The Relics are above Mesos. Ask around in Vellie.";
                    var noCrashedRocket = levelName != "Dungeon3_entrance" && flags["Dungeon3/crashedRocket"] < 0;
                    // Non-short-circuit &, so both operands are evaluated; the hint shows only
                    // when the rocket is not boarded and no crash is recorded outside
                    // Dungeon3_entrance.
                    if (flags["BoardedRocket"] < 0 & noCrashedRocket)
                        return "Kernelle has a way above Mesos.";
                    if (flags["OwlboyDefeated"] < 0) return "It's time to get the Relics back!";
                    return "...";
                default:
                    // Progress values outside 2 to 15 give an empty option, which
                    // LoadAdditionalContent uses to remove the reminder UI.
                    return default(Option<string>);
            }
        }

        /// <summary>
        /// Opens the tab chosen by targetTopBarItem without the tab-change sound or slide-in used
        /// by the tab methods. The quit tab pans down from 420 units above, and the coin tab snaps
        /// both cameras 420 up before easing the coin camera to 10 units above its rest. Any other
        /// value shows the pause page.
        /// </summary>
        private void GoToTargetScreen()
        {
            if (targetTopBarItem == 0)
            {
                camTarget.FixAt(camTarget.OrigPos + new Vector2(0, -420));

                // Screens are added lazily, and the check stops the same screen being added twice.
                if (!quitController.screen.IsInScreenManager)
                    GameInfo.ScreenManager.AddScreen(quitController.screen, -1);

                quitController.PanInFrom(new Vector2(0, -420), panWeight);
                currentTopBarItem = 0;

                SetMenuGroup("other");
            }
            else if (targetTopBarItem == 2)
            {
                if (!coinController.screen.IsInScreenManager)
                    GameInfo.ScreenManager.AddScreen(coinController.screen, -1);

                camTarget.FixAt(camTarget.OrigPos + new Vector2(0, -420f));
                coinController.camTarget.FixAt(coinController.camTarget.OrigPos + new Vector2(0, -420f));
                coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(0, -10), Vector2.One * 0.2f);

                currentTopBarItem = 2;

                SetMenuGroup("other");
            }
            else
            {
                SetMenuGroup("pause");
                screen.Controller.SelectMenuItem("GeddyIcon");
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Fades the cursor by 0.02 per update toward hidden while locked and toward visible
            // otherwise.
            self.Alpha = self.Alpha.StepTowards(0.02f, locked ? 0f : 1f);

            cursor.Update(parent);

            var input = Input.State;
            if (Input.mouseControl)
            {
                screen.Sprites.Camera.HideCursor = locked;
                lb.Alpha = lb.Alpha.EaseTowards(0.1f, 0);
                rb.Alpha = rb.Alpha.EaseTowards(0.1f, 0);
            }
            else if (locked == false)
            {
                lb.Alpha = lb.Alpha.EaseTowards(0.1f, 1);
                rb.Alpha = rb.Alpha.EaseTowards(0.1f, 1);
                // Bumpers move one tab and wrap at both ends: from 0, LB gives -1 and wraps to 4;
                // from 4, RB gives 5 and wraps to 0.
                var current = currentTopBarItem;
                var target = currentTopBarItem;

                if (input.RBPressed) target++;
                if (input.LBPressed) target--;
                if (target < 0) target = 4;
                if (target > 4) target = 0;

                // GoToScreen runs before currentTopBarItem is stored, because the tab methods
                // compare against the old value (for their own guards and for direction) and set
                // it themselves.
                if (target != current) GoToScreen(target);

                currentTopBarItem = target;

                foreach (var bubble in topBarBubbles) {
                    bubble.highlighted = false;
                }
                // Indexes the sorted bubbles, so at least five TopBarBubble sprites must exist
                // while using a controller.
                topBarBubbles[currentTopBarItem].highlighted = true;

                // On the empty fifth slot, X or A leaves the menu.
                if (currentTopBarItem == 4 && (input.XPressed || input.APressed)) {
                    ReturnToGame(null);
                }
            }

            {
                var to = showReminder ? 1f : 0f;
                hintText.mBitmapFont.Value.Alpha = hintText.mBitmapFont.Value.Alpha.StepTowards(0.02f, to);

                reminderButton.Text = Input.mouseControl ? "Show reminder" : "Show reminder (Press RT)";
                if (input.RTPressed) ShowReminder(null);

                // && binds tighter than ||, so only B is blocked while the options screen is in a
                // nested menu; Back and Start always try to leave.
                if (input.BackPressed || input.StartPressed || input.BPressed && !optionController.EnteredNestedMenu) {
                    ReturnToGame(null);
                }
            }

            overlay.Alpha = overlay.Alpha.StepTowards(overlayFadespeed, 0);
        }

        /// <summary>
        /// Shows the overlay at once at the given tint and alpha; Update then fades it back to zero
        /// by fadeSpeed per update.
        /// </summary>
        public void FlashScreen(Color color, float alpha, float fadeSpeed = 0.02f)
        {
            overlay.Tint = color;
            overlay.Alpha = alpha;
            overlayFadespeed = fadeSpeed;
        }

        /// <summary>
        /// Each tab method first returns if input is locked or the tab is already open, which also
        /// keeps the tab-change sound from repeating.
        /// </summary>
        public void GoToSystemScreen(object obj)
        {
            if (locked || currentTopBarItem == 0) return;

            Owlboy.ScreenManagement.AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");

            if (!quitController.screen.IsInScreenManager)
                GameInfo.ScreenManager.AddScreen(quitController.screen, -1);

            if (coinController.camTarget != null) {
                coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(-720, 0), Vector2.One * 0.2f);
            }
            // All tab moves shift this screen's camera 640 units left of rest, so the pause page
            // slides out to the right.
            camTarget.MoveTo(camTarget.OrigPos + new Vector2(-640, 0));
            optionController.PanAwayToOffset(new Vector2(-640, -30f), panWeight);
            quitController.PanInFrom(new Vector2(640, -30), panWeight);

            currentTopBarItem = 0;
            SetMenuGroup("other");
        }

        public void GoToOptionScreen(object obj)
        {
            if (locked || currentTopBarItem == 1) return;

            Owlboy.ScreenManagement.AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");

            if (!optionController.screen.IsInScreenManager)
                GameInfo.ScreenManager.AddScreen(optionController.screen, -1);

            // Coming from tab 0, quit leaves to the right (+640) and options enter from the left
            // (-640); from tab 2, 3 or 4 both directions are mirrored.
            var wasGoingLeft = (currentTopBarItem < 1);
            // The coin camera is only created once the coin screen has loaded, hence the null
            // check.
            if (coinController.camTarget != null) {
                coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(-720, 0), Vector2.One * 0.2f);
                coinController.SetMenuGroup("other");
            }
            quitController.PanAwayTo(new Vector2(wasGoingLeft ? 640 : -640, 0), panWeight);
            quitController.SetMenuGroup("other");
            camTarget.MoveTo(camTarget.OrigPos + new Vector2(-640, 0));
            optionController.PanIn(new Vector2(wasGoingLeft ? -640 : 640, -30), new Vector2(0, -30), panWeight);

            currentTopBarItem = 1;
            SetMenuGroup("other");
        }

        public void GoToCoinScreen(object obj)
        {
            if (locked || currentTopBarItem == 2) return;

            Owlboy.ScreenManagement.AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");

            if (!coinController.screen.IsInScreenManager)
                GameInfo.ScreenManager.AddScreen(coinController.screen, -1);

            camTarget.MoveTo(camTarget.OrigPos + new Vector2(-640, 0));
            // From tab 0 or 1 the coin camera starts 640 units left of rest and from tab 3 or 4
            // 640 units right, then eases to 10 units above rest with weight 0.2.
            var wasGoingRight = (currentTopBarItem < 2);
            quitController.PanAwayTo(new Vector2(640, 0), panWeight);
            quitController.SetMenuGroup("other");
            optionController.PanAwayToOffset(new Vector2(640, -30), panWeight);
            optionController.SetMenuGroup("other");

            // This does not null-check the coin camera, unlike the other tab methods; it runs
            // after the coin screen has been added just above.
            coinController.camTarget.FixAt(coinController.camTarget.OrigPos + new Vector2(wasGoingRight ? -640 : 640, -30));
            coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(0, -10), Vector2.One * 0.2f);

            currentTopBarItem = 2;
            SetMenuGroup("other");
        }

        public void ReturnToPauseMenu(object obj)
        {
            if (locked || currentTopBarItem == 3) return;

            Owlboy.ScreenManagement.AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");

            if (coinController.camTarget != null) {
                coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(900, 0), Vector2.One * 0.2f);
            }
            quitController.PanAwayTo(new Vector2(640, 0), panWeight);
            quitController.SetMenuGroup("other");
            optionController.PanAwayToOffset(new Vector2(640, -30), panWeight);
            optionController.SetMenuGroup("other");

            // Coming from tab 4 the camera is already 640 units to the right (PanToEmptySpace), so
            // it pans back from there; from any other tab it snaps to 640 left and 30 up before
            // moving to rest.
            if (currentTopBarItem != 4)
                camTarget.FixAt(camTarget.OrigPos + new Vector2(-640, -30));

            camTarget.MoveTo(camTarget.OrigPos);

            currentTopBarItem = 3;
            SetMenuGroup("pause");
            screen.Controller.SelectMenuItem("GeddyIcon");
        }

        public void ReturnToGame(object obj)
        {
            // The tab index is set to 4 after ExitAllScreens, which itself returns early if the
            // screen is already exiting.
            if (locked) return;

            Owlboy.ScreenManagement.AudioManager.PlaySound("ExitPauseMenu", "flutterSelection");
            ExitAllScreens();
            currentTopBarItem = 4;
        }
        
        /// <summary>
        /// Visual target of tab 4: moves this camera 640 units right and sends the popups away, so
        /// nothing is selectable until the player leaves or changes tab.
        /// </summary>
        private void PanToEmptySpace()
        {
            if (coinController.camTarget != null) {
                coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(900, 0), Vector2.One * 0.2f);
                coinController.SetMenuGroup("other");
            }
            quitController.PanAwayTo(new Vector2(640, 0), panWeight);
            quitController.SetMenuGroup("other");
            optionController.PanAwayToOffset(new Vector2(-640, -30), panWeight);
            optionController.SetMenuGroup("other");

            camTarget.MoveTo(camTarget.OrigPos + new Vector2(640, 0));
        }

        private void ExitAllScreens()
        {
            // The IsExiting guard keeps the teardown from running twice when the quit menu's exit
            // and a back press both reach it.
            if (locked || screen.IsExiting) return;
            Owlboy.ScreenManagement.AudioManager.Unpause("pauseScreen");

            if (coinController.camTarget != null) {
                coinController.camTarget.MoveTo(coinController.camTarget.OrigPos + new Vector2(0, -640), Vector2.One * 0.4f);
            }
            // Every camera is sent downward before any screen begins exiting, so all of them slide
            // off together.
            PanDown(coinController);
            PanDown(quitController);
            PanDown(optionController);
            PanDown(this);

            coinController.screen.ExitScreen();
            optionController.screen.ExitScreen();
            quitController.screen.ExitScreen();
            this.screen.ExitScreen();
        }

        /// <summary>
        /// Pans one controller's camera 720 units down; the type checks choose how. Option, coin
        /// and quit controllers use their own pan targets, while any other controller moves its
        /// camera target.
        /// </summary>
        private void PanDown(MenuController controller)
        {
            CameraMovement cam = controller.screen.Sprites.Camera;

            var optionsController = controller as OptionScreenController;
            var quitController = controller as QuitScreenMenuController;
            var coinMenuController = controller as CoinMenuController;

            if (optionsController != null) {
                optionsController.PanAwayToOffset(-720);
            }
            else if (coinMenuController != null) {
                if (coinMenuController.camTarget != null)
                    coinMenuController.camTarget.OffsetTarget(new Vector2(0, -720), Vector2.One * 0.02f);
            }
            else if (quitController != null) {
                if (quitController.camTarget != null)
                    quitController.camTarget.OffsetTarget(new Vector2(0, -720), Vector2.One * 0.02f);
            }
            else {
                // A sprite target is moved to 720 below the camera's current position, and a
                // non-sprite target is replaced by a CameraPoint at that spot. With no target,
                // nothing moves.
                var targ = cam.getTarget();
                var sprite = (targ as Sprite);
                if (sprite != null) {
                    sprite.X = (int)cam.x;
                    sprite.Y = (int)cam.y - 720;
                }
                else if (targ != null) {
                    CameraPoint p = new CameraPoint((int)cam.x, (int)cam.y - 720);
                    cam.setTarget(p);
                }
            }
            // Room bounds are ignored so the camera can leave the level area, and the huge X
            // weight with 0.4 Y weight keeps the fall mainly vertical.
            cam.SetIgnoreRooms(true);
            cam.setWeightX(10000);
            cam.setWeightY(0.4f);
        }

        /// <summary>
        /// Maps a top-bar index to its tab method. In mouse mode index 4 does nothing, so the
        /// camera only pans to empty space when using a controller.
        /// </summary>
        private void GoToScreen(int index)
        {
            if (Input.mouseControl) {
                switch (index) {
                    case 0: GoToSystemScreen(null); break;
                    case 1: GoToOptionScreen(null); break;
                    case 2: GoToCoinScreen(null); break;
                    case 3: ReturnToPauseMenu(null); break;
                }
            }
            else {
                switch (index) {
                    case 0: GoToSystemScreen(null); break;
                    case 1: GoToOptionScreen(null); break;
                    case 2: GoToCoinScreen(null); break;
                    case 3: ReturnToPauseMenu(null); break;
                    case 4: PanToEmptySpace(); break;
                }
            }
        }
    }

    /// <summary>
    /// Wraps the sprite the screen camera follows, remembering its starting position as OrigPos so
    /// that offsets are relative to a fixed rest point.
    /// </summary>
    public class MenuCamTarget : MenuSpriteAnimator
    {
        public MenuCamTarget(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            OrigPos = self.Pos;
        }

        public Vector2 OrigPos { get; private set; }
        public Vector2 Target { get { return self.Pos; } }

        /// <summary>
        /// Unlike MoveTo this also calls fixTarget, so it is used to place the camera at a starting
        /// point before a later MoveTo pans away from it.
        /// </summary>
        public void FixAt(Vector2 pos)
        {
            self.SetPosition(pos);
            screen.Camera.setTarget(self);
            screen.Camera.fixTarget();
        }

        /// <summary>
        /// Leaves the camera weights untouched when scrollWeight is null, so the pan keeps whatever
        /// speed was last set.
        /// </summary>
        public void MoveTo(Vector2 pos, Vector2? scrollWeight = null)
        {
            self.SetPosition(pos);
            screen.Camera.setTarget(self);
            if (scrollWeight != null) {
                screen.Camera.setWeightX(scrollWeight.Value.X);
                screen.Camera.setWeightY(scrollWeight.Value.Y);
            }
        }

        /// <summary>
        /// Offsets are cumulative: each call adds to the current position rather than to OrigPos.
        /// </summary>
        public void OffsetTarget(Vector2 offset, Vector2? scrollWeight = null)
        {
            self.SetPosition(self.Pos + offset);
            screen.Camera.setTarget(self);
            if (scrollWeight != null) {
                screen.Camera.setWeightX(scrollWeight.Value.X);
                screen.Camera.setWeightY(scrollWeight.Value.Y);
            }
        }

        public float DistanceToTarget { get { return screen.Camera.Pos.PointDistance(self.Pos); } }
        /// <summary>
        /// Counts as close when the camera is under 20 units from the target sprite.
        /// </summary>
        public bool IsCloseToTarget()
        {
            return DistanceToTarget < 20;
        }
    }
    /// <summary>
    /// Base for pause-page icons: the input width comes from the sprite's destination rectangle,
    /// and each update while highlighted copies headline and description into the shared pane.
    /// </summary>
    public abstract class PauseIcon : MenuInput
    {
        protected string headline;
        protected string description;
        protected DescriptionPaneManager descManager;

        /// <summary>
        /// Subclasses fill headline and description, and I18n below resolves them through the
        /// localizer.
        /// </summary>
        protected PauseIcon(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, self.DestinationRect.Width, 0)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // The screen must contain a DescriptionPaneManager sprite; MustGetAnimator is used, so
            // its absence is not tolerated.
            descManager = screen.MenuSprites["DescriptionPaneManager"].MustGetAnimator<DescriptionPaneManager>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (highlighted) {
                descManager.SetDescription(headline, description);
            }
        }

        /// <summary>
        /// Draws only the sprite at zero offset; GetString returns an empty string, so no label
        /// text goes with the icon.
        /// </summary>
        protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent,
            TextureSpriteRenderer renderer)
        {
            renderer.DrawSprite(spriteBatch, parent, 0, 0);
        }

        protected override string GetString()
        {
            return "";
        }

        protected static string I18n(string str) => Localizer.Lang.GetString(str);
    }
}
