namespace Owlboy.GameMovements.EnemyMovements
{
	using System.Linq;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using GamedevUtility;
	using Owlboy.ScreenManagement;
	using Owlboy;
	using Owlboy.Screens;
	using Owlboy.GameMovements.BulletMovements;
	using Owlboy.GameMovements.Movements;
	using Owlboy.ScreenManagement.Animators;
	using Owlboy.Shaders;

	public class PirateMinionSpotterBase : PirateWorkerBase, IShootable
	{
		protected enum SpotterStatus
		{
			Idle,
			Move,
			Spot,
			Discovered,
			Deflect,
			Stun,
			Throw,
			Cutscene,
			Daze,
			DazeRecover
		}

		#region Fields

		SpotterStatus m_state;

		#endregion

		#region Movement variables

		/// <summary>
		/// Interval in frames before checking the spot again
		/// </summary>
		protected int spotTimer;
		/// <summary>
		/// Wait interval to actually ignore hero until shows question mark
		/// </summary>
		protected int idleTimer;

		/// <summary>
		/// Delay before being able to use bombs again
		/// </summary>
		protected int throwDelay;
		/// <summary>
		/// Interval in frames to ignore hero.
		/// </summary>
		protected int stunDelay;

		#endregion

		#region Level custom variables

		/// <summary>
		/// Id of event to call when hero is discovered, if any
		/// </summary>
		protected string eventOnDiscover;
		/// <summary>
		/// Id of the event to call when the enemy is destroyed, if any
		/// </summary>
		protected string eventOnDeath;
		/// <summary>
		/// Representation of the question mark effect after a spot check
		/// </summary>
		protected QuestionMarkEffect questionMark;
		/// <summary>
		/// Pool of bomb sprites
		/// </summary>
		protected Pool<ReuseSprite> bombPool;
		/// <summary>
		/// Optional crate area manager
		/// </summary>
		protected CrateAreaManager hideManager;

		/// <summary>
		/// Remaining duration of the deflect shader
		/// </summary>
		protected int reflectDelay;

		/// <summary>
		/// Effect of reflection shader
		/// </summary>
		protected ReflectShader reflectShader;

		#endregion

		#region Properties

		/// <summary>
		/// Current behavior of the movement
		/// </summary>
		protected SpotterStatus status
		{
			get { return m_state; }
			set { m_state = value; }
		}

		#endregion

		/// <summary>
		/// Percentage of spot effect (surprise). When it's at 1 the state is Spot or Discovered
		/// </summary>
		protected float spotFactor = 1;

		/// <summary>
		/// Constructor for placing in overworld.
		/// </summary>
		/// <param name="level">Level on which the enemy is to be added.</param>
		/// <param name="self">Sprite which will move in this way.</param>
		/// <param name="args">List of movement parameters.</param>
		public PirateMinionSpotterBase(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.status = SpotterStatus.Idle;

			// Arguments are positional: index 0 is the discover event and index 1 the death event.
			// Each is registered only when present.
			if (args.Count > 0)
			{
				this.eventOnDiscover = args[0];
				AddEvent(eventOnDiscover);
			}

			if (args.Count > 1)
			{
				this.eventOnDeath = args[1];
				AddEvent(eventOnDeath);
			}

			var visual = TextureSprite.CreateSprite(level, "Effects\\Surprised\\questionMark_14x15", 14, 15, self.Layer, true);
			this.questionMark = new QuestionMarkEffect(level, visual);
			questionMark.AddTo(visual);

			// Only this constructor calls Init, so the reflect shader and enemy list entry are not
			// set up by the editor constructor.
			Init();
		}

		/// <summary>
		/// Constructor for when placing the enemy in the level editor
		/// </summary>
		/// <param name="level">Level on which the enemy is to be added.</param>
		/// <param name="self">Sprite which will move in this way.</param>
		public PirateMinionSpotterBase(Level level, TextureSprite self) : base(level, self)
		{
			this.status = SpotterStatus.Idle;
			var question = TextureSprite.CreateSprite(level, "Effects\\Surprised\\questionMark_14x15", 14, 15, self.Layer, true);
			this.questionMark = new QuestionMarkEffect(level, question);
			questionMark.AddTo(question);
		}

		public override void LoadAdditionalContent()
		{
			// The crate area manager is optional, and hideManager stays null when the level has
			// none.
			if (level.npcList.ContainsKey("CrateAreaManager"))
			{
				hideManager = level.npcList["CrateAreaManager"].MustGetAnimator<CrateAreaManager>();
			}

			base.LoadAdditionalContent();
		}

