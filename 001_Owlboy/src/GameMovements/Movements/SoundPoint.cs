/*
 * Plays a named cue whose volume rises as the hero comes within 640 units of the parent sprite,
 * and stops the cue beyond that distance.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SoundPoint : SpriteAnimator
	{
		private Sound sound = null;
		private string sndName;

		public SoundPoint(SpriteHandler sprHandler, string sndName) : base(sprHandler)
		{
			this.sndName = sndName;
			sound = AudioManager.GetCue(sndName);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			var dist = Vector2.Distance(new Vector2(parent.X, parent.Y), new Vector2(level.hero.X, level.hero.Y));
			if (dist < 640)
			{
				var soundStr = 1 - dist / 640;
				// Maps distance to volume: a distance of 0 gives 6, 320 gives -12, and distances
				// near 640 approach -30.
				var soundValue = -30 + soundStr * 36;
				if (soundValue > 6) soundValue = 6;
				if (!sound.IsPlaying)
				{
					// A fresh cue is fetched before playing again once the previous one has
					// stopped.
					sound = AudioManager.GetCue(sndName);
					sound.Play();
					sound.SetVariable("Volume", soundValue);
				} else
				{
					sound.SetVariable("Volume", soundValue);
				}
			} else
			{
				AudioManager.stopSound(sndName);
			}
		}
	}
}
