/*
 * Plays a sound cue as a sprite animator for a fixed number of updates, starting it again whenever
 * it is not playing. When both volume bounds are given, it moves the cue's "Volume" variable from
 * minVolume toward maxVolume as the timer advances. Once the timer passes lifespan it stops the
 * cue and removes itself from the parent's animators; OnDestroy also stops the cue if it is still
 * going.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class AutoSound : SpriteAnimator {

		private readonly Sound sound;
		private readonly int lifespan;
		private int? minVolume;
		private int? maxVolume;
		private int timer;

		public AutoSound(Level level, string sound, int lifespan, int? minVolume = null, int? maxVolume = null)
			: base(level) {

			this.lifespan = lifespan;
			this.minVolume = minVolume;
			this.maxVolume = maxVolume;
			this.sound = AudioManager.GetCue(sound);
		}

		public TweenFunction VolumeFunction { get; set; }

		public bool DestroyAfter { get; set; }

		public override void Update(Sprite parent) {

			if (!active) {
				return;
			}

			if (!sound.IsPlaying) {
				sound.Play();
			}

			if (maxVolume.HasValue && minVolume.HasValue) {

				// Progress is the share of lifespan elapsed: with min -40, max 0 and lifespan 60,
				// timer 30 gives 0.5 and, on the linear path, a volume of -20.
				float progress = (float)timer / lifespan;
				float volume;

				if (VolumeFunction != null) {
					volume = Tween.ByFunction(minVolume.Value, maxVolume.Value, progress, VolumeFunction);
				}
				else {
					volume = minVolume.Value + (maxVolume.Value - minVolume.Value) * progress;
				}

				AudioManager.SetVariable(sound, "Volume", volume);
			}

			// The check comes before the increment, so removal happens on the update where timer
			// equals lifespan + 1.
			if (timer > lifespan) {
				sound.Stop(AudioStopOptions.Immediate);
				parent.SpriteAnimators.Remove(this);
			}

			timer++;
		}

		public override void OnDestroy(Sprite parent) {

			base.OnDestroy(parent);

			if (!sound.IsStopped) {
				sound.Stop(AudioStopOptions.Immediate);
			}
		}
	}
}