		protected void Init()
		{
			bulletCollision = BulletCollisionType.Reflect;
			reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, 0.1f);
			reflectShader.LoadEffect();

			// Keyed by sprite id, so the same sprite is never registered twice.
			if (!level.enemyList.ContainsKey(self.spriteID))
			{
				level.AddToEnemyList(self);
			}
		}

		public override void Update(Sprite parent)
		{
			switch (status)
			{
				case SpotterStatus.Idle:
					if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
					{
						// Starts the squash and stretch surprise in UpdateSurpriseEffect.
						spotFactor = 0;
						this.status = SpotterStatus.Spot;
						CreateSpotEffect();
						// Frames the spotter keeps looking before it gives up and shows the
						// question mark.
						idleTimer = 90;
						spotTimer = 15;
					}
					break;
				case SpotterStatus.Spot:
					bool shouldIgnore = false;

					// Sight is rechecked every 15 frames, while idleTimer keeps falling between
					// checks. From entry (idleTimer 90) the hero must be seen again at one of the
					// first five checks (frames 15 to 75) or the question mark appears at frame
					// 90.
					spotTimer--;
					if (spotTimer <= 0)
					{
						if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
						{
							shouldIgnore = true;
							status = SpotterStatus.Discovered;
							idleTimer = 45;
							if (GamedevUtility.Utility.IsNotNull(eventOnDiscover))
							{
								status = SpotterStatus.Cutscene;
								StartEvent(eventOnDiscover);
							}
						}
						// Reset whether or not the hero was seen, so the next check is always 15
						// frames later.
						spotTimer = 15;
					}

					// A successful check moves the state on, so the give-up countdown must not run
					// in that frame.
					if (!shouldIgnore)
					{
						idleTimer--;
						if (idleTimer <= 0)
						{
							ShowQuestionMark();
							self.Animator.setAnimation("idle", false, 0);
							status = SpotterStatus.Idle;
						}
					}
					break;
				case SpotterStatus.Deflect:
					spotTimer--;
					if (spotTimer <= 0)
					{
						status = SpotterStatus.Discovered;
						idleTimer = 45;
						if (GamedevUtility.Utility.IsNotNull(eventOnDiscover))
						{
							// Rectangle 0 is the sight zone used while idle. Here only the other
							// rectangles decide whether the scene starts after a deflect.
							var rects = this.self.definedRectangles.Skip(1);
							var collidesHero = rects.Any(rect => level.hero.CollidesWith(rect));
							if (collidesHero)
							{
								status = SpotterStatus.Cutscene;
								StartEvent(eventOnDiscover);
							}
							else
							{
								status = SpotterStatus.Spot;
								// Back to Spot with a 90 frame check delay. idleTimer was just set
								// to 45, so the question mark appears and the spotter goes idle
								// before that check can run unless something else changes the
								// state.
								spotTimer = 90;
							}
						}
						else
						{
							status = SpotterStatus.Discovered;
							// Without a discover event the spotter waits longer (70 frames) before
							// throwing than after a normal sighting (45).
							idleTimer = 70;
						}
					}
					break;
				case SpotterStatus.Discovered:
					// Only counts down while exactly one pooled bomb is counted, so with any other
					// count the spotter stays in Discovered without throwing.
					if (bombPool.Count == 1)
					{
						idleTimer--;
						if (idleTimer <= 0)
						{
							// Passes the recovery time, so the slash holds 45 frames before
							// slashEnd starts.
							ThrowBomb(45);
						}
					}
					break;
				case SpotterStatus.Throw:
					// Guarded so the slashEnd switch happens once, when the timer reaches zero,
					// and not again on later frames.
					if (idleTimer > 0)
					{
						idleTimer--;
						if (idleTimer <= 0)
						{
							if (self.Animator.AnimationPlaying == "slash")
							{
								self.Animator.setAnimation("slashEnd", false, 0);
							}
						}
					}

					// Throw only ends once slashEnd has finished. If the animation is not slash
					// when the timer expires, slashEnd never starts and the state stays Throw.
					if (self.Animator.AnimationFinished && self.Animator.AnimationPlaying == "slashEnd")
					{
						self.Animator.setAnimation("clamor", false, 0);
						status = SpotterStatus.Discovered;
						idleTimer = 45;
					}
					break;
				case SpotterStatus.Stun:
					stunDelay--;
					if (stunDelay <= 0)
					{
						status = SpotterStatus.Idle;
						self.Animator.setAnimation("idle", false, 0);
					}
					break;
				case SpotterStatus.Daze:
					if (self.Animator.AnimationFinished && self.Animator.AnimationPlaying == "knockOut")
					{
						self.Animator.setAnimation("daze", false, 0);
					}
					break;
			}

			// Both effects run every frame, whatever the state.
			UpdateReflectEffect();
			UpdateSurpriseEffect();
			base.Update(parent);
		}

