/*
 * Animators for two twig-house props. TwigFireplace loads a six-frame strip in its constructor and
 * defines two animations from it. TwigTrapdoor defines an opening sequence and registers itself in
 * the level's NPC list. Open starts that sequence with a rumble sound. If StratoShortcutOpened is
 * set at load, the trapdoor skips to the open state and removes the blocking collision. Its Update
 * is empty, so nothing moves it but these calls.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using System;

namespace Owlboy.GameMovements.Movements
{
	public class TwigFireplace : SpriteAnimator
	{
		public TwigFireplace(Level level, TextureSprite self)
				: base(level, self)
		{
			self.AddTextures(level, "Levels\\Mesos\\_Village\\", "twigHouse2_330x179_strip6");
			self.RemoveAnimator<LightweightAnimator>();
			self.CreateAnimations(level, 2);
			self.DefineAnimation(6, 0, 0, 0.12f, 1);
			self.DefineAnimation(6, 0, 0, 0.12f, 0);
		}
	}

	public class TwigTrapdoor : SpriteAnimator
	{
		public TwigTrapdoor(Level level, TextureSprite self)
				: base(level, self)
		{
			// The first animation plays the opening. The second is used at load to show the
			// already-open state.
			self.CreateAnimations(level, 2, false);
			self.DefineAnimation(10, 0, 0, 0.12f, 1, "open");
			self.DefineAnimation(10, 0, 0, 0.12f, -1, "openPart2");
			level.AddToNpcList(self);
		}


		public void Open()
		{
			self.Animator.active = true;
			self.Animator.setAnimation(0, true, 0);
			Owlboy.ScreenManagement.AudioManager.PlaySound("TwigTrapdoorOpen", "secretPassageRumble");
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if (level.Flags["StratoShortcutOpened"] > 0) {
				// Shows frame 9 of the second animation, halts the animator, and clears the
				// collision cells at 13..15 in row 28 that the closed trapdoor blocks.
				self.Animator.setAnimation(1, true, 9);
				self.Animator.active = false;
				level.RemoveCollision(13, 28, 15, 28);
			}
		}

		public override void Update(Sprite parent)
		{
		}
	}
}
