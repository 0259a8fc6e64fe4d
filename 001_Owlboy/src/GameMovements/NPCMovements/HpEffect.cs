/*
 * A one-shot 8-frame effect sprite that destroys itself when its animation finishes. Reset
 * restarts it at a frame speed of 0.1 plus up to 0.02 at random and puts it at the highest zOrder.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Color = Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.NPCMovements {
	public class HpEffect : SpriteAnimator, IResettable {
		public HpEffect(Level level, TextureSprite self) : base(level, self) {
			self.CreateAnimations(level, 1, false);
			self.DefineAnimation(8, 0, 0, 0.12f, -1, "");
			self.setOriginMiddle();

		}

		public override void Update(Sprite parent) {
			if (self.Animator.IsFinished) {
				self.destroy();
			}
		}

		public void Reset() {
			self.Animator.active = true;
			self.Animator.setAnimation(0, true);
			// The random speed keeps several effects from playing in lockstep.
			self.Animator.setAnimationSpeed(0, 0.1f + Utility.Randomize(0.02f));
			self.zOrder = Int32.MaxValue;
		}
	}
}
