/*
 * Makes a painting whose frame changes to source X 50 once the "NoctaePainting" flag is 1.
 * HeSeesYou sets that flag and the frame together, so the change survives a reload.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class NoctaePainting : SpriteAnimator
	{
		public NoctaePainting(Level level, TextureSprite self)
			: base(level, self)
		{
			if (level.Flags["NoctaePainting"] == 1)
			{
				self.SetSourceRectX(50);
			}
			level.AddToNpcList(self);
		}

		public void HeSeesYou()
		{
			level.Flags["NoctaePainting"] = 1;
			self.SetSourceRectX(50);
		}
	}
}
