/*
 * Sets the game's frame rate as a one-step event: createEvent records whether the rate departs
 * from 60, applies it through the screen manager and finishes at once.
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
	public class ApplyFrameRate : GameEvent
	{
		private readonly ScreenManager screenManager;

		private readonly float newFps;

		public override event EventFinishedHandler onFinish;

		public ApplyFrameRate(EventQueue thisQueue, float newFps)
			: base(thisQueue)
		{
			this.newFps = newFps;
			screenManager = GameInfo.ScreenManager;
		}

		public override void createEvent()
		{
			base.createEvent();
            // For example 30 sets AdjustedFps to true, while 60 sets it to false.
            GameInfo.AdjustedFps = !GamedevUtility.Utility.IsCloseTo(newFps, 60f);
			screenManager.SetFrameRate(newFps);
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
