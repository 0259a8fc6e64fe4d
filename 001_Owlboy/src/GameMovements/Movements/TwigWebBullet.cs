/*
 * A web shot that travels straight along its angle at 16 px per update, in two 8 px steps. It is
 * destroyed with a splat when it reaches a wall tile, hits a shootable enemy, touches an obstacle
 * sprite, or has lived 180 updates. It is registered in the level's bulletList under a unique ID
 * and removed from it in OnDestroy.
 */
namespace Owlboy.GameMovements.Movements {
	using GameMovements.BulletMovements;
	using GamedevUtility;
	using Microsoft.Xna.Framework;

	public class TwigWebBullet : Owlboy.ScreenManagement.Animators.SpriteAnimator {
		private Vector2 pos;
		private Vector2 moveVector;
		private Vector2 checkVector;
		private bool stopped;
		private int destroyTimer;

		/// <summary>Moves itself along a straight path until hitting a wall or character.</summary>
		public TwigWebBullet(Level level, TextureSprite self) : base(level, self) {
			// Removed once it is more than 128 px outside the view.
			self.AddAnimator(new DestroyOutsideView(level, self, 128));
			self.setOriginMiddle();
			self.SetCollisionDefinition(-8, -8, 16, 16);
			self.zOrder = 1000000;

			moveVector = Geometry.ToVector(8f, self.angle);
			checkVector = Geometry.ToVector(1f, self.angle);

			pos = self.Position.AsVector2();
			destroyTimer = 3 * 60;

			self.spriteID = "twigBullet" + GameInfo.UniqueSpriteId;
			level.bulletList.Add(self.spriteID, self);
		}

		public Rad Angle {
			// Derived from the movement vector, which is fixed at construction.
			get {return Geometry.GetAngle(moveVector).AsRad();}
		}

		public override void Update(Sprite parent) {
			if (!this.stopped) {
				for (int i = 0; i < 2; i++) {
					this.pos += this.moveVector;

					if (this.level.col.IsObstacleTile((int) this.pos.X, (int) this.pos.Y)) {
						// On hitting a tile it backs off one step, then probes forward 1 px at a
						// time to find the wall edge for the splat. If none of the 8 probes finds
						// a tile, travel continues.
						this.pos -= this.moveVector;

						for (int j = 0; j < 8; j++) {
							this.pos += this.checkVector;

							if (this.level.col.IsObstacleTile((int) this.pos.X, (int) this.pos.Y)) {
								this.DestroyWithEffect();
								return;
							}
						}
					}
				}
			}

			this.self.SetPosition(this.pos);

			Owlboy.ScreenManagement.SpriteClasses.FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(this.self.collisionRect);
			foreach (Sprite obj in closeSprites) {
				if (!obj.CollidesWith(this.self)) {
					continue;
				}

				// Only sprites with an IShootable animator can stop the shot. HurtEnemy gets zero
				// damage and the "twigWeb" tag, and only a true result destroys it.
				var opt = obj.TryGetAnimator<GameMovements.EnemyMovements.IShootable>();
				if (opt.HasValue) {
					bool hit = opt.Value.HurtEnemy(0, "twigWeb", this);
					if (hit) {
						this.DestroyWithEffect();
						break;
					}
				}
			}

			Owlboy.ScreenManagement.SpriteClasses.FastClearList<Sprite> obstacles = this.level.col.GetObstacles(this.self);
			foreach (Sprite obj in obstacles) {
				if (obj.CollidesWith(this.self)) {
					this.DestroyWithEffect();
					break;
				}
			}

			if (this.destroyTimer > 0) {
				--this.destroyTimer;
				if (this.destroyTimer <= 0) {
					this.DestroyWithEffect();
				}
			}

			base.Update(parent);
		}

		public void DestroyWithEffect() {
			this.CreateSplatEffect();
			this.self.destroy();
		}

		public override void OnDestroy(Sprite parent) {
			this.level.bulletList.Remove(this.self.spriteID);
			base.OnDestroy(parent);
		}

		/// <summary>Shows the effect of the bullet hitting an obstacle.</summary>
		private void CreateSplatEffect() {
			const string soundbase = "twigShotImpact";
			string soundName = soundbase + (Utility.Randomize(5) + 1);
			Owlboy.ScreenManagement.AudioManager.PlaySound("TwigWebBulletCreateSplatEffect", soundName);

			// A 13-frame flair at the hit point, drawn above everything else.
			var flair = TextureSprite.CreateSprite(this.level, "Effects\\flair_35x37_strip13", 35, 37, this.self.Pos, this.self.Layer);
			flair.setOriginMiddle();
			var animator = new Owlboy.ScreenManagement.Animators.LightweightAnimator(this.level, flair, 13, 0.06f);
			flair.AddAnimator(animator);
			flair.zOrder = 10000000;

			// Five web pieces (i runs 1 to 5), each flying off at a random spread, slowing down
			// and fading out.
			for (int i = 1; i < 6; i++) {
				var sprWebPiece = TextureSprite.CreateSprite(this.level, "Effects\\Webpieces\\webPiece" + i, 4, 6, this.self.Pos, this.self.Layer);
				sprWebPiece.angle = this.self.angle + 270 - Utility.ToRadians(70 + Utility.Randomize(140));
				sprWebPiece.AddAnimator(new DecceleratedMovement(this.level, sprWebPiece, 6, sprWebPiece.angle, 0.75f));
				sprWebPiece.AddAnimator(new FadeOutAndDestroy(this.level, sprWebPiece, 0.025f));
			}
		}
	}
}
