/*
 * Fades the tint of a chosen set of layer lists, and an environment sound, between white and a
 * target colour while the player is in a tint area. Callers use Activate, which sets the target,
 * restarts a five-update exit timer, and may change the sound and the tinted layers. Update counts
 * that timer down; when it expires, the target returns to white, or to the lava area's tint when a
 * LavaAreaEffectManager exists. An area therefore stays active only while Activate is called again
 * at least once every five updates. Each update moves every channel and the sound volume one step,
 * both scaled by tintPerStep.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GamedevUtility;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.GameMovements.Movements {
	public class TintAreaManager : SpriteAnimator {

		

		/// <summary>
		/// Null means no layers are being tinted. AdjustTint sets this back to null once the tint
		/// and the targets are all white, so SetLayers must run again before the next fade shows.
		/// </summary>
		private List<SpriteList> tintLayers;

		private float tintR = 255;
		private float tintG = 255;
		private float tintB = 255;

		private float tintRTarget = 255;
		private float tintGTarget = 255;
		private float tintBTarget = 255;

		public bool isInsideArea;
		private Sound sndEnvironment;
		/// <summary>
		/// The level passed to the cue's "Volume" variable. Update steps it and keeps it within -96
		/// to 0.
		/// </summary>
		private float sndEnvironmentVolume = -48.0f;

		private string environmentSoundName = "";

		public int exitAreaTimer;

		public string currentTintMovementId = "";

		private LavaAreaEffectManager lavaArea;

		private float startVolume = -48.0f;
		private float tintPerStep = 2;

		public TintAreaManager(Level level, TextureSprite self, string[] args)
			: base(level, self) {
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent() {

			// The lava manager is optional; without it, exits fade back to plain white.
			if (level.npcList.ContainsKey("LavaAreaEffectManager")) {

				lavaArea = level.npcList["LavaAreaEffectManager"].MustGetAnimator<LavaAreaEffectManager>();
			}


			base.LoadAdditionalContent();
		}

		public void SetLayers(string[] layerNames) {

			tintLayers = new List<SpriteList>();
			for (int i = 0; i < layerNames.Length; i++) {

				var layerF = level.layerDictionary[layerNames[i]];
				layerF.LayerTint = new Color((byte)tintR, (byte)tintG, (byte)tintB);
				tintLayers.Add(layerF);
			}
		}

		public void SetEnvironmentSound(string soundName, float volume = -48.0f) {

			// An empty name or the literal "null" leaves the current sound in place. A new cue is
			// fetched only when there is none or the name differs, so repeating the same name on
			// every Activate does not restart the sound.
			if (soundName == "null" || String.IsNullOrEmpty(soundName)) {

			}
			else if (this.sndEnvironment == null || soundName != this.environmentSoundName) {

				if (this.sndEnvironment != null) {
					this.sndEnvironment.Stop(AudioStopOptions.AsAuthored);
				}

				this.environmentSoundName = soundName;
				// The cue is fetched here but not played; Update starts a cue for this name on the
				// next update inside the area.
				this.sndEnvironment = AudioManager.GetCue(soundName);
				this.sndEnvironment.SetVariable("Volume", volume);

				this.startVolume = volume;
			}
		}

		public void SetStartVolume(float startVolume) {


			this.startVolume = startVolume;
		}

		public void SetTargetTint(float red, float green, float blue) {

			this.tintRTarget = red;
			this.tintGTarget = green;
			this.tintBTarget = blue;
		}

		public void Activate(float red, float green, float blue, string soundName = "", float volume = -48.0f, string[] layerNames = null) {

			this.isInsideArea = true;

			// Starting from the lava area's target tint makes the fade begin at the colour the
			// lava effect is aiming for, not at the current value.
			if (this.lavaArea != null) {
				var tint = lavaArea.GetTargetTint();
				tintR = tint.X;
				tintG = tint.Y;
				tintB = tint.Z;
			}

			this.tintRTarget = red;
			this.tintGTarget = green;
			this.tintBTarget = blue;

			this.exitAreaTimer = 5;

			SetEnvironmentSound(soundName, volume);
			// Null layerNames keeps the current layers, since SetLayers reads its Length.
			if (layerNames != null)
				SetLayers(layerNames);
		}

		public void SetTintPerStep(float tintPerStep = 2.0f) {


			this.tintPerStep = tintPerStep;
		}

		public void Deactivate() {

			this.isInsideArea = false;
			this.tintRTarget = 255;
			this.tintGTarget = 255;
			this.tintBTarget = 255;
			this.exitAreaTimer = 0;
		}

		public override void Update(Sprite parent) {

			base.Update(parent);

			//If the player is outside the form
			if (exitAreaTimer > 0) {

				exitAreaTimer -= 1;

				if (exitAreaTimer <= 0) {

					this.isInsideArea = false;
					this.tintRTarget = 255;
					this.tintGTarget = 255;
					this.tintBTarget = 255;

					currentTintMovementId = "";

					if (this.lavaArea != null) {
						var tint = lavaArea.GetTargetTint();
						tintRTarget = tint.X;
						tintGTarget = tint.Y;
						tintBTarget = tint.Z;
					}
				}
			}

			//Environment sound management
			if (isInsideArea) {

				if (sndEnvironment != null) {

					if (!sndEnvironment.IsPlaying) {

						sndEnvironment = AudioManager.GetCue(environmentSoundName);
						sndEnvironment.Play();
						sndEnvironment.SetVariable("Volume", startVolume);
					}
					else {

						// Inside the area, the volume rises by tintPerStep / 5 each update. With
						// the default step of 2 that is 0.4, so going from -48 to 0 takes 120
						// updates.
						sndEnvironmentVolume += tintPerStep / 5.0f;
						sndEnvironmentVolume = Utility.Clamp(sndEnvironmentVolume, -96, 0);
						sndEnvironment.SetVariable("Volume", sndEnvironmentVolume);
					}
				}
			} else {

				if (sndEnvironment != null) {
					if (sndEnvironment.IsPlaying) {

						sndEnvironmentVolume -= tintPerStep / 5.0f;
						sndEnvironmentVolume = Utility.Clamp(sndEnvironmentVolume, -96, 0);
						sndEnvironment.SetVariable("Volume", sndEnvironmentVolume);

						// Outside the area, the volume falls by the same step. The cue is stopped
						// and dropped once it reaches -48, so a later Activate fetches it again
						// through SetEnvironmentSound.
						if (sndEnvironmentVolume <= -48.0f) {

							sndEnvironment.Stop(AudioStopOptions.AsAuthored);
							sndEnvironment = null;
						}
					}
				}
			}

			//Tint management
			if (tintLayers != null) {

				AdjustTint();
			}

			// When the sprite is being deleted, the environment sound is stopped so it does not
			// keep playing after the manager is gone.
			if (self.ShouldDelete() && sndEnvironment != null) {

				sndEnvironment.Stop(AudioStopOptions.AsAuthored);
				sndEnvironment = null;
			}
		}

		/// <summary>
		/// Moves each channel by tintPerStep toward its target, clamps it to 0..255 before the byte
		/// cast, and writes the colour to every layer. With a step of 2, going from 255 to a target
		/// of 101 takes 77 updates.
		/// </summary>
		private void AdjustTint() {

			if (tintR < tintRTarget)
				tintR += tintPerStep;
			else
				tintR -= tintPerStep;

			if (tintG < tintGTarget)
				tintG += tintPerStep;
			else
				tintG -= tintPerStep;

			if (tintB < tintBTarget)
				tintB += tintPerStep;
			else
				tintB -= tintPerStep;

			tintR = Utility.Clamp(tintR, 0, 255);
			tintG = Utility.Clamp(tintG, 0, 255);
			tintB = Utility.Clamp(tintB, 0, 255);

			foreach (var l in tintLayers) {
				l.LayerTint = new Color((byte)tintR, (byte)tintG, (byte)tintB);
			}

			if (tintR == 255f && tintG == 255f && tintB == 255f &&
				tintRTarget == 255f && tintGTarget == 255f && tintBTarget == 255f) {

				tintLayers = null;
			}
		}

		private void AdjustTintWithKeys() {

			KeyboardState keyState = Keyboard.GetState();

			if (keyState.IsKeyDown(Keys.V))
			{
				if (keyState.IsKeyDown(Keys.Add))
					tintR += 1;
				if (keyState.IsKeyDown(Keys.Subtract))
					tintR -= 1;
			}

			if (keyState.IsKeyDown(Keys.B))
			{
				if (keyState.IsKeyDown(Keys.Add))
					tintG += 1;
				if (keyState.IsKeyDown(Keys.Subtract))
					tintG -= 1;

			}

			if (keyState.IsKeyDown(Keys.N))
			{
				if (keyState.IsKeyDown(Keys.Add))
					tintB += 1;
				if (keyState.IsKeyDown(Keys.Subtract))
					tintB -= 1;
			}

			tintR = Utility.Clamp(tintR, 0, 255);
			tintG = Utility.Clamp(tintG, 0, 255);
			tintB = Utility.Clamp(tintB, 0, 255);

			foreach (var l in tintLayers) {
				l.LayerTint = new Color((byte)tintR, (byte)tintG, (byte)tintB);
			}
		}
	}
}
