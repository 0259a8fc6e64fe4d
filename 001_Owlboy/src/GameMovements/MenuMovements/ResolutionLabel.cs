/*
 * A centered label that steps through the default adapter's supported display modes and shows the
 * current one as "WxH". The constructor selects the mode matching the saved config resolution,
 * falling back to index 0. Next and Previous move one step with wraparound, and CurrentChoice
 * exposes the whole DisplayMode.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public class ResolutionLabel : PaddedLabel {

		private readonly List<DisplayMode> resolutions;
		private int currentResolutionIndex;

		public ResolutionLabel(MenuScreen screen, TextureSprite self) : base(screen, self) {
			var collection = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
			Vector2 config = SavedGames.Config.Resolution;

			resolutions = collection.ToList();
			int result = 0;
			// Only width and height are compared, so same-size modes that differ in other fields
			// all match, and the last one wins.
			for (var i = 0; i < resolutions.Count; i++) {
				DisplayMode mode = resolutions[i];
				if (mode.Width == (int)config.X && mode.Height == (int)config.Y)
					result = i;
			}

			currentResolutionIndex = result;

			// Indexing here needs the adapter to report at least one mode.
			Text = ToResolutionString(resolutions[currentResolutionIndex]);
			mBitmapFont.Value.SetAlign(Align.Center);
		}

		public DisplayMode CurrentChoice => resolutions[currentResolutionIndex];

		public void Next() {
			currentResolutionIndex++;

			// Wraps forward: with 5 modes, index 4 goes to 5 and then to 0.
			if (currentResolutionIndex >= resolutions.Count) currentResolutionIndex = 0;
			if (currentResolutionIndex < 0) currentResolutionIndex = resolutions.Count - 1;

			Text = ToResolutionString(resolutions[currentResolutionIndex]);
		}

		public void Previous() {
			currentResolutionIndex--;

			// Wraps back: index 0 goes to -1 and then to the last index.
			if (currentResolutionIndex >= resolutions.Count) currentResolutionIndex = 0;
			if (currentResolutionIndex < 0) currentResolutionIndex = resolutions.Count - 1;

			Text = ToResolutionString(resolutions[currentResolutionIndex]);
		}

		private string ToResolutionString(DisplayMode v) => v.Width + "x" + v.Height;

	}

}
