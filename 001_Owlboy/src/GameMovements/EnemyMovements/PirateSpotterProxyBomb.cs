/*
 * Drives one pirate lookout as a per-tick state machine. It patrols between the edges of its
 * second defined rectangle and uses the first as its field of view. On seeing the hero, or a dazed
 * fellow, it raises an alarm that, after a delay, becomes a loop of drawing and throwing pooled
 * ProxBomb sprites toward the hero. Fellows named in the arguments are linked, so one spotting
 * spreads to all and the group gives up only when none of them can see the hero. Some attacks
 * stun, daze or destroy it, and while alert it teleports nearby grounded gunners away.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PirateSpotterProxyBomb : PirateMinionSpotterBase
	{
		public PirateSpotterProxyBomb(Level level, TextureSprite self) : base(level, self)
		{
			this.bombPool = Pool.SharedSprites<ProxBomb>("proxybomb", level, 2, "Levels\\Hazards\\sprPirateSmallBomb_43x55", 43, 55);
			this.moveDelay = 120;
			this.maxThrowAnimDelay = 90;
			this.Init();
		}

		/// <summary>
		/// The first argument names the layer that thrown bombs go on. An optional second argument
		/// replaces the 90-tick throw wait, and any further arguments are enemy ids of fellow
		/// pirates. The chained constructor runs first, so its defaults are the ones overridden
		/// here.
		/// </summary>
		public PirateSpotterProxyBomb(Level level, TextureSprite self, Arguments args) : this(level, self)
		{
			this.bombLayerName = args[0];
			if (args.Count > 1)
			{
				this.maxThrowAnimDelay = GamedevUtility.Parse.AsInt(args[1]);
			}
			if (args.Count > 2)
			{
				this.fellowPirateIds = new List<string>();
				for (int i = 2; i < args.Count; i++)
				{
					this.fellowPirateIds.Add(args[i]);
				}
			}
		}

		public override void LoadAdditionalContent()
		{
			this.origY = this.self.Y;
			if (GamedevUtility.Utility.IsNotNull(this.bombLayerName))
			{
				this.bombLayer = this.level.layerDictionary[this.bombLayerName];
			}
			else
			{
				this.bombLayer = this.self.Layer;
			}
			// Fellow ids are resolved to animators here rather than in the constructor, so every
			// named enemy must be in level.enemyList by load time.
			if (this.fellowPirateIds != null)
			{
				this.fellowPirateList = new List<PirateSpotterProxyBomb>();
				using (List<string>.Enumerator enumerator = this.fellowPirateIds.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string enemyId = enumerator.Current;
						PirateSpotterProxyBomb fellowPirate = this.level.enemyList[enemyId].MustGetAnimator<PirateSpotterProxyBomb>();
						this.fellowPirateList.Add(fellowPirate);
					}
				}
			}
			// The tension music is optional. pirateAttackManager stays null, and every call on it
			// is skipped, unless the level has an npc named LevelManager with a
			// LevelManagerPirateAttack animator.
			if (this.level.npcList.ContainsKey("LevelManager"))
			{
				Option<LevelManagerPirateAttack> option = this.level.npcList["LevelManager"].TryGetAnimator<LevelManagerPirateAttack>();
				if (option.HasValue)
				{
					this.pirateAttackManager = option.Value;
				}
			}
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			base.UpdateShake(this.self);
			this.UpdateSurpriseEffect();
			this.UpdateReflectEffect();
			this.UpdateFlashEffect();
			// Shake and the surprise, reflect and flash effects keep running while the enemy is
			// disabled; only the state machine and the gunner check stop.
			if (!this.level.CheckEnemyEnabled(parent))
			{
				return;
			}
			float heroDistance = this.self.DistanceTo(this.level.hero);
			// The hero is out of sight when this pirate is not close to the camera view or the
			// hero is more than 400 units away; a hero 450 away on screen still counts as out of
			// sight. Fellows read the stored flag to decide whether the group gives up.
			bool outOfSight = !this.level.cam.IsCloseWithinView(this.self.X, this.self.Y) || heroDistance > 400f;
			this.isHeroWithinSight = !outOfSight;
			switch (this.status)
			{
			case PirateMinionSpotterBase.SpotterStatus.Idle:
				// Patrolling needs a second defined rectangle. With only the sight rectangle, the
				// pirate stays idle but keeps watching. After 120 idle ticks it turns round and
				// walks.
				if (this.self.definedRectangles != null && this.self.definedRectangles.Count > 1)
				{
					this.moveDelay--;
					if (this.moveDelay <= 0)
					{
						this.anims.setAnimation("walk", false, 0);
						this.status = PirateMinionSpotterBase.SpotterStatus.Move;
						this.self.IsFlipped = !this.self.IsFlipped;
					}
				}
				bool hiddenWhileIdle = false;
				if (this.hideManager != null)
				{
					hiddenWhileIdle = this.hideManager.IsHidden(this.level.hero);
				}
				if (!hiddenWhileIdle)
				{
					// Facing means flipped with the hero to its right, or unflipped with the hero
					// to its left, which matches how SpotHero sets IsFlipped. The hero must also
					// overlap the sight rectangle and not be hidden according to hideManager.
					bool facingHeroWhileIdle = (this.self.IsFlipped && this.self.X < this.level.hero.X) || (!this.self.IsFlipped && this.self.X > this.level.hero.X);
					if (facingHeroWhileIdle && this.level.hero.collisionRect.Intersects(this.self.definedRectangles[0]))
					{
						this.SpotHero(true);
					}
				}
				this.SearchForDazedFellowPirates();
				break;
			case PirateMinionSpotterBase.SpotterStatus.Move:
				this.UpdateWalk();
				// A flipped pirate stops at the right edge of the patrol rectangle and an
				// unflipped one at the left edge. It snaps onto that edge and idles for another
				// 120 ticks.
				if (this.self.IsFlipped)
				{
					if (this.self.X > this.self.definedRectangles[1].Right)
					{
						this.self.X = this.self.definedRectangles[1].Right;
						this.moveDelay = 120;
						this.anims.setAnimation("idle", false, 0);
						this.status = PirateMinionSpotterBase.SpotterStatus.Idle;
					}
				}
				else if (this.self.X < this.self.definedRectangles[1].Left)
				{
					this.self.X = this.self.definedRectangles[1].Left;
					this.moveDelay = 120;
					this.anims.setAnimation("idle", false, 0);
					this.status = PirateMinionSpotterBase.SpotterStatus.Idle;
				}
				bool hiddenWhileMoving = false;
				if (this.hideManager != null)
				{
					hiddenWhileMoving = this.hideManager.IsHidden(this.level.hero);
				}
				if (!hiddenWhileMoving)
				{
					bool facingHeroWhileMoving = (this.self.IsFlipped && this.self.X < this.level.hero.X) || (!this.self.IsFlipped && this.self.X > this.level.hero.X);
					if (facingHeroWhileMoving && this.level.hero.collisionRect.Intersects(this.self.definedRectangles[0]))
					{
						this.SpotHero(true);
					}
				}
				this.SearchForDazedFellowPirates();
				break;
			case PirateMinionSpotterBase.SpotterStatus.Spot:
				// spotTimer is 120 from SpotHero unless SetSpotDelay changed it. When it runs out,
				// the pirate draws a bomb and waits maxThrowAnimDelay ticks before the first
				// throw.
				this.spotTimer--;
				if (this.spotTimer <= 0)
				{
					this.throwAnimDelay = this.maxThrowAnimDelay;
					this.self.Animator.setAnimation("drawBomb", false, 0);
					this.status = PirateMinionSpotterBase.SpotterStatus.Discovered;
					this.idleTimer = 45;
					this.self.UpdateOffscreen = true;
					if (this.pirateAttackManager != null)
					{
						this.pirateAttackManager.FadeInTensionTrack(300);
					}
					if (GamedevUtility.Utility.IsNotNull(this.eventOnDiscover))
					{
						// Update has no Cutscene case, and IsChasing does not count it. A pirate
						// with a discover event therefore stays in Cutscene until its status is
						// set outside this method.
						this.status = PirateMinionSpotterBase.SpotterStatus.Cutscene;
						this.StartEvent(this.eventOnDiscover);
					}
				}
				break;
			case PirateMinionSpotterBase.SpotterStatus.Discovered:
				// Touching the hero while alarmed does 20 damage unless hideManager reports the
				// hero as hidden; the Throw state repeats this check.
				if (this.self.CollidesWith(this.level.hero))
				{
					bool hiddenWhileDiscovered = false;
					if (this.hideManager != null)
					{
						hiddenWhileDiscovered = this.hideManager.IsHidden(this.level.hero);
					}
					if (!hiddenWhileDiscovered)
					{
						this.level.heroMove.HurtPlayer(20, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit", false);
					}
				}
				// Every 30 ticks the tension track is faded in again, which keeps it going for as
				// long as the alarm lasts.
				if (this.pirateAttackManager != null && this.level.ticks % 30U == 0U)
				{
					this.pirateAttackManager.FadeInTensionTrack(180);
				}
				if (this.self.Animator.AnimationFinished && this.self.Animator.AnimationPlaying == "drawBomb")
				{
					this.self.Animator.setAnimation("reelBomb", false, 0);
				}
				// When the wait ends, a bomb is thrown with a recover time of 45 if the pool
				// reports any sprites. Otherwise the draw animation restarts and the full wait
				// begins again.
				if (this.throwAnimDelay > 0)
				{
					this.throwAnimDelay--;
					if (this.throwAnimDelay <= 0)
					{
						if (this.bombPool.Count > 0)
						{
							this.ThrowBomb(45);
						}
						else
						{
							this.throwAnimDelay = this.maxThrowAnimDelay;
							this.self.Animator.setAnimation("drawBomb", false, 0);
						}
					}
				}
				// With fellows, the group gives up only on a tick when this pirate is out of sight
				// and the loop finds no fellow with the hero in sight. Without fellows, this
				// pirate's own sight decides.
				if (this.fellowPirateList != null && this.fellowPirateList.Count > 0)
				{
					bool allOutOfSight = outOfSight;
					foreach (PirateSpotterProxyBomb fellow in this.fellowPirateList)
					{
						if (fellow.self.ShouldDelete())
						{
							// Removing a deleted fellow changes the list being enumerated, so the
							// loop must break at once. That tick also counts as not all out of
							// sight.
							this.fellowPirateList.Remove(fellow);
							allOutOfSight = false;
							break;
						}
						if (fellow.isHeroWithinSight)
						{
							allOutOfSight = false;
							break;
						}
					}
					if (allOutOfSight)
					{
						this.anims.setAnimation("idle", false, 0);
						this.moveDelay = 120;
						this.status = PirateMinionSpotterBase.SpotterStatus.Idle;
						this.self.UpdateOffscreen = false;
					}
				}
				else if (!this.isHeroWithinSight)
				{
					this.anims.setAnimation("idle", false, 0);
					this.moveDelay = 120;
					this.status = PirateMinionSpotterBase.SpotterStatus.Idle;
					this.self.UpdateOffscreen = false;
				}
				break;
			case PirateMinionSpotterBase.SpotterStatus.Throw:
				if (this.self.CollidesWith(this.level.hero))
				{
					bool hiddenWhileThrowing = false;
					if (this.hideManager != null)
					{
						hiddenWhileThrowing = this.hideManager.IsHidden(this.level.hero);
					}
					if (!hiddenWhileThrowing)
					{
						this.level.heroMove.HurtPlayer(20, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit", false);
					}
				}
				// idleTimer holds the slash pose. When it runs out during slash, slashEnd starts.
				// Once slashEnd finishes, the pirate returns to Discovered with a fresh throw
				// wait.
				if (this.idleTimer > 0)
				{
					this.idleTimer--;
					if (this.idleTimer <= 0 && this.self.Animator.AnimationPlaying == "slash")
					{
						this.self.Animator.setAnimation("slashEnd", false, 0);
					}
				}
				if (this.self.Animator.AnimationFinished && this.self.Animator.AnimationPlaying == "slashEnd")
				{
					this.self.Animator.setAnimation("drawBomb", false, 0);
					this.status = PirateMinionSpotterBase.SpotterStatus.Discovered;
					this.throwAnimDelay = this.maxThrowAnimDelay;
				}
				break;
			case PirateMinionSpotterBase.SpotterStatus.Stun:
				// After a 60-tick twig stun, the pirate always re-alerts, with the camera cutscene
				// if the camera still follows the hero.
				this.stunDelay--;
				if (this.stunDelay <= 0)
				{
					this.SpotHero(true);
				}
				break;
			case PirateMinionSpotterBase.SpotterStatus.Daze:
				if (this.self.Animator.AnimationFinished && this.self.Animator.AnimationPlaying == "knockOut")
				{
					this.self.Animator.setAnimation("daze", false, 0);
				}
				// At the end of the knockout wait, the pirate hops up at speed -5 and enters
				// DazeRecover. Negative Y is upward, since jumpY below 0 means airborne.
				if (this.knockoutDelay > 0)
				{
					this.knockoutDelay--;
					if (this.knockoutDelay <= 0)
					{
						AudioManager.PlaySound("DazeRecoverPirate", "chaintimer02");
						this.SetShakeAmount(3f, 0f, true);
						this.status = PirateMinionSpotterBase.SpotterStatus.DazeRecover;
						this.jumpY = 0f;
						this.jumpSpeed = -5f;
						this.self.Animator.setAnimation(5);
					}
				}
				// A fire blast puts the pirate in the air with jumpY -1 and jumpSpeed -6. Each
				// tick StepTowards adjusts the speed, which is added to jumpY until jumpY reaches
				// 0; landing then shakes the sprite and plays a sound.
				if (this.jumpY < 0f)
				{
					this.jumpSpeed = GamedevUtility.Utility.StepTowards(this.jumpSpeed, 0.5f, 12f);
					this.jumpY += this.jumpSpeed;
					if (this.jumpY >= 0f)
					{
						this.jumpY = 0f;
						this.SetShakeAmount(0f, 3f, true);
						AudioManager.PlaySound("PirateStunLand", "chaintimer05");
					}
					this.self.offsetY = (int)this.jumpY;
				}
				break;
			case PirateMinionSpotterBase.SpotterStatus.DazeRecover:
				// The recovery hop works the same way but passes 0.25 instead of 0.5 to
				// StepTowards. Animation 6 replaces 5 once the speed turns positive, on the way
				// down.
				this.jumpSpeed = GamedevUtility.Utility.StepTowards(this.jumpSpeed, 0.25f, 12f);
				if (this.jumpSpeed > 0f && this.self.Animator.CurrentAnimation == 5)
				{
					this.self.Animator.setAnimation(6);
				}
				this.jumpY += this.jumpSpeed;
				if (this.jumpY >= 0f)
				{
					this.jumpY = 0f;
					this.level.effects.CreateLandingDust(this.self.X, this.self.Y, this.self.Layer);
					this.SetShakeAmount(0f, 3f, true);
					AudioManager.PlaySound("PirateRecoverLand", "sndHit");
					this.anims.setAnimation("idle", false, 0);
					this.moveDelay = 120;
					this.status = PirateMinionSpotterBase.SpotterStatus.Idle;
					// On landing, the pirate rejoins any fellow still in Discovered or Throw,
					// without a camera cutscene. Only the first match has an effect, because
					// SpotHero sets Spot and later calls return early.
					if (this.fellowPirateList != null && this.fellowPirateList.Count > 0)
					{
						foreach (PirateSpotterProxyBomb fellow in this.fellowPirateList)
						{
							if (fellow.status == PirateMinionSpotterBase.SpotterStatus.Discovered || fellow.status == PirateMinionSpotterBase.SpotterStatus.Throw)
							{
								this.SpotHero(false);
							}
						}
					}
				}
				this.self.offsetY = (int)this.jumpY;
				break;
			}
			this.ChaseAwayGunners();
		}

		private void ChaseAwayGunners()
		{
			// Every state except the stun and daze states checks for gunners.
			switch (this.status)
			{
			case PirateMinionSpotterBase.SpotterStatus.Idle:
			case PirateMinionSpotterBase.SpotterStatus.Move:
			case PirateMinionSpotterBase.SpotterStatus.Spot:
			case PirateMinionSpotterBase.SpotterStatus.Discovered:
			case PirateMinionSpotterBase.SpotterStatus.Cutscene:
			case PirateMinionSpotterBase.SpotterStatus.Throw:
				foreach (Sprite gunner in this.level.gunnerList)
				{
					// A gunner is sent away only when no game event is running, the hero is not
					// carrying it, it overlaps this sprite's rectangle inflated by 100 and 40, and
					// its Gravity animator reports ground below it.
					if (this.level.gameEvents.isEmpty() && this.level.heroMove.CarryingSprite != gunner && this.self.DestinationRect.WithInflate(100, 40).Intersects(gunner.collisionRect))
					{
						Gravity gravity = gunner.GetAnimator<Gravity>();
						if (gravity != null && gravity.CheckBottom(null))
						{
							this.level.callGunners.TeleportAway(gunner);
						}
					}
				}
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// A dazed fellow that lies in the sight rectangle while this pirate faces it alerts this
		/// pirate, just as seeing the hero does.
		/// </summary>
		private void SearchForDazedFellowPirates()
		{
			if (this.fellowPirateList != null)
			{
				foreach (PirateSpotterProxyBomb pirateSpotterProxyBomb in this.fellowPirateList)
				{
					if (pirateSpotterProxyBomb.status == PirateMinionSpotterBase.SpotterStatus.Daze)
					{
						bool facingFellow = (this.self.IsFlipped && this.self.X < pirateSpotterProxyBomb.self.X) || (!this.self.IsFlipped && this.self.X > pirateSpotterProxyBomb.self.X);
						if (facingFellow && pirateSpotterProxyBomb.self.CollidesWith(this.self.definedRectangles[0]))
						{
							this.SpotHero(true);
						}
					}
				}
			}
		}

		protected override void ThrowBomb(int recoverTimer)
		{
			base.ThrowBomb(recoverTimer);
			// The thrower turns toward the hero, and the bomb is placed 32 units above the pirate
			// on bombLayer.
			this.self.IsFlipped = (this.level.hero.X > this.self.X);
			Option<ReuseSprite> option = this.bombPool.PlaceParticle(this.self.X, this.self.Y - 32, this.bombLayer);
			if (option.HasValue)
			{
				ReuseSprite bombSprite = option.Value;
				ProxBomb proxBomb = bombSprite.MustGetAnimator<ProxBomb>();
				// The aim is the hero's X plus 32 minus Randomize(64), so throws scatter around
				// the hero. ProxBomb turns that distance into a speed that reaches the target X in
				// about 45 ticks.
				int targetX = this.level.hero.X + 32 - GamedevUtility.Utility.Randomize(64);
				proxBomb.ThrowTowardsTarget(targetX, -9f);
			}
		}

		public bool IsHeroWithinSight()
		{
			return this.isHeroWithinSight;
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// Shots do nothing while the pirate is dazed, and shotgun blasts are ignored. Any
			// other shot alerts an idle or walking pirate and starts the 20-tick reflect effect
			// before the base handling runs.
			if (this.status == PirateMinionSpotterBase.SpotterStatus.Daze)
			{
				return;
			}
			if (bullet.bulletType == BulletType.AlphonseShotgunBlast)
			{
				return;
			}
			if (this.status == PirateMinionSpotterBase.SpotterStatus.Idle || this.status == PirateMinionSpotterBase.SpotterStatus.Move)
			{
				this.SpotHero(true);
			}
			this.reflectDelay = 20;
			this.reflectShader.Offset = this.reflectShader.StartOffset.OrElse(0f);
			AudioManager.PlaySound("PirateSpotterProxyBombRicochet", "ricochet");
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public void SpotHero(bool startScene = true)
		{
			// Alerting is refused while already spotting or dazed. The status is set to Spot
			// before the fellows are told, so fellow lists that name each other stop the chain: a
			// pirate already in Spot returns at once.
			if (this.status != PirateMinionSpotterBase.SpotterStatus.Spot && this.status != PirateMinionSpotterBase.SpotterStatus.Daze)
			{
				this.spotFactor = 0f;
				this.status = PirateMinionSpotterBase.SpotterStatus.Spot;
				this.anims.setAnimation("clamor", false, 0);
				base.CreateSpotEffect();
				this.idleTimer = 90;
				this.spotTimer = 120;
				this.self.IsFlipped = (this.self.X < this.level.hero.X);
				AudioManager.PlaySound("PirateSpotterProxyBombSpottedHero", "sndHit");
				if (this.pirateAttackManager != null)
				{
					this.pirateAttackManager.StartTensionTrack(600);
				}
				if (startScene)
				{
					// The camera move, cutscene bars and hero movement lock happen only if the
					// camera is on the hero's focus point. ReenableHeroMovement undoes them after
					// spotTimer ticks, which is 120 here.
					if (this.level.cam.getTarget() == this.level.heroMove.focusPoint)
					{
						this.level.cam.setTarget(this.self.X, this.self.Y - 64);
						this.level.cam.SetWildShake(12, 0.5f, 3, null);
						this.level.CutsceneManager.RequestCutsceneBars("proxybomb");
						this.level.heroMove.DisableMovement("proxybomb");
						base.Delay(this.spotTimer, new System.Action(this.ReenableHeroMovement));
					}
					if (this.fellowPirateList != null)
					{
						foreach (PirateSpotterProxyBomb pirateSpotterProxyBomb in this.fellowPirateList)
						{
							pirateSpotterProxyBomb.SpotHero(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the countdown before the alarm turns into throwing; it only matters while the
		/// pirate is in Spot.
		/// </summary>
		public void SetSpotDelay(int s)
		{
			this.self.UpdateOffscreen = true;
			this.spotTimer = s;
		}

		/// <summary>
		/// Releases the movement lock and the cutscene bar request made under the proxybomb key in
		/// SpotHero, then refocuses on the hero.
		/// </summary>
		private void ReenableHeroMovement()
		{
			this.level.heroMove.EnableMovement("proxybomb", false);
			this.level.heroMove.Focus();
			this.level.CutsceneManager.CancelCutsceneBarRequest("proxybomb");
		}

		/// <summary>
		/// ProxyBombHit from a flying bomb destroys the pirate, and twigSwish stuns it for 60
		/// ticks. explode destroys it within 64 units but still returns false. anneWhack and
		/// fireBlast daze it unless it is still shaking from an earlier hit. Any other action
		/// returns false.
		/// </summary>
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (action == "ProxyBombHit")
			{
				this.Destroy();
				return true;
			}
			if (action == "twigSwish")
			{
				this.status = PirateMinionSpotterBase.SpotterStatus.Stun;
				this.stunDelay = 60;
				this.anims.setAnimation("hurt", false, 0);
				AudioManager.PlaySound("PirateSpotterProxyBombTwigSwished", "sndHit");
				this.shakeMove.SetShakeAmount(0f, 5f, true);
				this.ShowQuestionMark();
				return true;
			}
			if (action == "explode" && otherMovement != null)
			{
				// ProxBomb sends explode to shootables within 128 units, but only a pirate closer
				// than 64 units is destroyed.
				float distance = GeometryExtensions.DistanceTo(otherMovement.self, this.self);
				if (distance < 64f)
				{
					this.Destroy();
				}
			}
			if (action == "anneWhack" && !this.shakeMove.Shaking)
			{
				this.status = PirateMinionSpotterBase.SpotterStatus.Daze;
				this.anims.setAnimation("knockOut", false, 0);
				AudioManager.PlaySound("PirateSpotterProxyBombWhack", "sndHit");
				this.shakeMove.SetShakeAmount(0f, 5f, true);
				if (otherMovement != null)
				{
					this.self.IsFlipped = !otherMovement.self.IsFlipped;
				}
				base.Delay(1, new System.Action(base.StopTime));
				return true;
			}
			// Besides dazing, a fire blast sets a 300-tick knockout and launches the pirate
			// upward, which the Daze case then plays out.
			if (action == "fireBlast" && !this.shakeMove.Shaking)
			{
				this.status = PirateMinionSpotterBase.SpotterStatus.Daze;
				this.anims.setAnimation("knockOut", false, 0);
				AudioManager.PlaySound("PirateSpotterProxyBombWhack", "sndHit");
				this.shakeMove.SetShakeAmount(0f, 5f, true);
				this.level.effects.CreateHitLines(this.self.CenterX, this.self.CenterY, 4);
				base.Delay(1, new System.Action(base.StopTime));
				this.knockoutDelay = 300;
				this.jumpY = -1f;
				this.jumpSpeed = -6f;
				return true;
			}
			return false;
		}

		/// <summary>
		/// PirateSpotManager reads this. Only Spot, Discovered and Throw count as chasing, so
		/// Cutscene, stun and daze states do not.
		/// </summary>
		public bool IsChasing()
		{
			return this.status == PirateMinionSpotterBase.SpotterStatus.Spot || this.status == PirateMinionSpotterBase.SpotterStatus.Discovered || this.status == PirateMinionSpotterBase.SpotterStatus.Throw;
		}

		/// <summary>
		/// Ticks left before the next throw while Discovered; 0 means no throw is pending.
		/// </summary>
		private int throwAnimDelay;

		private int maxThrowAnimDelay;

		/// <summary>
		/// Idle ticks before the pirate turns round to walk; reset to 120 whenever it goes idle.
		/// </summary>
		private int moveDelay;

		private int knockoutDelay;

		private string bombLayerName;

		private SpriteList bombLayer;

		private List<string> fellowPirateIds;

		private List<PirateSpotterProxyBomb> fellowPirateList;

		private LevelManagerPirateAttack pirateAttackManager;

		private int origY;

		private float jumpSpeed;

		private float jumpY;

		/// <summary>
		/// Refreshed on every enabled Update and read directly by fellows in their Discovered
		/// check.
		/// </summary>
		private bool isHeroWithinSight;
	}
}
