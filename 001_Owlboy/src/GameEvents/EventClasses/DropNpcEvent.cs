/*
 * Makes the hero let go of what it carries. createEvent searches the hero's animators for a
 * platform movement that is carrying a sprite. It then checks every animator on that sprite for an
 * NPC or item pick-up that is currently held, and drops it. Both pick-up kinds are tested on each
 * animator. The event finishes within createEvent whether or not anything was dropped.
 */
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class DropNpcEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		public DropNpcEvent (EventQueue thisQueue) : base (thisQueue)
		{

		}

		public override void createEvent ()
		{
			foreach (SpriteAnimator sa in thisQueue.GetSprite ("hero").SpriteAnimators) {
				PlatformMovement pm = sa as PlatformMovement;
				if (pm != null) {
					if (pm.isCarrying) {
						Sprite CarriedSprite = pm.CarryingSprite;
						if (CarriedSprite != null) {
							foreach (SpriteAnimator cs in CarriedSprite.SpriteAnimators) {
								PickUpNPC pick = cs as PickUpNPC;
								if (pick != null) {
									if (pick.IsPickedUp) {
										pick.DropNow ();
									}
								}
								PickUpItem pickedUp = cs as PickUpItem;
								if (pickedUp != null) {
									if (pickedUp.IsHeroPickedUp) {
										pickedUp.DropNow (false);
									}
								}
							}
						}
					}
				}
			}
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
