/*
 * Plays a crash sequence for a mechanic character. The constructor disables the character's own
 * movement and launches it with gravity and sideways speed. Update then spins and slides it while
 * the "thrown" animation plays. On the first ground contact in that state it restores the pivot,
 * shakes and flashes the character and switches to "fallen", after which neither block in Update
 * runs again.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements {
	public class GeddyDreadnaughtCrash : SpriteAnimator {
		private MechanicMovement gunnerMove;
		private TextureSpriteAnimator anims;
		private Gravity grav;
		private float rotateSpeed;
		private float xPos;
		private float xSpeed;
		private Vector2 origOrigin;

		public GeddyDreadnaughtCrash(Level level, TextureSprite self, MechanicMovement gunnerMove) : base(level, self) {
			this.gunnerMove = gunnerMove;
			anims = gunnerMove.Animator;
			grav = gunnerMove.Gravity;
			gunnerMove.active = false;
			origOrigin = self.origin;
			// The pivot moves to (39, 61) so the spin turns around that point. offsetY makes up
			// the vertical difference from the old origin so that the sprite does not jump.
			self.SetOrigin(39, 61);
			self.offsetY = (int)self.origin.Y - (int)origOrigin.Y;
			// xPos keeps the fractional position, while self.X only ever receives its integer
			// part.
			xPos = self.X;
			xSpeed = -5.75f;
			grav.force = -5f;
			grav.MaxPull = grav.PullDelay = 0.2f;
			grav.MaxFallSpeed = 32f;
			rotateSpeed = 2f;
			anims.setAnimation("thrown", false);
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent) {
			if (!active)
				return;
			if (anims.AnimationPlaying == "thrown") {
				// Sideways speed shrinks by 0.075 per update from -5.75 to 0, which takes about 77
				// updates. Meanwhile the spin grows by 0.1 degrees per update, from 2 to 10 over
				// 80 updates.
				xSpeed = Utility.StepTowards(xSpeed, 0.075f, 0f);
				xPos += xSpeed;
				self.angle -= Geometry.Rad(rotateSpeed);
				rotateSpeed = Utility.StepTowards(rotateSpeed, 0.1f, 10f);
                self.X = (int)xPos;
			}
			if (grav.BottomCollision && anims.AnimationPlaying == "thrown") {
				// This runs only once, because the animation leaves "thrown" at the end of this
				// block.
				self.SetOrigin((int)origOrigin.X, (int)origOrigin.Y);
				self.offsetY = 0;
				gunnerMove.SetShake(0f, 3f);
				gunnerMove.SetFlashDelay(7);
				self.angle = 0f;
				AudioManager.PlaySound("GeddyDreadnoughtCrashJumpHard", "jumpHard");
				anims.setAnimation("fallen", false);
			}
		}
	}
}
