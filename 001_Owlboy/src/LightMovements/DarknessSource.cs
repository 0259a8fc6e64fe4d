/*
 * Animator that only marks its sprite as a darkness source. When registerDarkness is true, it
 * registers itself through MovementCreator with a null level.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.LightMovements
{
	public class DarknessSource : SpriteAnimator
	{
		public DarknessSource(Level level, TextureSprite self, bool registerDarkness) : base(level, self)
		{
			if (registerDarkness)
			{
				Owlboy.GameMovements.MovementCreator.RegisterDarknessSource(this, null);
			}
		}
	}
}
