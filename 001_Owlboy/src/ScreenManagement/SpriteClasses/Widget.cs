/*
 * Forms a tree of UI elements that each position themselves relative to their parent's padded
 * content area, so absolute positions are summed up the parent chain. A widget laid out
 * UnderLastSibling stacks beneath its nearest visible earlier sibling, and moving or resizing a
 * widget pushes the following stacked siblings down. Drawing, updating and render-target creation
 * recurse through the tree. Mouse and key events reach children before their parent and stop at
 * the first widget that marks them Handled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

namespace Owlboy.ScreenManagement.SpriteClasses
{
	public abstract class Widget : SpriteBase
	{
		protected LoadHandle loadHandle;

		public List<Widget> Widgets;

		public PositionOptions LayoutScheme;

		internal bool Invalidated;

		protected Texture2D texture;

		public Point Position;

		public Point Size;

		public Point Margin;

		public Point Padding;

		public Point MinSize;

		public Widget Parent;

		public object AssociatedObject;

		public int IndexInParent;

		private bool visible;

		public MouseEventArgs mouse;

		public MouseEventArgs lastMouse;

		public event MouseEventHandler MouseUp;

		public event MouseEventHandler MouseDown;

		public event KeyboardEventHandler KeyUp;

		public event KeyboardEventHandler KeyDown;

		public event EventHandler UpdateValue;

		protected Widget(LoadHandle loadHandle, Widget parent)
		{
			this.loadHandle = loadHandle;
			this.Widgets = new List<Widget>();
			this.Parent = parent;
			this.Visible = true;
			this.MinSize = new Point(20, 26);
			// Layout runs against earlier siblings before the widget is appended, so IndexInParent
			// equals its slot in the parent's list; LayoutScheme still holds its default,
			// UnderLastSibling, at this point.
			if (parent != null)
			{
				this.IndexInParent = parent.Widgets.Count;
				this.Reflow();
				parent.Widgets.Add(this);
			}
		}

		public Widget(LoadHandle loadHandle, Widget parent, PositionOptions options) : this(loadHandle, parent)
    {
			this.LayoutScheme = options;
			if (options == PositionOptions.Absolute)
			{
				// The base constructor already stacked the widget under its sibling, so an
				// Absolute widget has that Y reset to 0.
				this.Position.Y = 0;
			}
		}

		public bool Visible
		{
			get
			{
				return this.visible;
			}
			set
			{
				// Setting this overwrites every descendant, so showing a parent also shows
				// children that were hidden on their own.
				this.visible = value;
				foreach (var item in this.Widgets)
				{
					item.Visible = value;
				}
			}
		}

		public void Reflow()
		{
			if (this.LayoutScheme == PositionOptions.UnderLastSibling)
			{
				Option<Widget> prev = this.PreviousVisible;
				if (prev.HasValue)
				{
					// Bottom counts the sibling's margin twice, once as offset and once in its
					// height: at Y 0 with margin 5 and height 30 it places this widget at Y 40. X
					// is left unchanged.
					this.Position.Y = prev.Value.RelativeBoundingRect.Bottom;
				}
				else
				{
					this.Position.Y = 0;
				}
			}
			foreach (var widget in Widgets)
			{
				widget.Reflow();
			}
		}

		// Gets the first previous visible widget
		protected Option<Widget> PreviousVisible
		{
			get
			{
				if (this.Parent == null)
				{
					return (Widget)null;
				}
				Option<Widget> maybePrev = Option.GetMaybe<Widget>(this.Parent.Widgets, this.IndexInParent - 1).SuchThat((Widget widget) => widget.Visible);
				// Scans backwards from the slot before this widget until a visible sibling turns
				// up.
				for (int i = this.IndexInParent - 1; i >= 0 && !maybePrev.HasValue; i--)
				{
					maybePrev = Option.GetMaybe<Widget>(this.Parent.Widgets, i).SuchThat((Widget widget) => widget.Visible);
				}
				return maybePrev;
			}
		}

		protected Point TotalPosition
		{
			get
			{
				if (this.Parent != null)
				{
					// A parent at (100, 50) with padding (10, 20) and a visible child at Position
					// (0, 40) with margin (5, 5) puts the child at (115, 115); a root adds no
					// padding of its own.
					return new Point(this.Parent.TotalPosition.X + this.Parent.Padding.X + this.CurrentRelativeX, this.Parent.TotalPosition.Y + this.Parent.Padding.Y + this.CurrentRelativeY);
				}
				return new Point(this.CurrentRelativeX, this.CurrentRelativeY);
			}
		}

		public Rectangle BoundingRect
		{
			get
			{
				return new Rectangle(this.TotalPosition.X, this.TotalPosition.Y, this.CurrentWidth, this.CurrentHeight);
			}
		}

		public Rectangle RelativeBoundingRect
		{
			get
			{
				return new Rectangle(this.CurrentRelativeX, this.CurrentRelativeY, this.CurrentWidth, this.CurrentHeight);
			}
		}

		public virtual bool Selected { get; set; }

		public virtual void Draw(ScaledSpriteBatch spriteBatch)
		{
			if (!this.Visible)
			{
				return;
			}
			if (this.texture != null)
			{
				// The texture is stretched to Size without the margin; children draw afterwards
				// and so appear on top.
				spriteBatch.DrawOffset(this.texture, new Rectangle(this.TotalPosition.X, this.TotalPosition.Y, this.Size.X, this.Size.Y), null, Color.White);
			}
			foreach (Widget w in Widgets)
			{
				w.Draw(spriteBatch);
			}
		}

		public virtual void Update(double elapsedSeconds)
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.mouse = this.mouse;
				widget.lastMouse = this.lastMouse;
				widget.Update(elapsedSeconds);
			}
		}

		/// <summary>
		/// Widgets are never removed by the sprite lists that hold them.
		/// </summary>
		public bool ShouldDelete()
		{
			return false;
		}

		public void Deselect()
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.Deselect();
			}
			this.Selected = false;
		}

		public virtual void OnMouseUp(MouseEventArgs me)
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.OnMouseUp(me);
			}
			// A widget whose bounds contain the point marks the event handled even with no
			// subscribers, so once the children have had it, an enclosing widget never receives a
			// click that landed on a visible child.
			if (!me.Handled)
			{
				if (this.BoundingRect.Contains(me.Position))
				{
					me.Handled = true;
					if (this.MouseUp != null)
					{
						this.MouseUp(this, me);
					}
				}
			}
		}

		public virtual void OnMouseDown(MouseEventArgs me)
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.OnMouseDown(me);
			}
			if (!me.Handled)
			{
				if (this.BoundingRect.Contains(me.Position))
				{
					me.Handled = true;
					if (this.MouseDown != null)
					{
						this.MouseDown(this, me);
					}
				}
			}
		}

		public virtual void OnKeyDown(KeyboardEventArgs ke)
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.OnKeyDown(ke);
			}
			// Key events carry no position: the first widget with a subscriber, children before
			// parents and in list order, takes the event.
			if (!ke.Handled && this.KeyDown != null)
			{
				ke.Handled = true;
				this.KeyDown(this, ke);
			}
		}

		public virtual void OnUpdateValue(EventArgs e)
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.OnUpdateValue(e);
			}
			// Unlike the input events, this reaches every subscriber in the subtree and is never
			// marked handled.
			if (this.UpdateValue != null)
			{
				this.UpdateValue(this, e);
			}
		}

		public virtual void OnKeyUp(KeyboardEventArgs ke)
		{
			foreach (Widget widget in this.Widgets)
			{
				widget.OnKeyUp(ke);
			}
			if (!ke.Handled && this.KeyUp != null)
			{
				ke.Handled = true;
				this.KeyUp(this, ke);
			}
		}

		public virtual void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
		{
			if (!this.Visible)
			{
				return;
			}
			foreach (Widget w in Widgets)
			{
				w.CreateRenderTargets(spriteBatch);
			}
		}

		public virtual void Resize(int newWidth, int newHeight)
		{
			// Resize(5, 100) with the default MinSize of 20×26 gives 20×100; Invalidated tells
			// subclasses such as Panel to redraw their cached texture.
			newWidth = Math.Max(this.MinSize.X, newWidth);
			newHeight = Math.Max(this.MinSize.Y, newHeight);
			this.Size.X = newWidth;
			this.Size.Y = newHeight;
			this.RepositionAlignedWidgets();
			this.Invalidated = true;
		}

		public virtual void Move(int newX, int newY)
		{
			this.Position.X = newX;
			this.Position.Y = newY;
			this.RepositionAlignedWidgets();
		}

		public virtual void SetMargins(int leftMargin, int topMargin)
		{
			this.Margin = new Point(leftMargin, topMargin);
		}

		public virtual void SetPadding(int leftPadding, int topPadding)
		{
			this.Padding = new Point(leftPadding, topPadding);
		}

		protected void RepositionAlignedWidgets()
		{
			// Only the next sibling is moved, but its Move calls this again, so the change ripples
			// through each following UnderLastSibling widget until one with another scheme ends
			// it.
			if (this.Parent != null && this.Parent.Widgets.Count > this.IndexInParent + 1)
			{
				Widget next = this.Parent.Widgets[this.IndexInParent + 1];
				if (next.LayoutScheme == PositionOptions.UnderLastSibling)
				{
					int newY = this.RelativeBoundingRect.Bottom;
					int newX = next.Position.X;
					next.Move(newX, newY);
				}
			}
		}


		protected int CurrentRelativeX
		{
			get
			{
				// Margin applies only while visible, and a hidden widget has zero width and
				// height, so it leaves no gap in a stack and fails every hit test.
				if (this.Visible)
				{
					return this.Position.X + this.Margin.X;
				}
				return this.Position.X;
			}
		}

		protected int CurrentRelativeY
		{
			get
			{
				if (this.Visible)
				{
					return this.Position.Y + this.Margin.Y;
				}
				return this.Position.Y;
			}
		}

		protected int CurrentWidth
		{
			get
			{
				if (this.Visible)
				{
					return this.Size.X + this.Margin.X;
				}
				return 0;
			}
		}

		protected int CurrentHeight
		{
			get
			{
				if (this.Visible)
				{
					return this.Size.Y + this.Margin.Y;
				}
				return 0;
			}
		}

		public enum PositionOptions
		{
			UnderLastSibling,
			Absolute
		}
	}
}
