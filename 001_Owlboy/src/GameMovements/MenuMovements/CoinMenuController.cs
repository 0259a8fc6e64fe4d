/*
 * Fixes the camera on the coin menu's "CamTarget" sprite and keeps that sprite's MenuCamTarget
 * animator in camTarget. Update does nothing beyond the base controller.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
namespace Owlboy.GameMovements.MenuMovements
{
	public class CoinMenuController : MenuController
	{
		public MenuCamTarget camTarget;
		public CoinMenuController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			Sprite sprite = screen.MenuSprites["CamTarget"];
			sprite.UpdateOffscreen = true;
			screen.Camera.setTarget(sprite);
			screen.Camera.fixTarget();
			camTarget = sprite.MustGetAnimator<MenuCamTarget>();
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
	}
}
