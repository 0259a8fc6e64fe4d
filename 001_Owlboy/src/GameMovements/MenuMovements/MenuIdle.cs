/*
 * A menu sprite animator that adds no behaviour of its own to MenuSpriteAnimator.
 */
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.MenuMovements
{
	public class MenuIdle : MenuSpriteAnimator
	{
		public MenuIdle(MenuScreen screen, TextureSprite self) : base(screen, self) {}
	}
}
