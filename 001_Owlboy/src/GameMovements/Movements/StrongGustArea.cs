/*
 * Controls a wind gust area using up to three defined rectangles. Wind sound volume depends on the
 * hero's distance to the centre of the first rectangle. The first rectangle also shakes the camera
 * more strongly the nearer the hero is to its centre. The second rectangle stuns the hero in the
 * gust direction. An optional third rectangle makes flakes stream from the first rectangle's
 * upwind side while the hero is in it.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class StrongGustArea : SpriteAnimator {
		/// <summary>
		/// Starts at 3 for the first flake, then resets to 2, so later flakes appear every second
		/// update.
		/// </summary>
		int gustFlakeDelay = 3;
		int gustFadeDelay;
		int snowflakeDelay;
		Pool<ReuseSprite> flakes;
		Rad angle;
		float flakeLength;
		float perpLength;
		GameCue windSound;
		string eventOnOtusEnter;
		bool isEventPlayed;

		public StrongGustArea(Level level, TextureSprite self, string[] args) : base(level, self) {
			// Shared pool of up to 100 flakes, keyed by name, so other gust areas in the level use
			// the same flakes.
			flakes =  level.sharedPools.Get("flakes", 100, CreateFlake);
			angle = Rad.FromDeg(Parse.AsFloat(args[0]));
			flakeLength = Parse.AsFloat(args[1]);
			perpLength = Parse.AsFloat(args[2]);
			gustFadeDelay = Parse.AsInt(args[3]);
			if (args.Length > 4) {
				eventOnOtusEnter = args[4];
				AddEvent(eventOnOtusEnter);
			}
			snowflakeDelay = 5;
			windSound = new GameCue("windCave1");
		}

		public override void Update(Sprite parent) {
			float power = 0f;

			Rectangle r = self.definedRectangles[0];
			Vector2 center = r.Center.AsVector2();
			float dist = Geometry.PointDistance(center, level.hero.Pos);
			if (dist < 600) {
				// Volume falls off in a straight line over 600 units; for example, at 300 units
				// vol is 0.5, which tweens to -52.
				float vol = 1f - (dist / 600);
				if (!windSound.IsPlaying()) {
					windSound.Play();
				}
				float tVol = Tween.ByFunction(-96, -8, vol, Tween.LinearTween);
				windSound.SetVolume(tVol);
			} else if (windSound.IsPlaying()) {
				windSound.Stop();
			}

			if (r.Intersects(level.hero.collisionRect)) {
				int max = 0;
				// Power falls from 1 at the centre over half the rectangle's longer side. In a 400
				// by 200 area, a hero 100 units from the centre gives power 0.75 and shake
				// strength 6.
				if (r.Width > r.Height) {
					max = r.Width / 2;
				} else {
					max = r.Height / 2;
				}
				power = 1f - (dist / max);
				int shakepow = (int)(8 * power);
				level.cam.SetWildShake(shakepow, 0.5f, 3);
			}

			if (self.definedRectangles[1].Intersects(level.hero.collisionRect)) {
				// Stun applies only when the hero is not grappling and is not already stunned. The
				// event, when given, starts again with each stun.
				if (!(level.heroMove.IsGrappling)) {
					HeroStunned sm = level.heroMove.StunMove;
					if (sm != null && !sm.active) {
						if (eventOnOtusEnter.IsNotNull()) {
							StartEvent(eventOnOtusEnter);
						}
						level.heroMove.StunHero(angle.Deg.AngleAsDeg, 8);
					}
				}
			}
			if (self.definedRectangles.Count > 2) {
				if (self.definedRectangles[2].Intersects(level.hero.collisionRect)) {
					gustFlakeDelay--;
					if (gustFlakeDelay <= 0) {
						gustFlakeDelay = 2;
						Rectangle r2 = self.definedRectangles[0];
						// Spawn point is moved back from the centre by flakeLength against the
						// gust angle, then offset sideways by a random amount within half of
						// perpLength either way.
						Vector2 pos = r2.Center.AsVector2() + Geometry.ToVector(-flakeLength, angle);
						float perp = perpLength / 2 - Utility.Randomize(perpLength);
						Vector2 spawnPerp = Geometry.ToVector(perp, angle + Rad.FromDeg(90));
						Vector2 spawn = pos + spawnPerp;
						// Nothing spawns when the shared pool has no flake free.
						Option<ReuseSprite> p = flakes.PlaceParticle(spawn, self.Layer);
						if (p.HasValue) {
							GustFlake flake = p.Value.MustGetAnimator<GustFlake>();
							float anglePower = 2.5f * power;
							// Power is 0 while the hero is outside the first rectangle, so flakes
							// fly straight at 4 to 6. At full power the direction varies by up to
							// 2.5 degrees either way, and the speed gains 12.
							Rad angleJitter = Rad.FromDeg(anglePower - Utility.Randomize(anglePower * 2));
							float speed = 4 + Utility.Randomize(2f) + (power * 12);
							flake.self.angle = (float)(angle + angleJitter);
							flake.SetVelocity(speed, angle);
							flake.SetFadeDelay(gustFadeDelay);
						}
					}
				}
			}

			base.Update(parent);
		}


		private ReuseSprite CreateFlake(Pool<ReuseSprite> pool) {
			ReuseSprite flake = new ReuseSprite(level, pool, "white", 1, 1);
			flake.spriteID = "gustParticle" + GameInfo.UniqueSpriteId;
			flake.AddAnimator(new GustFlake(level, flake));
			return flake;
		}
	}

	/// <summary>
	/// A gust particle drawn as a streak whose width is its speed. It fades in after each reset,
	/// holds for a delay and then fades out until it destroys itself.
	/// </summary>
	public class GustFlake : BaseParticle {
		int fadeDelay;

		public GustFlake(Level level, TextureSprite self) : base(level, self) {
			self.setOriginMiddle();
			self.AddAnimator(new LightweightAnimator(level, self, 5, 0.12f, false, true));
			fadeDelay = 15;
		}

		public void SetFadeDelay(int delay) {
			fadeDelay = delay;
		}

		public override void Reset() {
			self.Alpha = 0f;
			fadeDelay = 15;
			ob = self.Pos;
			self.UpdateOffscreen = true;
			base.Reset();
		}

		public override void Update(Sprite parent) {
			if (active) {
				UpdatePos();
				int magnitude = (int)velocity.Length();
				// The streak length follows the speed, so faster flakes are drawn longer.
				self.SetDestinationRectWidth(magnitude);

				fadeDelay--;
				if (fadeDelay <= 0) {
				// Fades out at 0.025 per update, so a fully opaque flake fades out in 40 updates.
				self.Alpha -= 0.025f;
					if (self.Alpha <= 0) {
						self.UpdateOffscreen = false;
						self.destroy();
					}
				} else if (self.Alpha < 1f) {
					// Fades in at 0.1 per update, so a flake reset to alpha 0 is fully visible
					// after about 10 updates.
					self.Alpha += 0.1f;
				}
			}

			base.Update(parent);
		}
	}
}
