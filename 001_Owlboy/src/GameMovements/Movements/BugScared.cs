/*
 * Drives a small bug enemy that sits still until it is disturbed, then flies off and away from the
 * hero. Every bug scans the level once at load and links to the other bugs whose first collision
 * rectangle is equal to its own, so links run both ways. A bug is scared by the hero touching that
 * rectangle or by a linked bug being shot. Shooting destroys the bug and scares its linked bugs.
 * Once scared, a bug keeps adding a constant acceleration to its velocity and never stops moving.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements {
	public class BugScared : BaseEnemyMovement {
		/// <summary>
		/// Countdown in updates until the idle animation speed is randomised again.
		/// </summary>
		int animSpeedDelay;
		Vector2 velocity;
		Vector2 pos;
		Vector2 accel;
		bool isScared;
		/// <summary>
		/// Other bugs sharing this bug's first rectangle; stays null when none match, so readers
		/// must check for null.
		/// </summary>
		List<BugScared> connectedBug;

		public BugScared(Level level, TextureSprite self)	: base(level, self) {
			self.AddTextures(level, "Enemies\\Bugs\\", new []{"sprBugRedWing_23x20_strip3"});
			self.CreateAnimations(level, 3, true);
			self.DefineAnimation(6, -1, 0, 0.06f, -1, "Idle", null);
			self.DefineAnimation(3, -1, 0, 0.06f, -1, "Fly", null);

			animSpeedDelay = 120;
			// Motion is integrated in pos and pushed to the sprite each update; velocity is zero
			// until Scare, so the bug holds this spot.
			pos = self.Pos;

			health = 1;
			self.SetCollisionDefinition(-8, -16, 16, 16);
			level.AddToEnemyList(self);
			level.AddToInteractors(this);
		}

		public BugScared(Level level, TextureSprite self, Arguments args) : this(level, self) {}

		public override void LoadAdditionalContent() {
			List<BugScared> scaredList = level.GetInteractiveAnimators<BugScared>();
			if (scaredList != null && scaredList.Count > 0) {
				foreach (BugScared bs in scaredList) {
					if (bs.self != self) {
						// Matching needs an identical rectangle, not just an overlap, so only bugs
						// placed as one group scare one another.
						if (bs.self.definedRectangles[0] == self.definedRectangles[0]) {
							if (connectedBug == null) {
								connectedBug = new List<BugScared>();
							}
							connectedBug.Add(bs);
						}
					}
				}
			}

			base.LoadAdditionalContent();
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
			level.effects.CreateGreenFlairParticles(self.CenterPos, 3, 8, self.Layer);
			CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 360f, 3, 8, self.Layer);
			self.destroy();

			// Scare does nothing on an already scared bug, and a scared bug does not pass the
			// scare on, so a shot spreads only one step.
			if (connectedBug != null) {
				foreach (BugScared bs in connectedBug) {
					bs.Scare();
				}
			}

			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override void Update (Sprite parent){
			animSpeedDelay--;
			// The counter runs from 120 down past 0, so a new speed is picked every 121 updates,
			// between 0.03 and 0.03 plus a random amount of up to 0.03.
			if(animSpeedDelay < 0){
				animSpeedDelay = 120;
				self.Animator.setAnimationSpeed(0, 0.03f + Utility.Randomize(0.03f));
			}

			if (!isScared) {
				if (self.definedRectangles[0].Intersects(level.hero.collisionRect)) {
					Scare();
				}
			} else {
				velocity += accel;
			}

			pos += velocity;
			self.SetPosition(pos);

			base.Update(parent);
		}

		private void Scare() {
			if (!isScared) {
				AudioManager.PlayRandomSound("BugScaredScare", 0f, Utility.Randomize(0.4f), "beetleNoChirp", "beetleChirp");
				isScared = true;
				self.Animator.setAnimation("Fly", false, 0);
				ShakerMovement sm = new ShakerMovement(level, self);
				sm.SetShake(3f, 3f);
				sm.AddTo(self);
				AudioManager.PlaySoundPitched("BugFly", "bag1", 0.6f + Utility.Randomize(0.1f), 0f, true);

				// The bug flies to the side away from the hero. For example, with the hero to its
				// right it gets an X speed between -3 and -4, and the sprite is flipped to face
				// left.
				if (level.hero.X > self.X) {
					velocity.X = -3 + -Utility.Randomize(1);
				} else {
					velocity.X = 3 + Utility.Randomize(1);
				}
				// Both the starting Y speed (-1 to -1.5) and the constant acceleration are
				// negative, so the climb keeps getting faster.
				accel = new Vector2(0f, -(0.05f + Utility.Randomize(0.08f)));
				self.IsFlipped = velocity.X < 0f;
				velocity.Y = -1f - Utility.Randomize(0.5f);
			}
		}
	}
}
