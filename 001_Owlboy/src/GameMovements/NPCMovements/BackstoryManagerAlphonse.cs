/*
 * Plays a slideshow of full-screen backstory images pinned to the camera and framed by four black
 * haze corners. Each NextStory call loads the next numbered image and moves the previous one to a
 * second slot, where Update fades it out and destroys it while the new one fades in. The haze
 * fades in once the first image is requested and fades away after the index reaches 6, when no
 * more images load.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class BackstoryManagerAlphonse : SpriteAnimator {
		private int currentStory;
		private TextureSprite sprBackstory;
		private TextureSprite sprBackstoryLast;

		private TextureSprite sprHazeTopL;
		private TextureSprite sprHazeTopR;
		private TextureSprite sprHazeBotL;
		private TextureSprite sprHazeBotR;

		public BackstoryManagerAlphonse(Level level, TextureSprite self) : base(level, self) {
			// One corner texture, rotated in quarter turns, serves all four view corners, and each
			// corner starts fully transparent.
			sprHazeTopL = CreateHaze(0);
			sprHazeTopR = CreateHaze((float)Geometry.Rad(90));
			sprHazeBotR = CreateHaze((float)Geometry.Rad(180));
			sprHazeBotL = CreateHaze((float)Geometry.Rad(270));
			// Layer sorting is switched on so that zOrder decides draw order: the images at 10000
			// are drawn under the haze at Int32.MaxValue.
			self.Layer.sortList = true;
		}

		private TextureSprite CreateHaze(float angle) {
			const string spr = "Levels\\Dream\\dreamCorner_170x170_strip8";
			var haze = TextureSprite.CreateSprite(level, spr, 170, 170, self.Layer);
			// Create special Custom Timing Animator for glowy!
			var glowyAnimations = haze.CreateCustomTimingAnimations(level, 1, true);	
			haze.DefineAnimation(7, -1, 0, 0.16f, -1, "");
			haze.Animator.CurrentFrame = Utility.Randomize(7);
			glowyAnimations.SetFrameDelay(0, 4, 1f);
			haze.Tint = Color.Black;
			haze.angle = angle;
			haze.Alpha = 0;
			haze.zOrder = Int32.MaxValue;
			return haze;
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
		}

		public void NextStory() {
			currentStory++;
			if (sprBackstory != null) {
				sprBackstoryLast = sprBackstory;
			}

			if (currentStory < 6) {
				sprBackstory = TextureSprite.CreateSprite(level, "Backstory\\Pirates\\" + currentStory, 640, 360, self.Layer);
				sprBackstory.SetOrigin(0, 0);
				sprBackstory.zOrder = 10000;
				// Only the first image starts transparent so that it fades in from nothing; later
				// ones keep their default alpha over the image that is fading out.
				if (currentStory == 1) {
					sprBackstory.Alpha = 0;
				}
			}
		}
		
		public override void Update(Sprite parent) {
			var rect = level.cam.ViewRect;
			
			if (currentStory < 6) {
				if (sprBackstory != null) {
					sprBackstory.SetPosition(rect.Left, rect.Top);
					// Alpha rises by 0.003 per update, so a transparent image needs about 333
					// updates to become fully opaque.
					sprBackstory.Alpha = Utility.StepTowards(sprBackstory.Alpha, 0.003f, 1.0f);
				}

				if (sprBackstoryLast != null) {
					sprBackstoryLast.SetPosition(rect.Left, rect.Top);
					// The outgoing image fades by 0.005 per update, which takes 200 updates from
					// full alpha, and is destroyed once it reaches zero.
					sprBackstoryLast.Alpha = Utility.StepTowards(sprBackstoryLast.Alpha, 0.005f, 0);
					if (sprBackstoryLast.Alpha <= 0) {
						sprBackstoryLast.destroy();
						sprBackstoryLast = null;
					}
				}
				if (currentStory > 0) {
					// The haze climbs to half opacity at 0.001 per update, which takes 500
					// updates; the other three corners copy the top-left value.
					sprHazeTopL.Alpha = Utility.StepTowards(sprHazeTopL.Alpha, 0.001f, 0.5f);
					sprHazeTopR.Alpha = sprHazeTopL.Alpha;
					sprHazeBotL.Alpha = sprHazeTopL.Alpha;
					sprHazeBotR.Alpha = sprHazeTopL.Alpha;
					sprHazeTopL.SetPosition(rect.Left, rect.Top);
					sprHazeTopR.SetPosition(rect.Right, rect.Top);
					sprHazeBotL.SetPosition(rect.Left, rect.Bottom);
					sprHazeBotR.SetPosition(rect.Right, rect.Bottom);
					return;
				}
			}
			else {
				if (sprBackstoryLast != null) {
					sprBackstoryLast.SetPosition(rect.Left, rect.Top);
					sprBackstoryLast.Alpha = Utility.StepTowards(sprBackstoryLast.Alpha, 0.005f, 0);
					if (sprBackstoryLast.Alpha <= 0) {
						sprBackstoryLast.destroy();
						sprBackstoryLast = null;
					}
				}

				// After the last image the haze drops ten times faster, taking 50 updates from 0.5
				// to 0.
				sprHazeTopL.Alpha = Utility.StepTowards(sprHazeTopL.Alpha, 0.01f, 0);
				sprHazeTopR.Alpha = sprHazeTopL.Alpha;
				sprHazeBotL.Alpha = sprHazeTopL.Alpha;
				sprHazeBotR.Alpha = sprHazeTopL.Alpha;
				sprHazeTopL.SetPosition(rect.Left, rect.Top);
				sprHazeTopR.SetPosition(rect.Right, rect.Top);
				sprHazeBotL.SetPosition(rect.Left, rect.Bottom);
				sprHazeBotR.SetPosition(rect.Right, rect.Bottom);
			}
		}
	}
}
