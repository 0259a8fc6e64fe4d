/*
 * Fills the view behind the elevator with overlapping background tiles on parallaxLayer1 and
 * recycles them as that layer scrolls. LoadAdditionalContent must run before Update, because it
 * sizes the tile grid and fills the backgrounds pool from the level's D3ElevBackgroundSetPiece.
 * Each Update moves the placed rows, returns the oldest row to the pool once a tile passes the
 * camera bottom, and adds a new row above the camera top from the pool.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

public class D3ElevBackgroundManager : SpriteAnimator {
	private readonly ShiftableSpriteList referenceLayer;
	private readonly Queue<TextureSprite> backgrounds;
	private readonly Queue<TextureSprite[]> rows;

	private const int Padding = 20;
	private TextureSprite[] topRow;
	private int numHorizontal, numVertical;
	private int widthPer, heightPer;
	private int minX, lastOffsetY;
	private float cumulativeMove;

	public D3ElevBackgroundManager(Level level , TextureSprite self)
	:base(level, self) {
		this.referenceLayer = (ShiftableSpriteList)level.layerDictionary["parallaxLayer1"];
		this.backgrounds = new Queue<TextureSprite>();
		this.rows = new Queue<TextureSprite[]>();
		this.self.UpdateOffscreen = true;
		level.AddToInteractors(this);
	}

	public override void LoadAdditionalContent() {
		base.LoadAdditionalContent();

		D3ElevBackgroundSetPiece setPiece = this.level.Interactors.Is<D3ElevBackgroundSetPiece>();
		setPiece.self.destroy();

		int areaWidth = 540;
		int areaHeight = 800;

		TextureSprite firstSprite = setPiece.GetSprite();
		// Tiles step 20 pixels less than their size, so neighbours overlap. For example, a 120 by
		// 120 sprite gives steps of 100, which makes 6 columns, 9 rows and 54 pooled sprites.
		this.widthPer = firstSprite.Width - Padding;
		this.heightPer = firstSprite.Height - Padding;
		this.numHorizontal = areaWidth / this.widthPer + 1; // Extra 1 so you can't see left edge
		this.numVertical = areaHeight / this.heightPer + 1;

		this.backgrounds.Enqueue(firstSprite);
		for (int i = 1; i < (this.numHorizontal*this.numVertical); i++)
			this.backgrounds.Enqueue(setPiece.GetSprite());
	}

	public void Destroy() {
		foreach (TextureSprite[] textureSprites in this.rows)
			foreach (TextureSprite ts in textureSprites)
				ts.destroy();
		this.active = false;
	}

	public override void Update(Sprite parent) {
		base.Update(parent);
		if (!this.active)
			return;

		Rectangle viewWithOffset = this.level.cam.GetLayerAdjustedViewRect(this.referenceLayer);
		int camCenterY = viewWithOffset.Center.Y;
		int camTop = viewWithOffset.Top;
		int camBottom = viewWithOffset.Bottom;
		this.minX = viewWithOffset.Left + 60;

		if (camCenterY - this.referenceLayer.OffsetY > 69681)
			return;

		// Only whole pixels move now, and the fraction carries over to later updates. For example,
		// a change of 3 at a coefficient of 0.5 moves 1 pixel this update and 2 pixels the next.
		float y = (this.referenceLayer.OffsetY - this.lastOffsetY) * this.referenceLayer.scrollingCoeff.Y;
		this.cumulativeMove += y;
		int nextMove = (int)this.cumulativeMove;
		this.cumulativeMove -= nextMove;

		this.lastOffsetY = this.referenceLayer.OffsetY;

		bool popBottom = false;

		foreach (TextureSprite[] textureSprites in this.rows) {
			foreach (TextureSprite ts in textureSprites) {
				ts.Y += nextMove;
				// A tile that falls below the camera is lifted one grid height, and the oldest row
				// is then returned to the pool, at most one row per update.
				if (ts.RealDestRect.Top > camBottom) {
					ts.Y -= this.numVertical * this.heightPer;
					popBottom = true;
				}
			}
		}

		if (popBottom) {
			TextureSprite[] oldRow = this.rows.Dequeue();
			foreach (TextureSprite ts in oldRow) {
				ts.destroy();
				this.backgrounds.Enqueue(ts);
			}
		}

		if (this.backgrounds.Count >= this.numHorizontal) {
			bool isNull = this.topRow == null;
			// A row is added only when none exists yet or the newest row has dropped below Padding
			// above the camera top, so at most one row is added per update.
			bool isVisible = !isNull && this.topRow[0].RealDestRect.Top > camTop - Padding;

			if (isNull || isVisible) {
				TextureSprite[] newRow = this.NewRow(camTop);
				this.rows.Enqueue(newRow);
				this.topRow = newRow;
			}
		}
	}

	private TextureSprite[] NewRow(int camTop) {
		TextureSprite[] row = new TextureSprite[this.numHorizontal];

		for (int h = 0; h < this.numHorizontal; h++) {
			TextureSprite sprite = this.backgrounds.Dequeue();
			sprite.Recover();
			sprite.AddToLayer(this.referenceLayer);
			sprite.X = this.minX + h*this.widthPer;
			sprite.Y = camTop - Padding - this.heightPer;
			row[h] = sprite;
		}

		return row;
	}
}
}
