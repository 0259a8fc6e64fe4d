/*
 * Makes its sprite the menu camera's fixed target while the sprite is parked 1000 units off its
 * placed position, then holds the sprite at that placed position on every update.
 */
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;

using Microsoft.Xna.Framework;

using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements
{
	public class CameraTarget : MenuSpriteAnimator
	{
		private readonly Vector2 origPos;

		public CameraTarget(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			origPos = self.Pos;
			self.SetPosition (origPos.WithOffset(0, 1000f));
			screen.Sprites.Camera.setTarget (self);
			screen.Sprites.Camera.fixTarget ();
		}

		public override void Update(Sprite parent)
		{
			base.Update (parent);
			// This runs every update, so the offset set in the constructor lasts only until the
			// first update.
			self.SetPosition (origPos);
		}
	}
}