		#region Effects

		protected void UpdateReflectEffect()
		{
			// Reflect shader
			if (reflectDelay > 0)
			{
				reflectDelay--;
				reflectShader.UpdateEffect();
				self.Shader = reflectShader;
				// The shader stays assigned, but drawing with it stops on the frame the delay
				// reaches zero.
				self.UseEffect = reflectDelay > 0;
			}
		}

		#endregion

		protected virtual ReuseSprite CreateBomb(Pool<ReuseSprite> pool)
		{
			var bomb = new ReuseSprite(level, pool, "Enemies\\Chasebomb\\spr_ChaseBomb_58x56", 58, 56);
			bomb.setOriginMiddle();
			var bombAnim = new ChaseBomb(level, bomb);
			bomb.AddAnimator(bombAnim);

			return bomb;
		}

		public void SetDiscover()
		{
			if (status != SpotterStatus.Discovered)
			{
				status = SpotterStatus.Discovered;
			}
			// Zero makes the next Discovered update call ThrowBomb, provided the pool condition
			// holds.
			idleTimer = 0;
		}

		protected virtual void ThrowBomb(int recoverTimer)
		{
			status = SpotterStatus.Throw;

			idleTimer = recoverTimer;
			self.Animator.setAnimation("slash", false, 0);
		}

		#region Spotting logic

		protected void ShowQuestionMark()
		{
			if (self.IsFlipped)
			{
				// The question mark sits 12 pixels to the side and 80 above, mirrored with the
				// facing.
				questionMark.self.SetPosition(self.X + 12, self.Y - 80);
			}
			else
			{
				questionMark.self.SetPosition(self.X - 12, self.Y - 80);
			}
			questionMark.Show();
		}

		protected void CreateSpotEffect()
		{
			AudioManager.PlaySound("PirateMinionSpotterBaseSpotEffect", "spot");

			int xPos = this.self.X - 22;
			if (self.IsFlipped)
			{
				xPos = this.self.X + 22;
			}
			var surpriseEffect = TextureSprite.CreateSprite(level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, xPos, this.self.Y - 80, self.Layer, true);
			surpriseEffect.AddAnimator(new LightweightAnimator(level, surpriseEffect, 5, 0.1f, false, false));
			surpriseEffect.AddAnimator(new FadeOutAndDestroy(level, surpriseEffect, 0.05f, 30, false));
			// The effect art faces the opposite way to the spotter sprite, so it is mirrored
			// against it. It is offset 22 pixels toward the same side.
			surpriseEffect.IsFlipped = !self.IsFlipped;
			surpriseEffect.setOriginMiddle();
			surpriseEffect.zOrder = self.zOrder + 1;
		}

		protected void UpdateSurpriseEffect()
		{
			if (spotFactor < 1)
			{
				// Reaches 1 after 13 frames from 0 (13 × 0.08 = 1.04, clamped). The width uses
				// 1.2× the factor, so its hop finishes in about 11 frames, sooner than the
				// height's.
				spotFactor += 0.08f;
				spotFactor = Utility.Clamp(spotFactor, 0f, 1f);
				int width = (int)Tween.ByFunction(self.Width, self.Width - 10, Utility.Clamp(spotFactor * 1.2f, 0f, 1f), Tween.Hop);
				int height = (int)Tween.ByFunction(self.Height, self.Height + 10, spotFactor, Tween.Hop);
				self.SetDestinationRectBounds(width, height);

				// Restores the exact size so rounding from the tween leaves no lasting distortion.
				if (spotFactor >= 1)
				{
					self.SetDestinationRectBounds(self.Width, self.Height);
				}
			}
		}

		#endregion

		#region Skill mechanic access

		/// <summary>
		/// Determines the type of collision with own bullet
		/// </summary>
		public BulletCollisionType bulletCollision { get; protected set; }

