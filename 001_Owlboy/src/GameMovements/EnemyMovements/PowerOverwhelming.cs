/*
 * Plays a two-stage charge-and-burst effect. The sprite runs a chain of charge animations, then
 * hides and hands over to a second, larger sprite whose pulse animation repeats before settling
 * into a loop. Along the way it drives three sound cues, the last cue's volume and a white end
 * flash. Every five ticks it sends a light level to each totem-lit interactor found in
 * LoadAdditionalContent. Show, the two flags and End move it between stages.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	internal class PowerOverwhelming : SpriteAnimator
	{
		protected readonly GameCue part1;
		protected readonly GameCue part2;
		protected readonly GameCue part3;

		private readonly TextureSprite secondPart;

		private ILitByTotem[] lightables;

		private float flashAlpha;

		private float targetFlashAlpha;
		private float flashDelta;

		private float hexVol;

		private float targetHexVol;

		private int remaining;

		public bool showLightningBolts;
		protected bool progressToPhaseTwo;
		private bool ending;

		public PowerOverwhelming(Level level, TextureSprite self) : base(level, self)
		{
			self.Active = false;
			const float DELAY = 0.05f;
			string[] chargeUpTextures = GetChargeUpTextures().ToArray();
			string[] asplodesTextures = GetAsplodeTextures().Select(
				str =>
						$"Levels\\Dungeon3\\_HexLight\\{str}"
			).ToArray();
			self.AddTextures(level,
							 "Levels\\Dungeon3\\_HexLight\\",
							 chargeUpTextures);
			secondPart = TextureSprite.CreateSprite(
				level,
				asplodesTextures,
				387,
				403,
				self.X - 150 + 16 ,
				self.Y -41,
				self.Layer
			);
			part1 = new GameCue("anti_hex_small");
			part2 = new GameCue("anti_hex_medium");
			part3 = new GameCue("anti_hex_big");
			self.CreateAnimations(
				level,
				chargeUpTextures.Length + 1,
				true
			);
			// Each definition's last argument names the animation that follows. Animations 5 and 9
			// have -1, so Update picks their successors: 4 and 5 repeat until showLightningBolts
			// is set, then 6 to 9 run, with 8 and 9 repeating until progressToPhaseTwo is set.
			self.DefineAnimation(7, 0, 0, DELAY, 1);
			self.DefineAnimation(7, 0, 0, DELAY, 2);
			self.DefineAnimation(7, 0, 0, DELAY, 3);
			self.DefineAnimation(2, 0, 0, DELAY, 4);
			self.DefineAnimation(7, 0, 0, DELAY, 5);
			self.DefineAnimation(5, 0, 0, DELAY, -1);
			self.DefineAnimation(7, 0, 0, DELAY, 7);
			self.DefineAnimation(2, 0, 0, DELAY, 8);
			self.DefineAnimation(7, 0, 0, DELAY, 9);
			self.DefineAnimation(5, 0, 0, DELAY, -1);
			secondPart.CreateAnimations(
				level,
				asplodesTextures.Length,
				true
			);
			secondPart.DefineAnimation(5, 0, 0, DELAY, 1);
			secondPart.DefineAnimation(2, 0, 0, DELAY, 2);
			secondPart.DefineAnimation(
				5, 0, 0,
				DELAY,
				3,
				"asplodeBeforePulse"
			);
			secondPart.DefineAnimation(5, 0, 0, DELAY, 4);
			secondPart.DefineAnimation(5, 0, 0, DELAY, 5);
			secondPart.DefineAnimation(2, 0, 0, DELAY, 3);
			// remaining counts how many more times the second sprite replays its pulse animation
			// before it moves on to the loop.
			remaining = 3;
			level.AddToInteractors(this);
		}

		private IEnumerable<string> GetChargeUpTextures()
		{
			yield return "chargeStart_263x337_strip7_Part2";
			yield return "chargeStart_263x337_strip7_Part3";
			yield return "chargeStart_263x337_strip2_Part4";
			yield return "chargeLoop1_263x337_strip7_Part1";
			yield return "chargeLoop1_263x337_strip5_Part2";
			yield return "chargePulse_263x337_strip7_Part1";
			yield return "chargePulse_263x337_strip2_Part2";
			yield return "chargeLoop2_263x337_strip7_Part1";
			yield return "chargeLoop2_263x337_strip5_Part2";
		}

		private IEnumerable<string> GetAsplodeTextures()
		{
			yield return "asplode_387x403_strip5";
			yield return "asplodePause_387x403_strip2";
			yield return "asplodeBeforePulse_387x403_strip5";
			yield return "asplodeLoop_387x403_strip5_Part1";
			yield return "asplodeLoop_387x403_strip5_Part2";
			yield return "asplodeLoop_387x403_strip2_Part3";
		}

		public override void LoadAdditionalContent()
		{
			lightables = level.Interactors.Are<ILitByTotem>().ToArray();
		}

		public virtual void Show()
		{
			self.Active = true;
			part1.Play();
		}

		public void ProgressToPhaseTwo()
		{
			progressToPhaseTwo = true;
		}

		public void End()
		{
			ending = true;
			targetHexVol = -96f;
			AudioManager.PlaySound("AntiHexBlowUp", "anti_hex_blow_up");
		}

		public void SetTargetFlashAlpha(float target, float speed)
		{
			targetFlashAlpha = target;
			flashDelta = speed;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Alpha above 0.5 marks the first stage. The handover sets alpha to 0, and after that
			// only the second sprite's branch can act.
			bool partOne = self.Alpha > 0.5f;
			SetLightAmounts(partOne);
			if (self.Animator.AnimationFinished && partOne)
			{
				switch (self.Animator.CurrentAnimation)
				{
					case 5:
						if (showLightningBolts)
						{
							self.Animator.PlayAnimation(6);
							remaining = 3;
						}
						else
						{
							self.Animator.PlayAnimation(4);
                        }
						break;
					case 9:
						if (progressToPhaseTwo)
						{
							// At the handover the second sprite joins the glassy floor's
							// reflections and takes this sprite's layer.
							var floor = level.Interactors.Is<GlassyFloor>();
							floor.AddReflectionSprite(secondPart);
							secondPart.Layer = self.Layer;
							remaining = 3;
							self.Alpha = 0;
							level.cam.SetWildShake(4, 0.2f, 3);
						}
						else
							self.Animator.PlayAnimation(8);
						break;
				}
			}
			else
			{
				if (secondPart.Animator.AnimationFinished &&
					secondPart.Animator.CurrentAnimation == 2)
				{
					// With remaining at 3, animation 2 plays three extra times, each with a shake,
					// before animation 3 starts.
					if (remaining == 0)
						secondPart.Animator.PlayAnimation(3);
					else
					{
						remaining--;
						secondPart.Animator.PlayAnimation(2, true);
						level.cam.SetWildShake(4, 0.2f, 3);
					}
				}
			}

			// On the second-to-last frame of the named pulse animation, a playing part2 is stopped
			// and part3 starts.
			if (secondPart.Animator.AnimationPlaying == "asplodeBeforePulse" &&
				secondPart.Animator.ChangedFrameTo(
					secondPart.Animator.CurrentMaxFrame - 1
				) &&
				part2.IsPlaying())
			{
				part2.Stop();
				part3.Play();
			}

			// Volume moves 1 per tick toward its target, so after End sets -96 it takes 96 ticks
			// to get there from 0.
			hexVol = Utility.StepTowards(hexVol, 1, targetHexVol);
			if (part3.IsPlaying())
				part3.SetVolume(hexVol);
			flashAlpha = Utility.StepTowards(flashAlpha, flashDelta, targetFlashAlpha);

			if (flashAlpha > 0 && ending)
			{
				// While ending, the flash jitters by up to 0.025 either side of flashAlpha and
				// becomes a white screen fade. For example, 0.5 gives about 121 to 133 out of 255.
				var color = flashAlpha - 0.025f + Utility.Randomize(0.05f);
				level.MainGameFrame.ScreenFade = (int)(Utility.Clamp(color, 0, 1f) * 255f);
				level.MainGameFrame.backBufferColorFadePerStep = 0;
				level.MainGameFrame.BackBufferColor = Color.White;
			}
		}

		private void SetLightAmounts(bool partOne)
		{
			// Runs only every fifth tick. The first-stage level follows this sprite's animation
			// and the second-stage level follows the second sprite's animation; any animation not
			// listed leaves the light unchanged.
			if (level.ticks % 5 != 0)
				return;
			if (partOne)
			{
				int ani = self.Animator.CurrentAnimation;
				if (ani == 6 || ani == 7)
					SetLightAmount(0.6f);
				else if (ani == 8 || ani == 9)
					SetLightAmount(0.4f);
			}
			else
			{
				switch (secondPart.Animator.CurrentAnimation)
				{
					case 0:
						SetLightAmount(0.7f);
						break;
					case 2:
					case 3:
					case 4:
					case 6:
						SetLightAmount(1);
						break;
				}
			}
		}

		private void SetLightAmount(float lightAmount)
		{
			// Only the Light call is inside the loop. The braced block after it runs once per call
			// and tints the back buffer pale green with a fade of 50 times the amount, for example
			// 30 for 0.6.
			foreach (ILitByTotem lightable in lightables)
				lightable.Light(lightAmount);
			{
				Color backBufferColor = Color.FromNonPremultiplied(200, 255, 200, 255);
				level.MainGameFrame.BackBufferColor = backBufferColor;
				level.MainGameFrame.ScreenFade = (byte)(50f * lightAmount);
				level.MainGameFrame.backBufferColorFadePerStep = 10;
			}
		}
	}
}
