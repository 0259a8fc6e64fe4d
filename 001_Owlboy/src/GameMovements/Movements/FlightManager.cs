/*
 * Marks zones where the air is thin and the hero cannot keep flying. While the hero stays in any
 * of its rectangles and flies, a floor on the hero's gravity force rises from -3 toward 0 by 0.1
 * each update. When the floor reaches 0, a HeroDecendMove is attached to bring the hero down. The
 * floor resets once that move reports Recovered.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class FlightManager : SpriteAnimator {
		public bool HeroInside {get; private set; }
		public bool ReenableTeleport;
		public bool AllowCutsceneFlight { get; private set; }
		/// <summary>
		/// Lower bound on the hero's gravity force; it starts at -3 and rises toward 0.
		/// </summary>
		float minimumFlightForce;
		bool startDecent;
		HeroDecendMove heroDecendMove;
		int flightDelay;

		public FlightManager(Level level, TextureSprite self) : base(level, self) {
			minimumFlightForce = -3f;
			self.UpdateOffscreen = true;
			ReenableTeleport = true;
		}

		public void SetFlightDelay(int f) {
			flightDelay = f;
		}

		public void SetAllowCutsceneFlight(bool a) {
			AllowCutsceneFlight = a;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			// These are cleared before the active check, so an inactive zone never leaves the hero
			// marked as in thin air.
			HeroInside = false;
			level.heroMove.IsAirThin = false;
			if (!active) {
				return;
			}

			foreach (Rectangle r in self.definedRectangles) {
				if (level.hero.Intersects(r)) {
					HeroInside = true;
					level.heroMove.IsAirThin = true;
					break;
				}
			}

			if (HeroInside) {
				PlatformMovement heroMove = level.heroMove;
				Gravity heroGrav = heroMove.PlayerGravity;


				if (heroMove.IsFlying) {
					level.heroMove.SetFlightDelay(flightDelay);

					if (!startDecent) {
						if (minimumFlightForce < 0f) {
							// Starting from -3, the floor reaches 0 after about 30 flying updates.
							minimumFlightForce += 0.1f;
							if (minimumFlightForce >= 0f) {
								startDecent = true;
								heroDecendMove = new HeroDecendMove(level, level.heroMove, this, heroMove.horizontalSpeed);
								level.hero.AddAnimator(heroDecendMove);
							}
						}

						if (level.heroMove.Animator.CurrentAnimation == 2) {
							// The flap animation slows as the floor rises: at -3 the speed is
							// 0.05, and at 0 it is 0.02.
							float speed = Utility.Abs(minimumFlightForce - 2) / 100f;
							level.heroMove.Animator.setCustomSpeed(speed);
						}

						// Only the lower bound matters here, so the force cannot go more negative
						// than the current floor.
						heroGrav.force = Utility.Clamp(heroGrav.force, minimumFlightForce, heroGrav.force);
					}
				}

				if (heroDecendMove != null && heroDecendMove.Recovered) {
					startDecent = false;
					heroDecendMove = null;
					minimumFlightForce = -3f;
				}

				// Set again every airborne update, so dodging stays blocked until the hero lands
				// or leaves the zone.
				if (!level.heroMove.gravity.BottomCollision) {
					level.heroMove.SetDodgeCooldown(5);
				}
			}
		}
	}
}
