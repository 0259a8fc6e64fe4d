/*
 * Builds the sky and cloud ambience. CloudMovementManager scatters clouds over a list of layers at
 * load, fades them with the time of day, and gives each cloud a CloudParallaxMovement that drifts
 * it and wraps it around the view. BackSkyStrato attaches a StratoCloud that receives the
 * StratoHueManager, if one exists. StratoHueManager eases GreenRatio toward 0 or 1 depending on
 * which of two map areas the hero is in.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
	public class BackSkyStrato : SpriteAnimator
	{
		StratoHueManager stratoHueManager;
		public BackSkyStrato(Level level, TextureSprite self)
				: base(level, self)
		{
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent()
		{
			// If no sprite is named StratoHueManager, the field stays null and StratoCloud
			// receives null.
			if (level.npcList.ContainsKey("StratoHueManager")) {
				stratoHueManager = level.npcList["StratoHueManager"].MustGetAnimator<StratoHueManager>();
			}

			self.AddAnimator(new StratoCloud(level, self, stratoHueManager, "BlueBackgroundSky"));

			base.LoadAdditionalContent();
		}
	}

	public class CloudMovementManager : SpriteAnimator
	{
		private int amount;
		private string[] layers;
		private List<TextureSprite> cloudList;
		private DayNightCycleManager dayManager;

		public CloudMovementManager(Level level, TextureSprite self, string[] args)
				: base(level, self)
		{
			// args[0] is the number of clouds per layer. Every later argument names a layer in
			// level.layerDictionary.
			amount = int.Parse(args[0]);
			layers = args.Skip(1).ToArray();

			self.UpdateOffscreen = true;
			cloudList = new List<TextureSprite>();
		}

		public override void LoadAdditionalContent()
		{
			CameraMovement cam = level.cam;
			int screenWidth = cam.getRealScreenWidth();
			int screenHeight = cam.getRealScreenHeight();

			// Declared outside the layer loop, so the four-texture rotation carries on across
			// layers instead of restarting. For example, amount 3 over two layers gives types
			// 0,1,2 and then 3,0,1.
			int lastCloudCreatedType = 0;
			for (int i = 0; i < layers.Length; i++) {
				SpriteList layer = level.layerDictionary[layers[i]];
				// Screen-sized rectangle centred on the camera position scaled by the layer's
				// scrolling coefficient, which is the visible area in that layer's coordinates.
				// For example, cam.x 1000, coefficient 0.5 and width 640 give Left = 500 - 320 =
				// 180.
				Rectangle rect = new Rectangle((int)(cam.x * layer.scrollingCoeff.X - screenWidth / 2),
																			 (int)(cam.y * layer.scrollingCoeff.Y - screenHeight / 2),
																			 screenWidth,
																			 screenHeight);
				for (int j = 0; j < amount; j++) {
					TextureSprite cloud = new TextureSprite(_spriteHandler);
					int randomX = rect.Left + Utility.Randomize(rect.Width);
					int randomY = rect.Top + Utility.Randomize(rect.Height);

					// lastCloudCreatedType only ever holds 0 to 3, so one case always replaces the
					// placeholder sprite built just above.
					switch (lastCloudCreatedType) {
						case 0:
							cloud = TextureSprite.CreateSprite(level, "Levels\\Level1\\cloud01", 345, 301, randomX, randomY, layer, true);
							lastCloudCreatedType = 1;
							break;
						case 1:
							cloud = TextureSprite.CreateSprite(level, "Levels\\Level1\\cloud02", 424, 133, randomX, randomY, layer, true);
							lastCloudCreatedType = 2;
							break;
						case 2:
							cloud = TextureSprite.CreateSprite(level, "Levels\\Level1\\cloud03", 190, 106, randomX, randomY, layer, true);
							lastCloudCreatedType = 3;
							break;
						case 3:
							cloud = TextureSprite.CreateSprite(level, "Levels\\Level1\\top_prop08", 165, 64, randomX, randomY, layer, true);
							lastCloudCreatedType = 0;
							break;
					}

					cloud.setOriginMiddle();
					cloud.IsFlipped = Utility.Randomize(2) == 0;
					// Drift speed is half the layer's X scrolling coefficient, so slower-scrolling
					// layers also drift more slowly.
					cloud.AddAnimator(new CloudParallaxMovement(level, cloud, layer.scrollingCoeff.X / 2f, new Vector2(layer.scrollingCoeff.X, layer.scrollingCoeff.Y)));
					cloudList.Add(cloud);
					//Check colorswap
					if (self.ColorSwap != -1) {
						ColorSwap swap = level.ColorSwaps[self.ColorSwap];
						cloud.Recolor(swap);
					}
					self.addLinkedSprite(cloud);

				}
			}
			if (level.npcList.ContainsKey("DayNightCycleManager")) {
				Sprite dayManagerSprite = level.npcList["DayNightCycleManager"];
				dayManager = dayManagerSprite.MustGetAnimator<DayNightCycleManager>();
				float currentTime = dayManager.GetTime();

				// GetTime is divided by 60 to get an hour. For example, 1380 gives 23, which falls
				// in the 22:00 to 04:00 window where clouds start fully hidden.
				float hour = currentTime / 60f;

				if ((hour >= 22f && hour < 24f) || hour < 4f) {
					HideCloudsInsta();
				}
			}



			base.LoadAdditionalContent();
		}

		public void HideCloudsInsta()
		{
			// A step of 1 takes any alpha in 0..1 to 0 after the clamp, in one call.
			FadeOutClouds(1f);
		}

		private void FadeOutClouds(float fadePerStep)
		{
			if (cloudList.Count > 0) {
				foreach (TextureSprite tspr in cloudList) {
					if (tspr.Alpha > 0f) {
						tspr.Alpha -= fadePerStep;
						tspr.Alpha = Utility.Clamp(tspr.Alpha, 0f, 1f);

					}
				}
			}
		}

		private void FadeInClouds(float fadePerStep)
		{
			foreach (TextureSprite tspr in cloudList) {
				if (tspr.Alpha < 1f) {
					tspr.Alpha += fadePerStep;
				}
			}
		}

		public override void Update(Sprite parent)
		{
			if (dayManager != null) {
				float realTime = dayManager.GetTime();

				float hour = realTime / 60f;

				// Between 20:00 and 22:00 clouds fade slowly (0.0003 per update). From 22:00 to
				// 06:00 they fade twice as fast. From 06:00 to 20:00 they fade in at 0.0005, so a
				// fully hidden cloud needs 2000 updates to reach 1.
				if (hour > 20f || hour < 6f) {
					if (hour > 6f && hour < 22f) {
						FadeOutClouds(0.0003f);

					} else {
						FadeOutClouds(0.0006f);
					}

				} else {
					FadeInClouds(0.0005f);
				}
			}

			base.Update(parent);
		}

	}

	public class CloudParallaxMovement : SpriteAnimator
	{
		private float velocityX;
		private Vector2 pos;
		private Vector2 layerScroll;
		private StratoHueManager stratoHueManager;

		public CloudParallaxMovement(Level level, TextureSprite self, float velocityX, Vector2 layerScroll)
				: base(level, self)
		{
			// pos is the position that velocityX advances. The wrap code below writes it back
			// whenever it moves the sprite, so the next drift step starts from the wrapped place.
			pos = new Vector2(self.X, self.Y);
			this.velocityX = velocityX;
			this.layerScroll = layerScroll;
			self.UpdateOffscreen = true;
		}

		public void SetHueManager(StratoHueManager hueManager)
		{
			stratoHueManager = hueManager;
		}

		public override void Update(Sprite parent)
		{
			// With MovingClouds off, clouds stop drifting but are still wrapped into view below.
			if (GraphicsInfo.MovingClouds) {
				pos.X += velocityX;
				self.SetPosition(pos);
			}
			Rectangle viewRect = level.cam.GetViewRect(layerScroll.X, layerScroll.Y);
			// Once the cloud is entirely past the right edge of the layer's view, it reappears
			// just beyond the left edge at a random height. The next check mirrors this for the
			// left edge. The vertical checks keep X and only move Y to the opposite edge.
			if (self.X - self.Width / 2 > viewRect.Right) {
				self.X = viewRect.Left - self.Width / 2;
				self.Y = viewRect.Top + Utility.Randomize(viewRect.Height);
				pos.X = self.X;
				pos.Y = self.Y;
			}
			if (self.X + self.Width / 2 < viewRect.Left) {
				self.X = viewRect.Right + self.Width / 2;
				self.Y = viewRect.Top + Utility.Randomize(viewRect.Height);
				pos.X = self.X;
				pos.Y = self.Y;
			}
			if (self.Y - self.Height / 2 > viewRect.Bottom) {
				self.Y = viewRect.Top - self.Height / 2;
				pos.Y = self.Y;
			}

			if (self.Y + self.Height / 2 < viewRect.Top) {
				self.Y = viewRect.Bottom + self.Height / 2;
				pos.Y = self.Y;
			}

			// Shader and effect are cleared on every update, so any set elsewhere do not survive
			// on clouds.
			self.Shader = null;
			self.UseEffect = false;

			base.Update(parent);
		}
	}
	public class StratoHueManager : SpriteAnimator
	{
		MapArea troposArea;
		MapArea stratoArea;
		public StratoHueManager(Level level, TextureSprite self, Arguments args)
				: base(level, self)
		{
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent()
		{
			// At load GreenRatio is set directly, with no fade, when the hero is already in an
			// area. The strato check runs second, so it wins if the hero is in both.
			base.LoadAdditionalContent();
			troposArea = level.GetAnimator<MapArea>("TroposArea");
			stratoArea = level.GetAnimator<MapArea>("StratoArea");
			if (troposArea.IsHeroInArea()) {
				GreenRatio = 0f;
			}
			if (stratoArea.IsHeroInArea()) {
				GreenRatio = 1f;
			}
		}

		public float GreenRatio { get; private set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Each update steps GreenRatio toward 0 in the troposphere area or toward 1 in the
			// stratosphere area, using a step of 0.01. Outside both areas it keeps its last value.
			if (troposArea.IsHeroInArea()) {
				GreenRatio = Utility.StepTowards(GreenRatio, 0.01f, 0f);

			}
			if (stratoArea.IsHeroInArea()) {
				GreenRatio = Utility.StepTowards(GreenRatio, 0.01f, 1f);
			}
		}
	}

}
