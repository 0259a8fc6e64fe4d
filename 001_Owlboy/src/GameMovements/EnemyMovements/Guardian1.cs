/*
 * Runs a scripted boss as a per-frame state machine: the CurrentState setter starts each state's
 * animation and sound, and Update advances the current state and moves the sprite. The boss chases
 * the hero, leaps at jump guides, rams or smashes obstacles, and once past a set x position walks
 * three heavy steps before freezing up and flooding the screen with white. A shared deathRatio
 * drives a hue-shader tint that deepens as the fight goes on, and a second progress value, ratio,
 * is reused by the chase speed ramp, the jump arcs and the ram tween. LoadAdditionalContent must
 * run before the first active Update, because Update reads the layers, obstacle, jump-guide and
 * waterfall lists and the mechanic animator that it fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using GamedevUtility;
using Owlboy.Shaders;
using Geometry = GamedevUtility.Geometry;
using Utility = GamedevUtility.Utility;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class Guardian1 : BaseParticle
	{
		enum State
		{
			Idle,
			Croaking,
			PrepareToChase,
			Chasing,
			Roaring,
			Smashing,
			Dying,
			Jumping,
			NewJump,
			StartWalk,
			Walk,
			FreezeUp
		}

		/// <summary>
		/// Pool of 60 falling water-drop particles that UpdateWaterdroplets places along the boss's
		/// back while it stands in a waterfall.
		/// </summary>
		private readonly Pool<ReuseSprite> waterdrops;
		private readonly TextureSpriteAnimator anims;
		private readonly HueShader shader;
		List<Guardian1Obstacle> obstacles = new List<Guardian1Obstacle>();
		List<Guardian1JumpGuide> jumpGuides;
		List<WaterfallPatch> waterfallPatches;
		WaterfallArea[] waterfalls;
		Guardian1Obstacle currentObstacleTarget;
		Vector2 start, target;
		/// <summary>
		/// Shared progress value: 0 to 1 for the chase speed ramp, 0 to 2 for jump arcs and the ram
		/// out-and-back. Each state that uses it resets it in the CurrentState setter.
		/// </summary>
		float ratio;
		float speed;
		int delay;
		/// <summary>
		/// Ram impacts counted during Smashing; the fourth impact (counter above 3) destroys the
		/// current obstacle and ends the smash cycle.
		/// </summary>
		int counter;
		int numberOfSteps;
		bool fadeWhiteScreen;
		int backbufferFadeDelay;
		int backBufferColorAlpha;
		int backBufferAlphaPerStep = 5;
		Color backbufferColor = Color.White;
		/// <summary>
		/// Tint progress from 0 (no tint) to 1 (full target tint), read by UpdateDeathHue every
		/// frame.
		/// </summary>
		float deathRatio;
		int maxWalkDelay;
		float walkAnimSpeed = 0.16f;
		int hammerCroakDelay;
		SpriteList foreLayer, backLayer, aboveLayer;
		bool hammered;
		float startWalkX, targetWalkX;

		/// <summary>
		/// Colour-offset, hue, value and saturation that the shader reaches when deathRatio is 1;
		/// each starts from 0.
		/// </summary>
		float targetR = -0.05f, targetG = 0, targetB = 0.05f;
		float hueTarget = 0.15f;
		float valTarget = 0.1f;
		float satTarget = -0.75f;
		MechanicMovement geddyMove;
		HealthBarBoss HPBar;

		public bool RetainMomentum { get; set; }
		public bool RammingEnabled { get; set; }

		State m_state;
		/// <summary>
		/// Pooled drop particle that falls faster each frame and fades until its alpha reaches
		/// zero, then destroys itself.
		/// </summary>
		private class WaterDrop : BaseParticle
		{
			readonly LightweightAnimator anim;

			public WaterDrop(Level level, TextureSprite self)
				: base(level, self)
			{
				self.Alpha = 0.8f;
				self.UpdateOffscreen = true;

				anim = new LightweightAnimator(level, self, 9, 0.065f, false, true);
				self.AddAnimator(anim);
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);

				if (!active) return;

				// Adds a small, partly random downward acceleration each frame before moving.
				velocity.Y += 0.05f + Utility.Randomize(0.025f);
				velocity.Y = Utility.Max(velocity.Y, 5.0f);

				UpdatePos();

				self.Alpha -= 0.005f + Utility.Randomize(0.015f);
				if (self.Alpha <= 0)
				{
					self.destroy();
				}
			}

			/// <summary>
			/// Runs when the pool reuses a drop: gives it a random frame, a random starting alpha
			/// below 0.8 and zero velocity, so no speed carries over from its last use.
			/// </summary>
			public override void Reset()
			{
				base.Reset();
				anim.SetRandomFrame();

				self.Alpha = 0.8f - Utility.Randomize(0.6f);
				velocity = default(Vector2);
				anim.SetRandomFrame();
			}
		}

		/// <summary>
		/// Splash particle that starts at alpha 0.5 and loses 0.01 per frame, so it destroys itself
		/// after about 50 frames.
		/// </summary>
		private class WaterSplash : BaseParticle
		{
			public WaterSplash(Level level, TextureSprite self)
				: base(level, self)
			{
				self.UpdateOffscreen = true;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);

				self.Alpha -= 0.01f;

				if (self.Alpha <= 0)
				{
					self.destroy();
				}
			}

			public override void Reset()
			{
				base.Reset();
				self.Alpha = 0.5f;
			}
		}

		/// <summary>
		/// Assigning this property does more than store the state: it plays the entry animation and
		/// sets up the timers and tween start points that Update's matching case expects. States
		/// without a case here (StartWalk, Walk, FreezeUp) are set up by the code that switches to
		/// them.
		/// </summary>
		State CurrentState
		{
			get { return m_state; }
			set
			{
				m_state = value;
				switch (m_state)
				{
					case State.Idle:
						anims.PlayAnimation("idle", false);
						break;
					case State.Croaking:
						anims.PlayAnimation("readyToCroak", false);
						break;
					case State.PrepareToChase:
						anims.PlayAnimation("idle", false);
						break;
					case State.Chasing:
						anims.PlayAnimation("run", false);
						// After a landing RetainMomentum is true, so the chase starts at full
						// speed instead of ramping up; the flag is cleared here, so it only
						// affects one chase.
						ratio = RetainMomentum ? 1 : 0;
						RetainMomentum = false;
						break;
					case State.Roaring:
						anims.PlayAnimation("roar", false);
						AudioManager.PlaySound("Guardian1Roar", "sndGuardianRoar");
						// Roaring counts this delay down in Update, then returns to Chasing after
						// 60 frames.
						delay = 60;
						break;
					case State.Jumping:
						anims.PlayAnimation("readyJump", false);
						// The current position becomes the tween start, and the jump target must
						// already be set before switching to a jump state.
						start = ob;
						ratio = 0;
						break;
					case State.NewJump:
						anims.PlayAnimation("jump", false);
						start = ob;
						ratio = 0;
						AudioManager.PlaySound("Guardian1Jump", "sndGuardianJump", 6.0f);
						level.cam.SetShakeAmount(12, 0.25f);
						break;
					case State.Smashing:
						ratio = 0;
						delay = 40;
						anims.PlayAnimation("idle", false);
						start = ob;
						break;
					case State.Dying:
						anims.PlayAnimation("idle", false);
						SetShakeAmount(10, 10);
						break;
				}
			}
		}

		/// <summary>
		/// The sprite starts inactive; Place is what positions, shows and activates it.
		/// </summary>
		public Guardian1(Level level, TextureSprite self)
			: base(level, self)
		{
			waterdrops = Pool.Populate<WaterDrop>(level, 60, "Levels\\Level2\\water-splash", 19, 19);

			self.Active = false;
			bulletCollision = BulletCollisionType.Reflect;
			self.UpdateOffscreen = true;
			KnockOutHero = true;
			InvulnerableToPunch = true;
			// The boss bar holds 1000 points: bullets take 1, each later walk step takes 200, and
			// FreezeUp drains 3 per frame.
			HPBar = level.guiUpdater.CreateHealthBarBoss(1000);



			// Sixteen strips are listed here and sixteen animations are defined below, matching
			// the count passed to CreateAnimations.
			self.SetNewTexture("Levels\\Dungeon1\\Guardian\\sprGuardian", 380, 232, new string[]{
				"IdlePart1_strip4",
				"IdlePart2_strip4",
				"RunPart1_strip4",
				"RunPart2_strip4",
				"ReadyCroack_strip2",
				"Croack_strip2",
				"ReadyJump_strip4",
				"JumpUp",
				"Land_strip4",
				"Turn_strip4",
				"JumpDown_strip2",
				"Roar_380x232_strip2",
				"Ram_strip4",
				"WalkStance_strip3",
				"Step1_strip7",
				"Step2_strip6"
			});
			self.CreateAnimations(level, 16, true);

			// Idle
			self.DefineAnimation(4, 0, 0, 0.12f, 1, "idle");
			self.DefineAnimation(4, 0, 0, 0.12f, 0, "idle2");
			self.DefineAnimation(4, 0, 0, 0.10f, 3, "run");
			self.DefineAnimation(4, 0, 0, 0.10f, 2, "run2");
			self.DefineAnimation(2, 0, 0, 0.12f, 5, "readyToCroak");
			self.DefineAnimation(2, 4, 0, 0.08f, -1, "croak");
			self.DefineAnimation(4, 0, 0, 0.12f, -1, "readyJump");
			self.DefineAnimation(1, 0, 0, 0.12f, -1, "jump");
			self.DefineAnimation(4, 0, 0, 0.12f, -1, "land");
			self.DefineAnimation(4, 0, 0, 0.12f, -1, "turn");
			self.DefineAnimation(2, 0, 0, 0.12f, -1, "fall");
			self.DefineAnimation(2, 6, 0, 0.12f, -1, "roar");
			self.DefineAnimation(4, 0, 0, 0.06f, -1, "ram");

			self.DefineAnimation(3, 0, 0, 0.16f, -1, "walkStance");
			self.DefineAnimation(7, 0, 0, 0.16f, -1, "step1");
			self.DefineAnimation(6, 0, 0, 0.16f, -1, "step2");

			// Must come after the animations are defined and before CurrentState is first set,
			// because the setter calls anims.PlayAnimation.
			anims = self.Animator;

			// The origin is at the bottom, so the collision box (-100, -200, 200, 200) spans 200
			// pixels wide, centred on x, and 200 pixels up from the feet.
			self.setOriginBottom();
			self.SetCollisionDefinition(-100, -200, 200, 200);

			// Hue effects stay off until UpdateDeathHue's first call turns them on.
			shader = new HueShader(_spriteHandler, 0, true);
			self.Shader = shader;
			self.UseEffect = false;

			CurrentState = State.Idle;
			level.AddToInteractors(this);

			AudioManager.PreloadSounds(new string[]{
				"sndGuardianRoar"
			});

			maxWalkDelay = 60;
		}

		/// <summary>
		/// Gathers the level objects that Update works with. The mechanic's animation 11 is
		/// redefined as "hammer", and FreezeUp watches for frame 13 of that animation.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			foreLayer = level.layerDictionary["aboveParticles"];
			backLayer = level.layerDictionary["backParticles"];
			aboveLayer = level.layerDictionary["above"];
			obstacles = level.Interactors.Are<Guardian1Obstacle>();
			jumpGuides = level.Interactors.Are<Guardian1JumpGuide>();
			waterfalls = level.Interactors.Are<WaterfallArea>().ToArray();
			waterfallPatches = level.Interactors.Are<WaterfallPatch>();

			geddyMove = level.npcList["Mechanic"].MustGetAnimator<MechanicMovement>();

			geddyMove.Animator.setAnimationDetails(11, 15, 0, 0, 0.13f, "hammer");
		}

		/// <summary>
		/// Every bullet takes exactly 1 point off the bar, whatever the damage argument, before the
		/// base handling runs.
		/// </summary>
		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
		{
			HPBar.DecreaseHp(1);
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public bool IsWalking()
		{
			return CurrentState == Guardian1.State.StartWalk || CurrentState == Guardian1.State.Walk;
		}

		/// <summary>
		/// Goes through the CurrentState setter, so scripted changes get the same animation and
		/// sound side effects. Enum.Parse is case-sensitive here and throws on a name that is not
		/// in State.
		/// </summary>
		public void SetState(string state)
		{
			CurrentState = (State)Enum.Parse(typeof(State), state);
		}

		public string GetState()
		{
			return Enum.GetName(typeof(State), CurrentState);
		}

		public void Place(int x, int y)
		{
			ob = new Vector2(x, y);
			self.SetPosition(x, y);
			self.Visible = true;
			self.Active = true;
		}

		/// <summary>
		/// Adds damageAmount hundredths to the tint progress, so 20 adds 0.2, and shakes the
		/// sprite.
		/// </summary>
		public void DoDamage(int damageAmount)
		{
			deathRatio += damageAmount / 100f;
			SetShakeAmount(4, 4);
		}

		/// <summary>
		/// Keeps the current y, so a ram moves only horizontally.
		/// </summary>
		public void SetRamTargetX(float x)
		{
			target = new Vector2(x, ob.Y);
		}

		/// <summary>
		/// Lowers counter to 3 when it is above 3 and leaves smaller values alone.
		/// </summary>
		public void Advance()
		{
			counter = Utility.Min(3, counter);
		}

		public bool IsWaiting
		{
			get
			{
				return delay > 0;
			}
		}

		/// <summary>
		/// Order each frame: recompute the tint from position, handle the health bar, run the
		/// current state, then drops, tint and hero contact.
		/// </summary>
		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active) return;

			// While the sprite's position is inside the first defined rectangle, the tint follows
			// horizontal progress across it scaled to 0.125. For example, 300 pixels into a
			// 1200-wide rectangle gives 0.25 × 0.125 = 0.03125.
			Rectangle range = self.definedRectangles[0];
			if (range.Contains(self.Position))
			{
				float currentPosition = self.X - range.X;
				float distanceToCover = range.Width;
				deathRatio = (currentPosition / distanceToCover) * 0.125f;
			}

			// Outside FreezeUp the bar's hide timer is reset every frame, which keeps it on
			// screen; in FreezeUp it drains 3 points per frame instead.
			if (CurrentState != State.FreezeUp)
			{
				HPBar.ResetHideDelay();
			}
			else
			{
				HPBar.DecreaseHp(3);
			}

			switch (CurrentState)
			{
				case State.Croaking:
					if (anims.AnimationPlaying == "croak" && anims.AnimationFinished)
					{
						CurrentState = State.Chasing;
					}
					break;

				case State.PrepareToChase:
					delay--;
					if (delay <= 0)
					{
						CurrentState = State.Chasing;
					}
					break;

				case State.Chasing:
					float distance = Geometry.Distance(ob.X, level.hero.X);

					// Frame 3 of "run2" is the footfall: the shake grows as the hero gets closer.
					// At a distance of 350, ratio = (500 − 350) / 300 = 0.5, giving a shake of 4.5
					// before rounding; 200 gives 6 and 500 gives 3, and nothing clamps values
					// outside that range.
					if (anims.AnimationPlaying == "run2" && anims.ChangedFrameTo(3))
					{
						float min = 3, max = 6;
						int threshold_start = 200, threshold_end = 500;

						float ratio = (threshold_end - distance) / (threshold_end - threshold_start);

						float shake = min + (max - min) * ratio;

						level.cam.SetWildShake(Utility.Round(shake), 0.2f, 3);

						// Loudness falls off with horizontal distance to the hero: 300 pixels
						// gives 6 × 0.5 = 3, 500 gives 1, and 600 or more clamps to 0.
						int herodistance = Utility.Abs(self.X - level.hero.X);
						float volume = 6 * (1 - (herodistance / 600f));
						volume = Utility.Clamp(volume, 0, 3);

						float pan = 0 + volume;
						AudioManager.PlaySound("Guardian1Land", "sndGuardianLand", pan);
					}

					float startSpeed = 0.08f;
					float endSpeed = 0.06f;

					float startMove = 2.0f;
					float endMove = distance < 400 ? 4.0f : 6.0f;

					// The ramp reaches 1 in 100 frames. At ratio 0.5 with the hero 450 away, the
					// animation speed s = 0.07 and the move is 2 + 4 × 0.5 = 4 pixels per frame.
					ratio = Utility.StepTowards(ratio, 0.01f, 1);

					float s = endSpeed + (startSpeed - endSpeed) * (1 - ratio);
					float move = startMove + (endMove - startMove) * ratio;

					// Close to the hero, the boss keeps at least 2.8 pixels per frame and an
					// animation speed of at most 0.07.
					if (distance < 300)
					{
						move = Utility.Max(move, 2.8f);
						s = Utility.Min(s, 0.07f);
					}

					anims.setCustomSpeed(s);
					ob.X += move;
					self.SetPosition(ob);

					// An obstacle whose left edge is within 100 pixels is rammed through at once:
					// it is taken out of the list so it cannot match again, then destroyed.
					Option<Guardian1Obstacle> obstacle = GetNearbyObstacle();

					if (obstacle)
					{
						var value = obstacle.Value;
						var position = value.Area;
						SetRamTargetX(position.Left);
						currentObstacleTarget = value;
						level.cam.SetWildShake(24, 0.3f, 3);

						obstacles.Remove(currentObstacleTarget);
						currentObstacleTarget.Destroy();
						currentObstacleTarget = null;
					}

					// Entering a guide's start area starts a jump to its landing point. The
					// guide's Speed is stored here, but only the Jumping state reads it; NewJump
					// uses a fixed step.
					Option<Guardian1JumpGuide> jumpGuide = CheckCurrentJumpGuide();

					if (jumpGuide)
					{
						var value = jumpGuide.Value;
						target = value.TargetJumpPoint;
						speed = value.Speed;
						CurrentState = State.NewJump;
					}

					bool hits = HasCollidedWithEnemy();
					if (hits)
						level.cam.SetWildShake(16, 0.25f, 3);

					// Touching the hero triggers a roar and clears a box around the boss. The box
					// reaches 400 pixels above and below and widens 400 pixels to the right only,
					// because X is left as it is.
					if (this.self.CollidesWith(level.hero))
					{
						CurrentState = State.Roaring;

						var bounds = self.collisionRect;
						bounds.Y -= 400;
						bounds.Height += 800;
						bounds.Width += 400;
						var collidersee = level.enemySearcher.GetCloseSprites(bounds);
						foreach (Sprite c in collidersee)
						{
							var enmovement = c.TryGetAnimator<BaseEnemyMovement>();
							if (bounds.Intersects(c.collisionRect) && c.Active && enmovement.HasValue)
							{
								enmovement.Value.HurtEnemy(100, "Guardian1", this);
							}
						}

						for (int i = 0; i < obstacles.Count; i++)
						{
							var value = obstacles[i];
							if (bounds.Intersects(value.Area))
							{
								var position = value.Area;
								SetRamTargetX(position.Left);
								currentObstacleTarget = value;
								level.cam.SetWildShake(24, 0.3f, 3);

								obstacles.RemoveAt(i);
								currentObstacleTarget.Destroy();
								currentObstacleTarget = null;
								// Steps back one index after RemoveAt, so the element that shifted
								// into slot i is still checked.
								i--;
							}
						}
					}

					// Passing the x of the second defined rectangle ends the chase: the walk
					// stance plays for 120 frames and contact damage to enemies is set to 0.
					if (self.X >= self.definedRectangles[1].X)
					{
						delay = 120;
						anims.setAnimation("walkStance", false);
						CurrentState = State.StartWalk;
						enemyDamage = 0;
					}
					break;

				case State.Roaring:
					delay--;
					if (delay <= 0)
					{
						CurrentState = State.Chasing;
					}
					break;

				case State.Jumping:
					{
						bool hits4 = HasCollidedWithEnemy();
						if (hits4)
							level.cam.SetWildShake(6, 0.25f, 3);

						switch (anims.AnimationPlaying)
						{
							case "readyJump":
								if (anims.AnimationFinished)
								{
									anims.PlayAnimation("jump", false);
								}
								break;
							case "jump":
							case "fall":
								// Arc in two halves: ratio 0 to 1 rises with ease-out to 100
								// pixels above the target, and 1 to 2 falls with ease-in onto it,
								// while x moves linearly over ratio / 2.
								float middlefloat = target.Y - 100;
								if (ratio < 1)
								{
									ob.Y = Tween.ByFunction(start.Y, middlefloat, ratio, Tween.EaseOutSine);
								}
								else if (ratio < 2)
								{
									anims.PlayAnimation("fall", false);
									ob.Y = Tween.ByFunction(middlefloat, target.Y, ratio % 1, Tween.EaseInSine);
								}

								ob.X = Tween.ByFunction(start.X, target.X, ratio / 2, Tween.LinearTween);
								ratio += speed;

								// Once the arc is complete, the land animation plays; the next
								// frames fall through to the "land" case, which snaps to the
								// target when the animation finishes.
								if (ratio >= 2)
								{
									anims.PlayAnimation("land", false);
								}

								UpdatePos();
								break;
							case "land":
								if (anims.AnimationFinished)
								{
									ob = target;
									RetainMomentum = true;
									CurrentState = State.Chasing;
								}
								break;
						}
					}
					break;

				case State.NewJump:
					{
						bool hits2 = HasCollidedWithEnemy();
						if (hits2)
							level.cam.SetWildShake(15, 0.3f, 3);

						switch (anims.AnimationPlaying)
						{
							case "jump":
							case "fall":
								float middlefloat = target.Y - 100;
								if (ratio < 1)
								{
									ob.Y = Tween.ByFunction(start.Y, middlefloat, ratio, Tween.EaseOutSine);
								}
								else if (ratio < 2)
								{
									anims.PlayAnimation("fall", false);
									ob.Y = Tween.ByFunction(middlefloat, target.Y, ratio % 1, Tween.EaseInSine);
								}

								ob.X = Tween.ByFunction(start.X, target.X, ratio / 2, Tween.LinearTween);
								// A fixed 0.05 per frame makes every guided leap take 40 frames,
								// whatever the guide's speed.
								ratio += 0.05f;

								// Landing snaps exactly to the target, so any tween rounding is
								// dropped, and momentum is carried into the chase. Fifteen small
								// explosions are spread along the bottom 32 pixels of the
								// collision box.
								if (ratio >= 2)
								{
									ob = target;
									RetainMomentum = true;
									CurrentState = State.Chasing;
									level.cam.SetWildShake(16, 0.25f, 3);
									AudioManager.PlaySound("Guardian1Hurt", "guardianHurt2");
									AudioManager.PlaySound("Guardian1Hurt2", "guardianPullAway");
									var collisionrect = self.collisionRect;
									for (int i = 0; i < 15; i++)
									{
										int randomx = collisionrect.X + Utility.Randomize(collisionrect.Width);
										int randomy = collisionrect.Bottom - 32 + Utility.Randomize(32);

										Vector2 smokepos = new Vector2(randomx, randomy);
										level.effects.CreateSmallExplosion(smokepos, foreLayer);
									}
								}

								UpdatePos();
								break;
						}
					}
					break;

				// After the setter's 40-frame wait, each ram cycle is an ease-in dash from start
				// to target, an ease-out return, and a 60-frame pause, advancing 0.08 per frame
				// (about 25 frames per cycle).
				case State.Smashing:
					delay--;
					if (delay <= 0)
					{
						float jumpspeed = 0.08f;

						// Detects the single frame where ratio has just passed 1, meaning the boss
						// has reached the target: with steps of 0.08 this holds for exactly one
						// frame per cycle, so each ram counts once.
						if (1 < ratio && ratio - 1 < jumpspeed)
						{
							level.cam.SetWildShake(12, 0.5f, 3);
							counter++;
							if (counter > 3)
							{
								obstacles.Remove(currentObstacleTarget);
								currentObstacleTarget.Destroy();
								currentObstacleTarget = null;
							}
						}

						float x;
						if (ratio < 1)
						{
							anims.PlayAnimation("ram", false);
							x = Tween.ByFunction(start.X, target.X, ratio, Tween.EaseInSine);
						}
						else if (ratio < 2)
						{
							x = Tween.ByFunction(target.X, start.X, ratio % 1, Tween.EaseOutSine);
							if (ratio > 1.6f)
							{
								anims.PlayAnimation("idle", false);
							}
						}
						else
						{
							ratio = 0;
							x = start.X;
							delay = 60;
							if (counter > 3)
							{
								delay = 60;
								counter = 0;
								CurrentState = State.PrepareToChase;
							}
						}

						ratio += jumpspeed;
						ob.X = x;
						self.SetPosition(ob);
					}
					break;

				// Frame 1 of the stance is the push-off. After 120 frames the first step begins
				// and numberOfSteps goes from 0 to 1.
				case State.StartWalk:
					if (anims.ChangedFrameTo(1))
					{
						AudioManager.PlaySound("Guardian1StartWalk", "sndGuardianCharge");
						AudioManager.PlaySound("Guardian1StartWalk2", "guardianPullAway");
						level.cam.SetWildShake(24, 0.3f, 3);

						for (int i = 0; i < 5; i++)
						{
							int randomx = self.X + 96 + Utility.Randomize(64);
							int randomy = self.DestinationRect.Y - 32 + Utility.Randomize(32);

							Vector2 smokepos = new Vector2(randomx, randomy);
							level.effects.CreateSmallExplosion(smokepos, self.Layer);
						}
					}

					delay--;
					if (delay <= 0)
					{
						delay = maxWalkDelay;
						CurrentState = State.Walk;
						anims.setAnimation("step1", false);
						numberOfSteps++;
					}

					// Overwritten every frame while starting, so the walk measures from the x
					// where the stance ended, with a 219-pixel span.
					startWalkX = self.X;
					targetWalkX = self.X + 219;

					break;

				case State.Walk:
					// The difference is taken before targetWalkX is reset, and both are always 219
					// apart, so progress = (x − startWalkX) / 219, clamped to 0.125. Together with
					// the 0.125 base, the tint here stays between 0.125 and 0.25.
					float difference = targetWalkX - startWalkX;
					targetWalkX = startWalkX + 219;

					float progress = (self.X - startWalkX) / difference;
					progress = Utility.Clamp(progress, 0, 0.125f);

					deathRatio = 0.125f + progress;

					// The pause between steps only counts down after the step animation has
					// finished.
					if (anims.AnimationFinished && delay > 0)
					{
						delay--;
						if (delay <= 0)
						{
							// With numberOfSteps at 1, then 2, each pause ends in a faster, longer
							// step: the animation speed goes 0.16 → 0.21 → 0.26 and the pause 60 →
							// 75 → 90. Steps 1 and 2 also remove 200 points each. When the count
							// is 3, the roar freezes the boss instead.
							if (numberOfSteps < 3)
							{
								deathRatio += 0.2f;
								if (deathRatio > 1.0f)
								{
									deathRatio = 1.0f;
								}
								walkAnimSpeed += 0.05f;
								maxWalkDelay += 15;
								delay = maxWalkDelay;
								anims.setAnimationSpeed("step1", walkAnimSpeed);
								anims.setAnimationSpeed("step2", walkAnimSpeed);
								anims.setAnimation(anims.AnimationPlaying == "step1" ? "step2" : "step1", false);

								AudioManager.PlaySound("Guardian1StartDeathStep", "sndGuardianMove");
								
								if (numberOfSteps >= 1)
								{
									AudioManager.PlaySound("Guardian1StartDeathStep2", "sndDashAttack");
									
									SetShakeAmount(0, 3);
									CreateHitSteamEffect(self.RealDestRect.X + 180, self.RealDestRect.Y + 120, 0, 180, 10, 16, aboveLayer);
									CreateHitSteamEffect(self.RealDestRect.X + 95, self.RealDestRect.Y + 160, 0, 180, 10, 16, aboveLayer);
									HPBar.DecreaseHp(200);
								}

								numberOfSteps++;
							}
							else
							{
								// Stopping the animator holds the roar pose while FreezeUp plays
								// out; the delay is cleared so FreezeUp's own timer starts idle.
								anims.setAnimation("roar", false);
								anims.active = false;
								AudioManager.PlaySound("Guardian1FinalRoar", "sndGuardianRoar");
								CurrentState = State.FreezeUp;
								level.cam.SetWildShake(12, 0.01f, 3);
								delay = 0;
								
							}
						}
					}

					bool hits3 = false;
					int walkadd = 0;
					// Each new step frame moves the boss a fixed distance: step1 adds 1 + 25 + 15
					// + 24 = 65 pixels and step2 adds 29 + 26 + 34 = 89. The last listed frame of
					// each is the footfall.
					if (anims.CheckFrameChange())
					{
						if (anims.AnimationPlaying == "step1")
						{
							switch (anims.CurrentFrame)
							{
								case 1:
									walkadd = 1;
									break;

								case 2:
									walkadd = 25;
									break;

								case 3:
									walkadd = 15;
									break;

								case 4:
									walkadd = 24;
									hits3 = true;
									break;
							}
						}

						if (anims.AnimationPlaying == "step2")
						{
							switch (anims.CurrentFrame)
							{
								case 1:
									walkadd = 29;
									break;

								case 2:
									walkadd = 26;
									break;

								case 3:
									walkadd = 34;
									hits3 = true;
									break;
							}
						}
					}

					if (hits3)
					{
						for (int i = 0; i < 10; i++)
						{
							int randomx = self.X + 96 + Utility.Randomize(64);
							int randomy = self.DestinationRect.Y - 32 + Utility.Randomize(32);

							Vector2 smokepos = new Vector2(randomx, randomy);
							level.effects.CreateSmallExplosion(smokepos, self.Layer);
						}

						// On the third step's footfall, the big explosion plays and the pause is
						// raised from 90 to 120 frames before the freeze.
						if (numberOfSteps == 3)
						{
							delay = 120;

							AudioManager.PlaySound("Guardian1DeathEffect", "sndExplodeBig");
							CreateHitSteamEffect(self.RealDestRect.X + 180, self.RealDestRect.Y + 120, 0, 180, 10, 16, aboveLayer);
							CreateHitSteamEffect(self.RealDestRect.X + 95, self.RealDestRect.Y + 160, 0, 180, 10, 16, aboveLayer);
							SetShakeAmount(0, 3);
							level.cam.SetShakeAmount(12, 0.25f);
						}
						else
						{
							AudioManager.PlaySound("Guardian1DeathStep", "sndGuardianCharge");
							AudioManager.PlaySound("Guardian1DeathStep2", "guardianPullAway");
							level.cam.SetWildShake(24, 0.3f, 3);
						}
					}

					ob.X += walkadd;
					self.SetPosition(ob);

					break;

				// deathRatio rises 0.005 per frame up to 0.5, and the screen fades to white 1
				// alpha step per frame, about 255 frames. At full white, a 120-frame timer starts;
				// when it runs out, the fade reverses, also about 255 frames.
				case State.FreezeUp:
					if (deathRatio < 0.5f)
					{
						deathRatio += 0.005f;
						if (deathRatio > 0.5f)
						{
							deathRatio = 0.5f;
						}
					}

					if (fadeWhiteScreen)
					{
						if (backBufferColorAlpha > 0)
						{
							backBufferColorAlpha -= 1;
							backBufferColorAlpha = Utility.Clamp(backBufferColorAlpha, 0, 255);
							backbufferColor.A = (byte)backBufferColorAlpha;
							level.MainGameFrame.BackBufferColor = backbufferColor;
							level.MainGameFrame.ScreenFade = backBufferColorAlpha;
						}
					}
					else
					{
						if (backBufferColorAlpha < 255)
						{
							backBufferColorAlpha+=1;
							backBufferColorAlpha = Utility.Clamp(backBufferColorAlpha, 0, 255);
							backbufferColor.A = (byte)backBufferColorAlpha;
							level.MainGameFrame.BackBufferColor = backbufferColor;
							level.MainGameFrame.ScreenFade = backBufferColorAlpha;

							// Reached once per fade: starts the waterfall fade and moves the boss
							// onto the walls layer.
							if (backBufferColorAlpha >= 255)
							{
								delay = 120;
								StartFadeWaterfall();
								self.Layer = level.layerDictionary["walls"];
							}
						}
					}

					if (delay > 0)
					{
						delay--;
						if (delay <= 0)
						{
							level.cam.SetWildShake(12, 0.15f, 3);
							fadeWhiteScreen = true;
							// When the white screen starts clearing, the waterfall camera area is
							// removed, the hero may fly again, and 150 particles burst out. Each
							// one is sent away from the boss's x on the side it spawned.
							Sprite waterfallCameraArea = level.npcList["WaterfallArea1"];
							waterfallCameraArea.destroy();
							level.heroMove.CanFly = true;

							//water falldown effect
							for (int i = 0; i < 150; i++)
							{
								TextureSprite a = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X - 32 + Utility.Randomize(64), self.Y - Utility.Randomize(150), aboveLayer);
								LightweightAnimator aa = new LightweightAnimator(level, a, 12, 0.14f + Utility.Randomize(0.4f), false, true);
								aa.SetRandomFrame();
								a.AddAnimator(aa);
								a.SetScale(1 + Utility.Randomize(1));
								ParticleMovement forward = new ParticleMovement(level, a)
								{
									vspeed = -Utility.Randomize(0.5f),
									frictionX = 0.1f + Utility.Randomize(0.1f),
									hspeed = 2 + Utility.Randomize(4),
									gravity = -(0.01f + Utility.Randomize(0.01f))
								};
								if (forward.self.X < self.X)
								{
									forward.hspeed = -forward.hspeed;
								}
								a.AddAnimator(forward);
								a.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.005f, a));
							}
						}
					}

					// The mechanic's "hammer" animation (11) reaching frame 13 triggers the hammer
					// burst once only, guarded by hammered, and starts a 120-frame timer for the
					// follow-up shake and sound.
					if (geddyMove.Animator.CurrentAnimation == 11 && !hammered && geddyMove.Animator.CurrentFrame >= 13)
					{
						hammered = true;
						hammerCroakDelay = 120;
						AudioManager.PlaySound("Guardian1Hammer", "hammerRelic");
						for (int i = 0; i < 25; i++)
						{
							TextureSprite sprite = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, geddyMove.self.X + 12 - Utility.Randomize(24), geddyMove.self.Y - 48 - Utility.Randomize(24), level.spriteLayer);
							sprite.AddAnimator(new LightweightAnimator(level, sprite, 13, 0.18f, false, true));
							sprite.SetScale(1 + Utility.Randomize(1));
							ParticleMovement particleMove = new ParticleMovement(level, sprite)
							{
								vspeed = -Utility.Randomize(1),
								frictionX = 0.1f,
								hspeed = 2 + Utility.Randomize(3),
								gravity = -0.025f
							};
							if (particleMove.self.X < geddyMove.self.X)
							{
								particleMove.hspeed = -particleMove.hspeed;
							}
							sprite.AddAnimator(particleMove);
							sprite.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.01f, sprite));
						}
					}

					if (hammerCroakDelay > 0)
					{
						hammerCroakDelay--;
						if (hammerCroakDelay <= 0)
						{
							level.cam.SetWildShake(16, 0.5f, 3);
							AudioManager.PlaySound("Guardian1Charge", "sndGuardianCharge");
						}
					}
					break;
			}

			UpdateWaterdroplets();
			UpdateDeathHue();

			// Hero contact damage is off while frozen.
			if (CurrentState != State.FreezeUp)
			{
				UpdateHeroDamage();
			}
		}

		/// <summary>
		/// Called once, when the white fade first reaches full alpha.
		/// </summary>
		public void StartFadeWaterfall()
		{
			foreach (var wa in waterfallPatches)
			{
				wa.Fade();
			}
		}

		/// <summary>
		/// Hurts each touching active enemy in turn and returns true at the first one whose
		/// HurtEnemy reports a hit. Enemies checked before that still received the hurt call.
		/// </summary>
		private bool HasCollidedWithEnemy()
		{
			var collidersee = level.enemySearcher.GetCloseSprites(self.collisionRect);
			foreach (var c in collidersee)
			{
				var enmovement = c.TryGetAnimator<BaseEnemyMovement>();
				if (this.self.CollidesWith(c) && c.Active && enmovement.HasValue)
				{
					bool hurt = enmovement.Value.HurtEnemy(100, "Guardian1", this);
					if (hurt)
						return true;

				}
			}
			return false;
		}

		/// <summary>
		/// Clamps the hero's x to at most 20 pixels past the box's right edge and its y to at least
		/// 30 above the bottom, then applies contact damage.
		/// </summary>
		private void UpdateHeroDamage()
		{
			if (self.CollidesWith(level.hero))
			{
				level.hero.X = Utility.Min(level.hero.X, self.collisionRect.Right + 20);
				level.hero.Y = Utility.Max(level.hero.Y, self.collisionRect.Bottom - 30);
				level.heroMove.HurtPlayer(30, true, false, true, 30, self, 30, 0, 0, 0, false);
			}
		}

		/// <summary>
		/// Returns the first guide whose start area the boss touches; the null cast yields the
		/// no-match result that callers test with `if (jumpGuide)`.
		/// </summary>
		private Option<Guardian1JumpGuide> CheckCurrentJumpGuide()
		{
			foreach (var g in jumpGuides)
			{
				if (self.CollidesWith(g.StartArea))
				{
					return g;
				}
			}

			return (Guardian1JumpGuide)null;
		}

		/// <summary>
		/// Compares only horizontal distance to each obstacle's left edge and returns the first one
		/// within 100 pixels.
		/// </summary>
		private Option<Guardian1Obstacle> GetNearbyObstacle()
		{
			foreach (var obstacle in obstacles)
			{
				var xpos = ob.X;
				var area = obstacle.Area;
				float distance = Geometry.Distance(xpos, area.Left);
				if (distance < 100)
				{
					return obstacle;
				}
			}

			return (Guardian1Obstacle)null;
		}

		private void UpdateWaterdroplets()
		{
			// Drops stop once the white fade starts clearing.
			if (fadeWhiteScreen) return;

			SpriteList backlayer = level.layerDictionary["aboveParticles"];

			foreach (var waterfall in waterfalls)
			{
				var bound = self.collisionRect;
				if (waterfall.Overlaps(bound))
				{
					BezierPath path1;
					BezierPath path2;
					// The contours trace the boss's back relative to its drawn top-left corner;
					// the roar pose uses its own points so drops follow the raised back.
					if (anims.AnimationPlaying == "roar")
					{
						path1 = CreateBackContour(new Vector2(97, 131), new Vector2(101, 118), new Vector2(111, 103), new Vector2(117, 88));
						path2 = CreateBackContour(new Vector2(140, 89), new Vector2(179, 62), new Vector2(227, 53), new Vector2(294, 50));
					}
					else
					{
						path1 = CreateBackContour(new Vector2(88, 120), new Vector2(95, 106), new Vector2(106, 95), new Vector2(114, 81));
						path2 = CreateBackContour(new Vector2(131, 97), new Vector2(173, 55), new Vector2(231, 45), new Vector2(300, 90));
					}

					
					// Ten samples per frame for each waterfall the boss overlaps: about a quarter
					// fall on the short first contour and the rest on the long second one. A
					// sample is only used if it lands inside the waterfall.
					for (int i = 0; i < 10; i++)
					{
						var raw = Utility.Randomize(1.0f);
						Vector2 pos;
						if (Utility.Randomize(1.0f) <= 0.25f)
						{
							pos = path1.PositionAt(raw);
						}
						else
						{
							pos = path2.PositionAt(raw);
						}

						if (waterfall.Contains(pos.X, pos.Y))
						{
							waterdrops.PlaceParticle(pos, backlayer);
						}
					}
				}
			}
		}

		/// <summary>
		/// Offsets are in frame pixels, so adding the drawn top-left corner turns them into level
		/// positions.
		/// </summary>
		private BezierPath CreateBackContour(Vector2 o1, Vector2 o2, Vector2 o3, Vector2 o4)
		{
			Vector2 pos = new Vector2(self.RealDestRect.X, self.RealDestRect.Y);
			return new BezierPath(pos + o1, pos + o2, pos + o3, pos + o4);
		}

		/// <summary>
		/// Each target is blended by deathRatio from zero. At 0.5, hue is 0.075 and saturation
		/// −0.375. The shader then moves at most 0.01 per frame towards those values, so jumps in
		/// deathRatio show up gradually.
		/// </summary>
		private void UpdateDeathHue()
		{
			float startR = 0, startG = 0, startB = 0;

			float r = targetR + (startR - targetR) * (1 - deathRatio);
			float g = targetG + (startG - targetG) * (1 - deathRatio);
			float b = targetB + (startB - targetB) * (1 - deathRatio);

			float startSat = 0;
			float startVal = 0;
			float startHue = 0;

			float sat = satTarget + (startSat - satTarget) * (1 - deathRatio);
			float val = valTarget + (startVal - valTarget) * (1 - deathRatio);
			float hue = hueTarget + (startHue - hueTarget) * (1 - deathRatio);

			shader.rOffset = Utility.StepTowards(shader.rOffset, 0.01f, r);
			shader.gOffset = Utility.StepTowards(shader.gOffset, 0.01f, g);
			shader.bOffset = Utility.StepTowards(shader.bOffset, 0.01f, b);

			shader.Saturation = Utility.StepTowards(shader.Saturation, 0.01f, sat);
			shader.Value = Utility.StepTowards(shader.Value, 0.01f, val);
			shader.Hue = Utility.StepTowards(shader.Hue, 0.01f, hue);

			self.UseEffect = true;
		}
	}
}
