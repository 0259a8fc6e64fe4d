/*
 * Makes a flying character that carries a separately drawn professor sprite and later takes off
 * upward. The constructor defines four animations on the character and builds the professor
 * sprite. Update bobs both sprites per wingbeat frame and keeps the professor beside the
 * character, mirrored with it. StartFlap has to come first: it arms a one-step delay, and Update
 * fires the takeoff when the "flap1" animation finishes. From then on both sprites rise every
 * update until they are destroyed.
 */
namespace Owlboy.GameMovements.Movements {
	using GamedevUtility;
	using Owlboy.ScreenManagement;
	using Owlboy.ScreenManagement.Animators;

	public class AsioProfessorFlying : SpriteAnimator {
		private TextureSprite sprProf;
		private int flyDelay;
		private bool isFlying;
		private Pool<ReuseSprite> dustPool;

		public AsioProfessorFlying(Level level, TextureSprite self) : base(level, self) {
			// Definition order gives fly index 0 and flyTalk index 1, which the bobbing check in
			// Update relies on.
			self.CreateAnimations(level, 4, true);
			self.DefineAnimation(9, -1, 0, 0.12f, -1, "fly");
			self.DefineAnimation(9, -1, 0, 0.12f, -1, "flyTalk");
			self.DefineAnimation(7, 0, 0, 0.10f, -1, "flap1");
			self.DefineAnimation(2, 0, 0, 0.08f, -1, "flap2");

			this.sprProf = TextureSprite.CreateSprite(level, "Characters\\Professor\\carriedSheet_26x43_strip9", 26, 43, self.X, self.Y, self.Layer, true);
			this.sprProf.CreateAnimations(level, 1, true);
			this.sprProf.DefineAnimation(9, -1, 0, 0.12f, -1, "");

			this.sprProf.setOriginBottom();
			this.dustPool = Pool.SharedSprites<FloatingDustParticle>("floatDust", this.level, 20, "Effects\\sprParticle1_2x2_strip13");
		}

		public override void Update(Sprite parent) {
			// Horizontal amount the professor is pulled toward the character on the current frame,
			// paired with the vertical bob below.
			int diff = 0;
			if (this.self.Animator.CurrentAnimation == 0 || this.self.Animator.CurrentAnimation == 1) {
				// One flap sound per wingbeat, played on entry to frame 1.
				if (this.self.Animator.ChangedFrameTo(1)) {
					float pitch = Utility.Randomize(0.25f);
					Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("AsioSmallFlap", "flapCave3", pitch);
				}
				switch (this.self.Animator.CurrentFrame) {
					case 0:
						this.self.offsetY = 0;
						break;
					case 1:
						this.self.offsetY = -3;
						diff = 1;
						break;
					case 2:
						this.self.offsetY = -5;
						diff = 2;
						break;
					case 3:
						this.self.offsetY = -5;
						diff = 2;
						break;
					case 4:
						this.self.offsetY = -2;
						diff = 2;
						break;
					case 5:
						this.self.offsetY = 0;
						diff = 1;
						break;
					case 6:
						this.self.offsetY = 1;
						break;
				}
			}

			this.sprProf.IsFlipped = this.self.IsFlipped;
			this.sprProf.offsetY = this.self.offsetY;
			this.sprProf.zOrder = this.self.zOrder + 1;

			// Example: on frame 2 diff is 2, so an unflipped professor sits at X + 8 and a flipped
			// one at X - 8, always 16 px below.
			if (this.self.IsFlipped) {
				this.sprProf.SetPosition(this.self.X - (10 - diff), this.self.Y + 16);
			} else {
				this.sprProf.SetPosition(this.self.X + (10 - diff), this.self.Y + 16);
			}

			// flyDelay is only set by StartFlap, so takeoff happens once, on the first update
			// after "flap1" finishes.
			if (this.self.Animator.AnimationPlaying == "flap1" && this.self.Animator.IsFinished && this.flyDelay > 0) {
				--this.flyDelay;
				if (this.flyDelay <= 0) {
					this.level.cam.SetWildShake(16, 0.25f, 3);
					this.self.Animator.setAnimation("flap2");
					this.isFlying = true;
					Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("AsioFlapper1", "flapCave3", 0.75f);
					Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("AsioFlapper2", "impact", 0.5f);
					Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("AsioFlapper3", "sndExplosionSmall", 0.5f);
					for (int i = 0; i < 20; ++i) {
						// Dust spawns in a 64 by 64 square centred on the character; PlaceParticle
						// may return nothing, and that particle is skipped.
						int x = this.self.RealDestRect.Center.X - 32 + Utility.Randomize(64);
						int y = this.self.RealDestRect.Center.Y - 32 + Utility.Randomize(64);
						var nextParticle = this.dustPool.PlaceParticle(x, y, this.self.Layer);
						if (nextParticle.HasValue) {
							var dust = nextParticle.Value.MustGetAnimator<FloatingDustParticle>();
							float speed = 0.5f + Utility.Randomize(0.5f);
							float angle = Geometry.Rad(Utility.Randomize(360f));
							dust.SetVelocity(speed, angle);
						}
					}
				}
			}

			// After takeoff both sprites climb 24 px per update and are removed once Y falls below
			// 1500.
			if (this.isFlying) {
				this.self.Y -= 24;
				if (this.self.Y < 1500) {
					this.self.destroy();
					this.sprProf.destroy();
				}
			}

			base.Update(parent);
		}

		public void SetTalkAnim() {
			// Passes the current frame so the swap continues from the same point of the wingbeat
			// instead of from the start.
			this.self.Animator.setAnimation("flyTalk", true, this.self.CurrentFrame);
		}

		public void SetFlyAnim() {
			this.self.Animator.setAnimation("fly", true, this.self.CurrentFrame);
		}

		public void StartFlap() {
			Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("AsioReadyFlap1", "jumpHard", 0.5f);
			Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("AsioReadyFlap2", "sndWingFlapBig01", 0.5f);
			this.self.Animator.setAnimation("flap1");
			this.flyDelay = 1;
		}
	}
}
