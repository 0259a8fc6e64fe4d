/*
 * A multiple-choice input that lists each display mode the default graphics adapter reports, as
 * "WxH" strings in adapter order. It preselects the saved config resolution.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using Owlboy.Screens;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.MenuMovements
{

	public class ResolutionChoice : MultipleChoiceInput {

		public ResolutionChoice(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args) {
			var collection = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
			var resolutions = collection.Select(ToVector).ToArray();
			Vector2 screenCfg = SavedGames.Config.Resolution;

			// Falls back to index 0 if no mode matches the saved resolution; if several match, the
			// last one wins.
			int result = 0;
			for (var i = 0; i < resolutions.Length; i++) {
				Vector2 v = resolutions[i];
				if (v == screenCfg)
					result = i;

				string res = ToResolutionString(v);
				AddChoice(res);
			}

			current = result;
		}

		private Vector2 ToVector(DisplayMode displayMode) => new Vector2(displayMode.Width, displayMode.Height);

		/// <summary>
		/// Casts to int, so a mode of 1920 by 1080 reads "1920x1080".
		/// </summary>
		private string ToResolutionString(Vector2 v) => ((int)v.X) + "x" + ((int)v.Y);

	}

}
