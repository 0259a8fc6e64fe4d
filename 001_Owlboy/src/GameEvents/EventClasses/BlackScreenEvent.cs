/*
 * Sets the main frame's ScreenFade to 255 in a single step and finishes at once by raising
 * onFinish and destroying itself; nothing is faded over time here.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class BlackScreenEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		public BlackScreenEvent(EventQueue thisQueue)
			: base(thisQueue)
		{
		}

		public override void createEvent()
		{
			base.createEvent();
			level.MainGameFrame.ScreenFade = 255;
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
