/*
 * Runs a boss whose body grows tentacle arms that chase the hero. NewArmMonster runs the fight:
 * two trigger rectangles start it, then it spawns ConstrictArm instances, counts the live chasing
 * arms to time the next spawn, and on death waits for every arm to report Destroyed before
 * removing itself. Each ConstrictArm owns a linked list of segments ordered from the body (first)
 * to the tip (last). Each update it ticks its tip leader (CrushHero or SwoopBehindHero), then its
 * SimpleChain, which replays the tip's recorded path onto the other segments. It then adds a
 * segment at the body end whenever the first one would stretch past 60 pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
	/// <summary>
	/// Makes the segments of a shared parts list follow their tip by replaying history. Every
	/// update it records the tip's position and moves each earlier segment to a recorded point
	/// further in the past. It then turns every segment to face its neighbour on the body side,
	/// starting from the monster body itself.
	/// </summary>
	public class SimpleChain : SpriteAnimator, ITickable
	{
		/// <summary>
		/// Same list instance as the owning ConstrictArm, so segments that the arm adds or removes
		/// are seen here at once; the last node is the tip.
		/// </summary>
		private readonly LinkedList<ConstrictArmPart> parts;
		/// <summary>
		/// Tip positions, one appended per update that is not frozen; nothing is ever removed from
		/// this list.
		/// </summary>
		private readonly List<Point> previousPoints;
		private readonly TextureSprite monsterBody;
		/// <summary>
		/// Leader.Stopped from the previous update, so recording freezes only from the second
		/// stopped update in a row.
		/// </summary>
		private bool stoppedLast;

		public SimpleChain(Level level, TextureSprite monsterBody, LinkedList<ConstrictArmPart> parts) : base(level)
		{
			this.parts = parts;
			this.monsterBody = monsterBody;
			MaxLength = 1000;
			// Reserves room for MaxLength * 60 = 60000 points up front.
			previousPoints = new List<Point>(MaxLength * 60);
		}

		public IChainLeader Leader { get; set; }

		public int MaxLength { get; set; }

		public int MaxDist { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active || Leader == null)
			{
				return;
			}
			// Skipping the record while stopped keeps long pauses out of the history, so the
			// spacing between segments is unchanged when the leader moves again.
			if (Leader.Stopped && stoppedLast)
			{
				return;
			}
			previousPoints.Add(parts.Last.Value.self.Position);
			// Delay in updates between neighbouring segments. At Speed 3 it is 20, so the segment
			// before the tip sits where the tip was 20 updates ago, the next one 40 updates ago,
			// and so on; at Speed 8 it is 7.
			int maxTime = (int) (60f / Leader.Speed);
			int time = maxTime;
			foreach (ConstrictArmPart part in parts.Reverse().Skip(1))
			{
				Point point = previousPoints[previousPoints.Count - 1 - time];
				part.self.SetPosition(point);
				time += maxTime;
			}
			TextureSprite other = monsterBody;
			// Forward pass from the body: the first segment faces the monster body and each later
			// segment faces the one before it.
			foreach (ConstrictArmPart part in parts)
			{
				TextureSprite self = part.self;
				part.self.angle = self.PointDirection(other);
				other = self;
			}
			stoppedLast = Leader.Stopped;
		}

		/// <summary>
		/// Lets the owner drive this animator: active is raised only for this call, so an Update
		/// arriving from anywhere else returns early.
		/// </summary>
		public void Tick()
		{
			active = true;
			Update(null);
			active = false;
		}
	}

	/// <summary>
	/// Runs its action once, on the first update where the hero collides with the rectangle, then
	/// deactivates itself. Triggered is just the inverse of active, so it also reads true when
	/// something else deactivates the trigger.
	/// </summary>
	public class TriggerRect : SpriteAnimator
	{
		private readonly Rectangle rect;
		private readonly Action action;
		public bool Triggered => !active;

		public TriggerRect(Level level, Rectangle rect, Action action) : base(level)
		{
			this.rect = rect;
			this.action = action;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			TextureSprite hero = level.hero;
			bool isHeroTouching = hero.CollidesWith(rect);
			if (isHeroTouching)
			{
				action();
				active = false;
			}
		}
	}

	/// <summary>
	/// Boss body: owns the chasing and swooping arms, four background arms and the fight's timers.
	/// Its Update does nothing until the arm trigger has fired (or been switched off by
	/// MoveAfterPlayer) and the StartFight intro has set fightStarted.
	/// </summary>
	public class NewArmMonster : BaseEnemyMovement, IFPSProvider, IBackgroundArmBase
	{
		private readonly List<ConstrictArm> arms;
		private readonly List<BackgroundArm> backArms;
		/// <summary>
		/// Updates between a chasing arm becoming needed and its spawn.
		/// </summary>
		private const int TimeBetweenSpawns = 120;
		/// <summary>
		/// Wait that replaces the current countdown whenever an arm is destroyed.
		/// </summary>
		private const int RespawnTime = 240;
		private readonly SpriteList armLayer;
		private readonly TriggerRect createArmRect;
		private readonly TriggerRect startFightRect;
		/// <summary>
		/// Maximum radius of the swooping arms around the body; it is 400 when the argument is
		/// missing.
		/// </summary>
		private readonly int behindDistance;
		/// <summary>
		/// Spawn countdown while the boss is alive; reused as the explosion interval while dying.
		/// </summary>
		private int timer;
		private bool needsSpawn;
		public static readonly Color MonsterColor = Color.FromNonPremultiplied(70, 140, 90, 255);
		private bool dying;
		private bool fightStarted;
		/// <summary>
		/// Shader blend alpha during the death sequence, rising from 0 toward 1.
		/// </summary>
		private float whiteFade;
		private bool m_moveAfterPlayer;

		public NewArmMonster(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			behindDistance = args.GetMaybe<int>("behindDistance").OrElse(400);
			arms = new List<ConstrictArm>();
			backArms = new List<BackgroundArm>();
			// Rectangle 0 spawns a swooping arm and rectangle 1 starts the fight, so self must
			// define at least two rectangles.
			createArmRect = new TriggerRect(level, self.definedRectangles[0], SpawnBackArm);
			startFightRect = new TriggerRect(level, self.definedRectangles[1], StartFight);
			self.AddAnimators(new SpriteAnimator[]
			{
				createArmRect,
				startFightRect
			});
			MoveAfterPlayer = args.GetMaybe<bool>("moveAfterPlayer").OrElse(false);
			health = 20;
			int index = _spriteHandler.GetLayerIndex(self.Layer);
			// Arms go on the layer whose index is one below the body's layer.
			armLayer = _spriteHandler.GetLayer(index - 1);
			self.setOriginMiddle();
			// Passes TimeBetweenSpawns (120) as both width and height, which gives a box from -60
			// to 60 around the middle origin.
			self.SetCollisionDefinition(-60, -60, TimeBetweenSpawns, TimeBetweenSpawns);
			self.Shader = new BlendColorShader(_spriteHandler, Color.White, 0f);
			self.TexRenderer.SetUseEffect(true);
            self.CreateAnimations(level, 6, true, null);
            self.DefineAnimation(11, 0, 0, 0.03f, 1, "idle");
			self.DefineAnimation(3, 0, 0, 0.08f, 0, "idlePt2");
			self.DefineAnimation(8, 0, 0, 0.08f, 0, "turn");
			self.DefineAnimation(8, 2, 4, 0.08f, 4, "suck");
			self.DefineAnimation(2, 0, 0, 0.08f, 0, "endSuck");
			self.DefineAnimation(5, 1, 4, 0.12f, -1, "death");
			CreateBackArms();
			// The first chasing arm appears 120 updates after the fight is live and needsSpawn is
			// set.
			timer = TimeBetweenSpawns;
		}

		/// <summary>
		/// Hit reaction: shakes, flashes white for 7 updates through flashDelay, and plays suck
		/// unless death, suck or endSuck is already playing. Reaching zero health starts the death
		/// sequence only once, and every current arm is marked dying so it explodes segment by
		/// segment.
		/// </summary>
		public void Damage(int amount)
		{
			health -= amount;
			SetShakeAmount(2f, 2f, true);
			flashDelay = 7;
			if (!( self.Animator.AnimationPlaying).Is("death", "suck", "endSuck"))
			{
				self.Animator.PlayAnimation("suck", false, 0);
			}
			if (health <= 0 && self.Animator.AnimationPlaying != "death")
			{
				dying = true;
				self.Animator.PlayAnimation("death", false, 0);
				foreach (BackgroundArm backArm in backArms)
				{
					backArm.Dying = true;
				}
				foreach (ConstrictArm constrictArm in arms)
				{
					constrictArm.Dying = true;
				}
			}
		}

		public bool MoveAfterPlayer
		{
			get
			{
				return m_moveAfterPlayer;
			}
			set
			{
				m_moveAfterPlayer = value;
				// Following the hero turns off the arm-spawn trigger. This also makes
				// createArmRect.Triggered true, so Update can run once the fight has started.
				createArmRect.active = !m_moveAfterPlayer;
			}
		}

		public float WaveSpeed
		{
			set
			{
				foreach (BackgroundArm backArm in backArms)
				{
					backArm.WaveSpeed = value;
				}
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			var layerShader = self.Layer.LayerShader as BlendColorShader;
			if (layerShader != null)
			{
				// Copies the layer shader's colour into the body tint.
				Color color = (self.Tint = layerShader.Color);
			}
			if (active && createArmRect.Triggered && fightStarted)
			{
				if (!dying)
				{
					if (!MoveAfterPlayer)
					{
						// The countdown runs only while no chasing arm is alive. At zero it resets
						// to 120 and spawns a chaser.
						if (needsSpawn && timer > 0)
						{
							timer--;
							if (timer == 0)
							{
								timer = TimeBetweenSpawns;
								SpawnNextChoker();
							}
						}
					}
					else if (self.X < hero.X)
					{
						// Follows the hero horizontally at one pixel per update instead of
						// spawning chasers.
						self.X += 1;
					}
					else
					{
						self.X -= 1;
					}
					// Counts the live chasing arms and drops the destroyed ones. After Remove, i
					// is stepped back so that the element that shifted into slot i is not skipped,
					// and any removal restarts the countdown at 240.
					int count = 0;
					for (int i = 0; i < arms.Count; i++)
					{
						ConstrictArm constrictArm = arms[i];
						if (constrictArm.TipMovement is CrushHero && !constrictArm.Destroyed)
						{
							count++;
						}
						if (constrictArm.Destroyed)
						{
							timer = RespawnTime;
							arms.Remove(constrictArm);
							i--;
						}
					}
					// needsSpawn is true only when no chaser is alive, and only then does the
					// countdown run on later updates.
					needsSpawn = (count == 0);
				}
				else if (self.Animator.AnimationFinished)
				{
					// The body is removed, bursting into 20 goo particles, only once every arm and
					// background arm reports Destroyed.
					bool all = true;
					foreach (ConstrictArm arm in arms)
					{
						all &= arm.Destroyed;
					}
					foreach (BackgroundArm arm in backArms)
					{
						all &= arm.Destroyed;
					}
					if (all)
					{
						foreach (ConstrictArm arm in arms)
						{
							arm.DestroyAll();
						}
						arms.Clear();
						self.destroy();
						CreateGooRain(self, 20);
					}
					else
					{
						// Until then it restarts the death animation two frames before its end, so
						// the body stays on its last frames while the arms finish.
						self.Animator.PlayAnimation("death", true, 0);
						self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 2;
					}
				}
				else
				{
					// The death animation is still playing. whiteFade climbs by 0.002 per update,
					// which takes 500 updates from 0 to 1, and an explosion fires at a random
					// point on the body every 20 updates. Clamping timer to 20 stops a leftover
					// 120 or 240 countdown from delaying the first explosion.
					whiteFade = whiteFade.StepTowards(0.002f, 1f);
					timer--;
					if (timer <= 0)
					{
						timer = 20;
						Point point = self.DestinationRect.RandomPosition();
						level.effects.CreateExplosionEffect(point.X - (int) self.origin.X, point.Y - (int) self.origin.Y, self.Layer);
						SetShakeAmount(4f, 4f, true);
					}
					else if (timer > 20)
					{
						timer = 20;
					}
				}
				// After a hit the shader alpha is forced to 1 for flashDelay updates, then goes
				// back to whiteFade.
				if (flashDelay <= 0)
				{
					var blendColorShader = (BlendColorShader) self.Shader;
					blendColorShader.Alpha = whiteFade;
				}
				else
				{
					var blendColorShader = (BlendColorShader) self.Shader;
					blendColorShader.Alpha = 1f;
					flashDelay--;
				}
			}
		}

		private void CreateGooRain(TextureSprite monster, int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				// Each particle picks one of the spit sprite variants, a random rotation, a random
				// speed above 1 and a direction anywhere in the full turn of 6.2831855 radians.
				int variant = 1 + Utility.Randomize(2);
				TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\sprSpit" + variant + "_103x87_strip6", 103, 87, monster.Center.X, monster.Center.Y, monster.Layer, true);
				textureSprite.Tint = MonsterColor;
				textureSprite.angle = Rad.Random;
				float speed = 1f + Utility.Randomize(1f);
				Vector2 velocity = Geometry.ToVector(speed, Utility.Randomize(6.2831855f));
				textureSprite.AddAnimator(new ParticleMovement(level, textureSprite, false, velocity.X, velocity.Y, Utility.Randomize(2f), 0.12f));
				textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 6, 0.06f, true, false));
			}
		}

		private void CreateBackArms()
		{
			Deg startAngle = new Deg(100f);
			Deg endAngle = new Deg(260f);
			// Spreads four arms evenly from 100 to 260 degrees and shifts them all by -10: coef 0,
			// 1/3, 2/3 and 1 give 90, about 143.3, about 196.7 and 250 degrees.
			for (int i = 0; i < 4; i++)
			{
				float coef = i / 3f;
				Deg armAngle = startAngle + (endAngle - startAngle) * coef - new Deg(10f);
				List<TextureSprite> arm = BackgroundArm.CreateSimpleArmSprites(level, self, MonsterColor, armLayer);
				var backArm = new BackgroundArm(level, arm, this)
				{
					BaseAngle = armAngle.Rad,
					WaveSpeed = 0.2f
				};
				self.AddAnimator(backArm);
				backArms.Add(backArm);
			}
		}

		/// <summary>
		/// Intro sequence. Unless a cutscene is already playing, it takes the camera and disables
		/// hero input under the "constrictarm" key. After a delay of 60 the body sucks and the
		/// camera shakes. After a delay of 180 it releases only what it requested itself and sets
		/// fightStarted, which Update waits for.
		/// </summary>
		public void StartFight()
		{
			bool alreadyInCutscene = level.CutsceneIsPlaying;
			if (!alreadyInCutscene)
			{
				level.CutsceneManager.RequestCutsceneBars("constrictarm");
				level.cam.setTarget(self);
				heroMovement.InputDisabled.AddRequest("constrictarm");
				heroMovement.Stop();
			}

			Delay(60, delegate
			{
				self.Animator.PlayAnimation("suck", false, 0);
				level.cam.SetWildShake(4, 0.1f);
			});
			Delay(180, delegate
			{
				if (!alreadyInCutscene)
				{
					level.CutsceneManager.CancelCutsceneBarRequest("constrictarm");
					level.cam.setTarget(level.focusPointHero);
					heroMovement.InputDisabled.CancelRequest("constrictarm");
				}
				fightStarted = true;
			});
		}

		private void SpawnBackArm()
		{
			ConstrictArm constrictArm = ConstrictArm.Swooping(level, self, armLayer, behindDistance);
			arms.Add(constrictArm);
		}

		private void SpawnNextChoker()
		{
			var constrictArm = ConstrictArm.Chasing(level, self, armLayer);
			arms.Add(constrictArm);
		}

		/// <summary>
		/// Values this body supplies through IFPSProvider and IBackgroundArmBase; FpsProvider
		/// returns the body itself.
		/// </summary>
		public float FPS => 60f;

		public Vector2 Pos => self.Pos;

		public Rad AngleOffset => new Rad(0f);

		public float Radius => 50f;

		public IFPSProvider FpsProvider => this;
	}

	/// <summary>
	/// Chasing tip leader: during the second half of every 60-tick cycle it moves Speed pixels per
	/// update toward the hero, turning at most 0.1 radians per update. It shakes the camera at tick
	/// 30, the moment it starts moving.
	/// </summary>
	public class CrushHero : SpriteAnimator, ITickable, IChainLeader
	{
		private Vector2 pos;
		private float emergeRatio;
		private Rad previousAngle;

		public CrushHero(Level level, TextureSprite self) : base(level, self)
		{
			this.pos = self.Pos;
			this.Speed = 3f;
		}

		/// <summary>
		/// True for ticks 0 to 29 of every 60, so the tip rests half the time and SimpleChain
		/// freezes along with it.
		/// </summary>
		public bool Stopped => (level.ticks % 60u) < 30;

		public float Speed { get; set; }

		public Rad EmergeAngle { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (level.ticks % 60u == 30)
			{
				level.cam.SetWildShake(2, 0.15f);
			}
			if (!active || Stopped)
			{
				return;
			}
			TextureSprite hero = level.hero;
			float angleToHero = self.PointDirection(hero);
			// While emergeRatio is below 1, the heading is a weighted mix that gives EmergeAngle
			// the weight emergeRatio. The ratio rises by 0.02 * Speed per moving update (0.06 at
			// Speed 3), so the mix lasts about 17 moving updates.
			if (emergeRatio < 1f)
			{
				angleToHero = emergeRatio * (float) EmergeAngle + (1f - emergeRatio) * angleToHero;
				emergeRatio = emergeRatio.StepTowards(0.02f * Speed, 1f);
			}
			var angle = new Rad(angleToHero);
			float diffAngle = Geometry.AngleDistance(angle, previousAngle);
			// Caps turning: a change of more than 0.1 radians is replaced by previousAngle plus or
			// minus 0.1, in the direction that TurnDistance gives.
			if (diffAngle > 0.1f)
			{
				float turnDistance = Geometry.TurnDistance(previousAngle, angleToHero);
				float bound = turnDistance > 0f ? previousAngle + 0.1f : previousAngle - 0.1f;
				angleToHero = bound;
			}
			var vec = Geometry.ToVector(Speed, angleToHero);
			pos += vec;
			self.SetPosition(pos);
			previousAngle = new Rad(angleToHero);
		}

		/// <summary>
		/// Called from ConstrictArm.Update through TipMovement; active is raised only for this
		/// call.
		/// </summary>
		public void Tick()
		{
			active = true;
			Update(self);
			active = false;
		}
	}

	/// <summary>
	/// Swooping tip leader: follows a spiral of targets around the monster, moving exactly Speed
	/// pixels along them each update. Once the angle passes 45 degrees it sets Stopped, and it
	/// never clears it.
	/// </summary>
	public class SwoopBehindHero : SpriteAnimator, ITickable, IChainLeader
	{
		private readonly TextureSprite monster;
		private readonly int minRadius;
		private readonly int maxRadius;
		private Vector2 target;
		private Vector2 pos;
		private Rad angle;
		private readonly Rad step;

		public SwoopBehindHero(Level level, TextureSprite self, TextureSprite monster, int minRadius, int maxRadius) : base(level, self)
		{
			this.monster = monster;
			this.minRadius = minRadius;
			this.maxRadius = maxRadius;
			this.pos = self.Pos;
			this.angle = new Deg(-90f).Rad;
			this.step = new Deg(1f).Rad;
			// Keeps moving while off screen.
			self.UpdateOffscreen = true;
			// Starts at -90 degrees and minRadius from the monster; with the minRadius of 0 that
			// Swooping passes, this is the monster's own position.
			int radius = minRadius;
			var p = Geometry.ToVector(radius, angle);
			pos = monster.Pos + p;
			self.SetPosition(pos);
			self.spriteID = "thetip";
			Speed = 8f;
			NextTarget();
		}

		public float Speed { get; set; }

		public bool Stopped { get; private set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active || Stopped)
			{
				return;
			}
			float movedDist = 0f;
			var totalVector = Vector2.Zero;
			Vector2 point = pos;
			// Spends a budget of Speed pixels per update. A target farther away than the remaining
			// budget gets only the remaining distance. A nearer target is reached in full and the
			// next target is picked, so one update can pass several targets.
			while (movedDist < Speed)
			{
				float dist = Geometry.PointDistance(point, target);
				if (dist + movedDist > Speed)
				{
					float useDist = Speed - movedDist;
					movedDist = Speed;
					float dir = Geometry.PointDirection(point, target);
					totalVector += Geometry.ToVector(useDist, dir);
				}
				else
				{
					float dir = Geometry.PointDirection(point, target);
					point = pos;
					totalVector += Geometry.ToVector(dist, dir);
					movedDist += dist;
					NextTarget();
				}
			}
			pos += totalVector;
			self.SetPosition(pos);
		}

		private void NextTarget()
		{
			// Each call moves the angle on by 1 degree. The radius grows linearly from minRadius
			// at -90 degrees to maxRadius at 0 and stays at maxRadius after that. With min 0 and
			// max 400, -45 degrees gives coef 0.5 and radius 200; going from -90 to 45 degrees
			// makes about 135 targets before Stopped.
			if (angle < new Deg(45f).Rad)
			{
				angle += step;
				float coef = (angle.Angle + Geometry.Rad(90)) / Geometry.Rad(90);
				if (coef >= 1)
				{
					coef = 1;
				}
				float radius = minRadius + (maxRadius - minRadius) * coef;
				target = monster.Pos + Geometry.ToVector(radius, angle);
			}
			else
			{
				Stopped = true;
			}
		}

		public void Tick()
		{
			active = true;
			Update(self);
			active = false;
		}
	}

	public class SimpleChainPart
	{
		public TextureSprite self;

		public SimpleChainPart(TextureSprite self)
		{
			this.self = self;
		}
	}

	/// <summary>
	/// One tentacle: owns its segment list and shares it with its SimpleChain. It grows new
	/// segments, cuts itself apart and explodes segment by segment until it can destroy its tip
	/// sprite.
	/// </summary>
	public class ConstrictArm : SpriteAnimator
	{
		private const int MaxArmPartWidth = 60;
		public enum Arm
		{
			Swooper,
			Choker
		}
		private readonly LinkedList<ConstrictArmPart> parts;
		private readonly TextureSprite monsterBody;
		private readonly SimpleChain chain;
		/// <summary>
		/// Segments cut off by DestroyAt and turned into projectiles. They leave the set through
		/// DestroyProjectile, and the arm cannot finish while any remain.
		/// </summary>
		private HashSet<ConstrictArmPart> projectileParts;
		/// <summary>
		/// Updates until the next tip-end segment explodes while dying: 5 for the first one, then
		/// 10 for each after.
		/// </summary>
		private int explodeDelay;
		private int removeFocusDelay;
		private bool m_dying;

		/// <summary>
		/// Swooping arm: the tip starts on the monster (minRadius 0) and spirals out to maxRadius.
		/// </summary>
		public static ConstrictArm Swooping(Level level, TextureSprite monsterBody, SpriteList layer, int maxRadius)
		{
			ConstrictArm constrictArm = CreateTip(level, monsterBody, layer);
			var swoopBehindHero = new SwoopBehindHero(level, constrictArm.self, monsterBody, 0, maxRadius);
			constrictArm.chain.Leader = swoopBehindHero;
			constrictArm.TipMovement = swoopBehindHero;
			return constrictArm;
		}

		public static ConstrictArm Chasing(Level level, TextureSprite monsterBody, SpriteList layer)
		{
			ConstrictArm constrictArm = CreateTip(level, monsterBody, layer);
			var monsterCrushHero = new CrushHero(level, constrictArm.self);
			constrictArm.chain.Leader = monsterCrushHero;
			constrictArm.TipMovement = monsterCrushHero;
			return constrictArm;
		}

		/// <summary>
		/// Builds the tip sprite at the monster's position with width 0 and attaches the new arm to
		/// it as an animator, so the arm updates through its tip.
		/// </summary>
		private static ConstrictArm CreateTip(Level level, TextureSprite monsterBody, SpriteList layer)
		{
			var tip = TextureSprite.CreateSprite(level, "white", 32, 32, monsterBody.X, monsterBody.Y, layer, true);
			tip.SetDestinationRectWidth(0);
			tip.Tint = NewArmMonster.MonsterColor;
			var armTip = new ConstrictArm(level, tip, monsterBody);
			tip.AddAnimator(armTip);
			return armTip;
		}

		public ConstrictArm(Level level, TextureSprite self, TextureSprite monsterBody) : base(level, self)
		{
			this.monsterBody = monsterBody;
			this.parts = new LinkedList<ConstrictArmPart>();
			// The tip is both the first and the last segment until ExtendFirstLimb adds segments
			// at the front.
			var constrictArmPart = new ConstrictArmPart(level, self, this, monsterBody);
			self.AddAnimator(constrictArmPart);
			parts.AddLast(constrictArmPart);
			chain = new SimpleChain(level, monsterBody, parts)
			{
				MaxDist = MaxArmPartWidth
			};
		}

		/// <summary>
		/// One-way: setting true locks movement and schedules the first explosion 5 updates later;
		/// setting false is ignored.
		/// </summary>
		public bool Dying
		{
			get
			{
				return m_dying;
			}
			set
			{
				if (value)
				{
					Locked = true;
					m_dying = true;
					explodeDelay = 5;
				}
			}
		}

		public bool Locked { get; set; }

		public bool Destroyed { get; private set; }

		public ITickable TipMovement { get; private set; }

		public void DestroyAll()
		{
			foreach (ConstrictArmPart part in parts)
			{
				part.self.destroy();
			}
			parts.Clear();
		}

		/// <summary>
		/// Cuts the arm at the given segment. Segments past it toward the tip become projectiles
		/// followed by a hidden ProjectileCamera sprite, the cut segment is destroyed, the
		/// body-side segments stay, and the arm starts dying. With A, B, C, D (D the tip), cutting
		/// at B leaves [A] and fires C and D. It also disables hero input and shows cutscene bars;
		/// RemoveFocusPointAndDestroy releases both.
		/// </summary>
		public void DestroyAt(ConstrictArmPart constrictArmPart)
		{
			level.heroMove.InputDisabled.AddRequest("constrictarm");
			level.CutsceneManager.RequestCutsceneBars("constrictarm");
			level.focusPointHero.AddFocusPoint(parts.Last.Value.self, 1000, 100, 0, true, 1);
			bool shouldRemove = false;
			LinkedListNode<ConstrictArmPart> itrPart = null;
			for (var part = parts.First; part != null; part = part.Next)
			{
				ConstrictArmPart node = part.Value;
				if (!shouldRemove)
				{
					if (node == constrictArmPart)
					{
						shouldRemove = true;
					}
				}
				else
				{
					if (itrPart == null)
					{
						itrPart = part;
					}
					node.TurnIntoProjectile();
				}
			}
			var hashSet = new HashSet<ConstrictArmPart>(parts.SkipWhile(p => p != constrictArmPart).Skip(1));
			projectileParts = hashSet;
			TextureSprite sprite = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer, true);
			sprite.Visible = false;
			var projectileCamera = new ProjectileCamera(level, sprite, projectileParts);
			sprite.AddAnimator(projectileCamera);
			// Refills the same list instead of making a new one, because SimpleChain holds this
			// instance.
			List<ConstrictArmPart> listParts = parts.TakeWhile(p => p != constrictArmPart).ToList();
			constrictArmPart.Destroy();
			parts.Clear();
			foreach (var item in listParts)
			{
				parts.AddLast(item);
			}
			Dying = true;
		}

		private void FocusOnMonster()
		{
			level.focusPointHero.AddFocusPoint(monsterBody, 2000, 100, 1, true, 1);
		}

		private void UnfocusSelf()
		{
			level.focusPointHero.AddFocusPoint(self, 2000, 100, 1, true, 1);
		}

		/// <summary>
		/// True only when no segments and no projectiles remain and removeFocusDelay is zero.
		/// </summary>
		private bool CanDestroy
		{
			get
			{
				if (parts.Count == 0)
				{
					if (projectileParts == null || projectileParts.Count == 0)
					{
						return removeFocusDelay == 0;
					}
				}
				return false;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			// The tip moves before the chain ticks, so the chain records the tip's new position.
			// Locked arms skip both steps but still grow and run their death checks.
			if (!Locked)
			{
				MoveLastLimb();
			}
			if (!Destroyed && !Locked)
			{
				chain.Tick();
			}
			ExtendFirstLimb();
			CheckDeath();
		}

		/// <summary>
		/// If the tip sprite is destroyed before the arm reaches Destroyed, it is hidden and
		/// removed from its lists at once, and self.destroy is called again after a delay of 5.
		/// </summary>
		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			if (!Destroyed)
			{
				parent.Recover();
				parent.Visible = false;
				parent.RemoveFromLists();
				parent.RemoveAllWatchers();
				Delay(5, delegate
				{
					self.destroy();
				});
			}
		}

		public void DestroyProjectile(ConstrictArmPart part)
		{
			projectileParts.Remove(part);
		}

		private void CheckDeath()
		{
			// An arm that has grown past 40 segments starts dying by itself.
			if (parts.Count > 40 && !Dying && !Destroyed)
			{
				Dying = true;
			}
			// Explosions work back from the tip end: with 12 segments, the last one goes 5 + 11 *
			// 10 = 115 updates after Dying was set.
			if (Dying && explodeDelay > 0)
			{
				explodeDelay--;
				if (explodeDelay == 0)
				{
					ExplodeLast();
					explodeDelay = 10;
				}
			}
			if (CanDestroy && Destroyed)
			{
				// MaxArmPartWidth (60) serves here as the delay before the camera and input are
				// released and the tip is destroyed.
				Delay(ConstrictArm.MaxArmPartWidth, RemoveFocusPointAndDestroy);
			}
		}

		private void RemoveFocusPointAndDestroy()
		{
			level.focusPointHero.RemoveFocusPoint(monsterBody);
			level.focusPointHero.RemoveFocusPoint(self);
			level.heroMove.InputDisabled.CancelRequest("constrictarm");
			level.CutsceneManager.CancelCutsceneBarRequest("constrictarm");
			self.destroy();
		}

		private void ExplodeLast()
		{
			if (parts.Count != 0)
			{
				TextureSprite last = parts.Last.Value.self;
				last.destroy();
				parts.RemoveLast();
				level.effects.CreateExplosionEffect(last.X, last.Y, self.Layer);
			}
			// Destroyed is set only once no segment and no projectile is left.
			if (CanDestroy)
			{
				Destroyed = true;
			}
		}

		private void MoveLastLimb()
		{
			TipMovement.Tick();
		}
		
		/// <summary>
		/// Stretches the body-side segment to reach the body, up to 60 pixels. Beyond that it caps
		/// the segment at 60 and adds a new segment at the body that covers the rest. For example,
		/// a distance of 75 leaves the old first segment at 60 and gives the new one width 15,
		/// turned toward the old one, with a particle burst.
		/// </summary>
		private void ExtendFirstLimb()
		{
			if (parts.Count > 0)
			{
				TextureSprite firstPart = parts.First.Value.self;
				float distance = Geometry.PointDistance(monsterBody.Pos, firstPart.Pos);
				if (distance < MaxArmPartWidth)
				{
					firstPart.SetDestinationRectWidth(distance.Ceil());
				}
				else
				{
					int diff = (int)(distance - MaxArmPartWidth);
					firstPart.SetDestinationRectWidth(MaxArmPartWidth);
					AddNewPart();
					TextureSprite newFirstPart = parts.First.Value.self;
					float angle = newFirstPart.PointDirection(firstPart);
					Color tint = NewArmMonster.MonsterColor;
					level.effects.CreatePixelParticleEffect(newFirstPart.X, newFirstPart.Y, 10, angle, 34f, 50, tint, 0f, 3f, 0.02f, 0.025f, 0.05f, 0);
					newFirstPart.SetDestinationRectWidth(diff);
					newFirstPart.angle = angle;
				}
			}
		}

		private void AddNewPart()
		{
			ConstrictArmPart part = CreateArmPart();
			parts.AddFirst(part);
		}

		private ConstrictArmPart CreateArmPart()
		{
			// New segments start at the monster body with width 0, on the tip's layer.
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "white", 32, 32, monsterBody.X, monsterBody.Y, self.Layer, true);
			textureSprite.SetDestinationRectWidth(0);
			textureSprite.Tint = NewArmMonster.MonsterColor;
			var constrictArmPart = new ConstrictArmPart(level, textureSprite, this, monsterBody);
			textureSprite.AddAnimator(constrictArmPart);
			return constrictArmPart;
		}
	}
}
