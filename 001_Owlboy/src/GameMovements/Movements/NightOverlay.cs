/*
 * Makes its sprite fade in as the sky fades out: each update sets the sprite's alpha to one minus
 * the manager's sky alpha, so a sky alpha of 0.25 gives 0.75. The manager is looked up by the npc
 * key "DayNightCycleManager" during content loading.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;
using Owlboy.Shaders;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
	public class NightOverlay : SpriteAnimator
	{
		private DayNightCycleManager manager;
		public NightOverlay (Level level, TextureSprite self)
			: base(level, self)
		{

		}

		public override void LoadAdditionalContent()
		{
			manager = level.npcList["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>();
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			self.Alpha = 1f - manager.GetSkyAlpha();
			base.Update(parent);
		}
	}
}
