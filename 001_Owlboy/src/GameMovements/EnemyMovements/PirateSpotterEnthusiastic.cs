/*
 * While status is 0, the spotter speaks the next localized line every 120 ticks it spends in view.
 * After the last line, currentLine keeps rising but nothing more is shown. Any other status stops
 * speech for good and removes the current bubble, as does destroying the sprite.
 */
using GamedevUtility;
using Owlboy.Localization;

namespace Owlboy.GameMovements.EnemyMovements
{

	public class PirateSpotterEnthusiastic : PirateMinionSpotter
	{
		private readonly string[] lines = new string[]
		{
			"The dreadnoughts are so cool.",
			"Shame that it's anchored.",
			"Majestic, that's what it is.",
			"A work of art!",
			"One day I'll have my own dreadnought.",
			"And! I'll have minions!",
			"You! Go fetch me my boots!",
			"You! Carry me!",
			"Harr harr!"
		};

		private Owlboy.GameMovements.Movements.Speech speech;
		private bool interrupted;

		private int currentLine;
		private int delay;

		public PirateSpotterEnthusiastic(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
			delay = 120;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (status == 0)
			{
				if (self.IsInsideView(level))
				{
					delay--;
				}

				if (delay <= 0 && !interrupted)
				{
					delay = 120;

					//show speech
					Option<string> txt = lines.GetMaybe(currentLine);
					if (txt.HasValue)
					{
						// The array holds lookup keys for the current language, so editing a line
						// needs a matching localization entry.
						string includedSymbols = Localizer.Lang.GetString(txt.Value);
						speech = new Owlboy.GameMovements.Movements.Speech(level, self, includedSymbols, 100
						);
						speech.SetOffset(0, -self.Height);
					}

					currentLine++;
				}
			}
			else
			{
				interrupted = true;
				if (speech != null)
				{
					speech.Remove();
				}
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);

			if (speech != null)
			{
				speech.Remove();
			}
		}
	}

}
