/*
 * Sets the Abyss death effect on the hero's movement, then calls HurtPlayer with an amount of
 * 1000000, and finishes in the same createEvent call by raising onFinish and destroying itself.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
	public class AbyssDeathEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		public AbyssDeathEvent(EventQueue thisQueue)
			: base(thisQueue)
		{
		}

		public override void createEvent()
		{
			base.createEvent();
			// The death effect is set before HurtPlayer is called, so it is already in place when
			// the hurt runs.
			level.heroMove.SetDeathEffect(DeathEffect.Abyss, level.hero);
			level.heroMove.HurtPlayer(1000000, false, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", true);
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
