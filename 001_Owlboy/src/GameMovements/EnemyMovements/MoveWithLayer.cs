/*
 * Keeps a sprite fixed relative to a ShiftableSpriteList by adding each update's change in the
 * layer's OffsetX and OffsetY to the sprite's position. The offsets are recorded at construction,
 * so existing offsets cause no jump. diffX and diffY stay readable by subclasses.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

public class MoveWithLayer : SpriteAnimator {
	protected readonly ShiftableSpriteList layer;
	protected int diffX, diffY, lastOffsetX, lastOffsetY;

	public MoveWithLayer(Level level, TextureSprite self): this(level, self, (ShiftableSpriteList)self.Layer) { }

	public MoveWithLayer(Level level, TextureSprite self, ShiftableSpriteList spriteList) : base(level, self) {
		this.layer = spriteList;
		this.lastOffsetX = this.layer.OffsetX;
		this.lastOffsetY = this.layer.OffsetY;
	}

	public override void Update(Sprite parent) {
		base.Update(parent);
		if (!this.active)
			return;

		this.diffX = this.layer.OffsetX - this.lastOffsetX;
		this.diffY = this.layer.OffsetY - this.lastOffsetY;

		this.self.X += this.diffX;
		this.self.Y += this.diffY;

		this.lastOffsetX = this.layer.OffsetX;
		this.lastOffsetY = this.layer.OffsetY;
	}
}
}
