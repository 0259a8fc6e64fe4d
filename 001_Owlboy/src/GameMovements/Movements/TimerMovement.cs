/*
 * Counts down while active, playing the "ticktock" sound again whenever it is not playing, and
 * starts its named event once the count reaches zero and the game event queue is empty. Inactive
 * updates call stopSound with the parent's sprite ID and reset the count to length, so a new
 * activation starts a full countdown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameEvents;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.GameMovements.Movements {
	public class TimerMovement : SpriteAnimator {

		private int length;
		private string eventName;

		private GameEventHandler gameEvents;
		private Dictionary<string, EventQueue> availableEvents;

		private int currentTime;

		public TimerMovement(SpriteHandler sprites, int length, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, string eventName)
			: base(sprites) {
			this.length = length;
			this.gameEvents = gameEvents;
			this.availableEvents = availableEvents;

			this.currentTime = length;
			this.active = false;

			this.movementType = "Timer";

			this.eventName = eventName;
			this._spriteHandler.AddCustomEvent(eventName);
		}

		public override void Update(Sprite parent) {

			base.Update(parent);

			if (active) {

				if (!AudioManager.isSoundPlaying("ticktock")) {
					AudioManager.PlaySound("TimerTick", "ticktock");
				}

				// With length 180 the count reaches zero on the 180th active update. It keeps
				// going below zero while the queue is busy, and the event starts on the first
				// update where the queue is empty.
				currentTime--;

				if (currentTime <= 0) {
					// If the game events are empty, means it's currently not doing anything important e.g. End of battle
					if (gameEvents.isEmpty())
					{
						StartEvent(eventName);
					}
				}
			}
			else {

				AudioManager.stopSound(parent.spriteID);
				currentTime = length; // Reset when we're inactive
			}
		}
	}

}
