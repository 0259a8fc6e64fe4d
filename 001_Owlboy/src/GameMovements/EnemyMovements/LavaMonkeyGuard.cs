/*
 * Holds a lava monkey idle until a named pickup in the level's NPC list reports it has been picked
 * up, then runs the ordinary lava monkey movement every tick from then on.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class LavaMonkeyGuard : LavaMonkeyMovement
	{
		private string pickupName;
		private PickUpItem pickUpToGuard;

		public LavaMonkeyGuard(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			this.pickupName = args[1];
			this.active = false;
		}

		public override void LoadAdditionalContent()
		{
			// Update reads this reference on every idle tick, so this lookup has to run before the
			// first Update.
			this.pickUpToGuard = level.npcList[this.pickupName].GetAnimator<PickUpItem>();
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if(!this.active)
			{
				if(pickUpToGuard.IsPickedUp)
					this.active = true;
			}
			else
			{
				base.Update(parent);
			}
		}
	}
}
