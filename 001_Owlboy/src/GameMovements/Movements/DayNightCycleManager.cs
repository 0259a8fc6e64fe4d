/*
 * Runs a looping day clock that picks a target tint and sky opacity for each part of the day and
 * eases a set of layers toward them. The first named layer is the sky, whose alpha fades at night
 * while the "lightsLayer" layer fades in. Each Update advances time, lets CycleThroughDay pick
 * targets, lets AdjustTint step toward them, and saves the state to GameInfo.
 * LoadAdditionalContent reads that saved state back.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DayNightCycleManager : SpriteAnimator
	{
		private List<SpriteList> tintLayers;
		private float skyTintR = 255f;
		private float skyTintG = 255f;
		private float skyTintB = 255f;
		private float skyTintRTarget = 255f;
		private float skyTintGTarget = 255f;
		private float skyTintBTarget = 255f;
		private float skyAlpha = 1f;
		private float skyAlphaTarget = 1f;
		private Color colorSunrise = new Color(128, 100, 91);
		private Color colorMorning = new Color(255, 157, 91);
		private Color colorDay = new Color(255, 255, 255);
		private Color colorEvening = new Color(143, 92, 154);
		private Color colorNight = new Color(75, 70, 100);
		/// <summary>
		/// Clock units, where 1440 (24 × 60) wraps to 0, so at the default 0.1 per update a full
		/// day takes 14,400 updates.
		/// </summary>
		private float time;
		private float timePerStep = 0.1f;
		private float tintPerStepFactor = 1f;
		private SpriteList skyLayer;
		private SpriteList lightsLayer;
		private float lightsAlpha;
		public bool nightTime;
		/// <summary>
		/// Once SetCustomTint sets this, CycleThroughDay and AdjustTint return at once, and nothing
		/// in this class clears it.
		/// </summary>
		private bool isCustomTint;
		/// <summary>
		/// To keep the constructor's start state, set this to false through SetLoadGlobalTime
		/// before LoadAdditionalContent runs.
		/// </summary>
		private bool loadGlobalTime = true;
		public bool ForceTorch { get; set; } = false;
		/// <summary>
		/// This gates only the clock advance in Update; tint easing still runs while inactive.
		/// </summary>
		private bool IsActive;
		public DayNightCycleManager(Level level, TextureSprite self, Arguments layerNames)
			: base(level, self)
		{
			Option<bool> excludeSpriteLayer = layerNames.GetMaybe<bool>("excludeSpriteLayer");
			bool excludeSpriteLayer_ = excludeSpriteLayer.OrElse(false);

			// The first unnamed argument is the sky layer, and the loop below tints it too because
			// the loop starts at index 0.
			skyLayer = level.layerDictionary[layerNames[0]];
			lightsLayer = level.layerDictionary["lightsLayer"];
			lightsLayer.LayerTint = new Color(255, 255, 255, (byte)(lightsAlpha* 255));
			tintLayers = new List<SpriteList>();
			for (int i = 0; i < layerNames.UnnamedArgs.Length; i++)
			{
				string name = layerNames[i];
				SpriteList layer = level.layerDictionary[name];
				layer.LayerTint = new Color((byte)skyTintR, (byte)skyTintG, (byte)skyTintB);
				tintLayers.Add(layer);
			}

			if (!excludeSpriteLayer_)
			{
				tintLayers.Add(level.spriteLayer);
			}
			
			// 600 opens the day window in CycleThroughDay, so a new cycle starts in full daylight;
			// 1000 is still inside that window.
			time = 600;

			if (GameInfo.aaaa_IsNGC)
				time = 1000;

			self.UpdateOffscreen = true;
			IsActive = true;
		}

		public override void LoadAdditionalContent()
		{
			if (loadGlobalTime)
			{
				skyTintR = GameInfo.skyTintR;
				skyTintG = GameInfo.skyTintG;
				skyTintB = GameInfo.skyTintB;

				skyTintRTarget = GameInfo.skyTintRTarget;
				skyTintGTarget = GameInfo.skyTintGTarget;
				skyTintBTarget = GameInfo.skyTintBTarget;

				skyAlpha = GameInfo.skyAlpha;
				lightsAlpha = GameInfo.lightsAlpha;
				skyAlphaTarget = GameInfo.skyAlphaTarget;
				time = GameInfo.dayCycleTime;

				if (GameInfo.aaaa_IsNGC)
					time = 1000;
				nightTime = skyAlpha < 0.6f;
			}
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Any value other than 9999 is a one-shot request: the clock jumps there instantly,
			// then the value is reset so it applies only once.
			if (DebugInfo.DayTime != 9999)
			{
				SetTime(DebugInfo.DayTime);
				DebugInfo.DayTime = 9999;
			}

			if (IsActive && GraphicsInfo.DayNightCycle)
			{
				time += timePerStep;
			}

			CycleThroughDay();
			AdjustTint();

			// State is saved whenever the whole part of time is a multiple of 30; at 0.1 per
			// update that whole part holds for about ten updates, so each of them saves.
			if ((int)time % 30 == 0)
			{
				GameInfo.skyTintR = skyTintR;
				GameInfo.skyTintG = skyTintG;
				GameInfo.skyTintB = skyTintB;

				GameInfo.skyTintRTarget = skyTintRTarget;
				GameInfo.skyTintGTarget = skyTintGTarget;
				GameInfo.skyTintBTarget = skyTintBTarget;

				GameInfo.skyAlpha = skyAlpha;
				GameInfo.lightsAlpha = lightsAlpha;
				GameInfo.skyAlphaTarget = skyAlphaTarget;
				GameInfo.dayCycleTime = time;
			}

			AdjustTintWithKeys();
		}

		public void ExcludeLayer(string layerName)
		{
			SpriteList layer = level.layerDictionary[layerName];
			tintLayers.Remove(layer);
		}

		public float GetTime()
		{
			return time;
		}

		/// <summary>
		/// With instant true, the current tint and sky alpha snap to the targets CycleThroughDay
		/// just chose and are applied now; otherwise they ease there over later updates. Night
		/// times put the lights at their 0.75 cap, and exactly 480 gives sky alpha 0.75 with the
		/// lights off.
		/// </summary>
		public void SetTime(int newTime, bool instant = true)
		{
			time = newTime;
			CycleThroughDay();
			if (instant)
			{
				skyTintR = skyTintRTarget;
				skyTintG = skyTintGTarget;
				skyTintB = skyTintBTarget;
				skyAlpha = skyAlphaTarget;
                if (newTime >= 1260 && newTime < 1440 || newTime < 240)
                {
                    lightsAlpha = 0.75f;
                }
				if (newTime == 480)
				{
					skyAlpha = 0.75f;
					lightsAlpha = 0;
				}

				AdjustTint();
			}

			nightTime = skyAlpha < 0.6f;
		}

		public void SetTimePerStep(float f)
		{
			timePerStep = f;
		}

		public void SetTintPerStepFactor(float f)
		{
			tintPerStepFactor = f;
		}

		public void SetLoadGlobalTime(bool willLoadGlobalTime)
		{
			loadGlobalTime = willLoadGlobalTime;
		}

		public void SetActive(bool isActive)
		{
			IsActive = isActive;
		}

		/// <summary>
		/// Windows by whole-number time: 240–359 sunrise, 360–599 morning, 600–1019 day, 1020–1139
		/// morning again and 1140–1259 evening, all with sky alpha 1. 1260–1439 and 0–239 are
		/// night, with sky alpha 0.
		/// </summary>
		private void CycleThroughDay()
		{
			if (!GraphicsInfo.DayNightCycle)
			{
				return;
			}
			if (isCustomTint)
			{
				return;
			}
			int scaledTime = (int)time;

			if (scaledTime >= 240 && scaledTime < 360)
			{
				skyTintRTarget = colorSunrise.R;
				skyTintGTarget = colorSunrise.G;
				skyTintBTarget = colorSunrise.B;
				skyAlphaTarget = 1f;
			}
			if (scaledTime >=360 && scaledTime < 600)
			{
				skyTintRTarget = colorMorning.R;
				skyTintGTarget = colorMorning.G;
				skyTintBTarget = colorMorning.B;
				skyAlphaTarget = 1f;
			}
			if (scaledTime >= 600 && scaledTime < 1020)
			{
				skyTintRTarget = colorDay.R;
				skyTintGTarget = colorDay.G;
				skyTintBTarget = colorDay.B;
				skyAlphaTarget = 1f;
			}
			if (scaledTime >= 1020 && scaledTime < 1140)
			{
				skyTintRTarget = colorMorning.R;
				skyTintGTarget = colorMorning.G;
				skyTintBTarget = colorMorning.B;
				skyAlphaTarget = 1f;
			}
			if (scaledTime >= 1140 && scaledTime < 1260)
			{
				skyTintRTarget = colorEvening.R;
				skyTintGTarget = colorEvening.G;
				skyTintBTarget = colorEvening.B;
				skyAlphaTarget = 1f;
			}
			if (scaledTime >= 1260 && scaledTime < 24 * 60 || scaledTime < 240)
			{
				if (GameInfo.Options.GDCMode)
				{
					skyTintRTarget = 105;
					skyTintGTarget = 100;
					skyTintBTarget = 130;
				}
				else
				{
					skyTintRTarget = colorNight.R;
					skyTintGTarget = colorNight.G;
					skyTintBTarget = colorNight.B;
				}
				skyAlphaTarget = 0f;
			}

			// The wrap comes after the window checks: at 1440.05 the whole part 1440 matches no
			// window, so the targets stay unchanged and time restarts at 0.
			if (time >= 1440)
			{
				time = 0;
			}
		}

		public float GetSkyAlpha()
		{
			return skyAlpha;
		}

		/// <summary>
		/// Each channel goes through Utility.StepTowards with a step of 0.075 × tintPerStepFactor.
		/// Sky alpha falls 0.0005 or rises 0.000125 per update, so at factor 1 a dusk from 1 to 0
		/// takes 2000 updates and a dawn takes 8000.
		/// </summary>
		private void AdjustTint()
		{
			if (isCustomTint)
			{
				return;
			}
			float step = 0.075f * tintPerStepFactor;
			skyTintR = Utility.StepTowards(skyTintR, step, skyTintRTarget);
			skyTintG = Utility.StepTowards(skyTintG, step, skyTintGTarget);
			skyTintB = Utility.StepTowards(skyTintB, step, skyTintBTarget);

			Color possibleTint = new Color((byte)skyTintR, (byte)skyTintG, (byte)skyTintB);
			foreach (SpriteList layer in tintLayers)
				layer.LayerTint = possibleTint;

			if (skyLayer != null)
			{
				// Alphas
				if (skyAlpha > skyAlphaTarget)
					skyAlpha -= 0.0005f * tintPerStepFactor;

				if (skyAlpha < skyAlphaTarget)
					skyAlpha += 0.000125f * tintPerStepFactor;

				// Night begins below 0.6 sky alpha, 800 updates into a dusk from 1. The lights
				// then gain 0.002 per update and reach their 0.75 cap in 375 updates.
				if (skyAlpha < 0.6f)
				{
					lightsAlpha += 0.002f * tintPerStepFactor;
					nightTime = true;
				}
				else
				{
					lightsAlpha -= 0.002f * tintPerStepFactor;
					nightTime = false;
				}

				skyAlpha = Utility.Clamp(skyAlpha, 0f, 1f);
				lightsAlpha = Utility.Clamp(lightsAlpha, 0f, 0.75f);

				// Only the sky layer's alpha is replaced; it keeps the RGB that the loop above
				// wrote.
				if (skyLayer.LayerTint.HasValue)
				{
					skyLayer.LayerTint = new Color(
						skyLayer.LayerTint.Value.R, 
						skyLayer.LayerTint.Value.G,
						skyLayer.LayerTint.Value.B,
						(byte)(skyAlpha * 255)
					);
				}
				lightsLayer.LayerTint = new Color(255, 255, 255, (byte)(lightsAlpha * 255));
			}
		}

		public void SetColorSunrise(int r, int g, int b)
		{
			colorSunrise = new Color(r, g, b);
		}

		public void SetColorMorning(int r, int g, int b)
		{
			colorMorning = new Color(r, g, b);
		}

		public void SetColorDay(int r, int g, int b)
		{
			colorDay = new Color(r, g, b);
		}

		public void SetColorEvening(int r, int g, int b)
		{
			colorEvening = new Color(r, g, b);
		}

		public void SetColorNight(int r, int g, int b)
		{
			colorNight = new Color(r, g, b);
		}

		/// <summary>
		/// Current and target channels are set together, so there is nothing to ease. Plain white
		/// becomes null, so the layers are left untinted.
		/// </summary>
		public void SetCustomTint(int r, int g, int b)
		{
			isCustomTint = true;
			skyTintR = r;
			skyTintG = g;
			skyTintB = b;

			skyTintRTarget = skyTintR;
			skyTintGTarget = skyTintG;
			skyTintBTarget = skyTintB;

			Color? tint = new Color((byte)skyTintR, (byte)skyTintG, (byte)skyTintB);
			if (tint == Color.White)
				tint = null;

			foreach (SpriteList layer in tintLayers)
				layer.LayerTint = tint;
		}

		/// <summary>
		/// If this layer is in tintLayers, the next AdjustTint overwrites this tint unless a custom
		/// tint is active.
		/// </summary>
		public void SetLayerTint(string layerName, int r, int g, int b)
		{
			SpriteList l = level.layerDictionary[layerName];
			l.LayerTint = new Color((byte)r, (byte)g, (byte)b);
		}

		private void AdjustTintWithKeys()
		{
			KeyboardState keys = Keyboard.GetState();
			
		}
	}
}
