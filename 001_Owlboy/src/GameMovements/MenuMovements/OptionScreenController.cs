/*
 * Drives the options menu screen: it wires menu sprites to stored settings at load, writes changed
 * settings into GameInfo.Options or Config, and runs per-frame tab switching, tooltips and screen
 * removal. The constructor reflects over the public instance fields and properties of Options so
 * that checkbox handlers can read and write a setting by its name. LoadAdditionalContent has to
 * run before Update or the layout handlers, because it fills lt, rt, pane, camTarget,
 * controllerGrid, keymapGrid and fullScreenToggle, which they dereference. Panning in resets the
 * tab and container state. Panning away sets a flag that makes Update remove the screen once the
 * pane leaves the camera view.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Owlboy.GameMovements.MenuMovements
{
	public class OptionScreenController : MenuController, IInputManager
	{
		/// <summary>
		/// Public instance fields and properties of Options, cached once so ShouldBeChecked and
		/// CheckOption can match a checkbox's optionName without reflecting on each call.
		/// </summary>
		readonly List<PropertyInfo> properties;
		readonly List<FieldInfo> fields;

		/// <summary>
		/// Filled through RegisterInput. Update checks whether any of these is selected to decide
		/// whether to pin the mouse and dim the crosshair.
		/// </summary>
		readonly List<MenuInput> inputs;
		/// <summary>
		/// Filled through RegisterContainer. SetActiveContainer matches these by sprite ID, and
		/// PanIn hides all of them.
		/// </summary>
		readonly List<IMenuContainer> containers;
		/// <summary>
		/// Filled through RegisterTab and indexed by selected, so registration order decides tab
		/// order.
		/// </summary>
		readonly List<Tab> tabs;

		readonly Cursor cursor;
		readonly Tooltip tooltip;

		Sprite lt;
		Sprite rt;

		OptionScreenCamTarget camTarget;

		ControllerGrid controllerGrid;
		KeymapGrid keymapGrid;

		MenuPane pane;
		PaddedLabel layoutExplanation;

		IOptionCheckbox fullScreenToggle;

		/// <summary>
		/// Index into tabs of the selected tab. In controller mode it wraps: with 3 tabs, stepping
		/// left from 0 gives 2 and stepping right from 2 gives 0.
		/// </summary>
		int selected;
		/// <summary>
		/// Set by Return and PanAwayToOffset and cleared by PanIn. While it is set, Update removes
		/// the screen once the pane is out of the camera view.
		/// </summary>
		bool panningAway;

		/// <summary>
		/// When true, only trigger presses switch tabs; otherwise shoulder buttons switch them as
		/// well.
		/// </summary>
		public bool UseTriggerButtons = false;
		/// <summary>
		/// Gamepad state from the previous Update, compared with the current state to spot a
		/// controller that has just connected.
		/// </summary>
		GamePadState prevState;
		/// <summary>
		/// While true, B or Back presses do not call Return, which leaves those presses to a nested
		/// menu.
		/// </summary>
		public bool EnteredNestedMenu;

		/// <summary>
		/// Backing fields for the properties below, whose setters also copy each value into Options
		/// and save.
		/// </summary>
		float m_masterVolume;
		float m_musicVolume;
		float m_soundVolume;
		float m_textSize;
		public Action OnPanAway;
		public Action OnRemoveScreen;

		public OptionScreenController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			// Points the camera at this sprite until LoadAdditionalContent retargets it to the
			// camera target sprite.
			screen.Camera.setTarget(self);

			var T = typeof(Options);
			var bl = BindingFlags.Instance | BindingFlags.Public;

			fields = T.GetFields(bl).ToList();
			properties = T.GetProperties(bl).ToList();
			containers = new List<IMenuContainer>();
			inputs = new List<MenuInput>();
			tabs = new List<Tab>();

			Options opt = GameInfo.Options;
			// Assigning through the properties instead of the backing fields writes the same
			// values back to Options and saves. For music and sound it also applies the volume to
			// AudioManager.
			MasterVolume = opt.MasterVolume;
			MusicVolume = opt.MusicVolume;
			SoundVolume = opt.SoundVolume;
			TextSize = opt.TextSize;

			cursor = new Cursor(screen, self, this);

			var tooltipSprite = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, 0, 0, self.Layer);
			tooltip = new Tooltip(screen, tooltipSprite);
			tooltipSprite.AddAnimator(tooltip);
			// The cursor is drawn through this sprite's renderer.
			self.SpriteRenderer = new GenericRenderer(self, cursor.Draw);
			self.Visible = true;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			lt = screen.MenuSprites["lt"];
			rt = screen.MenuSprites["rt"];

			// In mouse mode these start hidden. Update later fades them toward 0 in mouse mode and
			// toward 1 otherwise.
			if (Input.mouseControl)
			{
				lt.Alpha = rt.Alpha = 0.0f;
			}

			var controllerTooltip = screen.MenuSprites["ControllerTooltip"].MustGetAnimator<PaddedLabel>();
			controllerTooltip.mBitmapFont.Value.Alpha = 0.0f;
			var controllerTooltipText = "Sets appearance of button prompts. Owlboy can't auto-detect controllers.";
			controllerTooltip.Text = controllerTooltipText;
			controllerTooltip.TextAlign = Align.Center;
			layoutExplanation = controllerTooltip;

			pane = screen.MenuSprites["pane"].MustGetAnimator<MenuPane>();

			camTarget = screen.MenuSprites["CameraTarget"].MustGetAnimator<OptionScreenCamTarget>();
			screen.Camera.setTarget(camTarget.self);
			screen.Camera.fixTarget();

			fullScreenToggle = screen.MenuSprites["X4"].MustGetAnimator<IOptionCheckbox>();
			// Checkboxes start from the stored settings, and Update re-syncs fullScreenToggle with
			// Config.FullScreen every frame.
			fullScreenToggle.isChecked = Config.FullScreen;

			var vsyncSprite = screen.MenuSprites["X8"];
			var vsyncToggle = vsyncSprite.MustGetAnimator<IOptionCheckbox>();
			vsyncToggle.isChecked = GameInfo.Options.EnableVSync;

			screen.MenuSprites["pane"].Alpha = 0.0f;
			screen.MenuSprites["Back to main menu"].MustGetAnimator<BackButton>().self.Visible = true;

			controllerGrid = screen.MenuSprites["ControllerGrid"].MustGetAnimator<ControllerGrid>();
			keymapGrid = screen.MenuSprites["Keymaps"].MustGetAnimator<KeymapGrid>();

			var choiceLabel = screen.MenuSprites["AimArcChoice"].MustGetAnimator<MultipleChoiceLabel>();
			choiceLabel.SetChoice(GetAimArcChoiceFromOptions());

			SetMenuGroup("options");

			// The text size controls are removed, but TextSize still holds and saves the stored
			// value.
			screen.MenuSprites["textsizepane-1"].destroy();
			screen.MenuSprites["textsizepane-2"].destroy();
			screen.MenuSprites["TextSizeSlider"].destroy();

			// Restores the stored controller layout: auto-detection when DetectGamePadButtons is
			// on, otherwise the saved choice. Unknown leaves the layers untouched. Each branch
			// also saves Options.
			if (GameInfo.Options.DetectGamePadButtons)
			{
				AutoDetectController(null);
			}
			else
			{
				switch (GameInfo.Options.Controller)
				{
					case SupportedController.Unknown:
						break;
					case SupportedController.Xbox:
						ChangeLayoutToXbox(null);
						break;
					case SupportedController.PS4:
						ChangeLayoutToPS4(null);
						break;
					case SupportedController.Steam:
						ChangeLayoutToSteam(null);
						break;
				}
			}
		}

		public override void OnSelectionChanged()
		{
			base.OnSelectionChanged();

			AudioManager.PlaySound("TitleScreenSelectionChanged", "brightSelection", -20f);
		}

		public void RegisterContainer(IMenuContainer container) { containers.Add(container); }
		public void RegisterInput(MenuInput input) { inputs.Add(input); }
		public void RegisterTab(Tab tab) { tabs.Add(tab); }

		/// <summary>
		/// Each of these setters stores the value, copies it into GameInfo.Options and saves
		/// immediately, so every assignment causes a save.
		/// </summary>
		public float MasterVolume
		{
			get { return m_masterVolume; }
			set
			{
				m_masterVolume = value;
				GameInfo.Options.MasterVolume = value;
				GameInfo.Options.Save();
			}
		}

		public float MusicVolume
		{
			get { return m_musicVolume; }
			set
			{
				m_musicVolume = value;
				GameInfo.Options.MusicVolume = value;
				AudioManager.SetMusicVolume(value);
				GameInfo.Options.Save();
			}
		}

		public float SoundVolume
		{
			get { return m_soundVolume; }
			set
			{
				m_soundVolume = value;
				GameInfo.Options.SoundVolume = value;
				AudioManager.SetSoundVolume(value);
				GameInfo.Options.Save();
			}
		}

		public float TextSize
		{
			get { return m_textSize; }
			set
			{
				m_textSize = value;
				GameInfo.Options.TextSize = value;
				GameInfo.Options.Save();
			}
		}

		public void Return(MenuSpriteAnimator unused)
		{
			// Ignored unless the base class's PannedIn(20) returns true.
			if (!PannedIn(20))
				return;

			// Uses the parameterless camera pan, unlike the overloads below, and also hides the
			// version text.
			camTarget.PanAwayToOffset();
			OnPanAway?.Invoke();
			VersionText.Show = false;
			panningAway = true;
		}

		public void PanAwayToOffset(int y, float? speedCoefficient = null)
		{
			// Both overloads do nothing to the camera target when camTarget is null, which is its
			// state before LoadAdditionalContent runs.
			if (camTarget != null)
			{
				camTarget.PanAwayToOffset(y, speedCoefficient);
				OnPanAway?.Invoke();
				panningAway = true;
			}
		}

		public void PanAwayToOffset(Vector2 target, float? speedCoefficient = null)
		{
			if (camTarget != null)
			{
				camTarget.PanAwayToOffset(target);
				OnPanAway?.Invoke();
				panningAway = true;
			}

			// The speed coefficient becomes the camera's X and Y weights even when camTarget is
			// null; it is not passed to camTarget here.
			if (speedCoefficient != null)
			{
				screen.Camera.setWeightX(speedCoefficient.Value);
				screen.Camera.setWeightY(speedCoefficient.Value);
			}
		}

		public void SetActiveContainer(string paneName)
		{
			// The container whose spriteID equals paneName is shown against the shared pane and
			// all others are hidden, so an unknown name hides them all.
			foreach (var container in containers)
			{
				if (container.self.spriteID == paneName)
				{
					container.ShowMenu(pane);
				}
				else
				{
					container.HideMenu();
				}
			}
		}

		public void GoToKeyboardOptions(object obj)
		{
			SetMenuGroup("keyboardcontrols");
			SetActiveContainer("pane-3");
		}

		public void GoToControllerOptions(object obj)
		{
			// The error overlay appears, but the controller page still opens afterwards.
			if (Input.gamepadCrashed)
			{
				var okOverLay = screen.MenuSprites["Error message2"].MustGetAnimator<ErrorOverlay>();
				var errMess = "Gamepad drivers crashed. Log created.";
				okOverLay.ShowInstantMessage(Localizer.Lang.GetString(errMess));
			}

			SetMenuGroup("controllercontrols");
			SetActiveContainer("pane-5");

			// The same layout restore as at load, re-applied each time this page opens.
			if (GameInfo.Options.DetectGamePadButtons)
			{
				AutoDetectController(null);
			}
			else
			{
				switch (GameInfo.Options.Controller)
				{
					case SupportedController.Unknown:
						break;
					case SupportedController.Xbox:
						ChangeLayoutToXbox(null);
						break;
					case SupportedController.PS4:
						ChangeLayoutToPS4(null);
						break;
					case SupportedController.Steam:
						ChangeLayoutToSteam(null);
						break;
				}
			}
		}

		public void RevertToDefaultKeySetup(object obj)
		{
			keymapGrid.RevertToDefaultKeySetup();
		}

		public void AutoDetectController(object obj)
		{
			// A GUID equal to the literal below selects the ps4Layer layout, and any other value
			// falls back to the xboxLayer one. Unlike the ChangeLayoutTo handlers, this turns
			// DetectGamePadButtons on, so detection runs again at load and when a pad connects
			// during Update.
			var joystickGUID = GamePad.GetGUIDEXT(PlayerIndex.One);

			if (joystickGUID.Equals("4c05c405"))
			{
				screen.Layers["xboxLayer"].Active = false;
				screen.Layers["ps4Layer"].Active = true;
				controllerGrid.ChangeLayout(ControllerSetup.ps4Setup);
				GameInfo.Options.Controller = SupportedController.PS4;
			}
			else
			{
				// All other controllers count as "Xbox-based".
				screen.Layers["xboxLayer"].Active = true;
				screen.Layers["ps4Layer"].Active = false;
				controllerGrid.ChangeLayout(ControllerSetup.xboxSetup);
				GameInfo.Options.Controller = SupportedController.Xbox;
			}

			screen.Layers["steamLayer"].Active = false;
			GameInfo.Options.DetectGamePadButtons = true;
			GameInfo.Options.Save();
		}

		public void ChangeLayoutToXbox(object obj)
		{
			screen.Layers["xboxLayer"].Active = true;
			screen.Layers["ps4Layer"].Active = false;
			screen.Layers["steamLayer"].Active = false;
			controllerGrid.ChangeLayout(ControllerSetup.xboxSetup);
			GameInfo.Options.Controller = SupportedController.Xbox;
			GameInfo.Options.DetectGamePadButtons = false;
			GameInfo.Options.Save();
		}

		public void ChangeLayoutToPS4(object obj)
		{
			screen.Layers["xboxLayer"].Active = false;
			screen.Layers["ps4Layer"].Active = true;
			screen.Layers["steamLayer"].Active = false;
			// This is the only shown call that passes true as ChangeLayout's second argument.
			controllerGrid.ChangeLayout(ControllerSetup.ps4Setup, true);
			GameInfo.Options.Controller = SupportedController.PS4;
			GameInfo.Options.DetectGamePadButtons = false;
			GameInfo.Options.Save();
		}

		public void ChangeLayoutToSteam(object obj)
		{
			screen.Layers["xboxLayer"].Active = false;
			screen.Layers["ps4Layer"].Active = false;
			screen.Layers["steamLayer"].Active = true;
			controllerGrid.ChangeLayout(ControllerSetup.steamSetup);
			GameInfo.Options.Controller = SupportedController.Steam;
			GameInfo.Options.DetectGamePadButtons = false;
			GameInfo.Options.Save();
		}

		public void ChangeLayoutToQwerty(object obj)
		{
			keymapGrid.SetLayout(KeySetup.qwertySetup);
		}

		public void ChangeLayoutToAzerty(object obj)
		{
			keymapGrid.SetLayout(KeySetup.azertySetup);
		}

		public void ChangeLayoutToLeftHanded(object obj)
		{
			keymapGrid.SetLayout(KeySetup.autocodeLHSetup);
		}

		public void AutoDetectKeyboardLayout(object obj)
		{
			keymapGrid.SetLayout(KeySetup.autocodeSetup);
		}

		public void PreviousResolution(object obj)
		{
			var resChoice = screen.MenuSprites["ResolutionInput"].MustGetAnimator<ResolutionLabel>();
			resChoice.Previous();
		}

		public void NextResolution(object obj)
		{
			var resChoice = screen.MenuSprites["ResolutionInput"].MustGetAnimator<ResolutionLabel>();
			resChoice.Next();
		}

		public void SetResolution(object obj)
		{
			// Captures the current resolution before changing it so that the confirmation popup
			// can revert to it.
			var beforeResolution = Config.Resolution.AsPoint();

			var resChoice = screen.MenuSprites["ResolutionInput"].MustGetAnimator<ResolutionLabel>();
			var chosenResolution = resChoice.CurrentChoice;

			// The new resolution is applied at once but written to Config only when the popup's
			// ConfirmAction runs. RevertResolutionAction restores the captured size without saving
			// anything.
			GameInfo.ScreenManager.ChangeResolution(chosenResolution.Width, chosenResolution.Height);
			var cache = TextureHandler.CreateAssetCache("confirmCache", false);

			var menu = new PopupMenuScreen("Menus/confirmResolution", cache);
			var controller = (ConfirmResolutionController)menu.Controller;
			controller.ConfirmAction = () =>
										{
											ConfirmResolution(chosenResolution.Width, chosenResolution.Height);
										};
			controller.RevertResolutionAction = () =>
												{
													RevertResolution(beforeResolution.X, beforeResolution.Y);
												};

			GameInfo.ScreenManager.AddScreen(menu);
		}

		void ConfirmResolution(int width, int height)
		{
			Config.Resolution = new Vector2(width, height);
			Config.Save();
		}

		void RevertResolution(int width, int height)
		{
			GameInfo.ScreenManager.ChangeResolution(width, height);
		}

		public void PanInFromLeft()
		{
			camTarget.PanInFromSide(false);
			PanIn();
		}

		public void PanInFromRight()
		{
			camTarget.PanInFromSide(true);
			PanIn();
		}

		public void RemoveBackButton()
		{
			var backButton = screen.MenuSprites.GetMaybe("Back to main menu");

			if (backButton.HasValue)
			{
				var back = backButton.Value;
				back.destroy();
			}

			screen.MenuSprites["VersionText"].GetAnimator<VersionText>().Disabled = true;
		}

		public void PanIn(Vector2 fromOffset, Vector2 toOffset, float? speedCoefficient = null)
		{
			camTarget.PanIn(fromOffset, toOffset);
			PanIn();

			if (speedCoefficient != null)
			{
				screen.Camera.setWeightX(speedCoefficient.Value);
				screen.Camera.setWeightY(speedCoefficient.Value);
			}
		}

		public void PanInFromBottom()
		{
			camTarget.PanInFromBottom();
			PanIn();
		}

		/// <summary>
		/// Shared by every pan-in entry point. It returns to the gameplay group and the first tab,
		/// hides all containers and clears panningAway, which cancels a pending removal.
		/// </summary>
		void PanIn()
		{
			VersionText.Show = true;
			SetMenuGroup("gameplay");
			panningAway = false;
			selected = 0;
			foreach (var container in containers)
				container.HideMenu();

			foreach (var tab in tabs)
				tab.Unselect();

			// Matches selected = 0 only if the Gameplay tab was the first one registered.
			var tabibs = screen.MenuSprites["Gameplay"].MustGetAnimator<Tab>();
			tabibs.Select();
		}

		public void ToggleFullScreen(MenuSpriteAnimator sa)
		{
			// The cast throws if the sender is not an IOptionCheckbox.
			var opt = (IOptionCheckbox)sa;
			Config.FullScreen = opt.isChecked;
		}

		public void ToggleVSync(MenuSpriteAnimator sa)
		{
			var opt = (IOptionCheckbox)sa;
			GameInfo.Options.EnableVSync = opt.isChecked;
			GameInfo.Options.Save();
		}


		/// <summary>
		/// Fields are searched before properties, so a field wins on a name clash. The value is
		/// cast to bool, which throws if the member holds another type, and an unknown name throws
		/// ArgumentException.
		/// </summary>
		public bool ShouldBeChecked(IOptionCheckbox checkbox)
		{
			string option = checkbox.optionName;

			foreach (var field in fields)
			{
				if (field.Name == option)
					return (bool)field.GetValue(GameInfo.Options);
			}

			foreach (var prop in properties)
			{
				if (prop.Name == option)
					return (bool)prop.GetValue(GameInfo.Options, null);
			}

			throw new ArgumentException("The field or property " + option + " was not found.");
		}

		/// <summary>
		/// Writes isChecked to every field and property whose name matches optionName, then saves.
		/// An unknown name writes nothing but still saves.
		/// </summary>
		public void CheckOption(IOptionCheckbox checkbox)
		{
			string option = checkbox.optionName;

			foreach (var field in fields)
			{
				if (field.Name == option)
					field.SetValue(GameInfo.Options, checkbox.isChecked);
			}

			foreach (var prop in properties)
			{
				if (prop.Name == option)
					prop.SetValue(GameInfo.Options, checkbox.isChecked, null);
			}

			GameInfo.Options.Save();
		}

		public void NextAimArcOption(object obj)
		{
			var multipleChoiceLabel = screen.MenuSprites["AimArcChoice"].MustGetAnimator<MultipleChoiceLabel>();
			multipleChoiceLabel.NextChoice();
			SetAimArcChoice(multipleChoiceLabel.CurrentChoice);
		}

		public void PreviousAimArcOption(object obj)
		{
			var multipleChoiceLabel = screen.MenuSprites["AimArcChoice"].MustGetAnimator<MultipleChoiceLabel>();
			multipleChoiceLabel.PreviousChoice();
			SetAimArcChoice(multipleChoiceLabel.CurrentChoice);
		}

		/// <summary>
		/// Maps the two flags to a label: enabled with hiding gives "Only when throwing", enabled
		/// without hiding gives "Always", and disabled gives "Never" whatever the hide flag says.
		/// </summary>
		string GetAimArcChoiceFromOptions()
		{
			if (GameInfo.Options.AimArcEnabled)
			{
				if (GameInfo.Options.HideAimArcWhileNotThrowing)
				{
					return "Only when throwing";
				}
				else if (!GameInfo.Options.HideAimArcWhileNotThrowing)
				{
					return "Always";
				}
			}

			return "Never";
		}

		void SetAimArcChoice(string choice)
		{
			// Reverse of GetAimArcChoiceFromOptions, where "Never" also sets the hide flag to
			// true. A string matching no case changes and saves nothing.
			switch (choice)
			{
				case "Only when throwing":
					GameInfo.Options.HideAimArcWhileNotThrowing = true;
					GameInfo.Options.AimArcEnabled = true;
					GameInfo.Options.Save();
					return;
				case "Always":
					GameInfo.Options.HideAimArcWhileNotThrowing = false;
					GameInfo.Options.AimArcEnabled = true;
					GameInfo.Options.Save();
					return;
				case "Never":
					GameInfo.Options.HideAimArcWhileNotThrowing = true;
					GameInfo.Options.AimArcEnabled = false;
					GameInfo.Options.Save();
					return;
			}
		}

		/// <summary>
		/// These checkbox handlers each write one Options flag and save.
		/// </summary>
		public void CheckAimArc(IOptionCheckbox checkbox)
		{
			GameInfo.Options.AimArcEnabled = checkbox.isChecked;
			GameInfo.Options.Save();
		}

		public void CheckLockCursor(IOptionCheckbox checkbox)
		{
			GameInfo.Options.KeepMouseInsideWindow = checkbox.isChecked;
			GameInfo.Options.Save();
		}

		public void CheckHideAimArcWhenNotThrowing(IOptionCheckbox checkbox)
		{
			GameInfo.Options.HideAimArcWhileNotThrowing = checkbox.isChecked;
			GameInfo.Options.Save();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			cursor.Update(parent);

			var resBtn = screen.MenuSprites["SetResolutionButton"].MustGetAnimator<TexturedButton>();
			// The resolution button is inactive in windowed mode, and its tooltip either explains
			// that or names the default.
			resBtn.Inactive = !Config.FullScreen;
			if (resBtn.highlighted)
			{
				var resTooltip = !Config.FullScreen ? "Resolution change not supported in windowed mode. " : "1280x720 is the default.";
				// The tooltip follows the mouse in mouse mode and sits at the button otherwise.
				var pos = Input.mouseControl ? Input.adjustedMousePos.AsPoint() : resBtn.self.Position;
				tooltip.Show(resTooltip, pos.X, pos.Y);
			}

			var autoCtrl = screen.MenuSprites["AutoControllerButton"].MustGetAnimator<TexturedButton>();
			if (autoCtrl.highlighted)
			{
				var pos = Input.mouseControl ? Input.adjustedMousePos.AsPoint() : autoCtrl.self.Position;
				tooltip.Show("Will attempt to auto-detect your controller.", pos.X, pos.Y);
			}

			// The tooltip code above runs on every Update. Tab switching, Back handling, input
			// pinning and screen removal below run only while active.
			if (!active) return;
			var state = Input.State;

			// Stays 0 in mouse mode and becomes 1 otherwise. The lt and rt alpha values step
			// toward it by 0.05 per Update.
			var gridAlpha = 0.0f;
			if (Input.mouseControl)
			{

				// In mouse mode a tab is selected by releasing the left button over it, and the
				// loop stops at the first match.
				for (var i = 0; i < tabs.Count; ++i)
				{
					var tab = tabs[i];
					if (tab.highlighted && state.LeftMouseReleased)
					{
						selected = i;
						foreach (var s in tabs)
							s.Unselect();

						tab.Select();
						break;
					}
				}

				if (!EnteredNestedMenu)
				{
					if (state.BPressed || state.BackPressed)
					{
						Return(null);
					}
				}
			}
			else
			{
				gridAlpha = 1.0f;
				int pre = selected;

				// If both buttons are pressed in the same frame, the two steps cancel and the
				// selection stays put.
				if (PressedRightShoulderButton())
				{
					selected++;
				}

				if (PressedLeftShoulderButton())
				{
					selected--;
				}

				if (selected < 0)
					selected = tabs.Count - 1;

				if (selected >= tabs.Count)
					selected = 0;

				if (!EnteredNestedMenu)
				{
					if (state.BPressed || state.BackPressed)
					{
						Return(null);
					}
				}

				// Tabs are reselected only when the index actually changed, which avoids resetting
				// them every frame.
				if (selected != pre)
				{
					foreach (var s in tabs)
						s.Unselect();

					tabs[selected].Select();
				}
			}

			// The local copy keeps the last frame's state while the field is advanced for the next
			// frame.
			var prevState = this.prevState;
			var currState = GamePad.GetState(PlayerIndex.One);
			this.prevState = currState;

			// When a pad newly connects while auto-detection is on and a pad layout is showing,
			// the layout is picked again as in AutoDetectController, but Options is neither
			// changed nor saved here.
			if (GameInfo.Options.DetectGamePadButtons)
			{
				if (screen.Layers["ps4Layer"].Active || screen.Layers["xboxLayer"].Active)
				{
					if (currState.IsConnected && !prevState.IsConnected)
					{
						var joystickGUID = GamePad.GetGUIDEXT(PlayerIndex.One);

						if (joystickGUID.Equals("4c05c405"))
						{
							screen.Layers["xboxLayer"].Active = false;
							screen.Layers["ps4Layer"].Active = true;
							controllerGrid.ChangeLayout(ControllerSetup.ps4Setup);
						}
						else
						{
							screen.Layers["xboxLayer"].Active = true;
							screen.Layers["ps4Layer"].Active = false;
							controllerGrid.ChangeLayout(ControllerSetup.xboxSetup);
						}
					}
				}
			}

			lt.Alpha = Utility.StepTowards(lt.Alpha, 0.05f, gridAlpha);
			rt.Alpha = Utility.StepTowards(rt.Alpha, 0.05f, gridAlpha);

			// While any registered input is selected, the internal mouse is held at the screen
			// center and the crosshair alpha is set below zero.
			var isAnyInputSelected = false;
			foreach (var input in inputs)
			{
				if (input.selected)
				{
					isAnyInputSelected = true;
					break;
				}
			}

			TextureSprite crosshair = screen.Camera.CrossHairSprite;
			if (isAnyInputSelected)
			{
				var center = (GameInfo.GameResolution / 2).AsPoint();
				Input.SetInternalMousePosition(center.X, center.Y);

				crosshair.Alpha = -0.5f;
			}
			else
			{
				crosshair.Alpha = 1.0f;
			}

			// Removal waits until the pane is out of the camera view, so the pan-away movement
			// completes first. OnRemoveScreen runs before the screen is removed.
			if (panningAway && !pane.self.IsInsideView(screen.Camera))
			{
				OnRemoveScreen?.Invoke();
				screen.ScreenManager.RemoveScreen(screen);
			}

			// Re-synced every frame so that the checkbox reflects Config.FullScreen however that
			// value was changed.
			fullScreenToggle.isChecked = Config.FullScreen;
		}

		bool PressedLeftShoulderButton()
		{
			// The conditional operator binds more loosely than ||, so the whole OR expression is
			// the false branch: only the trigger counts when UseTriggerButtons is set, and either
			// button counts otherwise.
			return UseTriggerButtons ? Input.State.LTPressed : Input.State.LBPressed || Input.State.LTPressed;
		}

		bool PressedRightShoulderButton()
		{
			return UseTriggerButtons ? Input.State.RTPressed : Input.State.RBPressed || Input.State.RTPressed;
		}
	}
}
