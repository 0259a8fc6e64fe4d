/*
 * A keyboard-driven editor for keyframe animations of 3D parts. On load it finds the machine, the
 * camera and the parts among the level's interactors and starts with one animation. While nothing
 * is playing, each update moves the camera or the selected part, changes tween settings, switches
 * the selected part, frame or animation, and inserts or deletes frames and animations. Part
 * positions are saved into the current frame before a frame or animation switch and loaded back
 * afterwards. During playback an AnimationPlayer3D drives the parts until Escape is pressed or it
 * finishes, then the current frame is restored.
 */
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class OBMachineEditorGuide
	{
		private const string HelpText = @"
Owlboy 3d machine editor.

Firstly, the owlboy window is still running, this dialog just has focus. Click
the owlboy window to work while keeping this dialog open as a reference.

Adding objects:
The editor allows you to move around objects and animate them by using tweening.
For now, objects to edit are added in a function in the OBMachine-class, which
gives you a fixed number of objects to move around. However, it should also be
possible to add them in the map editor. Just add a sprite with the texture that
you want, and give it the movement Owlboy3DPart.

Information about the current frame is shown in the debug text on the left.
All editing is done using the keyboard, as adding mouse controls would be tedious.

Controls:

Loading a file: Ctrl + O
Saving a file: Ctrl + S

Selecting parts: + or -
Moving a part in 2D space: Arrow keys
Moving a part along Z axis: Page up and Page down
Moving the camera: Alt + Arrow keys
Zooming the camera: N/A

Add frame after current: Enter
Add new animation after current: Ctrl + Enter

Change selected frame: Alt and + or -
Change selected animation: Shift and + or -

Delete current frame: Del
Delete current animation: Shift + Del

Change current frame's tween function: Numpad
Change current frame's tween speed (stay well below 1): Shift + up/down 

Play current animation: Backspace
End animation playback: Escape

";

		public static void ShowHelpDialog()
		{

		}
	}

	public class OBMachineEditor : SpriteAnimator
	{

		/// <summary>
		/// Each Animation3D is built from the current part list, and currentAnim and currentFrame
		/// index into it.
		/// </summary>
		private readonly List<Animation3D> animations;
		private List<Owlboy3DPart> parts;

		private Owlboy3DCamera camera;
		private OBMachine machine;

		/// <summary>
		/// Indices wrap through the Next and Previous methods. With an empty list they can become
		/// -1, and Option lookups then return empty.
		/// </summary>
		private int currentPart, currentAnim, currentFrame;

		/// <summary>
		/// Holds a value only during playback, when editing input is ignored.
		/// </summary>
		private GamedevUtility.Option<AnimationPlayer3D> player;

		public OBMachineEditor(Level level, TextureSprite self) : base(level, self)
		{
			OBMachineEditorGuide.ShowHelpDialog();

			this.animations = new List<Animation3D>();

			this.currentPart = this.currentAnim = this.currentFrame = 0;

			// Hero movement is switched off so the arrow keys only drive the editor.
			level.heroMove.active = false;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			this.machine = level.Interactors.Is<OBMachine>();

			this.camera = level.Interactors.Is<Owlboy3DCamera>();

			this.parts = level.Interactors.Are<Owlboy3DPart>();

			this.animations.Add(new Animation3D(this.parts));
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!this.active)
			{
				return;
			}

			var input = Input.State;

			this.MaybeCurrentAnim.Map(anim =>  anim.Looping = true);

			var posChange = 1;

			// With Alt held, Up and Down move the camera on Y, and Left and Right turn it by 0.02
			// per update.
			if (input.KeyHeld(Keys.LeftAlt))
			{
				if (input.Up)
				{
					camera.pos3D.Y -= posChange;
				}

				if (input.Down)
				{
					camera.pos3D.Y += posChange;
				}

				if (input.Left)
				{
					camera.Angle -= 0.02f;
				}

				if (input.Right)
				{
					camera.Angle += 0.02f;
				}
			}

			if (!this.player.HasValue)
			{
				this.machine.ManageCamera = false;
				HighlightActivePart(this.parts, this.currentPart);

				var maybePart = GamedevUtility.Option.GetMaybe(this.parts, this.currentPart);
				if (maybePart.HasValue)
				{
					var p = maybePart.Value;
					p.self.Tint = Color.Red;

					// Plain arrow keys and Page Up/Down move the selected part only when no
					// modifier is held, because each modifier gives the arrows another use.
					if (!input.KeyHeld(Keys.LeftShift) && !input.KeyHeld(Keys.LeftAlt) && !input.KeyHeld(Keys.LeftControl))
					{
						if (input.Up)
						{
							p.pos3D.Y -= posChange;
						}

						if (input.Down)
						{
							p.pos3D.Y += posChange;
						}

						if (input.Left)
						{
							p.pos3D.X -= posChange;
						}

						if (input.Right)
						{
							p.pos3D.X += posChange;
						}

						if (input.KeyHeld(Keys.PageUp))
						{
							p.pos3D.Z += posChange;
						}

						if (input.KeyHeld(Keys.PageDown))
						{
							p.pos3D.Z -= posChange;
						}
					}

					// With Shift held, Up and Down change the current frame's tween speed by
					// 0.0001 per update.
					if (input.KeyHeld(Keys.LeftShift))
					{
						var maybeFrame = this.MaybeCurrentFrame;
						if (maybeFrame.HasValue)
						{
							var frame = maybeFrame.Value;
							if (input.Up)
							{
								frame.Speed += 0.0001f;
							}

							if (input.Down)
							{
								frame.Speed -= 0.0001f;
							}
						}
					}
				}

				var changed = false;
				// The edited positions are written into the current frame before the index moves,
				// so edits are kept. Changing parts needs no save, since positions stay where they
				// are.
				if (input.KeyHeld(Keys.LeftAlt))
				{
					SaveCurrentFrame(this.parts, this.animations, this.currentAnim, this.currentFrame);
					if (TryChangeIndex("frame"))
					{
						changed = true;
					}
				}
				else if (input.KeyHeld(Keys.LeftShift))
				{
					SaveCurrentFrame(this.parts, this.animations, this.currentAnim, this.currentFrame);
					if (TryChangeIndex("anim"))
					{
						changed = true;
					}
				}
				else
				{
					TryChangeIndex("part");
				}

				if (changed)
				{
					LoadCurrentFrame(this.parts, this.animations, this.currentAnim, this.currentFrame);
				}

				// Add animation frame or animation
				if (input.KeyPressed(Keys.Enter))
				{
					if (input.KeyHeld(Keys.LeftControl))
					{
						this.animations.Insert(Math.Max(this.currentAnim, 0), new Animation3D(this.parts));
						NextAnim();
					}
					else
					{
						var maybeAnim = GamedevUtility.Option.GetMaybe(this.animations, this.currentAnim);
						if (maybeAnim.HasValue)
						{
							maybeAnim.Value.InsertFrame(Math.Max(this.currentFrame, 0), this.parts);
							NextFrame();
						}
					}
				}

				// Delete frame or animation
				if (input.KeyPressed(Keys.Delete))
				{
					if (!input.KeyHeld(Keys.LeftShift))
					{
						var maybeAnim = this.MaybeCurrentAnim;
						// Example: deleting frame 0 of three leaves two frames, and PreviousFrame
						// wraps the index from -1 to 1.
						if (maybeAnim.HasValue && this.MaybeCurrentFrame.HasValue)
						{
							maybeAnim.Value.RemoveFrame(this.currentFrame);
							PreviousFrame();
						}
					}
					else if (this.MaybeCurrentAnim.HasValue)
					{
						// Deleting the last animation leaves currentAnim at -1. The Math.Max calls
						// above then insert at index 0, and NextAnim moves the index to 0.
						this.animations.RemoveAt(this.currentAnim);
						PreviousAnim();
					}
				}

				// Animation playback
				if (input.KeyPressed(Keys.Back))
				{
					var maybeAnim = this.MaybeCurrentAnim;
					if (maybeAnim.HasValue)
					{
						// The current positions are saved first so playback uses the latest edits.
						SaveCurrentFrame(this.parts, this.animations, this.currentAnim, this.currentFrame);
						this.player = new AnimationPlayer3D(this.level, this.parts, maybeAnim.Value);
					}
				}

				var tween = CheckTweenFunctionChange();
				if (tween.HasValue)
				{
					var maybeFrame = this.MaybeCurrentFrame;
					if (maybeFrame.HasValue)
					{
						maybeFrame.Value.TweenFunction = tween.Value;
					}
				}
			}
			else
			{
				this.player.Value.Update(null);

				if (input.KeyPressed(Keys.Escape) || this.player.Value.Destroy)
				{
					// Playback moved the parts, so the stored current frame is applied again.
					this.player = (AnimationPlayer3D)null;
					LoadCurrentFrame(this.parts, this.animations, this.currentAnim, this.currentFrame);
				}
			}

			var tweenName = this.CurrentTweenName;
			var currentTweenName = tweenName.OrElse("");
			// When no frame is selected, 0.02 is shown only in the debug text.
			var currentTweenSpeed = this.CurrentTweenSpeed.OrElse(2f / 100);

			GameInfo.DrawDebugStrings = true;
			GameInfo.DebugStrings["frame"]  = $"{this.currentFrame}, anim: {this.currentAnim}, tween: {currentTweenName}, tween speed: {currentTweenSpeed}";
		}

		private GamedevUtility.Option<float> CurrentTweenSpeed => this.MaybeCurrentFrame.Map(frame => frame.Speed);

		private GamedevUtility.Option<string> CurrentTweenName =>
			GamedevUtility.Option.Flatten(
				this.MaybeCurrentFrame
					.Map(frame => frame.TweenFunction)
					.Map(Tween.CheckCurrentTweenName));

		private GamedevUtility.Option<Animation3D> MaybeCurrentAnim =>
			GamedevUtility.Option.GetMaybe(this.animations, this.currentAnim);

		/// <summary>
		/// Empty when either the animation index or the frame index is out of range.
		/// </summary>
		private GamedevUtility.Option<Animation3D.AnimFrame> MaybeCurrentFrame =>
			GamedevUtility.Option.Flatten(this.MaybeCurrentAnim.Map(anim => anim.GetMaybe(this.currentFrame)));

		/// <summary>
		/// Number pad keys 0 to 4 pick a tween function. Keys are checked in that order, so the
		/// lowest pressed key wins.
		/// </summary>
		private GamedevUtility.Option<TweenFunction> CheckTweenFunctionChange()
		{
			var input = Input.State;
			if (input.KeyPressed(Keys.NumPad0))
			{
				return Tween.LinearTween;
			}

			if (input.KeyPressed(Keys.NumPad1))
			{
				return Tween.EaseInSine;
			}

			if (input.KeyPressed(Keys.NumPad2))
			{
				return Tween.EaseOutSine;
			}

			if (input.KeyPressed(Keys.NumPad3))
			{
				return Tween.EaseInOutSine;
			}

			if (input.KeyPressed(Keys.NumPad4))
			{
				return Tween.PopOut;
			}

			return (TweenFunction)null;
		}

		private void NextFrame()
		{
			this.currentFrame++;
			// Wraps within the current animation. Without one, the index returns to 0.
			if (this.currentFrame >= this.MaybeCurrentAnim.Map(anim => anim.Count).OrElse(0))
			{
				this.currentFrame = 0;
			}

		}

		private void PreviousFrame()
		{
			this.currentFrame--;
			if (this.currentFrame < 0)
			{
				// With no animation, this gives -1.
				this.currentFrame = this.MaybeCurrentAnim.Map(anim => anim.Count).OrElse(0) - 1;
			}
		}

		private void NextAnim()
		{
			this.currentAnim++;
			if (this.currentAnim >= this.animations.Count)
			{
				this.currentAnim = 0;
			}
		}

		private void PreviousAnim()
		{
			this.currentAnim--;
			if (this.currentAnim < 0)
			{
				this.currentAnim = this.animations.Count - 1;
			}
		}

		private void NextPart()
		{
			// With no parts the index wraps straight back to 0.
			this.currentPart++;
			if (this.currentPart >= this.parts.Count)
			{
				this.currentPart = 0;
			}
		}

		private void PreviousPart()
		{
			this.currentPart--;
			if (this.currentPart < 0)
			{
				this.currentPart = this.parts.Count - 1;
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			// Removes the red highlight so the parts look normal after the editor is gone.
			foreach (var part in this.parts)
			{
				part.self.Tint = Color.White;
			}
		}

		private static void HighlightActivePart(List<Owlboy3DPart> parts, int activePart)
		{
			foreach (var part in parts)
			{
				part.self.Tint = Color.White;
			}

			// The selected part is tinted red after all parts are reset to white, and nothing is
			// tinted if the index is out of range.
			GamedevUtility.Option.GetMaybe(parts, activePart).Map(p => p.self.Tint = Color.Red);
		}

		/// <summary>
		/// indexName must be "anim", "frame" or "part". It returns true whenever plus or minus is
		/// pressed, even for any other name.
		/// </summary>
		private bool TryChangeIndex(string indexName)
		{
			var changed = false;
			var input = Input.State;
			if (input.KeyPressed(Keys.OemPlus))
			{
				if (indexName == "anim")
				{
					NextAnim();
				}
				else if (indexName == "frame")
				{
					NextFrame();
				}
				else if (indexName == "part")
				{
					NextPart();
				}
				changed = true;
			}

			if (input.KeyPressed(Keys.OemMinus))
			{
				if (indexName == "anim")
				{
					PreviousAnim();
				}
				else if (indexName == "frame")
				{
					PreviousFrame();
				}
				else if (indexName == "part")
				{
					PreviousPart();
				}
				changed = true;
			}

			return changed;
		}

		private static void SaveCurrentFrame(List<Owlboy3DPart> parts, List<Animation3D> animations, int currentAnim,
			int currentFrame)
		{
			var maybeAnim = GamedevUtility.Option.GetMaybe(animations, currentAnim);
			if (maybeAnim.HasValue)
			{
				var maybeFrame = maybeAnim.Value.GetMaybe(currentFrame);
				if (maybeFrame.HasValue)
				{
					var frame = maybeFrame.Value;
					// Copies each part's position into the matching frame slot; the frame must not
					// have more slots than there are parts.
					for (var i = 0; i < frame.Count; i++)
					{
						frame[i] = parts[i].pos3D;
					}
				}
			}
		}

		private static void LoadCurrentFrame(List<Owlboy3DPart> parts, List<Animation3D> animations, int currentAnim,
			int currentFrame)
		{
			var maybeAnim = GamedevUtility.Option.GetMaybe(animations, currentAnim);
			if (maybeAnim.HasValue)
			{
				var maybeFrame = maybeAnim.Value.GetMaybe(currentFrame);
				if (maybeFrame.HasValue)
				{
					// Moves the parts to the positions stored in the selected frame; nothing
					// happens if either index is out of range.
					maybeFrame.Value.Apply(parts);
				}
			}

		}
	}
}
