/*
 * While the hero overlaps the first defined rectangle and the hero's gravity reports collision[3],
 * the camera's LayerScale shrinks by 0.001 per update.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class ViewPointMovement : SpriteAnimator
{
	private Rectangle viewRect;

	private bool showMap;

	public ViewPointMovement(Level level, TextureSprite self)
		: base(level, self)
	{
		viewRect = self.definedRectangles[0];
	}

	public override void Update(Sprite parent)
	{
		base.Update(parent);
		TextureSprite hero = level.hero;
		PlatformMovement heroMove = level.heroMove;
		if (hero.collisionRect.Intersects(viewRect) && heroMove.gravity.collision[3] && level.cam.LayerScale > 0.5f)
		{
			level.cam.LayerScale -= 0.001f;
			// The floor is 0.5, so starting from 1.0 the zoom-out takes 500 updates; the clamp
			// stops float drift below 0.5.
			if (level.cam.LayerScale <= 0.5f)
			{
				level.cam.LayerScale = 0.5f;
			}
		}
	}
}
