/*
 * Slashes metal crates during a chase. It starts in the "Shooting" state. Once content loads it
 * gathers every MetalBreakCrate interactor in the level, and any crate it touches during the chase
 * is hit in the direction away from the pirate. It always slows down and never returns to
 * patrolling.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChasePirate : PirateMinionMovement
	{
		private readonly List<MetalBreakCrate> crates;

		public ChasePirate(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
			this.crates = new List<MetalBreakCrate> ();
			this.SetState ("Shooting");

		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent ();
			// This runs after the constructor, so the crate list stays empty until content has
			// loaded.
			List<MetalBreakCrate> allCrates = this.level.Interactors.Are<MetalBreakCrate> ();
			this.crates.AddRange (allCrates);
		}


		protected override bool ShouldSlowDown() {
			return true;
		}

		protected override void OnCollisionDuringChase() {
			foreach (MetalBreakCrate crate in this.crates) {
				// No crate is hit while "slash" is already playing, so one overlap does not land a
				// hit on every update of the animation.
				if (self.CollidesWith (crate.self) && anims.AnimationPlaying != "slash") {
					anims.PlayAnimation ("slash");
					Rad direction = self.RadDirTo (crate.self);
					crate.Hit (direction);
				}
			}
		}

		protected override void CheckBackToPatrolling() {
			// Do nothing, chase pirate continues forever.
		}

	}
}
