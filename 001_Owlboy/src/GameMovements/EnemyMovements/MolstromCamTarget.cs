/*
 * Keeps an invisible sprite, added to the level's NPC list, 50 units above the molstrom sprite by
 * moving it there on every Update.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class MolstromCamTarget : SpriteAnimator
	{
		private readonly TextureSprite molstrom;

		public MolstromCamTarget(Level level, TextureSprite self, TextureSprite molstrom)
			: base(level, self)
		{
			this.molstrom = molstrom;
			self.spriteID = "MolstromCamTarget";
			self.Visible = false;
			level.AddToNpcList(self);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			self.SetPosition(molstrom.Pos + new Vector2(0f, -50f));
		}
	}
}
