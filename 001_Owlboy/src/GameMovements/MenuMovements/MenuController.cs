/*
 * Drives keyboard and gamepad navigation over the menu's selectable animators. SetMenuGroup
 * collects every ISelectable in the named group from the screen's sprite layers and any added
 * sources, sorts them by their selectIndex, and puts the cursor on the first one. Update moves
 * that cursor with held-key repeat and jumps through per-sprite target values. It then highlights
 * the current entry and calls OnSelectionChanged when the highlighted entry changes. The protected
 * selectIndex is a position in this list, separate from each ISelectable's own selectIndex.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements
{
	public class MenuController : MenuSpriteAnimator
	{
		/// <summary>
		/// When this is set, keyboard navigation still moves the cursor but leaves every entry
		/// unhighlighted.
		/// </summary>
		public bool locked;

		protected List<ISelectable> selectables;
		/// <summary>
		/// These extra sprite lists are searched after the screen's layers whenever the group is
		/// rebuilt.
		/// </summary>
		protected List<List<Sprite>> extraSelectableSources;

		public string currentMenuGroup;
		private class SelectableSorter : IComparer<ISelectable>
		{
			public int Compare(ISelectable x, ISelectable y)
			{
				// List.Sort is not stable, so entries with equal selectIndex may come out in any
				// order.
				return x.selectIndex.CompareTo (y.selectIndex);
			}
		}

		private int lastSelected = 0;
		private int selectHoldDelay = 0;
        protected bool forceMouse;

        protected int selectIndex
        {
            get;
            set;
        }

		public MenuController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			selectables = new List<ISelectable>();
			extraSelectableSources = new List<List<Sprite>>();
		}

		public void SetMenuGroup(string group)
		{
			// Setting the same group again keeps the current list and cursor position.
			if (currentMenuGroup != group)
			{
				foreach (var selectable in selectables)
					selectable.highlighted = false;

				currentMenuGroup = group;
				selectables.Clear ();
				selectables = GetCurrentSelectables ();
				selectables.Sort (new SelectableSorter ());
				selectIndex = 0;
			}
		}

		public Option<ISelectable> TryGetCurrentSelectable()
		{
			return selectables.GetMaybe(selectIndex);
		}

		public Option<TextureSprite> SelectedSprite
		{
			get
			{
				Option<ISelectable> current = selectables.GetMaybe(selectIndex);
				if (current.HasValue) { return current.Value.self; }
				return (TextureSprite)null;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update (parent);
			if (!active) { return; }

			// This counts down by one per update and stops at 0.
			selectHoldDelay = Utility.StepTowards(selectHoldDelay, 1, 0);

			Input input = Input.State;

            if (!Input.mouseControl && !forceMouse && selectables != null && selectables.Count > 0)
            {
				// A press moves the cursor once and waits 20 updates, and holding the key then
				// repeats every 5. For example, a Down press at update 0 moves at once, then again
				// at updates 20, 25, 30 and so on.
				if (input.DownPressed || input.DPadDownPressed)
				{
					MoveDown();
					selectHoldDelay = 20;
				}
				if (input.UpPressed || input.DPadUpPressed)
				{
					MoveUp();
					selectHoldDelay = 20;
				}

				if (input.Down || input.DPadDown)
				{
					if (selectHoldDelay <= 0)
					{
						MoveDown();
						selectHoldDelay = 5;
					}
				}
				if (input.Up || input.DPadUp)
				{
					if (selectHoldDelay <= 0)
					{
						MoveUp();
						selectHoldDelay = 5;
					}
				}

				if (input.RightPressed || input.DPadRightPressed)
				{
					TryMoveToTarget("menuRightTarget");
				}
				if (input.LeftPressed || input.DPadLeftPressed)
				{
					TryMoveToTarget("menuLeftTarget");
				}

				// Only the current entry stays highlighted, and only when the menu is not locked
				// and the entry is not notSelectable.
				foreach (ISelectable selectable in selectables) { selectable.highlighted = false; }

				ISelectable newSelectable = selectables [selectIndex];
				newSelectable.highlighted = !locked && !newSelectable.notSelectable;
			}

			// Finds the last highlighted, selectable entry. A value of -1 means no entry is
			// highlighted.
			int selected = -1;
			for (int i = 0; i < selectables.Count; i++)
			{
				ISelectable curSelected = selectables [i];
				if (curSelected.highlighted && !curSelected.notSelectable)
				{
					selected = i;
				}
			}
			// Under mouse control, the list position follows the highlighted entry. lastSelected
			// is stored even when it is -1, so leaving all entries and returning to the same one
			// fires OnSelectionChanged again.
			if (selected != -1 && selected != lastSelected)
			{
				if (Input.mouseControl) { selectIndex = selected; }

				OnSelectionChanged();
			}
			lastSelected = selected;
		}

		public void SelectMenuItem(string menuItem)
		{
			for (int i = 0; i < selectables.Count; i++)
			{
				ISelectable selectable = selectables [i];

				// Uses the first visible, selectable entry whose sprite ID matches. With no match,
				// the position stays unchanged.
				if(selectable.self.spriteID == menuItem && selectable.self.Visible && !selectable.notSelectable)
				{ 
					selectIndex = i;
					return;
				}
			}
		}

		public bool TryMoveToTarget(string targetName)
		{
			// Reads an int stored under targetName in the current sprite's AlterableValues. It
			// then jumps to the first entry that is not notSelectable and whose own selectIndex
			// equals that int, so menuRightTarget = 3 moves to the entry with selectIndex 3.
			// Visibility is not checked here.
			TextureSprite ani = selectables [selectIndex].self;
			Option<int> targ = ani.AlterableValues.GetMaybe<string, int> (targetName);
			if (targ.HasValue)
			{
				int dtarget = targ.Value;
				for (int i = 0; i < selectables.Count; i++)
				{
					ISelectable selectable = selectables [i];
					if (!selectable.notSelectable && selectable.selectIndex == dtarget)
					{
						selectIndex = i;
						return true;
					}
				}
			}
			return false;
		}

		public virtual void OnSelectionChanged() { }

		public void AddSelectableSource(List<Sprite> source)
		{
			extraSelectableSources.Add (source);
		}

		private void MoveDown()
		{
			// Without a down target, the cursor steps forward and wraps past the end to 0,
			// skipping hidden and notSelectable entries. For example, with 4 entries at position
			// 3, the next step is 0. If a full lap finds nothing else, the cursor ends back at the
			// start position.
			int startIndex = selectIndex;
			if (!TryMoveToTarget ("menuDownTarget"))
			{
				int count = 0;
				do
				{
					selectIndex++;
					count++;
					if (count > this.selectables.Count) { selectIndex = startIndex; return; }
					if (selectIndex >= selectables.Count) { selectIndex = 0; }
				}
				while (selectables[selectIndex].notSelectable || !selectables[selectIndex].self.Visible);
			}
		}

		private void MoveUp()
		{
			// This mirrors MoveDown but steps backward, wrapping below 0 to the last entry.
			int startIndex = selectIndex;
			if (!TryMoveToTarget ("menuUpTarget"))
			{
				int count = 0;
				do
				{
					selectIndex--;
					count++;
					if (count > this.selectables.Count) { selectIndex = startIndex; return; }
					if (selectIndex < 0) { selectIndex = selectables.Count - 1; }
				}
				while (selectables[selectIndex].notSelectable || !selectables[selectIndex].self.Visible);
			}
		}

		protected virtual bool PannedIn(int dist)
		{
			// Returns true only when the camera is strictly within dist of its target's camera
			// centre on both axes. Returns false when there is no target.
			var camPos = screen.Camera.Pos;

			var target = screen.Camera.getTarget ();
			if (target != null)
			{
				float x = (camPos.X - target.CameraCenterX).Abs();
				float y = (camPos.Y - target.CameraCenterY).Abs();
				return x < dist && y < dist;
			}

			return false;
		}

		private List<ISelectable> GetCurrentSelectables()
		{
			List<ISelectable> result = new List<ISelectable>();
			// A null or whitespace group gives an empty list.
			if (String.IsNullOrWhiteSpace (currentMenuGroup)) { return result; }

			for (int i = 0; i < screen.Sprites.SpriteListCount; i++)
			{
				var layer = screen.Sprites.GetLayer(i);
				foreach (ISelectable selectable in GetSelectables(layer))
				{
					result.Add (selectable);
				}
			}

			foreach (var source in extraSelectableSources)
			{
				foreach (ISelectable selectable in GetSelectables(source))
				{
					result.Add(selectable);
				}
			}

			return result;
		}

		private IEnumerable<ISelectable> GetSelectables(List<Sprite> source)
		{
			foreach (Sprite s in source)
			{
				foreach (SpriteAnimator animator in s.SpriteAnimators)
				{
					ISelectable selectable = animator as ISelectable;
					// Every animator on every sprite is tested, so one sprite can add several
					// entries. Results are produced lazily.
					if (selectable != null && selectable.group.Contains (currentMenuGroup))
					{
						yield return selectable;
					}
				}
			}
		}
	}
}