		/// <summary>
		/// Handles damage from the specified bullet
		/// </summary>
		/// <param name="bullet">Bullet that hit</param>
		/// <param name="parent">Parent.</param>
		/// <param name="damage">Amount of damage inflicted</param>
		/// <param name="isProjectile">If set to <c>true</c>, bullet is projectile</param>
		/// <param name="newBullet">New bullet to spawn, if any</param>
		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		/// <summary>
		/// Receives damage from certain attacks
		/// </summary>
		/// <returns><c>true</c>, if enemy lost life, <c>false</c> otherwise.</returns>
		/// <param name="damage">Amount to recude the remaining life.</param>
		/// <param name="action">Attack id.</param>
		/// <param name="otherMovement">Animation belonging to the hero, if any</param>
		public override bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
		{
			// An explosion always destroys the spotter, whatever its state.
			if (action == "explode")
			{
				for (int i = 0; i < 5; i++)
				{
					var x = this.self.CenterX - 16 + Utility.Randomize(32);
					var y = this.self.CenterY - 16 + Utility.Randomize(32);
					var position = new Vector2(x, y);
					level.effects.CreateSmallExplosion(position, this.self.Layer, 0f, -1f);
				}
				for (int i = 0; i < 25; i++)
				{
					var x = this.self.CenterX + 16 - Utility.Randomize(32);
					var y = this.self.CenterY + 16 - Utility.Randomize(32);
					metalDebris.PlaceParticle(x, y, this.self.Layer);
				}

				if (Utility.IsNotNull(eventOnDeath))
				{
					StartEvent(eventOnDeath);
				}

				self.destroy();
				return true;
			}

			if (action == "ProxyBombHit")
			{
				Destroy();
				return true;
			}

			if (action == "twigWeb")
			{
				status = SpotterStatus.Deflect;

				// Alternates between the two deflect animations so repeated hits do not restart
				// the same clip.
				if (this.anims.AnimationPlaying == "deflect1")
				{
					anims.PlayAnimation("deflect2", false, 0);
				}
				else
				{
					anims.PlayAnimation("deflect1", false, 0);
				}

				BaseEnemyMovement.CreateReflection(this.sndReflect, this, null);
				// Frames spent in Deflect before the discover logic in Update runs.
				this.spotTimer = 90;
				return true;
			}

			if (action == "twigSwish")
			{
				this.status = SpotterStatus.Stun;
				// Frames the spotter stays stunned before returning to Idle.
				this.stunDelay = 60;
				this.anims.setAnimation("hurt", false, 0);
				AudioManager.PlaySound("PirateMinionSpotterBaseTwigSwished", "sndHit");
				this.shakeMove.SetShakeAmount(0, 5, true);

				ShowQuestionMark();
				return true;
			}

			// A whack is ignored while the sprite is already shaking, so hits during the shake do
			// not restart the daze.
			if (action == "anneWhack" && !shakeMove.Shaking)
			{
				this.status = SpotterStatus.Daze;
				this.anims.setAnimation("knockOut", false, 0);
				AudioManager.PlaySound("PirateMinionSpotterBaseWhacked", "sndHit");
				shakeMove.SetShakeAmount(0, 5, true);
				// The time stop is queued one frame later and lasts 8 frames.
				Delay(1, StopTime);

				return true;
			}

			return false;
		}

		public void StopTime()
		{
			GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 8), -1);
		}

		protected void Destroy()
		{
			for (int i = 0; i < 5; i++)
			{
				var x = this.self.CenterX - 16 + Utility.Randomize(32);
				var y = this.self.CenterY - 16 + Utility.Randomize(32);
				var position = new Vector2(x, y);
				level.effects.CreateSmallExplosion(position, this.self.Layer, 0f, -1f);
			}
			for (int i = 0; i < 25; i++)
			{
				var x = this.self.CenterX + 16 - Utility.Randomize(32);
				var y = this.self.CenterY + 16 - Utility.Randomize(32);
				metalDebris.PlaceParticle(x, y, this.self.Layer);
			}

			if (Utility.IsNotNull(eventOnDeath))
			{
				StartEvent(eventOnDeath);
			}

			self.destroy();
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			foreach (var bombSprite in bombPool.ActiveParticles)
			{
				var anim = bombSprite.TryGetAnimator<ChaseBomb>();
				if (anim.HasValue)
				{
					// Each active bomb explodes one frame after its thrower is destroyed, so no
					// bomb outlives the spotter.
					Delay(1, anim.Value.Explode);
				}
			}
		}

		#endregion
	}
}
