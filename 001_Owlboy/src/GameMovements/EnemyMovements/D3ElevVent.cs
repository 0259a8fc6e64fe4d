/*
 * Drives a fire vent that moves sideways toward a solid tile, shakes, and then breathes flames
 * that push boulders, metal chunks and the hero. LoadAdditionalContent and Reset must both run
 * before Update. LoadAdditionalContent fetches the spawners and the momentum manager, and Reset
 * picks the start point, the target and the firing state. Each update advances the tween, fires
 * pooled flames once the vent sits at the target X, and builds a wind rectangle from the oldest
 * live flame that pushes nearby objects. The vent destroys itself when the ratio reaches 1.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

public class D3ElevVent : SpriteAnimator, IResettable {
	/// <summary>
	/// Holds the live flames, oldest first; the head sets the far end of the wind rectangle.
	/// </summary>
	private readonly Queue<ReuseSprite> activeParticles;

	private readonly Pool<ReuseSprite> smoke;

	private readonly Pool<ReuseSprite> fire;

	private readonly D3Elevator d3elev;

	private D3ElevBoulderSpawner.BoulderSpawner boulderSpawner;

	private D3ElevBoulderSpawner.MetallicChunkSpawner metalSpawner;

	private D3ElevMomentumManager momentumManager;

	private TweenFunction tween;

	private Vector2 target;

	private Vector2 orig;

	/// <summary>
	/// Tween progress runs from 0 to 1 and grows by 0.002 per update, so the vent lasts about 500
	/// updates after Reset.
	/// </summary>
	private float ratio;

	private float powerMultiplier;

	/// <summary>
	/// Counts down between shots. Reset sets it to 60, which gives a warm-up with shaking, and
	/// after that it is 4 updates between flames.
	/// </summary>
	private int delay;

	private bool firstFire;
	public D3ElevVent(Level level, TextureSprite self)
	:base(level, self) {
		this.activeParticles = new Queue<ReuseSprite>();
		this.self.Shader = new FullColorShader(this._spriteHandler, Color.White);

		this.smoke = Pool.Populate<D3VentSmoke>(level, 20, "wispySmoke_52x58_strip10", 52, 58);
		this.fire = Pool.Populate<D3VentFire>(level, 20, "levels\\Dungeon2\\sprFireBreath_39x53_strip8", 39, 53);

		this.tween = new VentTween();
		// The level's vars object must be a D3Elevator, or this cast throws. FireOnScreen is set
		// on it once the flames start.
		this.d3elev = (D3Elevator)level.vars;

		this.self.setOriginMiddle();
		this.self.UpdateOffscreen = true;
	}

	public bool Fire {
		get;
		set;
	}

	public bool FacingLeft {
		get;
		set;
	}

	public override void LoadAdditionalContent() {
		base.LoadAdditionalContent();

		this.boulderSpawner = this.level.Interactors.Is<D3ElevBoulderSpawner.BoulderSpawner>();
		this.metalSpawner = this.level.Interactors.Is<D3ElevBoulderSpawner.MetallicChunkSpawner>();
		this.momentumManager = this.level.Interactors.Is<D3ElevMomentumManager>();
	}

	public override void Update(Sprite parent) {
		base.Update(parent);
		if (!this.active)
			return;

		this.ratio = Utility.StepTowards(this.ratio, 0.002f, 1f);

		Vector2 newPos = Tween.ByFunction(this.orig, this.target, this.ratio, this.tween);
		this.self.SetPosition(newPos);

		// Firing and shaking happen only while the vent sits at the target X.
		if (Utility.IsCloseTo(this.target.X, this.self.X)) {
			this.self.offsetX = this.Shake();
			this.delay--;
			if (this.delay <= 0) {
				Pool<ReuseSprite> flames = this.fire;
				float flameSpeed = 7f;

				this.d3elev.FireOnScreen = true;
				// The first shot releases a burst of 5 flames, and each later shot releases 1. A
				// flame is skipped when the pool returns no value.
				int numParticles = this.firstFire ? 5 : 1;
				for (int i = 0; i < numParticles; i++) {
					var fire = flames.PlaceParticle(this.self.Pos, this.self.Layer);
					if (fire.HasValue) {
						this.SetParticleSpeed(fire.Value, flameSpeed * this.powerMultiplier);
						this.activeParticles.Enqueue(fire.Value);
					}
				}

				this.firstFire = false;
				this.delay = 4;
			}
		}


		// Pushing boulders back
		Rectangle checkRect = this.CreateWindRect();
		// Boulders and pebbles that overlap the wind rectangle gain 0.2 of horizontal velocity per
		// update in the facing direction.
		foreach (ReuseSprite boulder in this.boulderSpawner.ActiveParticles)
			this.PushParticle(checkRect, boulder);
		foreach (ReuseSprite pebble in this.metalSpawner.ActiveParticles)
			this.PushParticle(checkRect, pebble);

		// Pushing player back
		if (this.level.hero.CollidesWith(checkRect))
			this.momentumManager.AddMomentum(this.FacingLeft ? -0.2f : 0.2f);

		// Only the head of the queue is checked, so at most one dead flame leaves per update, and
		// a dead flame stays queued behind a live one.
		if (this.activeParticles.Count > 0)
			if (this.activeParticles.Peek().ShouldDelete())
				this.activeParticles.Dequeue();

		if (this.ratio >= 1)
			this.self.destroy();
	}

	private int Shake() {
		// The vent shakes while delay is above 30. For example, delay 60 gives 60 % 3 = 0 and an
		// offset of -2, 59 gives 2 and 58 gives 0, so the vent jitters for the first 30 updates at
		// the target.
		if (this.delay > 30) {
			switch(this.delay%3) {
				case 0 : return -2;
				case 1 : return 0;
				case 2 : return 2;
			}
		}
		return 0;
	}

	private void PushParticle(Rectangle checkRect, Sprite boulder) {
		if (boulder.CollidesWith(checkRect)) {
			BaseParticle anim = boulder.MustGetAnimator<BaseParticle>();
			anim.Velocity = anim.Velocity + new Vector2(this.FacingLeft? -0.2f : 0.2f, 0);
		}
	}

	private Rectangle CreateWindRect() {
		if (this.activeParticles.Count == 0)
			return Rectangle.Empty;
		ReuseSprite fireball = this.activeParticles.Peek();
		float fireballX = fireball.X;
		float thisX = this.self.X;
		int minX = (int)Math.Min(fireballX, thisX);
		int maxX = (int)Math.Max(fireballX, thisX);
		// The rectangle spans horizontally from the vent to the oldest flame and is 60 pixels
		// tall, centred on the vent. For example, a vent at X 100 and a flame at X 40 give X 40
		// and a width of 60.
		return new Rectangle(minX, this.self.Y - 30, maxX - minX, 60);
	}

	private void SetParticleSpeed(ReuseSprite rs, float horSpeed) {
		BaseParticle anim = rs.MustGetAnimator<BaseParticle>();

		float horizontal = this.FacingLeft ? -horSpeed : horSpeed;
		Vector2 velocity = new Vector2(horizontal, 0);

		// Flames in the first burst spread up to 0.1 radians from horizontal and later flames up
		// to 0.05. The speed stays the same and only the direction turns.
		float maxDev = this.firstFire ? 0.1f : 0.05f;
		Rad angleDeviation = Rad.Between(-maxDev, maxDev);
		float angle = Geometry.GetAngle(velocity);
		float newAngle = angle + (float)angleDeviation;

		Vector2 newVelocity = Geometry.ToVector(velocity.Length(), newAngle);
		anim.SetVelocity(newVelocity);
	}

	public void Reset() {
		// Flame speed is 7 times this multiplier, which is 0.95 plus Randomize(0.1f) and is
		// redrawn on every reset.
		this.powerMultiplier = 0.95f + Utility.Randomize(0.1f);
		this.ratio = 0f;
		this.orig = this.self.Pos;
		this.delay = 60;
		this.firstFire = true;

		float superOrigX = this.orig.X;
		float superOrigY = this.orig.Y;

		// A vent to the right of the camera centre walks left in 16-pixel steps, and otherwise
		// walks right, until it reaches an obstacle tile. The target is then a further 8 pixels in
		// the same direction, and the sprite is flipped when the vent faces left.
		bool right = this.self.X > this.level.cam.ViewRect.Center.X;
		int travelDist = right ? -16 : 16;
		while (!this.Col(superOrigX, superOrigY))
			superOrigX += travelDist;

		superOrigX += travelDist / 2;

		this.target = new Vector2(superOrigX, superOrigY);
		this.self.IsFlipped = right;
	}

	private bool Col(float x, float y) {
		return this.level.col.IsObstacleTile((int)x, (int)y);
	}

	/// <summary>
	/// Three times a sine of ratio, clamped to at most 1 everywhere, 0 at both ends.
	/// </summary>
	class VentTween : TweenFunction {
		public override float AtPoint(float ratio) {
			float piRatio = ratio*(float)Rad.Pi;
			float sin = Geometry.Sin(piRatio)*3;
			return Utility.Max(sin, 1);
		}
	}

	/// <summary>
	/// Smoke particle that grows by 0.17 per update up to full size. After 40 plus Randomize(10)
	/// updates it shrinks by 0.06 per update and destroys itself near zero.
	/// </summary>
	class D3VentSmoke : BaseParticle {
		private readonly LightweightAnimator anim;
		private float scale = 0;
		private int fadeOutTime;

		public D3VentSmoke(Level level, TextureSprite self) : base(level, self) {
			this.anim = new LightweightAnimator(level, self, 10, 0.06f, false, true);
			self.AddAnimator(this.anim);

			self.UpdateOffscreen = true;
			self.Alpha = 0.8f;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			this.fadeOutTime--;
			if (this.fadeOutTime <= 0) {
				this.scale = Utility.StepTowards(this.scale, 0.06f, 0f);
				this.self.SetScale(this.scale);
				if (Utility.IsCloseTo(this.scale, 0))
					this.self.destroy();
			} else {
				this.scale = Utility.StepTowards(this.scale, 0.17f, 1f);
				this.self.SetScale(this.scale);
			}

			this.velocity.Y -= 0.02f;
			this.velocity *= 0.98f;

			this.UpdatePos();
		}

		public override void Reset() {
			base.Reset();
			this.scale = 0;
			this.anim.CurrentFrame = Utility.Randomize(this.anim.MaxFrame) - 1;
			this.self.angle = (float)Rad.Random;
			this.fadeOutTime = 40 + Utility.Randomize(10);
		}
	}

	/// <summary>
	/// Flame particle that deals damage and is added to the level's enemy list on Reset. It grows
	/// and then shrinks by 0.17 per update, drifts upward, and is destroyed once it leaves the
	/// view.
	/// </summary>
	class D3VentFire : BaseParticle {
		private readonly LightweightAnimator anim;
		private float scale = 0;
		private int deathDelay;

		public D3VentFire(Level level, TextureSprite self) : base(level, self) {
			this.enemyDamage = 5;
			this.fireDamage = 10;
			this.self.spriteID = GameInfo.UniqueSpriteId;
			this.self.UpdateOffscreen = true;

			this.anim = new LightweightAnimator(level, self, 8, 0.06f, false, true);
			self.AddAnimator(this.anim);
		}

		public override void Update(Sprite parent) {
			this.deathDelay--;
			if (this.deathDelay <= 0) {
				this.scale = Utility.StepTowards(this.scale, 0.17f, 0f);
				this.self.SetScale(this.scale);
				if (Utility.IsCloseTo(this.scale, 0))
					this.self.destroy();
			} else {
				this.scale = Utility.StepTowards(this.scale, 0.17f, 1f);
				this.self.SetScale(this.scale);
			}

			this.velocity.Y -= 0.03f;
			this.velocity *= 0.99f;
			this.UpdatePos();

			if (!this.self.IsInsideView(this.level))
				this.self.destroy();
		}

		public override void Reset() {
			base.Reset();
			this.deathDelay = 40 + Utility.Randomize(10);
			this.anim.CurrentFrame = Utility.Randomize(this.anim.MaxFrame) - 1;
			this.self.angle = (float)Rad.Random;
			this.level.AddToEnemyList(this.self);
		}
	}
}

}
