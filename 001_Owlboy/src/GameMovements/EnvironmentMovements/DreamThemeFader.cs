/*
 * Plays the dream theme cue at a volume that follows the hero's horizontal position in the first
 * defined rectangle. The volume runs from -96 at the left edge up to a ceiling, and that ceiling
 * eases by 1 per tick toward a target set by FadeIn, FadeOut or Stop.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class DreamThemeFader : SpriteAnimator
	{
		private GameCue theme;

		private float ratio;

		private float targetMaxVol = -4f;

		private float maxVol = -4f;

		public DreamThemeFader(Level level, TextureSprite self) : base(level, self)
		{
			theme = new GameCue("musicDreamVellie");
			theme.Play();
			theme.SetVolume(-96f);
			targetMaxVol = (maxVol = -16f);
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			Rectangle fadeArea = self.definedRectangles[0];
			maxVol = Utility.StepTowards(maxVol, 1f, targetMaxVol);
			if (level.hero.CollidesWith(fadeArea))
			{
				// Example: with the hero a quarter of the way in and a ceiling of -16, the volume
				// is -96 + 0.25 × 80 = -76. ratio keeps its last value while the hero is outside
				// the area.
				ratio = (float)(level.hero.X - fadeArea.Left) / (fadeArea.Right - fadeArea.Left);
				ratio = Utility.Clamp(ratio, 0f, 1f);
			}
			float volume = Tween.ByFunction(-96f, maxVol, ratio, Tween.LinearTween);
			theme.SetVolume(volume);
		}

		public void FadeOut()
		{
			targetMaxVol = -96f;
		}

		public void Stop()
		{
			targetMaxVol = (maxVol = -96f);
			theme.SetVolume(maxVol);
		}

		public void FadeIn()
		{
			targetMaxVol = -4f;
		}
	}
}
