/*
 * Hands the hero an item from the Buccanary NPC. createEvent plays hero animation 39 and asks that
 * NPC's shop animator to give the named item, which returns the item's movement. update then holds
 * the queue. Once animation 39 has finished, a hidden item is shown, and pressing LT, X, A or B
 * hides the tutorial and finishes the event.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class HeroGainItemFromBuccanary : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string itemName;

		ItemGainedMovement itemMove;

		public HeroGainItemFromBuccanary (EventQueue thisQueue, string itemName) : base (thisQueue)
		{
			this.itemName = itemName;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			level.heroMove.animator.setAnimation (39, true, 0);
			var myBuccanaryScript = level.npcList ["Buccanary"].MustGetAnimator<BuccanaryShop> ();
			itemMove = myBuccanaryScript.HeroGainItem (itemName);
		}

		public override void update (GameTime gameTime)
		{
			// Nothing happens until animation 39 is current and finished, so input pressed earlier
			// is ignored.
			if (level.heroMove.animator.CurrentAnimation == 39 && level.heroMove.animator.AnimationFinished) {
				Input input = Input.State;
				if (itemMove.IsHiding()) {
					itemMove.Show ();
				}
				bool end = input.LTPressed || input.XPressed || input.APressed || input.BPressed;
				if (end) {
					level.guiRender.HideTutorial ();
					onFinish.Invoke (this, new EventFinishedArgs ());
					destroy ();
				}
			}
		}
	}
}
