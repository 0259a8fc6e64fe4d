/*
 * Drives a torch that the hero lights by flapping its wings while overlapping it, and that runs
 * its named event once when it reaches the lit animation. The constructor takes the first
 * PlatformMovement found among the hero's animators, which supplies FlappedWingsLastUpdate.
 * Animation indices act as states: a flap advances 0 to 1 and 1 to 2, while 1 and 3 fall back to 0
 * when they finish.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameEvents;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class TorchMovement : SpriteAnimator {

		TextureSpriteAnimator anims;
		PlatformMovement playerMovement;
		Sprite hero;

		string eventName;
		bool ranEvent;

		GameEventHandler gameEvents;
		Dictionary<string, EventQueue> availableEvents;

		GuiUpdater updater;

		public TorchMovement(SpriteHandler sprites, TextureSpriteAnimator anims, Sprite hero, string eventName, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, GuiUpdater updater)
			: base(sprites) {

			this.active = true;

			this.hero = hero;
			foreach (SpriteAnimator anim in hero.SpriteAnimators) {

				PlatformMovement pMove = anim as PlatformMovement;

				if (pMove != null) {
					playerMovement = pMove;
					break;
				}
			}

			this.anims = anims;

			this.eventName = eventName;
			this.gameEvents = gameEvents;
			this.availableEvents = availableEvents;

			this.ranEvent = false;
			this.active = true;

			this.updater = updater;

			if (eventName != "") {
				this._spriteHandler.AddCustomEvent(eventName);
			}
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			if (active) {

				if (hero.collisionRect.Intersects(parent.collisionRect)) {

					// Check for sleep
					if (anims.CurrentAnimation == 0 || anims.CurrentAnimation == 1) {

						updater.SetTooltipRight("jump", "fly");
					}

					// Because animation 1 falls back to 0 when it finishes, reaching 2 needs a
					// second flap while animation 1 is still playing.
					if (playerMovement.FlappedWingsLastUpdate && anims.CurrentAnimation < 2) {

						AudioManager.PlaySound("TorchGotFlappedOn", "Flame");

						if (anims.CurrentAnimation == 0) {
							// Only the first flap, from animation 0, lowers the cue's volume to
							// -16.
							AudioManager.getPlayingCue("Flame").SetVariable("Volume", -16);
						}

						anims.setAnimation(anims.CurrentAnimation + 1, false, 0);
					}

				}

				if (anims.CurrentAnimation == 1 || anims.CurrentAnimation == 3) {

					if (anims.AnimationFinished) {
						anims.setAnimation(0, false, 0);
					}

				}

				// Leaving animation 2 clears ranEvent, so a later relight can run the event again.
				// The event still waits for an empty event queue, and it is skipped when a game
				// flag with the event's name exists and is non-zero.
				if (anims.CurrentAnimation != 2)
				{
					ranEvent = false;
				}
				else if (!ranEvent && gameEvents.isEmpty())	// Lit and waiting	
				{
					if (eventName != "") {

						if (!level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName) || level.CurrentPlayerInfo.gameFlags[eventName] == 0) {

							AudioManager.PlaySound("TorchSolved", "light_pillar");
							ranEvent = true;
							StartEvent(eventName);
						}
					}
				}

				if (parent != null) {
					parent.zOrder = int.MinValue;
				}
			}
		}
	}
}
