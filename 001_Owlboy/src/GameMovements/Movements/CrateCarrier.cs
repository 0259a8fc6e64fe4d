/*
 * Base for a flying creature that carries the "CarriedCrate" sprite and can fly toward a target,
 * land and drop it. LoadAdditionalContent wraps the crate in a CarriedItem animator, which turns
 * gravity off while it is carried. Setting CurrentState also starts the matching animation through
 * the subclass hooks. SetTarget and LandAt pick the target and state, and Update steers toward it
 * with a simple flap-and-fall model. While carried, the crate is moved to 50 px below the carrier
 * on every update.
 */
namespace Owlboy.GameMovements.Movements {
	using GamedevUtility;
	using Microsoft.Xna.Framework;

	public abstract class CrateCarrier : BaseParticle {
		private Option<CarriedItem> item;
		private Option<Vector2> target;
		private State m_state;
		private int delay;

		public CrateCarrier(Level level, TextureSprite self) : base(level, self) {
			// ob now holds the sprite's position, and UpdatePos moves it by velocity.
			base.ob = self.Pos;
		}

		public override void LoadAdditionalContent() {
			var crate = (TextureSprite) this.level.npcList["CarriedCrate"];
			this.item = new CarriedItem(this.level, crate) {
				Carried = true
			};
			crate.AddAnimator(this.item.Value);
		}

		/// <summary>
		/// The setter triggers the wing or idle animation, so a state change always goes through
		/// it.
		/// </summary>
		private State CurrentState {
			get {return this.m_state;}
			set {
				this.m_state = value;
				switch (this.m_state) {
				case State.Flying:
				case State.Landing:
					this.FlapWings();
					break;
				case State.Standing:
					this.RestoreAnimation();
					break;
				}
			}
		}

		protected abstract bool EnteredFlapFrame();
		protected abstract void FlapWings();
		protected abstract void RestoreAnimation();

		public void SetTarget(int x, int y) {
			this.target = new Vector2(x, y);
			this.CurrentState = State.Flying;
		}

		public override void OnDestroy(Sprite parent) {
			base.OnDestroy(parent);

			if (this.item.HasValue) {
				var crate = this.item.Value.self;
				crate.RemoveAnimator<CarriedItem>();
			}
		}

		public void DropItem() {
			if (this.item.HasValue) {
				this.item.Value.Carried = false;
				// After the drop the carrier stops placing the crate, and CarriedItem lets it
				// fall.
				this.item = null;
			}
		}

		public void LandAt(int x, int y) {
			this.target = new Vector2(x, y);
			this.CurrentState = State.Landing;
		}

		public override void Update(Sprite parent) {
			switch (this.CurrentState) {
			case State.Flying:
			case State.Landing:
				if (this.target.HasValue) {
					Vector2 targ = this.target.Value;
					// Vertical rule: while the carrier is above the target (smaller Y), it flaps
					// weakly (2) every 120 updates; otherwise it flaps strongly (6) every 60.
					int speedX = targ.X > this.ob.X ? 2 : -2;
					bool speedSide = this.ob.Y < targ.Y;
					int flapDelay = speedSide ? 120 : 60;
					int flapSpeed = speedSide ? 2 : 6;

					--this.delay;
					if (this.delay <= 0) {
						this.delay = flapDelay;
						this.FlapWings();
					}
					if (this.EnteredFlapFrame()) {
						// The flap speed applies only on the frame the subclass reports as the
						// wing push.
						this.velocity.Y = -flapSpeed;
					}
					// Horizontal speed moves by 0.2 per update toward ±2, and gravity adds 0.16
					// per update up to a fall speed of 4.
					this.velocity.X = this.velocity.X.StepTowards(0.2f, speedX);
					this.velocity.Y += 0.16f;
					this.velocity.Y = this.velocity.Y.Max(4);

					this.UpdatePos();

					// Only Landing ends on contact with an obstacle or platform, which switches to
					// Standing and the idle animation.
					if (this.CurrentState == State.Landing && this.level.col.IsObstacleOrPlatform((int) this.ob.X, (int) this.ob.Y, this.self)) {
						this.CurrentState = State.Standing;
					}
				}
				break;
			default:
				// Standing returns before the crate placement below, so a standing carrier no
				// longer moves its crate.
				return;
			}

			if (this.item.HasValue) {
				var crate = this.item.Value;
				crate.self.SetPosition(this.self.X, this.self.Y + 50);
				crate.self.Layer = this.level.layerDictionary["above1"];
			}
		}

		private enum State {Flying, Landing, Standing}

		/// <summary>
		/// Wraps the crate. Gravity stays off while Carried is true. Once dropped it falls until it
		/// touches ground, then locks in place with a shake, dust, a sound and a move to the sprite
		/// layer.
		/// </summary>
		private class CarriedItem : DestructableObjectMovement {
			private bool landed;

			public CarriedItem(Level level, TextureSprite self) : base(level, self) {
				this.grav.RecalculateDetectors(self);
				this.grav.active = false;
				this.grav.MaxFallSpeed = 6;
				this.GravityPull = 0; // don't have the gravity float away
				level.AddToEnemyList(self);
			}

			public bool Carried {get; set;}

			public override void Update(Sprite parent) {
				base.Update(parent);

				// After landing, only the base behaviour runs.
				if (this.landed) {
					return;
				}

				if (!this.Carried) {
					this.grav.active = true;
					if (this.grav.CheckBottom(null)) {
						SpriteList layer = this.level.layerDictionary["above1"];
						this.landed = true;
						this.grav.force = 0;
						this.grav.active = false;
						this.SetShakeAmount(2, 2, true);
						this.level.effects.CreateDustEffectInDirection(this.self.X, this.self.Y, 0, 2, 2, layer, minScale: 1);
						this.level.effects.CreateDustEffectInDirection(this.self.X, this.self.Y, Geometry.Rad(180), 2, 2, layer, minScale: 1);
						this.self.Layer = this.level.spriteLayer;
						Owlboy.ScreenManagement.AudioManager.PlaySound("CarriedCrateLand", "crush2");
					}
				} else {
					this.grav.active = false;
					this.grav.force = 0;
					this.gravForce = 0;
					this.GravityPull = 0; // don't have the gravity float away
				}
			}
		}
	}
}
