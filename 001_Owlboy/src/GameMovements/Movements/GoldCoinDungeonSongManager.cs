/*
 * Fades the GoldenCoinChamber song out while the hero is in any of the sprite's rectangles, and
 * back toward 0.7 after the hero leaves, restarting the song when needed. It also fades a separate
 * TheLie cue in and out on request.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class GoldCoinDungeonSongManager : SpriteAnimator
	{
		private readonly GameCue lieTheme;
		public float LieThemeTargetVolume;
		private float lieThemeVolume;

		private float targetVolume;
		private float volume;
		private float internalVolume;
		private float step;
		private bool started;

		public GoldCoinDungeonSongManager(Level level, TextureSprite self) : base(level, self)
		{
			this.lieTheme = new GameCue("TheLie");
			this.lieThemeVolume = LieThemeTargetVolume = -96;

			this.volume = targetVolume = 0.7f;
			this.step = 0.02f;
			self.UpdateOffscreen = true;

			AudioManager.PreloadSong(_spriteHandler.LoadHandle, "GoldenCoinChamber");
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Target and step are overridden only for this tick's step and restored afterward. The
			// step is 0.005 either way, so a full fade from 0.7 takes 140 ticks.
			float oldVolume = volume;
			float oldTarget = targetVolume;
			float oldStep = step;

			foreach (Microsoft.Xna.Framework.Rectangle r in self.definedRectangles)
			{
				if (level.hero.CollidesWith(r))
				{
					targetVolume = 0;
					step = 0.005f;
				}
			}
			step = 0.005f;
			volume = Utility.StepTowards(volume, step, targetVolume);
			targetVolume = oldTarget;
			step = oldStep;

			float d = Utility.Abs(internalVolume - volume);
			// internalVolume holds the level last committed. It updates only on a change larger
			// than 0.05 or on reaching zero, and reaching zero stops the song.
			if (d > 0.05f || (volume <= 0 && internalVolume > 0)) {
				AudioManager.SetSongVolumeWithGradient(volume);

				internalVolume = volume;
				if (internalVolume <= 0)
				{
					AudioManager.StopSong();
				}
			} else {
				AudioManager.SetSongVolumeWithGradient(volume);
			}

			// Checked once every 60 ticks while the volume is audible. The song starts the first
			// time and is started again only after it has finished.
			if (level.ticks % 60 == 0 && internalVolume > 0)
			{
				if (!started || AudioManager.IsSongFinished)
				{
					started = true;
					AudioManager.PlaySong(_spriteHandler.LoadHandle, "GoldenCoinChamber", volume, false, true);
				}
			}

			// Steps by 1 per tick, so after ReturnToNormalMusic the cue fades from 0 to -96 in 96
			// ticks and is then stopped.
			lieThemeVolume = Utility.StepTowards(lieThemeVolume, 1f, LieThemeTargetVolume);
			if (lieThemeVolume > -96)
			{
				if (!lieTheme.IsPlaying())
				{
					lieTheme.Play(lieThemeVolume);
				}
				else
				{
					lieTheme.SetVolume(lieThemeVolume);
				}
			}
			else if (lieTheme.IsPlaying())
			{
				lieTheme.Stop();
			}
		}

		public void FadeMusicIfUpbeat()
		{
			// Jumps straight to full level instead of fading in.
			lieThemeVolume = LieThemeTargetVolume = 0;
		}

		public void ReturnToNormalMusic()
		{
			LieThemeTargetVolume = -96;
		}
	}
}
