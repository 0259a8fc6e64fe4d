/*
 * Samples the keyboard, mouse and four gamepads each frame and folds them into per-player
 * GameButtons records. It publishes those records as a fresh Input instance in the static State.
 * UpdateCurrentInputs reads the devices and decides whether mouse-and-keyboard or gamepad is in
 * control. It then calls UpdateButtons, builds the new State, and positions the cursor: either
 * from the real mouse, or, under gamepad control, orbiting the hero or snapped to a focused enemy.
 * Instance properties compare the captured p1 against the static lastButtonsP1 to find edges, so
 * UpdateLastInputs has to run after each frame's reads or Pressed/Released results stay true.
 * Keyboard queries pass through the shared RemappedKeyState, and remap changes are persisted
 * through GameInfo.Options.Save.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Localization;

namespace Owlboy.GameMovements
{
    public partial class Input
	{
		/// <summary>
		/// Cursor position in game screen units. Under mouse control it is derived from the window
		/// mouse. Under gamepad control it is set from the stick angle or the focused enemy
		/// instead.
		/// </summary>
		public static Vector2 mousePos = new Vector2(0f, 0f);
		/// <summary>
		/// mousePos converted to world coordinates by dividing by the layer scale and adding the
		/// camera's top-left corner.
		/// </summary>
		public static Vector2 adjustedMousePos;
		public static Vector2 oldMousePos = new Vector2(0f, 0f);
		/// <summary>
		/// Only refreshed while mouse control is active, so under gamepad control it stays equal to
		/// oldMouseWheel once UpdateLastInputs runs, and the wheel cannot set RB or LB.
		/// </summary>
		public static int mouseWheel = 0;
		public static int oldMouseWheel = 0;
		/// <summary>
		/// Under mouse control a speech bubble advances on release edges (Space, LT, X, A, B), or
		/// while V is held when debugging is enabled. Under gamepad control it advances while RB is
		/// held or on press edges of X, A or B.
		/// </summary>
		public bool ContinueSpeechBubble
		{
			get
			{
				if (mouseControl)
				{
					bool debugContinue = GameInfo.Options.EnableDebugging && State.KeyHeld(Keys.V);
					return KeyReleased(Keys.Space) || LTReleased || XReleased || AReleased || BReleased || debugContinue;
				}
				return RB || XPressed || APressed || BPressed;
			}
		}

		/// <summary>
		/// The gamepad skips while LB is held. Keyboard mode needs a fresh press of F, so holding F
		/// does not skip repeatedly.
		/// </summary>
		public bool SkipCutscene
		{
			get
			{
				if (!mouseControl)
				{
					return LB;
				}
				return KeyPressed(Keys.F);
			}
		}

		/// <summary>
		/// Stick or key direction and the d-pad both count, so either source alone makes the
		/// direction read as held.
		/// </summary>
		public bool Right
		{
			get
			{
				return p1.right == ButtonState.Pressed || p1.dpadRight == ButtonState.Pressed;
			}
		}

		public bool Left
		{
			get
			{
				return p1.left == ButtonState.Pressed || p1.dpadLeft == ButtonState.Pressed;
			}
		}

		public bool Up
		{
			get
			{
				return p1.up == ButtonState.Pressed || p1.dpadUp == ButtonState.Pressed;
			}
		}

		public bool Down
		{
			get
			{
				return p1.down == ButtonState.Pressed || p1.dpadDown == ButtonState.Pressed;
			}
		}

		/// <summary>
		/// True only on the frame a source goes from Released to Pressed. Each source is checked on
		/// its own, so tapping the d-pad while the stick is already held still fires.
		/// </summary>
		public bool RightPressed
		{
			get
			{
				return p1.right == ButtonState.Pressed && lastButtonsP1.right == ButtonState.Released || (p1.dpadRight == ButtonState.Pressed && lastButtonsP1.dpadRight == ButtonState.Released);
			}
		}

		public bool LeftPressed
		{
			get
			{
				return p1.left == ButtonState.Pressed && lastButtonsP1.left == ButtonState.Released || (p1.dpadLeft == ButtonState.Pressed && lastButtonsP1.dpadLeft == ButtonState.Released);
			}
		}
		public bool UpPressed
		{
			get
			{
				return p1.up == ButtonState.Pressed && lastButtonsP1.up == ButtonState.Released || (p1.dpadUp == ButtonState.Pressed && lastButtonsP1.dpadUp == ButtonState.Released);
			}
		}

		/// <summary>
		/// Mirrors UpJustPressed: true on the frame either the stick/key direction or the d-pad
		/// goes from Pressed to Released.
		/// </summary>
		public bool UpReleased
		{
			get
			{
				return p1.up == ButtonState.Released && lastButtonsP1.up == ButtonState.Pressed || (p1.dpadUp == ButtonState.Released && lastButtonsP1.dpadUp == ButtonState.Pressed);
			}
		}

		public bool DownPressed
		{
			get
			{
				return p1.down == ButtonState.Pressed && lastButtonsP1.down == ButtonState.Released || (p1.dpadDown == ButtonState.Pressed && lastButtonsP1.dpadDown == ButtonState.Released);
			}
		}

		public bool DownReleased
		{
			get
			{
				return p1.down == ButtonState.Released && lastButtonsP1.down == ButtonState.Pressed || (p1.dpadDown == ButtonState.Released && lastButtonsP1.dpadDown == ButtonState.Pressed);
			}
		}

		/// <summary>
		/// UpdateButtons raises the double-tap flags only on the single frame the second press
		/// lands inside the 15-update window.
		/// </summary>
		public bool LeftDoubleTapped
		{
			get
			{
				return p1.doubleTapLeft == ButtonState.Pressed;
			}
		}

		public bool RightDoubleTapped
		{
			get
			{
				return p1.doubleTapRight == ButtonState.Pressed;
			}
		}

		public bool DownDoubleTapped
		{
			get
			{
				return p1.doubleTapDown == ButtonState.Pressed;
			}
		}

		public bool UpDoubleTapped
		{
			get
			{
				return p1.doubleTapUp == ButtonState.Pressed;
			}
		}

		/// <summary>
		/// The DPad properties read only the d-pad field, ignoring stick and arrow keys.
		/// </summary>
		public bool DPadRight
		{
			get
			{
				return p1.dpadRight == ButtonState.Pressed;
			}
		}

		public bool DPadLeft
		{
			get
			{
				return p1.dpadLeft == ButtonState.Pressed;
			}
		}

		public bool DPadUp
		{
			get
			{
				return p1.dpadUp == ButtonState.Pressed;
			}
		}

		public bool DPadDown
		{
			get
			{
				return p1.dpadDown == ButtonState.Pressed;
			}
		}

		public bool DPadRightPressed
		{
			get
			{
				return p1.dpadRight == ButtonState.Pressed && lastButtonsP1.dpadRight == ButtonState.Released;
			}
		}

		public bool DPadLeftPressed
		{
			get
			{
				return p1.dpadLeft == ButtonState.Pressed && lastButtonsP1.dpadLeft == ButtonState.Released;
			}
		}

		public bool DPadUpPressed
		{
			get
			{
				return p1.dpadUp == ButtonState.Pressed && lastButtonsP1.dpadUp == ButtonState.Released;
			}
		}

		public bool DPadDownPressed
		{
			get
			{
				return p1.dpadDown == ButtonState.Pressed && lastButtonsP1.dpadDown == ButtonState.Released;
			}
		}

		/// <summary>
		/// X is set by either the left mouse button or pad X, so LeftMouse also reads true for a
		/// gamepad X press; RightMouse likewise combines the right mouse button with pad B.
		/// </summary>
		public bool LeftMouse
		{
			get
			{
				return X;
			}
		}

		public bool RightMouse
		{
			get
			{
				return B;
			}
		}

		public bool LeftMousePressed
		{
			get
			{
				return XPressed;
			}
		}

		public bool RightMousePressed
		{
			get
			{
				return BPressed;
			}
		}

		public bool LeftMouseReleased
		{
			get
			{
				return XReleased;
			}
		}

		public bool RightMouseReleased
		{
			get
			{
				return BReleased;
			}
		}

		public bool X
		{
			get
			{
				return p1.X == ButtonState.Pressed;
			}
		}

		/// <summary>
		/// When GameInfo.TurboSpammingButtons is set, this and every other edge property that
		/// checks it returns true on every frame regardless of input. Start, Back, d-pad and
		/// stick-button edges do not check it.
		/// </summary>
		public bool XPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.X == ButtonState.Pressed && lastButtonsP1.X == ButtonState.Released);
			}
		}

		public bool XReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.X == ButtonState.Released && lastButtonsP1.X == ButtonState.Pressed);
			}
		}

		public bool Y
		{
			get
			{
				return p1.Y == ButtonState.Pressed;
			}
		}

		public bool YReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.Y == ButtonState.Released && lastButtonsP1.Y == ButtonState.Pressed);
			}
		}

		public bool YPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.Y == ButtonState.Pressed && lastButtonsP1.Y == ButtonState.Released);
			}
		}

		public bool A
		{
			get
			{
				return p1.A == ButtonState.Pressed;
			}
		}

		public bool AReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.A == ButtonState.Released && lastButtonsP1.A == ButtonState.Pressed);
			}
		}

		public bool APressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.A == ButtonState.Pressed && lastButtonsP1.A == ButtonState.Released);
			}
		}

		public bool B
		{
			get
			{
				return p1.B == ButtonState.Pressed;
			}
		}

		public bool BReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.B == ButtonState.Released && lastButtonsP1.B == ButtonState.Pressed);
			}
		}

		public bool BPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.B == ButtonState.Pressed && lastButtonsP1.B == ButtonState.Released);
			}
		}

		public bool RT
		{
			get
			{
				return p1.RT == ButtonState.Pressed;
			}
		}

		public bool RTPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.RT == ButtonState.Pressed && lastButtonsP1.RT == ButtonState.Released);
			}
		}

		public bool RTReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.RT == ButtonState.Released && lastButtonsP1.RT == ButtonState.Pressed);
			}
		}

		public bool RB
		{
			get
			{
				return p1.RB == ButtonState.Pressed;
			}
		}

		public bool RBPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.RB == ButtonState.Pressed && lastButtonsP1.RB == ButtonState.Released);
			}
		}

		public bool RBReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.RB == ButtonState.Released && lastButtonsP1.RB == ButtonState.Pressed);
			}
		}

		public bool LT
		{
			get
			{
				return p1.LT == ButtonState.Pressed;
			}
		}

		public bool LTPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.LT == ButtonState.Pressed && lastButtonsP1.LT == ButtonState.Released);
			}
		}

		public bool LTReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.LT == ButtonState.Released && lastButtonsP1.LT == ButtonState.Pressed);
			}
		}

		/// <summary>
		/// A larger scroll value than last frame counts as down here, and a smaller one as up
		/// below. These read MouseState directly, so they work whatever mouseControl is.
		/// </summary>
		public bool MouseScrolledDown
		{
			get
			{
				return mouseState.ScrollWheelValue > lastMouseState.ScrollWheelValue;
			}
		}

		public bool MouseScrolledUp
		{
			get
			{
				return mouseState.ScrollWheelValue < lastMouseState.ScrollWheelValue;
			}
		}

		public bool LB
		{
			get
			{
				return p1.LB == ButtonState.Pressed;
			}
		}

		public bool LBPressed
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.LB == ButtonState.Pressed && lastButtonsP1.LB == ButtonState.Released);
			}
		}

		public bool LBReleased
		{
			get
			{
				return GameInfo.TurboSpammingButtons || (p1.LB == ButtonState.Released && lastButtonsP1.LB == ButtonState.Pressed);
			}
		}

		public bool Start
		{
			get
			{
				return p1.start == ButtonState.Pressed;
			}
		}

		/// <summary>
		/// Start and Back edges ignore TurboSpammingButtons, so they still need a real press.
		/// </summary>
		public bool StartPressed
		{
			get
			{
				return p1.start == ButtonState.Pressed && lastButtonsP1.start == ButtonState.Released;
			}
		}

		public bool Back
		{
			get
			{
				return p1.back == ButtonState.Pressed;
			}
		}

		public bool BackPressed
		{
			get
			{
				return p1.back == ButtonState.Pressed && lastButtonsP1.back == ButtonState.Released;
			}
		}

		public bool BackReleased
		{
			get
			{
				return p1.back == ButtonState.Released && lastButtonsP1.back == ButtonState.Pressed;
			}
		}

		public bool ThumbStickLeftPressed
		{
			get
			{
				return p1.stickButtonL == ButtonState.Pressed && lastButtonsP1.stickButtonL == ButtonState.Released;
			}
		}

		public bool ThumbStickRightPressed
		{
			get
			{
				return p1.stickButtonR == ButtonState.Pressed && lastButtonsP1.stickButtonR == ButtonState.Released;
			}
		}

		public bool DodgeBtnPressed
		{
			get
			{
				return p1.dodgeBtn == ButtonState.Pressed && lastButtonsP1.dodgeBtn == ButtonState.Released;
			}
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this is (mouseControl &amp;&amp; LeftMouse) || A:
		/// pad A skips in either mode.
		/// </summary>
		public bool SkipBtn
		{
			get
			{
				return mouseControl && LeftMouse || A;
			}
		}

		public bool DodgeBtn
		{
			get
			{
				return p1.dodgeBtn == ButtonState.Pressed;
			}
		}

		/// <summary>
		/// Physical keys are reported under their default identities; RawKeys gives the
		/// untranslated physical keys.
		/// </summary>
		public Keys[] PressedKeys
		{
			get
			{
				return Input.keyState.GetPressedKeys();
			}
		}

		public Keys[] RawKeys
		{
			get
			{
				return Input.keyState.GetRawKeys();
			}
		}

		/// <summary>
		/// Edge test: the key must be down in the current snapshot and up in the previous one that
		/// SetState kept.
		/// </summary>
		public bool KeyPressed(Keys key)
		{
			return Input.keyState.IsKeyDown(key) && Input.keyState.LastKeyState.IsKeyUp(key);
		}

		public bool KeyHeld(Keys key)
		{
			return Input.keyState.IsKeyDown(key);
		}

		public bool KeyReleased(Keys key)
		{
			return Input.keyState.IsKeyUp(key) && Input.keyState.LastKeyState.IsKeyDown(key);
		}

		/// <summary>
		/// Reads the raw mouse state, bypassing the folding of mouse buttons into X, Y and B. Enum
		/// values outside the three cases return false.
		/// </summary>
		public bool MouseButtonHeld(MouseButton mouseButton)
		{
			switch (mouseButton)
			{
			case MouseButton.Left:
				return mouseState.LeftButton == ButtonState.Pressed;
			case MouseButton.Right:
				return mouseState.RightButton == ButtonState.Pressed;
			case MouseButton.Middle:
				return mouseState.MiddleButton == ButtonState.Pressed;
			default:
				return false;
			}
		}

		public bool MouseButtonReleased(MouseButton mouseButton)
		{
			switch (mouseButton)
			{
			case MouseButton.Left:
				return mouseState.LeftButton == ButtonState.Released && lastMouseState.LeftButton == ButtonState.Pressed;
			case MouseButton.Right:
				return mouseState.RightButton == ButtonState.Released && lastMouseState.RightButton == ButtonState.Pressed;
			case MouseButton.Middle:
				return mouseState.MiddleButton == ButtonState.Released && lastMouseState.MiddleButton == ButtonState.Pressed;
			default:
				return false;
			}
		}

		public bool MouseButtonPressed(MouseButton mouseButton)
		{
			switch (mouseButton)
			{
			case MouseButton.Left:
				return mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released;
			case MouseButton.Right:
				return mouseState.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Released;
			case MouseButton.Middle:
				return mouseState.MiddleButton == ButtonState.Pressed && lastMouseState.MiddleButton == ButtonState.Released;
			default:
				return false;
			}
		}

		/// <summary>
		/// Raw player-one pad queries with last-frame comparison, independent of the GameButtons
		/// mapping and of TurboSpammingButtons.
		/// </summary>
		public bool CheckButtonP1(Buttons button)
		{
			return padState.IsButtonDown(button);
		}

		public bool CheckButtonReleasedP1(Buttons button)
		{
			return !padState.IsButtonDown(button) && lastPadState.IsButtonDown(button);
		}

		public bool CheckButtonPressedP1(Buttons button)
		{
			return padState.IsButtonDown(button) && !lastPadState.IsButtonDown(button);
		}

		/// <summary>
		/// Current raw device states, refreshed in UpdateCurrentInputs; the last* copies are filled
		/// by UpdateLastInputs for edge detection.
		/// </summary>
		public static Microsoft.Xna.Framework.Input.MouseState mouseState;
		public static Microsoft.Xna.Framework.Input.MouseState lastMouseState;
		public static Microsoft.Xna.Framework.Input.GamePadState padState;
		public static Microsoft.Xna.Framework.Input.GamePadState lastPadState;

		public static Microsoft.Xna.Framework.Input.GamePadState padStateP2;
		public static Microsoft.Xna.Framework.Input.GamePadState lastPadStateP2;

		public static Microsoft.Xna.Framework.Input.GamePadState padStateP3;
		public static Microsoft.Xna.Framework.Input.GamePadState lastPadStateP3;

		public static Microsoft.Xna.Framework.Input.GamePadState padStateP4;
		public static Microsoft.Xna.Framework.Input.GamePadState lastPadStateP4;

		/// <summary>
		/// Per-instance stick vectors captured when the State is built.
		/// </summary>
		public Vector2 LeftThumbstick;
		public Vector2 RightThumbstick;

		public Vector2 LeftThumbstickP2;
		public Vector2 RightThumbstickP2;

		public Vector2 LeftThumbstickP3;
		public Vector2 RightThumbstickP3;

		public Vector2 LeftThumbstickP4;
		public Vector2 RightThumbstickP4;

		/// <summary>
		/// Rebuilt from default every UpdateButtons call, so a field stays Pressed only while some
		/// source keeps setting it.
		/// </summary>
		public static GameButtons buttonsP1;

		public static GameButtons lastButtonsP1;

		public static GameButtons buttonsP2;

		public static GameButtons lastButtonsP2;

		public static GameButtons buttonsP3;

		public static GameButtons lastButtonsP3;

		public static GameButtons buttonsP4;

		public static GameButtons lastButtonsP4;

		/// <summary>
		/// Because UpdateButtons assigns fields on default(GameButtons), GameButtons is a struct.
		/// p1 is therefore a copy taken at construction, and later frames do not change a State
		/// that was already built.
		/// </summary>
		private GameButtons p1;

		private GameButtons p2;

		private GameButtons p3;

		private GameButtons p4;

		/// <summary>
		/// One shared instance, so a remap affects every keyboard query in the class.
		/// </summary>
		private static readonly RemappedKeyState keyState = new RemappedKeyState();
		
		private static CameraMovement cam;

		/// <summary>
		/// Recomputed every update; mouseControlLast lets UpdateCurrentInputs show the keyboard or
		/// controller notification only on the frame the mode flips.
		/// </summary>
		public static bool mouseControl = true;

		public static bool mouseControlLast = true;

		/// <summary>
		/// Keeps mouse control even while a pad is connected; connection changes then produce
		/// messages instead of mode switches.
		/// </summary>
		public static bool forceMouseAndKeyboard;

		/// <summary>
		/// One-shot flag: cleared at the end of each update that gets past the inactive-window
		/// return.
		/// </summary>
		public static bool suppressGamepadChangeMessage;

		public static bool controllerConnected;

		public static bool controllerConnectedLast;

		/// <summary>
		/// Offset subtracted and scale divided out when converting the window mouse position to
		/// game screen units.
		/// </summary>
		private static int _xOffset;

		private static int _yOffset;

		private static float _scale = 1f;

		/// <summary>
		/// Radians; direction of the gamepad cursor around the aiming sprite. oldMouseAngle
		/// restores it when the stick is released.
		/// </summary>
		private static float currentMouseAngle;

		private static float oldMouseAngle;

		/// <summary>
		/// Updates left in each direction's double-tap window: set to 15 by a first press and
		/// stepped toward zero once per UpdateButtons.
		/// </summary>
		private static int tapLeftCooldown;

		private static int tapRightCooldown;

		private static int tapUpCooldown;

		private static int tapDownCooldown;

		/// <summary>
		/// Replaced with a new instance by each UpdateCurrentInputs. It is null before the first
		/// call, which is why that call is never skipped.
		/// </summary>
		public static Input State;

		private static ScaledSpriteBatch currentBatch;

		public static Level ActiveLevel;

		/// <summary>
		/// Both camera and cam name the same field.
		/// </summary>
		public static CameraMovement camera
		{
			get
			{
				return cam;
			}
			set
			{
				cam = value;
			}
		}

		/// <summary>
		/// Empty under mouse control or before options are loaded.
		/// </summary>
		public static string controllerName
		{
			get
			{
				if (!mouseControl)
				{
					if (GameInfo.Options != null)
					{
						return GameInfo.Options.ControllerName;
					}
					return "";
				}
				return "";
			}
		}

		/// <summary>
		/// Assigned in each update that has a hero; updates without one keep the previous value.
		/// </summary>
		public static Sprite FocusedEnemy
		{
			get;
			private set;
		}

		public static bool P2active;

		/// <summary>
		/// Once set by GetGamePadState, later pad reads return a default, disconnected state, and
		/// mouseControl stays true.
		/// </summary>
		public static bool gamepadCrashed = false;

		public static EnemyLockOnSystem lockOnSystem;

		public static MouseLockOnSystem mouseLockOn;

		// this is 1p or 2p
		Input(MouseState currentMouseState, GameButtons player1, GameButtons player2, Vector2 mouse, Vector2 leftStick, Vector2 rightStick, Vector2 adjustedMouse, Vector2 leftStickP2, Vector2 rightStickP2)
		{
			// Besides the per-instance copies, construction writes the static mousePos and
			// adjustedMousePos, so building an Input also overwrites the shared cursor fields with
			// the values passed in.
			this.p1 = player1;
			this.LeftThumbstick = leftStick;
			this.RightThumbstick = rightStick;
			this.p2 = player2;
			this.LeftThumbstickP2 = leftStickP2;
			this.RightThumbstickP2 = rightStickP2;
			Input.mousePos = mouse;
			Input.adjustedMousePos = adjustedMouse;
		}

		// this is 4p
		Input(MouseState currentMouseState, GameButtons player1, GameButtons player2, GameButtons player3, GameButtons player4, Vector2 mouse, Vector2 leftStick, Vector2 rightStick, Vector2 adjustedMouse, Vector2 leftStickP2, Vector2 rightStickP2, Vector2 leftStickP3, Vector2 rightStickP3, Vector2 leftStickP4, Vector2 rightStickP4)
		{
			// Same as the two-player form, plus the third and fourth players' buttons and sticks.
			this.p1 = player1;
			this.LeftThumbstick = leftStick;
			this.RightThumbstick = rightStick;

			this.p2 = player2;
			this.LeftThumbstickP2 = leftStickP2;
			this.RightThumbstickP2 = rightStickP2;

			this.p3 = player3;
			this.LeftThumbstickP3 = leftStickP3;
			this.RightThumbstickP3 = rightStickP3;

			this.p4 = player4;
			this.LeftThumbstickP4 = leftStickP4;
			this.RightThumbstickP4 = rightStickP4;

			Input.mousePos = mouse;
			Input.adjustedMousePos = adjustedMouse;
		}

		/// <summary>
		/// Guards against Gamepad to have a working catch on the outer level. 
		/// </summary>
		/// <returns>The state of the gamepad.</returns>
		public static GamePadState GetGamePadState(PlayerIndex index)
		{
			// A default GamePadState reports not connected, so callers see a crashed pad as
			// unplugged.
			var result = new GamePadState();
			if (gamepadCrashed)
				return result;
			// Any exception from the pad read becomes a disconnected state plus one log entry, and
			// the flag stops the same failure from repeating every frame.
			try
			{
				result = GamePad.GetState(index);
			}
			catch (Exception e)
			{
				result = new GamePadState();
				gamepadCrashed = true;
				GameInfo.AddLog("Gamepad crashed with error message: " + e.Message + "\n\n" + e.StackTrace);
			}
			return result;
		}

		public static float GetCurrentMouseAngle()
		{
			return Input.currentMouseAngle;
		}

		/// <summary>
		/// Zeroing the windows makes the next press start a new window instead of counting as a
		/// second tap.
		/// </summary>
		public static void ResetDoubleTap()
		{
			Input.tapLeftCooldown = 0;
			Input.tapRightCooldown = 0;
			Input.tapUpCooldown = 0;
			Input.tapDownCooldown = 0;
		}

		/// <summary>
		/// UpdateCurrentInputs uses both systems without null checks whenever the level has a hero,
		/// so this has to run first for such a level.
		/// </summary>
		public static void InitLockOnSystem(Level level)
		{
			Input.lockOnSystem = new EnemyLockOnSystem(level);
			Input.mouseLockOn = new MouseLockOnSystem(level);
		}

		public static void UpdateCurrentInputs(Level level, ScaledSpriteBatch batch, ScreenManager screenManager)
		{
			// While the window is inactive nothing is sampled and the previous State stays, but
			// the null check lets the first call through so a State exists.
			if (!screenManager.Game.IsActive && Input.State != null)
				return;

			if (level == null)
				level = Input.ActiveLevel;

			Input.currentBatch = batch;

			// The keyboard is handed to keyState before UpdateButtons so remapped key queries see
			// this frame and edge tests see the previous one.
			var keyboardState = Keyboard.GetState();

			Input.mouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();
			Input.padState = Input.GetGamePadState(PlayerIndex.One);
			Input.padStateP2 = Input.GetGamePadState(PlayerIndex.Two);
			Input.padStateP3 = Input.GetGamePadState(PlayerIndex.Three);
			Input.padStateP4 = Input.GetGamePadState(PlayerIndex.Four);

			Input.keyState.SetState(keyboardState);

			var gamepadState = Input.GetGamePadState(PlayerIndex.One);
			bool isConnected = gamepadState.IsConnected;
			controllerConnected = isConnected;
			// Example: pad connected, no crash, not forced → false (gamepad control). Unplugging
			// makes it true, and because it differs from mouseControlLast the keyboard
			// notification is shown once.
			mouseControl = (gamepadCrashed || !isConnected || forceMouseAndKeyboard);
			if (mouseControl != mouseControlLast)
			{
				mouseControlLast = mouseControl;
				if (!suppressGamepadChangeMessage)
				{
					if (mouseControl)
						GameInfo.ScreenManager.ShowKeyboardNotification();

					else
						GameInfo.ScreenManager.ShowControllerNotification();
				}
			}
			else if (controllerConnected != controllerConnectedLast && forceMouseAndKeyboard && !suppressGamepadChangeMessage)
			{
				// Only reached when the mode did not change. With the game forced to keyboard,
				// plugging or unplugging a pad shows a localized message instead of switching
				// modes.
				string msg, followup;

				if (controllerConnected)
				{
					msg = Localizer.Lang.GetString("Gamepad connected, but the game is locked to keyboard.");
					followup = Localizer.Lang.GetString("To unlock, use the keyboard icon on the title screen.");
				}
				else
				{
					msg = Localizer.Lang.GetString("Gamepad disconnected.");
					followup = null;
				}

				GameInfo.ScreenManager.AddMessage(msg);
				if (followup != null)
				{
					GameInfo.ScreenManager.AddMessage(followup);
				}
			}

			// Storing the connection state and clearing the suppression flag on every pass makes a
			// suppression request last exactly one update.
			controllerConnectedLast = controllerConnected;
			suppressGamepadChangeMessage = false;

			gamepadState = Input.GetGamePadState(PlayerIndex.Two);
			// Player two counts as active only with a connected second pad and
			// GameInfo.p2MovementEnabled set.
			Input.P2active = (gamepadState.IsConnected && GameInfo.p2MovementEnabled);

			if (mouseControl)
			{
				Input.mouseWheel = Input.mouseState.ScrollWheelValue;
			}
			// The controller type is re-detected only on the frame pad one goes from disconnected
			// to connected, and only when the option is on. A GUID equal to the literal selects
			// PS4 and any other selects Xbox.
			if (GameInfo.Options.DetectGamePadButtons && Input.padState.IsConnected && !Input.lastPadState.IsConnected)
			{
				if (GamePad.GetGUIDEXT(PlayerIndex.One).Equals("4c05c405"))
				{
					GameInfo.Options.Controller = SupportedController.PS4;
				}
				else
				{
					GameInfo.Options.Controller = SupportedController.Xbox;
				}
			}

			// Buttons are rebuilt before the new State is constructed, so the snapshot carries
			// this frame's values.
			Input.UpdateButtons();
			Vector2 left = Input.padState.ThumbSticks.Left;
			Vector2 right = Input.padState.ThumbSticks.Right;
			Vector2 left2 = Input.padStateP2.ThumbSticks.Left;
			Vector2 right2 = Input.padStateP2.ThumbSticks.Right;

			Vector2 left3 = Input.padStateP2.ThumbSticks.Left;
			Vector2 right3 = Input.padStateP2.ThumbSticks.Right;

			Vector2 left4 = Input.padStateP2.ThumbSticks.Left;
			Vector2 right4 = Input.padStateP2.ThumbSticks.Right;

			Input.State = new Input(Input.mouseState, Input.buttonsP1, Input.buttonsP2, Input.buttonsP3, Input.buttonsP4, Input.mousePos, left, right, Input.adjustedMousePos, left2, right2, left3, right3, left4, right4);
			bool hasHero = level != null && level.heroMove != null;

			if (hasHero)
			{
				// Each mode clears the other mode's lock-on target, so a stale target does not
				// carry over when the player switches between mouse and pad.
				if (mouseControl)
				{
					lockOnSystem.LockedEnemy = null;
					FocusedEnemy = mouseLockOn.GetFocusedSprite();
				}
				else
				{
					mouseLockOn.FocusedSprite = null;
					FocusedEnemy = lockOnSystem.Update();
				}
			}

			if (mouseControl && batch != null)
			{
				Vector2 screenStretch = screenManager.GetScreenStretch();
				// Window pixels to game screen units. Example: mouse X 640,
				// ScaledSpriteBatch.Scale 2, stretch 1, offset 0, scale 1 → 640 / 2 * 1 = 320.
				Input.mousePos = new Vector2((Input.mouseState.X / ScaledSpriteBatch.Scale * screenStretch.X - Input._xOffset) / Input._scale, (Input.mouseState.Y / ScaledSpriteBatch.Scale * screenStretch.Y - Input._yOffset) / Input._scale);
				if (camera != null)
				{
					Vector2 cameraTopLeft = new Vector2(camera.Left(1f), camera.Top(1f));
					float inverseLayerScale = 1f * (1f / batch.layerScale);
					// Example: mousePos (320, 180), layerScale 2, camera top-left (1000, 500) →
					// world (1160, 590).
					Input.adjustedMousePos = new Vector2(Input.mousePos.X * inverseLayerScale + cameraTopLeft.X, Input.mousePos.Y * inverseLayerScale + cameraTopLeft.Y);
					// With a focused enemy the reported cursor snaps to the enemy's centre in
					// screen units. adjustedMousePos keeps the value computed from the real mouse
					// above.
					if (hasHero && FocusedEnemy != null)
					{
						int leftScreenX = Input.camera.getLeftScreenX();
						int topScreenY = Input.camera.getTopScreenY();
						Input.mousePos.X = ((float)FocusedEnemy.CenterX - leftScreenX) * Input.cam.LayerScale;
						Input.mousePos.Y = ((float)FocusedEnemy.CenterY - topScreenY) * Input.cam.LayerScale;
						int mouseDeltaX = Utility.Abs(Input.mouseState.X - Input.lastMouseState.X);
						int mouseDeltaY = Utility.Abs(Input.mouseState.Y - Input.lastMouseState.Y);
						// Either axis jumping by more than 150 pixels in one frame counts as the
						// player pulling away. Until then the OS cursor is pinned to the focused
						// enemy.
						bool pulledAway = mouseDeltaX > 150 || mouseDeltaY > 150;
						// SetMousePosFromMapCoordinates moves the OS cursor onto the enemy, which
						// keeps later per-frame deltas small until the player moves the mouse past
						// the threshold.
						if (FocusedEnemy.EarliestX != FocusedEnemy.X && !pulledAway)
						{
							Input.SetMousePosFromMapCoordinates(level, batch, FocusedEnemy.CenterX, FocusedEnemy.CenterY);
						}
					}
				}
			}
			else
			{
				if (hasHero)
				{
					// Aim originates from the hero, or from the sprite it is carrying if there is
					// one.
					PlatformMovement platformMovement = level.heroMove;
					Sprite sprite = platformMovement.self;
					if (platformMovement.CarryingSprite != null)
					{
						sprite = platformMovement.CarryingSprite;
					}
					// With the right stick centred and no target, the angle is restored and
					// mousePos is left as it was last frame.
					if (Input.padState.ThumbSticks.Right == Vector2.Zero && FocusedEnemy == null)
					{
						currentMouseAngle = oldMouseAngle;
					}
					else
					{
						cam.SetCursorAnimation(CrossHairType.Gunner);
						if (FocusedEnemy != null)
						{
							// The angle points from the aiming sprite to the enemy. The cursor
							// goes to the enemy's lock-on point when its animator offers ILockOn,
							// and to its centre otherwise.
							currentMouseAngle = Geometry.PointDirection(sprite.Center, FocusedEnemy.Center);
							int leftScreenX = Input.camera.getLeftScreenX();
							int topScreenY = Input.cam.getTopScreenY();
							Option<ILockOn> option = FocusedEnemy.TryGetAnimator<ILockOn>();
							if (option.HasValue)
							{
								Vector2 lockOnPoint = option.Value.GetLockOnPoint();
								Input.mousePos.X = (lockOnPoint.X - leftScreenX) * Input.cam.LayerScale;
								Input.mousePos.Y = (lockOnPoint.Y - topScreenY) * Input.cam.LayerScale;
							}
							else
							{
								Input.mousePos.X = ((float)FocusedEnemy.CenterX - leftScreenX) * Input.cam.LayerScale;
								Input.mousePos.Y = ((float)FocusedEnemy.CenterY - topScreenY) * Input.cam.LayerScale;
							}
						}
						else
						{
							// Stick Y is negated because the pad reports up as positive while
							// screen Y grows downward.
							float value = (float)Math.Atan2(-(double)Input.padState.ThumbSticks.Right.Y, Input.padState.ThumbSticks.Right.X);
							float turnDistance = Geometry.TurnDistance(Input.currentMouseAngle, value);
							// Turning is capped at 15 degrees per update. Example: at 0° with the
							// stick pushed to 90°, the angle steps 15, 30, 45, 60, 75, then 90,
							// which is within 15 of the target and is taken exactly.
							if (Utility.Abs(turnDistance) < Utility.ToRadians(15))
							{
								Input.currentMouseAngle = value;
							}
							else
							{
								if (turnDistance < 0f)
								{
									Input.currentMouseAngle -= Utility.ToRadians(15);
								}
								else
								{
									Input.currentMouseAngle += Utility.ToRadians(15);
								}
							}
							// The cursor orbits 128 screen units from a point 32 world units above
							// the sprite's Y. Example: angle 0 puts it 128 units to the right of
							// that point.
							float orbitCenterX = ((float)sprite.X - camera.getLeftScreenX()) * camera.LayerScale;
							float orbitCenterY = (sprite.Y - 32f - camera.getTopScreenY()) * camera.LayerScale;
							Input.mousePos.X = orbitCenterX + (float)(global::System.Math.Cos(Input.currentMouseAngle) * 128.0);
							Input.mousePos.Y = orbitCenterY + (float)(global::System.Math.Sin(Input.currentMouseAngle) * 128.0);
						}
						// Remembering the angle lets a released stick keep the last aim direction.
						Input.oldMouseAngle = Input.currentMouseAngle;
					}
				}
				if (Input.camera != null && batch != null)
				{
					float inverseLayerScale = 1f * (1f / batch.layerScale);
					// In gamepad mode the world position is derived from the synthesized mousePos,
					// using getLeftScreenX/getTopScreenY as the camera corner.
					Input.adjustedMousePos = new Vector2(Input.mousePos.X * inverseLayerScale + Input.camera.getLeftScreenX(), Input.mousePos.Y * inverseLayerScale + Input.camera.getTopScreenY());
				}
			}
		}

		// mark key default as key actual
		// mark key actual as key default
		public static void RemapKey(Keys @default, Keys actual, bool save = true)
		{
			// Passing save as false lets a caller apply several remaps and save once afterwards.
			Input.keyState.Remap(@default, actual);
			if (save)
				GameInfo.Options.Save();
		}


		public static void RevertToDefaultKeyMaps()
		{
			// Clears both remap tables, so every key reads as itself, then persists.
			Input.keyState.RevertAll();
			GameInfo.Options.Save();
		}

		public static List<Tuple<Keys, Keys>> GetRemaps()
		{
			return Input.keyState.GetAllRemaps();
		}

		public static Vector2 GetAdjustedMousePos(CameraMovement currentCam)
		{
			// Unlike UpdateCurrentInputs, this divides by the camera's LayerScale instead of the
			// batch's layerScale.
			Vector2 cameraTopLeft = new Vector2(currentCam.Left(1f), currentCam.Top(1f));
			float inverseLayerScale = 1f / currentCam.LayerScale;
			return new Vector2(Input.mousePos.X * inverseLayerScale + cameraTopLeft.X, Input.mousePos.Y * inverseLayerScale + cameraTopLeft.Y);
		}

		public static Vector2 GetAdjustedMousePos(CameraMovement currentCam, SpriteList layer)
		{
			// The camera corner is taken at the layer's scrolling coefficient, so layers that
			// scroll at a different rate get their own world position.
			int x = currentCam.Left(layer.scrollingCoeff.X);
			int y = currentCam.Top(layer.scrollingCoeff.Y);
			Vector2 cameraTopLeft = new Vector2(x, y);
			float inverseLayerScale = 1f / currentCam.LayerScale;
			return new Vector2(Input.mousePos.X * inverseLayerScale + cameraTopLeft.X, Input.mousePos.Y * inverseLayerScale + cameraTopLeft.Y);
		}

		public static void SetMousePosFromMapCoordinates(Level level, ScaledSpriteBatch batch, int x, int y)
		{
			// Reverses the world conversion: subtract the camera corner, then multiply by the
			// window scale and layer scale. Example: x 1160, camera left 1000, Scale 2, LayerScale
			// 2 → 160 * 2 * 2 = 640, truncated to int.
			float relativeX = x - level.cam.Left(1f);
			float relativeY = y - level.cam.Top(1f);
			float windowX = relativeX * ScaledSpriteBatch.Scale * level.cam.LayerScale;
			float windowY = relativeY * ScaledSpriteBatch.Scale * level.cam.LayerScale;
			Microsoft.Xna.Framework.Input.Mouse.SetPosition((int)windowX, (int)windowY);
		}

		public static void SetInternalMousePosition(int x, int y)
		{
			Microsoft.Xna.Framework.Input.Mouse.SetPosition(x, y);
		}

		public static void UpdateLastInputs()
		{
			// This has to run once per frame after all input reads. Until it does, last* still
			// holds the earlier frame and every edge property keeps its result.
			Input.oldMousePos = Input.mousePos;
			Input.oldMouseWheel = Input.mouseWheel;
			Input.lastMouseState = Input.mouseState;
			Input.lastPadState = Input.padState;
			Input.lastPadStateP2 = Input.padStateP2;
			Input.lastButtonsP1 = Input.buttonsP1;
			Input.lastButtonsP2 = Input.buttonsP2;
		}

		public static Vector2 GetMouseAdjustedDebug()
		{
			// Returns the zero vector when there is no camera. Otherwise currentBatch has to have
			// been set by an earlier UpdateCurrentInputs.
			Vector2 result = default(Vector2);
			if (camera != null)
			{
				MouseState state = Microsoft.Xna.Framework.Input.Mouse.GetState();
				Vector2 screenPos = new Vector2((state.X / ScaledSpriteBatch.Scale - Input._xOffset) / Input._scale, (state.Y / ScaledSpriteBatch.Scale - Input._yOffset) / Input._scale);
				Vector2 cameraTopLeft = new Vector2(camera.Left(1f), camera.Top(1f));
				float inverseLayerScale = 1f * (1f / Input.currentBatch.layerScale);
				result = new Vector2(screenPos.X * inverseLayerScale + cameraTopLeft.X, screenPos.Y * inverseLayerScale + cameraTopLeft.Y);
			}

			return result;
		}

		private static void UpdateButtons()
		{
			// Both records restart from all-Released each update. The checks below only ever raise
			// fields, so each source ORs into the result.
			Input.buttonsP1 = default(GameButtons);
			Input.buttonsP2 = default(GameButtons);
			// tick down cooldowns; used for double tapping
			Input.tapLeftCooldown = Utility.StepTowards(Input.tapLeftCooldown, 1, 0);
			Input.tapRightCooldown = Utility.StepTowards(Input.tapRightCooldown, 1, 0);
			Input.tapUpCooldown = Utility.StepTowards(Input.tapUpCooldown, 1, 0);
			Input.tapDownCooldown = Utility.StepTowards(Input.tapDownCooldown, 1, 0);

			// Keys go through the remap. The stick needs more than 0.3 of deflection, so small
			// drift does not count.
			if (keyState.IsKeyDown(Keys.A) || keyState.IsKeyDown(Keys.Left) || padState.ThumbSticks.Left.X < -0.3f)
			{

				Input.buttonsP1.left = ButtonState.Pressed;
				// The double-tap window opens on a first press edge. A second press edge while it
				// is open fires the flag once and closes the window. Under gamepad control the
				// second press must come from the stick. Example: press at update 0 (window 15),
				// release, press again at update 8 (window 7) → doubleTapLeft for that update.
				if (Input.lastButtonsP1.left == ButtonState.Released)
				{
					if (Input.tapLeftCooldown <= 0)
					{
						Input.tapLeftCooldown = 15;
					}
					else if (!mouseControl)
					{
						if (padState.ThumbSticks.Left.X < -0.3f)
						{
							Input.tapLeftCooldown = 0;
							Input.buttonsP1.doubleTapLeft = ButtonState.Pressed;
						}
					}
					else
					{
						Input.tapLeftCooldown = 0;
						Input.buttonsP1.doubleTapLeft = ButtonState.Pressed;
					}
				}
			}

			if (padState.Buttons.LeftStick == ButtonState.Pressed)
			{
				Input.buttonsP1.stickButtonL = ButtonState.Pressed;
			}

			if (padState.Buttons.RightStick == ButtonState.Pressed)
			{
				Input.buttonsP1.stickButtonR = ButtonState.Pressed;
			}

			if (keyState.IsKeyDown(Keys.D) || keyState.IsKeyDown(Keys.Right) || padState.ThumbSticks.Left.X > 0.3f)
			{
				Input.buttonsP1.right = ButtonState.Pressed;
				if (Input.lastButtonsP1.right == ButtonState.Released)
				{
					if (Input.tapRightCooldown <= 0)
					{
						Input.tapRightCooldown = 15;
					}
					else if (!mouseControl)
					{
						if (padState.ThumbSticks.Left.X > 0.3f)
						{
							Input.tapRightCooldown = 0;
							Input.buttonsP1.doubleTapRight = ButtonState.Pressed;
						}
					}
					else
					{
						Input.tapRightCooldown = 0;
						Input.buttonsP1.doubleTapRight = ButtonState.Pressed;
					}
				}
			}

			if (keyState.IsKeyDown(Keys.W) || keyState.IsKeyDown(Keys.Up) || padState.ThumbSticks.Left.Y > 0.3f)
			{
				Input.buttonsP1.up = ButtonState.Pressed;
				if (Input.lastButtonsP1.up == ButtonState.Released)
				{
					if (Input.tapUpCooldown <= 0)
					{
						Input.tapUpCooldown = 15;
					}
					else if (!mouseControl)
					{
						if (padState.ThumbSticks.Left.Y > 0.3f)
						{
							Input.tapUpCooldown = 0;
							Input.buttonsP1.doubleTapUp = ButtonState.Pressed;
						}
					}
					else
					{
						Input.tapUpCooldown = 0;
						Input.buttonsP1.doubleTapUp = ButtonState.Pressed;
					}
				}
			}

			if (keyState.IsKeyDown(Keys.S) || keyState.IsKeyDown(Keys.Down) || padState.ThumbSticks.Left.Y < -0.3f)
			{
				Input.buttonsP1.down = ButtonState.Pressed;
				if (Input.lastButtonsP1.down == ButtonState.Released)
				{
					if (Input.tapDownCooldown <= 0)
					{
						Input.tapDownCooldown = 15;
					}
					else if (!mouseControl)
					{
						if (padState.ThumbSticks.Left.Y < -0.3f)
						{
							Input.tapDownCooldown = 0;
							Input.buttonsP1.doubleTapDown = ButtonState.Pressed;
						}
					}
					else
					{
						Input.tapDownCooldown = 0;
						Input.buttonsP1.doubleTapDown = ButtonState.Pressed;
					}
				}
			}

			// Pad B sets both dodgeBtn here and B below, so one press reports both.
			if (keyState.IsKeyDown(Keys.Space) || padState.Buttons.B == ButtonState.Pressed)
			{
				Input.buttonsP1.dodgeBtn = ButtonState.Pressed;
			}

			// Analog triggers count as pressed only past half travel.
			if (padState.Triggers.Right > 0.5f)
			{
				Input.buttonsP1.RT = ButtonState.Pressed;
			}

			if (padState.Triggers.Left > 0.5f)
			{
				Input.buttonsP1.LT = ButtonState.Pressed;
			}

			if (mouseState.LeftButton == ButtonState.Pressed || padState.Buttons.X == ButtonState.Pressed)
			{
				Input.buttonsP1.X = ButtonState.Pressed;
			}

			if (padState.Buttons.A == ButtonState.Pressed)
			{
				Input.buttonsP1.A = ButtonState.Pressed;
			}

			if (mouseState.MiddleButton == ButtonState.Pressed || keyState.IsKeyDown(Keys.R) || padState.Buttons.Y == ButtonState.Pressed)
			{
				Input.buttonsP1.Y = ButtonState.Pressed;
			}

			if (mouseState.RightButton == ButtonState.Pressed || padState.Buttons.B == ButtonState.Pressed)
			{
				Input.buttonsP1.B = ButtonState.Pressed;
			}

			// A wheel value above last frame's sets RB and one below sets LB, each for a single
			// update until UpdateLastInputs catches oldMouseWheel up.
			if (mouseWheel > oldMouseWheel || keyState.IsKeyDown(Keys.E) || padState.Buttons.RightShoulder == ButtonState.Pressed)
			{
				Input.buttonsP1.RB = ButtonState.Pressed;
			}

			if (mouseWheel < oldMouseWheel || keyState.IsKeyDown(Keys.Q) || padState.Buttons.LeftShoulder == ButtonState.Pressed)
			{
				Input.buttonsP1.LB = ButtonState.Pressed;
			}

			if (padState.DPad.Right == ButtonState.Pressed)
			{
				Input.buttonsP1.dpadRight = ButtonState.Pressed;
			}

			if (padState.DPad.Left == ButtonState.Pressed)
			{
				Input.buttonsP1.dpadLeft = ButtonState.Pressed;
			}

			// D-pad up and down are copied directly, which gives the same result as the
			// conditional form used for left and right.
			Input.buttonsP1.dpadDown = padState.DPad.Down;
			Input.buttonsP1.dpadUp = padState.DPad.Up;

			if (keyState.IsKeyDown(Keys.Enter) || padState.Buttons.Start == ButtonState.Pressed)
			{
				Input.buttonsP1.start = ButtonState.Pressed;
			}

			if (keyState.IsKeyDown(Keys.Escape) || padState.Buttons.Back == ButtonState.Pressed)
			{
				Input.buttonsP1.back = ButtonState.Pressed;
			}

			// Player two is filled only from its own pad; keyboard and mouse never feed it.
			SetMultiplayerButtonState(Input.padStateP2, ref Input.buttonsP2);
		}
		/// <summary>
		/// Copies face buttons, shoulders and d-pad straight from the pad. The stick threshold is
		/// 0.25 against player one's 0.3, and no double taps, start, back, dodge or stick buttons
		/// are produced.
		/// </summary>
		static void SetMultiplayerButtonState(GamePadState gamePad, ref GameButtons buttons)
		{
			buttons.A = gamePad.Buttons.A;
			buttons.B = gamePad.Buttons.B;

			buttons.X = gamePad.Buttons.X;
			buttons.Y = gamePad.Buttons.Y;

			if (gamePad.Triggers.Left > 0.5f)
				buttons.LT = ButtonState.Pressed;

			if (gamePad.Triggers.Right > 0.5f)
				buttons.RT = ButtonState.Pressed;

			buttons.dpadLeft = gamePad.DPad.Left;
			buttons.dpadRight = gamePad.DPad.Right;
			buttons.dpadUp = gamePad.DPad.Up;
			buttons.dpadDown = gamePad.DPad.Down;

			if (gamePad.ThumbSticks.Left.X < -0.25f)
				buttons.left = ButtonState.Pressed;

			if (gamePad.ThumbSticks.Left.X > 0.25f)
				buttons.right = ButtonState.Pressed;

			// Positive stick Y sets up, as in player 1's mapping.
			if (gamePad.ThumbSticks.Left.Y > 0.25f)
				buttons.up = ButtonState.Pressed;

			if (gamePad.ThumbSticks.Left.Y < -0.25f)
				buttons.down = ButtonState.Pressed;

			buttons.RB = gamePad.Buttons.RightShoulder;
			buttons.LB = gamePad.Buttons.LeftShoulder;

		}

		/// <summary>
		/// Maps an action name to a default binding label; any action not listed returns the empty
		/// string.
		/// </summary>
		public static string DefaultButtons(string action)
		{
			string result = "";
			switch (action)
			{
			case "open":
			case "talk":
			case "examine":
			case "grab":
				result = "rightclick";
				break;
			case "fly":
				result = "W";
				break;
			}
			return result;
		}
	}
}
