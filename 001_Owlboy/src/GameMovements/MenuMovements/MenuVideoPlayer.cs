/*
 * Attaches a Cinema built from the given arguments to its sprite, makes the sprite visible, and
 * sets it as the camera's fixed target.
 */
using Owlboy.Screens;

using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.MenuMovements
{
	public class MenuVideoPlayer : MenuSpriteAnimator
	{
		public MenuVideoPlayer(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			Cinema c = new Cinema (screen.GameLevel, self, args);
			self.AddAnimator (c);

			screen.Sprites.Camera.setTarget(self);
			screen.Sprites.Camera.fixTarget();
			self.Visible = true;
		}
	}
}
