/*
 * Draws a resizable, draggable frame widget whose nine-slice background is built from a strip of
 * 6×13 tiles and cached in its own render target. The frame is redrawn only while Invalidated is
 * set or the target has lost its content, and Widget.Draw stretches the cached texture over the
 * panel. A left press on the bottom-right handle starts a resize and a press elsewhere starts a
 * move. Each Update then applies the mouse offset from the press to the saved size or position
 * until the left button is released.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GamedevUtility;

namespace Owlboy.ScreenManagement.SpriteClasses
{
	public class Panel : Widget
	{
		private RenderTarget2D tempRenderTarget;

		private RenderTarget2D renderTarget;

		private Texture2D backgroundTexture;

		private int tileWidth;

		private int tileHeight;

		/// <summary>
		/// Absolute square in the bottom-right corner; Resize and Move both rebuild it because it
		/// depends on both TotalPosition and Size.
		/// </summary>
		private Rectangle resizeHandle;

		/// <summary>
		/// Mouse position at the press that began a drag; it is set together with exactly one of
		/// origSize (resize) or origPos (move).
		/// </summary>
		private Point? origMousePos;

		private Point? origSize;

		private Point? origPos;

		public Panel(LoadHandle loadHandle, Widget parent) : this(loadHandle, parent, 200, 200)
		{

		}

		public Panel(LoadHandle loadHandle, Widget parent, int width, int height) : base(loadHandle, parent)
		{
			this.backgroundTexture = TextureHandler.GetTexture("pauseMenuBubble", loadHandle);
			this.tileHeight = 13;
			this.tileWidth = 6;
			// Resize runs before Resizeable and Moveable are set, so here it only clamps the size
			// and places the handle.
			this.Resize(width, height);
			this.SetPadding(10, 20);
			this.Invalidated = true;
			this.Resizeable = true;
			this.Moveable = true;
			this.MouseDown += this.StartResize;
			this.MouseUp += this.EndResize;
		}

		public bool Resizeable { get; set; }

		public bool Moveable { get; set; }

		protected bool Resizing
		{
			get
			{
				return this.origSize != null;
			}
		}

		protected bool Moving
		{
			get
			{
				return this.origPos != null;
			}
		}

		public override void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
		{
			if (!this.Visible)
			{
				return;
			}
			this.Invalidated |= (this.renderTarget != null && this.renderTarget.IsContentLost);
			if (this.Invalidated)
			{
				// The frame never shrinks below two tiles each way; at the default 200×200 it is
				// max(12, 188) by max(26, 174), so 188×174.
				int insidePanelWidth = System.Math.Max(this.tileWidth * 2, this.Size.X - this.tileWidth * 2);
				int insidePanelHeight = System.Math.Max(this.tileHeight * 2, this.Size.Y - this.tileHeight * 2);
				Rectangle insidePanelRect = new Rectangle(0, 0, insidePanelWidth, insidePanelHeight);
				// The target is reused across redraws and replaced only when it is missing,
				// disposed or a different size from Size.
				if (this.renderTarget == null || this.renderTarget.IsDisposed || renderTarget.Width != this.Size.X || renderTarget.Height != this.Size.Y)
				{
					if (this.renderTarget != null && !this.renderTarget.IsDisposed)
					{
						this.renderTarget.Dispose();
					}
					this.renderTarget = TextureHandler.GenerateRenderTarget(Utility.Abs(this.Size.X), Utility.Abs(this.Size.Y), this.loadHandle);
				}
				// The caller's batch must already be begun: it is ended, the panel's target is
				// drawn into, then the previous target is restored and a batch with the same
				// settings is begun again.
				spriteBatch.End();
				this.tempRenderTarget = (RenderTarget2D)spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
				spriteBatch.GraphicsDevice.SetRenderTarget(this.renderTarget);
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
				spriteBatch.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
				Vector2 zero = Vector2.Zero;
				// Source tiles sit side by side at x = n·tileWidth: column 5 fills the centre, 4
				// the top and bottom edges, 3 the sides, 2 the top corners and 1 the bottom
				// corners, and flips produce the right and bottom pieces. For 188×174 the centre
				// is 176×148 at (6, 13), the right edge starts at x 182 and the bottom edge at y
				// 161.
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X + tileWidth, insidePanelRect.Y + tileHeight, insidePanelRect.X + insidePanelRect.Width - this.tileWidth * 2, insidePanelRect.Y + insidePanelRect.Height - this.tileHeight * 2), new Rectangle?(new Rectangle(5 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.None, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X + tileWidth, insidePanelRect.Y, insidePanelRect.Width - this.tileWidth * 2, this.tileHeight), new Rectangle?(new Rectangle(4 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.None, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X + insidePanelRect.Width - this.tileWidth, insidePanelRect.Y + tileHeight, this.tileWidth, insidePanelRect.Height - this.tileHeight * 2), new Rectangle?(new Rectangle(3 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.FlipHorizontally, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X, insidePanelRect.Y + tileHeight, this.tileWidth, insidePanelRect.Height - this.tileHeight * 2), new Rectangle?(new Rectangle(3 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.None, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X + tileWidth, insidePanelRect.Y + insidePanelRect.Height - tileHeight, insidePanelRect.Width - this.tileWidth * 2, this.tileHeight), new Rectangle?(new Rectangle(4 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.FlipVertically, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X, insidePanelRect.Y, this.tileWidth, this.tileHeight), new Rectangle?(new Rectangle(2 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.None, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X + insidePanelRect.Width - tileWidth, insidePanelRect.Y, this.tileWidth, this.tileHeight), new Rectangle?(new Rectangle(2 * this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.FlipHorizontally, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X, insidePanelRect.Y + insidePanelRect.Height - tileHeight, this.tileWidth, this.tileHeight), new Rectangle?(new Rectangle(this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.None, 0f);
				spriteBatch.DrawIgnoreScaleAndCamera(this.backgroundTexture, new Rectangle(insidePanelRect.X + insidePanelRect.Width - tileWidth, insidePanelRect.Y + insidePanelRect.Height - tileHeight, this.tileWidth, this.tileHeight), new Rectangle?(new Rectangle(this.tileWidth, 0, this.tileWidth, this.tileHeight)), Color.White, 0f, zero, SpriteEffects.FlipHorizontally, 0f);
				spriteBatch.End();
				spriteBatch.GraphicsDevice.SetRenderTarget(this.tempRenderTarget);
				this.texture = this.renderTarget;
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
				this.Invalidated = false;
			}
			base.CreateRenderTargets(spriteBatch);
		}

		public override void Resize(int newWidth, int newHeight)
		{
			base.Resize(newWidth, newHeight);
			// TotalPosition (100, 50) with a 200×200 size puts the 40×40 handle at (260, 210).
			this.resizeHandle = new Rectangle(this.TotalPosition.X + this.Size.X - 40, this.TotalPosition.Y + this.Size.Y - 40, 40, 40);
		}

		public override void Move(int newX, int newY)
		{
			base.Move(newX, newY);
			this.resizeHandle = new Rectangle(this.TotalPosition.X + this.Size.X - 40, this.TotalPosition.Y + this.Size.Y - 40, 40, 40);
		}

		public override void Update(double elapsedSeconds)
		{
			base.Update(elapsedSeconds);
			if (this.origMousePos != null)
			{
				MouseEventArgs m = new MouseEventArgs(Mouse.GetState());
				Point mPos = m.Position;
				if (this.Resizing)
				{
					Point mPosChange = new Point(mPos.X - this.origMousePos.Value.X, mPos.Y - this.origMousePos.Value.Y);
					// Offsets are measured from the press, not from the previous frame: pressing
					// at (300, 240) on a 200×200 panel and moving to (320, 230) resizes to
					// 220×190, which Widget.Resize then clamps to MinSize.
					this.Resize(this.origSize.Value.X + mPosChange.X, this.origSize.Value.Y + mPosChange.Y);
				}
				else if (this.Moving)
				{
					Point mPosChange = new Point(mPos.X - this.origMousePos.Value.X, mPos.Y - this.origMousePos.Value.Y);
					this.Move(this.origPos.Value.X + mPosChange.X, this.origPos.Value.Y + mPosChange.Y);
				}

				// Checking the release here ends the drag even when the button is let go outside
				// the panel, where MouseUp would not fire.
				if (!(m.Button).HasFlag(MouseButton.Left))
					this.EndResize(null, m);
			}
		}

		/// <summary>
		/// Runs from MouseDown, which fires only when the press lies inside the panel's bounds and
		/// no child handled it first.
		/// </summary>
		private void StartResize(object sender, MouseEventArgs me)
		{
			Point mouse = me.Position;
			if (!(me.Button).HasFlag(MouseButton.Left))
			{
				// Without the left button the press is passed on as a mouse-up instead of starting
				// a drag.
				this.OnMouseUp(me);
			}
			else
			{
				if (!Moving && !this.Resizing)
				{
					// Only one drag runs at a time, and the handle wins over moving; on a panel
					// that is not Resizeable, a press on the handle falls through to a move.
					if (this.resizeHandle.Contains(mouse) && Resizeable)
					{
						if (origMousePos == null && !Moving)
						{
							origMousePos = mouse;
							origSize = this.Size;
						}
					}
					else if (!this.Resizing)
					{
						Rectangle panelRect = new Rectangle(this.TotalPosition.X, this.TotalPosition.Y, this.Size.X, this.Size.Y);
						if (origSize == null && panelRect.Contains(mouse) && Moveable)
						{
							origMousePos = mouse;
							origPos = this.Position;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears all drag state, ending a resize or a move alike; its arguments are ignored, so
		/// Update can pass a null sender.
		/// </summary>
		private void EndResize(object sender, MouseEventArgs me)
		{
			this.origSize = null;
			this.origMousePos = null;
			this.origPos = null;
		}
	}
}
