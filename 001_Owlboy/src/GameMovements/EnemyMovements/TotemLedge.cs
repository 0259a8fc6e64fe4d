/*
 * Runs a cracking ledge that stays hidden and idle until Crack is called. After that it steps its
 * frames with camera shakes, releases a loose rock part way through, then falls away and destroys
 * itself. The rock is a separate sprite driven by the nested DatRock, which the ledge creates and
 * later releases.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
	class TotemLedge : SpriteAnimator {
		private readonly DatRock rock;
		private int delay;
		private int currentDelay;
		private readonly int[] delays = {70, 70, 70, 120};
		private int datrockdelay;
		/// <summary>
		/// Float copy of the ledge's Y, so the fractional steps of gravity add up; self.Y takes
		/// only whole values through the cast.
		/// </summary>
		private float y;
		private float velY;
		private bool falling;
		
		public TotemLedge(Level level, TextureSprite self) : base(level, self) {
			self.CreateAnimations(level, 1, false);
			self.DefineAnimation(5);
			self.Alpha = 0;
			var datrock = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\_TotemRoom\\looserock", 58, 47, self.X + 95, self.Y + 59);
			datrock.setOriginMiddle();
			datrock.Alpha = 0;
			rock = new DatRock(level, datrock);
			datrock.AddAnimator(rock);
			active = false;
			y = self.Y;
			level.AddToInteractors(this);
		}
		
		public void Crack() {
			active = true;
			datrockdelay = 120;
		}
		
		public void Show() {
			self.Alpha = 1;
			rock.self.Alpha = 1;
		}
		
		/// <summary>
		/// After Crack, delay is still 0, so the first tick already shows frame 1. Later frames
		/// follow every 70 ticks, and the fourth step on tick 211 sets falling at once, so its 120
		/// is never waited out. The rock goes on tick 120, between frames 2 and 3.
		/// </summary>
		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!active) return;
			if (!falling) {
				datrockdelay--;
				if (datrockdelay == 0) {
					rock.Wheee();
				}
				delay--;
				if (delay <= 0) {
					var newDelay = Option.GetMaybe(delays, currentDelay);
					if (newDelay.HasValue) {
						level.cam.SetWildShake(3);
						delay = newDelay.Value;
						self.Animator.CurrentFrame++;
						// The animator is kept off, so frames change only through these manual
						// steps.
						self.Animator.active = false;
						currentDelay++;
						if (currentDelay >= delays.Length) {
							falling = true; 
						}
					}
				}
			} else {
				if (level.ticks % 2 == 0) {
					level.cam.SetWildShake(2);
				}
				self.UpdateOffscreen = true;
				// Gravity adds 0.09 a tick, so after 10 ticks velY is 0.9 and the ledge has
				// dropped about 5 pixels.
				velY += 0.09f;
				y += velY;
				self.Y = (int)y;
			    // UpdateOffscreen keeps this running until the ledge is 400 below the camera.
			    if (self.RealDestRect.Top > level.cam.Bottom() + 400) {
			        self.destroy();
			    }
			}
		}

		class DatRock : BaseParticle {
            public DatRock(Level level, TextureSprite self) : base(level, self) {
                active = false;
            }
			
			public void Wheee() {
				velocity = Geometry.ToVector(1, 0);
				active = true;
				Reset();
			}

            public override void Update(Sprite parent) {
                base.Update(parent);
                if (!active) return;
                velocity.Y += 0.09f;
                UpdatePos();
                // Falls under the same 0.09 gravity as the ledge and is removed once below the
                // camera.
                if (ob.Y > level.cam.Bottom()) {
                    self.destroy();
                }
            }
        }
	}
}
