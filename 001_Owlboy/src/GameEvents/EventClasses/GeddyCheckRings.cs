/*
 * Reports a shooting-range time in a speech bubble and stores the result. createEvent reads the
 * range timer and clears it. It compares the time with the stored record, picks one of three
 * messages in Norwegian or English, and updates the record and the "rangeResult" flag. It then
 * builds a bubble with follow, print and destroy animators. The event stays alive until the
 * destroyer calls bubbleDestroyed, which drops the cached references and finishes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
	public class GeddyCheckRings : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string spriteName;

		Sprite hero;

		Sprite target;

		CameraMovement camera;

		SpriteList bubbleLayer;

		SpriteHandler sprites;

		string displayText;

		/// <summary>
		/// These pause dictionaries go to the text printer. The constructor replaces these defaults
		/// with the caller's dictionaries.
		/// </summary>
		private Dictionary<int, int> pauseValues = new Dictionary<int, int> ();

		private Dictionary<int, int> longPauseValues = new Dictionary<int, int> ();

		/// <summary>
		/// An empty array leaves the renderer's own colour changes in place (see the Length check
		/// below).
		/// </summary>
		private int[] colorSwitches = new int[0];

		public GeddyCheckRings (EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, int[] colorSwitches) : base (thisQueue)
		{
			this.spriteName = spriteName;
			displayText = text;
			this.pauseValues = pauseValues;
			longPauseValues = longPauses;
			this.colorSwitches = colorSwitches;
		}
		public override void createEvent ()
		{
			base.createEvent ();
			sprites = thisQueue.GetSpriteHandler ();
			camera = thisQueue.GetCamera ();
			target = thisQueue.GetSprite (spriteName);
			bubbleLayer = thisQueue.GetBubbleLayer ();
			hero = thisQueue.GetSprite ("hero");
			SpeechBubbleSprite bubble = new SpeechBubbleSprite (thisQueue.GetSpriteHandler (), "speechBubble", "SpriteFont1");
			float recordtime = FiringRangeManager.currentTime;
			// The timer is set to −1 right after it is read, so a later read cannot report the
			// same run twice. The value lives on in recordtime.
			FiringRangeManager.currentTime = -1f;
			float previousRecord = level.CurrentPlayerInfo.rangeRecord;
			var gameflags = level.CurrentPlayerInfo.gameFlags;
			// If there is no "rangeResult" flag, this is the first result. The time becomes the
			// record unconditionally and the flag is set to 0.
			if (!gameflags.ContainsKey ("rangeResult")) {
				if (!gameflags.ContainsKey ("Beat9SecAtShootingRange")) {
					// The 9-second flag is guarded by ContainsKey, so it is added at most once. A
					// time of exactly 9.0 counts.
					if (recordtime <= 9f) {
						gameflags.Add ("Beat9SecAtShootingRange", 1);
					}
				}
				if (GameInfo.NorwegianLanguage) {
					// In a format string "{{" prints one literal brace, and {0:f} prints the time
					// in fixed-point form.
					displayText = string.Format ("La oss n{{ se her...\nTiden vi fikk ble {0:f}!", recordtime);
				} else {
					displayText = string.Format ("Let's see here...\nThe time was {0:f}!", recordtime);
				}
				level.CurrentPlayerInfo.rangeRecord = recordtime;
				gameflags.Add ("rangeResult", 0);
			} else if (recordtime < previousRecord) {
				if (!gameflags.ContainsKey ("Beat9SecAtShootingRange")) {
					if (recordtime <= 9f) {
						gameflags.Add ("Beat9SecAtShootingRange", 1);
					}
				}
				if (GameInfo.NorwegianLanguage) {
					displayText = string.Format ("La oss n{{ se her...\nV{{r gamle tid var {0:f} og\nvi klarte akkurat {1:f}!", previousRecord, recordtime);
				} else {
					displayText = string.Format ("Let's see here...\nOur old time was {0:f} and\nwe just managed {1:f}!", previousRecord, recordtime);
				}
				level.CurrentPlayerInfo.rangeRecord = recordtime;
				gameflags ["rangeResult"] = 1;
			} else {
				if (GameInfo.NorwegianLanguage) {
					displayText = string.Format ("V{{r gamle tid var {0:f}.\nVi klarte ikke {{ sl{{ v{{r\ngamle rekord p{{ {1:f}", recordtime, previousRecord);
				} else {
					displayText = string.Format ("Our time was {0:f}.\nWe couldn't beat our old\ntime of {1:f}.", recordtime, previousRecord);
				}
				gameflags ["rangeResult"] = 2;
			}
			recordtime = -1;
			bubble.displayText = displayText;
			bubble.textColor = new Color (69, 41, 43);
			if (spriteName == "hero") {
				// The blue tint applies only when the hero itself is the speaker.
				bubble.Tint = new Color (160, 202, 228);
			}
			SpeechBubbleRenderer rend = (SpeechBubbleRenderer)bubble.SpriteRenderer;
			if (colorSwitches.Length != 0) {
				rend.colorChanges = colorSwitches;
			}
			bubble.UpdateOffscreen = true;
			rend.RenderTextSeparately = true;
			rend.SpeechBubbleTileHeight = 13;
			rend.SpeechBubbleTileWidth = 6;
			// The bubble starts far off-screen. UpdateOffscreen is set so it keeps being updated
			// there.
			bubble.X = -5000;
			bubble.Y = -5000;
			// The renderer texture is loaded here only when the GUI layer's content is already
			// loaded.
			if (level.guiLayer.contentLoaded) {
				rend.loadTexture ();
			}
			// The bubble's size comes from the measured text: 6 pixels wider and 15 pixels
			// shorter.
			bubble.SetDestinationRectWidth ((int)bubble.measureText (displayText).X + 6);
			bubble.SetDestinationRectHeight ((int)bubble.measureText (displayText).Y - 15);
			bubble.AddToLayer (level.guiLayer);
			level.guiLayer.SpritesOnScreen.Add (bubble);
			SpeechBubbleFollowSprite follower = new SpeechBubbleFollowSprite (sprites, target, camera, default(SpeechBubbleConfig));
			bubble.AddAnimator (follower);
			SpeechBubblePrinter textPrinter = new SpeechBubblePrinter (sprites, bubble, (TextureSprite)target, pauseValues, longPauseValues);
			bubble.AddAnimator (textPrinter);
			SpeechBubbleDestroyer destroyer = new SpeechBubbleDestroyer (sprites, hero);
			// bubbleDestroyed is this event's only path to onFinish, so the destroyer must be
			// attached for the queue to advance.
			destroyer.onFinish += bubbleDestroyed;
			bubble.AddAnimator (destroyer);
		}

		/// <summary>
		/// Runs when the bubble's destroyer finishes. It releases the cached sprites, camera and
		/// layer, then forwards the destroyer's args to onFinish.
		/// </summary>
		public void bubbleDestroyed (object o, EventFinishedArgs e)
		{
			sprites = null;
			camera = null;
			target = null;
			bubbleLayer = null;
			hero = null;
			onFinish.Invoke (this, e);
			destroy ();
		}
	}
}
