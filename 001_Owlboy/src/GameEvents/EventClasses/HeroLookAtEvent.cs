/*
 * Sets or clears the sprite the hero looks at, then finishes at once.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class HeroLookAtEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string spriteName;

		public HeroLookAtEvent (EventQueue thisQueue, string spriteName) : base (thisQueue)
		{
			this.spriteName = spriteName;
		}
		public override void createEvent ()
		{
			base.createEvent ();
			// Only an empty name clears the look target. Any other name is resolved through the
			// queue.
			if (spriteName != "") {
				Sprite target = thisQueue.GetSprite (spriteName);
				level.heroMove.spriteToLookAt = target;
			} else {
				level.heroMove.spriteToLookAt = null;
			}
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
