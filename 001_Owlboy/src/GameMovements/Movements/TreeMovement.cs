/*
 * Holds a tree sprite and its four part sprites so that catchFire can remove the whole tree at
 * once: it turns off self's obstacle and hides self and every part. Update adds nothing beyond the
 * base animator.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class TreeMovement : SpriteAnimator {

		Sprite treeMiddle;
		Sprite treeMiddle2;
		Sprite treeTopBack;
		Sprite treeTopFront;

		public TreeMovement(SpriteHandler spriteHandler, Sprite sprMiddle, Sprite sprMiddle2, Sprite sprTopBack, Sprite sprTopFront, TextureSprite self)
			: base(spriteHandler) {
			active = true;

			treeMiddle = sprMiddle;
			treeMiddle2 = sprMiddle2;
			treeTopBack = sprTopBack;
			treeTopFront = sprTopFront;

			this.self = self;
		}

		public override void Update(Sprite parent) {

			base.Update(parent);
		}

		public void catchFire() {
			self.ObstacleEnabled = false;
			self.Visible = false;

			treeMiddle.Visible = false;
			treeMiddle2.Visible = false;
			treeTopBack.Visible = false;
			treeTopFront.Visible = false;
		}
	}

}
