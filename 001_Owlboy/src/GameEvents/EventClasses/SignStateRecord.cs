/*
 * Shows a speech bubble over a named sprite. Once the 9-second range flag exists, the given text
 * is replaced with a record-holder line that shows the stored range record. The bubble is built
 * the same way as the range-result bubble. Unlike that one, this event leaves the range timer, the
 * record and the flags untouched. It stays alive until the bubble's destroyer calls
 * bubbleDestroyed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
	public class SignStateRecord : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string spriteName;

		Sprite hero;

		Sprite target;

		CameraMovement camera;

		SpriteList bubbleLayer;

		SpriteHandler sprites;

		string displayText;

		private Dictionary<int, int> pauseValues = new Dictionary<int, int> ();

		private Dictionary<int, int> longPauseValues = new Dictionary<int, int> ();

		private int[] colorSwitches = new int[0];

		public SignStateRecord (EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, int[] colorSwitches) : base (thisQueue)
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
			float previousRecord = level.CurrentPlayerInfo.rangeRecord;
			var gameflags = level.CurrentPlayerInfo.gameFlags;
			// Without the flag, the constructor's text is shown unchanged. With it and a stored
			// record of 8.75, the text reads "Record holder: Otus" followed by "Time: 8.75!".
			if (gameflags.ContainsKey ("Beat9SecAtShootingRange")) {
				displayText = string.Format ("Record holder: Otus\nTime: {0:f}!", previousRecord);
			}
			bubble.displayText = displayText;
			bubble.textColor = new Color (69, 41, 43);
			if (spriteName == "hero") {
				// The blue tint is used only when the hero is the speaker.
				bubble.Tint = new Color (160, 202, 228);
			}
			SpeechBubbleRenderer rend = (SpeechBubbleRenderer)bubble.SpriteRenderer;
			// An empty colorSwitches array keeps the renderer's default colour changes.
			if (colorSwitches.Length != 0) {
				rend.colorChanges = colorSwitches;
			}
			bubble.UpdateOffscreen = true;
			rend.RenderTextSeparately = true;
			rend.SpeechBubbleTileHeight = 13;
			rend.SpeechBubbleTileWidth = 6;
			// The bubble starts far off-screen and is flagged to update there anyway.
			bubble.X = -5000;
			bubble.Y = -5000;
			if (level.guiLayer.contentLoaded) {
				rend.loadTexture ();
			}
			// The bubble's size follows the measured text: 6 pixels wider and 15 pixels shorter.
			bubble.SetDestinationRectWidth ((int)bubble.measureText (displayText).X + 6);
			bubble.SetDestinationRectHeight ((int)bubble.measureText (displayText).Y - 15);
			bubble.AddToLayer (level.guiLayer);
			level.guiLayer.SpritesOnScreen.Add (bubble);
			SpeechBubbleFollowSprite follower = new SpeechBubbleFollowSprite (sprites, target, camera, default(SpeechBubbleConfig));
			bubble.AddAnimator (follower);
			SpeechBubblePrinter textPrinter = new SpeechBubblePrinter (sprites, bubble, (TextureSprite)target, pauseValues, longPauseValues);
			bubble.AddAnimator (textPrinter);
			SpeechBubbleDestroyer destroyer = new SpeechBubbleDestroyer (sprites, hero);
			// This handler is the only route to onFinish, so the event waits for the bubble to go
			// away.
			destroyer.onFinish += bubbleDestroyed;
			bubble.AddAnimator (destroyer);
		}

		/// <summary>
		/// Releases the cached references, then passes the destroyer's args on to onFinish.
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
