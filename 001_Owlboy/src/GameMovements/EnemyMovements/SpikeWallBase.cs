/*
 * Drives a spike wall in the Molstrom room. Once the room's factor reaches 1 and the wall has
 * turned to one of its fall angles, two timers bring out the spikes and then the two web handles.
 * The wall then slides from origPos toward targetPos by its own factor, and how fast and how far
 * depends on how many handles are pulled. Reaching factor 1 calls Hurt on the battle, and setting
 * pushedBack drives the factor back toward 0. Subclasses fill spikeList, spikesPositions, sprBack,
 * the fall angles and the spike offsets. Their Update calls this Update first, then moves
 * targetPos, then calls UpdateWallMovement, UpdateBackPos, UpdateSpikes and UpdateHandles.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class SpikeWallBase : SpriteAnimator
	{
		/// <summary>
		/// Takes the placed position as both origPos and pos, so factor 0 means the wall stays
		/// where it was put. The shaker is attached to the wall sprite, so later SetShake calls act
		/// on the wall.
		/// </summary>
		public SpikeWallBase(Level level, TextureSprite self, RoomMolstrom room, MolstromBattle _molstromBattle) : base(level, self)
		{
			this.molstromRoom = room;
			this._molstromBattle = _molstromBattle;
			self.CreateAnimations(level, 3, true, null);
			self.DefineAnimation(1, 0, 0, 0f, 0, "", null);
			self.DefineAnimation(4, 0, 0, 0.1f, -1, "", null);
			self.DefineAnimation(4, 0, 0, 0.1f, 0, "", null);
			self.UpdateOffscreen = true;
			this.origPos = Utility.AsVector2(self.Position);
			this.pos = Utility.AsVector2(self.Position);
			this.shakeMove = new ShakerMovement(level, self);
			this.shakeMove.AddTo(self);
		}

		/// <summary>
		/// Reads createSpikeOffsetX/Y relative to the wall's current position, so subclasses must
		/// set those offsets before calling this; y spaces the spikes down the wall.
		/// </summary>
		protected TextureSprite AddSpike(int y)
		{
			string text = "Levels\\MolstromsCabin\\SingleSpike\\spr_WallSpike_35x11";
			return TextureSprite.CreateSprite(this.level, text, 35, 11, this.self.X + this.createSpikeOffsetX, this.self.Y + this.createSpikeOffsetY + y, this.self.Layer, true);
		}

		/// <summary>
		/// x and y are absolute coordinates, but the handle keeps its offset as (distance,
		/// direction) from the wall so UpdatePos can rotate it with the wall. The first call fills
		/// handle1 and every later call replaces handle2. Two calls are needed before HideHandles,
		/// ShowHandles or UpdateWallMovement run, since they use both handles.
		/// </summary>
		protected void CreateHandle(int x, int y)
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Levels\\MolstromsCabin\\AnchorPoint\\idle", 25, 25, x, y, this.self.Layer, true);
			float distance = Geometry.PointDistance(this.self.X, this.self.Y, textureSprite.X, textureSprite.Y);
			float direction = Geometry.PointDirection(this.self.X, this.self.Y, textureSprite.X, textureSprite.Y);
			Vector2 moveVector = new Vector2(distance, direction);
			SpikeWallWebHandle spikeWallWebHandle = new SpikeWallWebHandle(this.level, textureSprite, moveVector, this);
			spikeWallWebHandle.AddTo(textureSprite);
			if (this.handle1 == null)
			{
				this.handle1 = spikeWallWebHandle;
				return;
			}
			this.handle2 = spikeWallWebHandle;
		}

		/// <summary>
		/// Number of frames until Update sets the shaker amount to (0, 3); zero or less means no
		/// change is pending.
		/// </summary>
		public void SetShakeCooldown(int cooldown)
		{
			this.shakeCooldown = cooldown;
		}

		public void HideHandles()
		{
			this.handle1.Dissapear();
			this.handle2.Dissapear();
		}

		public void ShowHandles()
		{
			AudioManager.PlaySound("SpikeWallBaseShowHandles", "knifeHit");
			this.handle1.Appear();
			this.handle2.Appear();
		}

		/// <summary>
		/// Hides both handles and reloads the countdowns, so the spikes come out 90 frames and the
		/// handles 150 frames after the wall next rests on a fall angle. Any state other than Side,
		/// Bottom or Top only does this reset.
		/// </summary>
		public void SetTurnState(TurnState turnState)
		{
			this.HideHandles();
			this.spikeTimer = 90;
			this.handleTimer = 150;
			switch (turnState)
			{
			// Redefines spike animation 1 with 2 in the argument where Top passes -1, and moves a
			// spike already playing animation 1 straight to animation 2; the handles' animation 1
			// changes the same way.
			case TurnState.Side:
			case TurnState.Bottom:
			{
				TextureSprite[] array = this.spikeList;
				for (int i = 0; i < array.Length; i++)
				{
					TextureSprite textureSprite = array[i];
					if (textureSprite != null)
					{
						TextureSpriteAnimator animator = textureSprite.MustGetAnimator<TextureSpriteAnimator>();
						animator.setAnimationDetails(1, 4, 0, 0, 0.06f, 2, "", 0, null);
						if (animator.CurrentAnimation == 1)
						{
							animator.setAnimation(2);
						}
					}
				}
				this.handle1.self.Animator.setAnimationDetails(1, 5, 0, 0, 0.06f, 2, "", 0, null);
				this.handle2.self.Animator.setAnimationDetails(1, 5, 0, 0, 0.06f, 2, "", 0, null);
				return;
			}
			case TurnState.Top:
			{
				TextureSprite[] array = this.spikeList;
				for (int i = 0; i < array.Length; i++)
				{
					TextureSprite textureSprite = array[i];
					if (textureSprite != null)
					{
						TextureSpriteAnimator animator = textureSprite.GetAnimator<TextureSpriteAnimator>();
						animator.setAnimationDetails(1, 4, 0, 0, 0.06f, -1, "", 0, null);
					}
				}
				this.handle1.self.Animator.setAnimationDetails(1, 5, 0, 0, 0.06f, -1, "", 0, null);
				this.handle2.self.Animator.setAnimationDetails(1, 5, 0, 0, 0.06f, -1, "", 0, null);
				return;
			}
			default:
				return;
			}
		}

		/// <summary>
		/// The dust sprite is floored to whole pixels, centered, and given a 5-frame animator;
		/// callers only rotate or flip it.
		/// </summary>
		protected TextureSprite CreateDust(Vector2 posDust)
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\feetDust_16x9_strip5", 16, 9, posDust.X.Floor(), posDust.Y.Floor(), this.self.Layer, true);
			textureSprite.setOriginMiddle();
			textureSprite.AddAnimator(new LightweightAnimator(this.level, textureSprite, 5, 0.1f, true, false));
			textureSprite.zOrder = 1000000;
			return textureSprite;
		}

		/// <summary>
		/// Resets targetPos every frame, so a subclass must call this before it offsets targetPos;
		/// otherwise the offset would pile up frame after frame.
		/// </summary>
		public override void Update(Sprite parent)
		{
			this.targetPos = this.origPos;
			if (this.shakeCooldown > 0)
			{
				this.shakeCooldown--;
				if (this.shakeCooldown <= 0)
				{
					this.shakeMove.SetShakeAmount(0f, 3f, false);
				}
			}
			base.Update(parent);
		}

		protected virtual void CreateDustEffect()
		{
		}

		/// <summary>
		/// Interpolates linearly: factor 0 gives origPos and 1 gives targetPos, so with a 410 px
		/// target a factor of 0.55 puts the wall 225.5 px along.
		/// </summary>
		protected void UpdateWallMovement()
		{
			// Until the room's factor reaches 1 the wall only follows its own factor; timers,
			// handles and pushing are skipped.
			if (this.molstromRoom.factor < 1f)
			{
				this.pos = Tween.ByFunction(this.origPos, this.targetPos, this.factor, Tween.LinearTween);
				this.self.SetPosition(this.pos);
				return;
			}
			// C# % keeps the sign, so a wall at -270° stays -270 while one at +90° gives 90. Each
			// subclass therefore lists both forms of its fall direction. Only an exact
			// rounded-degree match counts.
			int angleDegrees = Geometry.ToDegrees(this.self.angle).Round() % 360;
			if (angleDegrees == this.fallAngle1 || angleDegrees == this.fallAngle2)
			{
				// Both timers count down only while the wall rests on a fall angle, and they stay
				// at 0 until SetTurnState reloads them. With the defaults 120/160 the handles show
				// 40 frames after the spikes; after SetTurnState the gap is 60 frames.
				if (this.spikeTimer > 0)
				{
					this.spikeTimer--;
					if (this.spikeTimer <= 0)
					{
						TextureSprite[] array = this.spikeList;
						for (int i = 0; i < array.Length; i++)
						{
							TextureSprite textureSprite = array[i];
							if (textureSprite != null)
							{
								TextureSpriteAnimator textureSpriteAnimator = textureSprite.MustGetAnimator<TextureSpriteAnimator>();
								textureSpriteAnimator.setAnimation(1);
							}
						}
						this.shakeMove.SetShake(0f, 3f);
					}
				}
				if (this.handleTimer > 0)
				{
					this.handleTimer--;
					if (this.handleTimer <= 0)
					{
						this.ShowHandles();
						this.shakeMove.SetShake(0f, 3f);
					}
				}
				if (!this.pushedBack)
				{
					// With no handle pulled, factor rises by 0.05 per frame up to 0.55 (11 frames
					// from 0), and above 0.55 it holds. With one handle pulled it creeps by 0.0006
					// up to 1. With both pulled, factorPerStep grows by 0.00025 per frame up to
					// 0.02, taking 80 frames from 0.
					int handlesPulled = 0;
					if (this.handle1.IsPulled)
					{
						handlesPulled++;
					}
					if (this.handle2.IsPulled)
					{
						handlesPulled++;
					}
					float factorLimit = 0.55f;
					if (handlesPulled == 0)
					{
						this.factorPerStep = 0f;
						if (this.factor <= factorLimit)
						{
							this.factorPerStep = 0.05f;
						}
					}
					if (handlesPulled == 1)
					{
						factorLimit = 1f;
						this.factorPerStep = 0.0006f;
					}
					if (handlesPulled == 2)
					{
						factorLimit = 1f;
						this.factorPerStep = this.factorPerStep.StepTowards(0.00025f, 0.02f);
					}
					// Factor only advances while below both 1 and the limit, so Hurt fires once,
					// on the frame factor reaches 1. The lighter shake fires only on the frame
					// 0.55 is reached.
					if (this.factor < 1f && this.factor < factorLimit && this.factorPerStep > 0f)
					{
						float previousFactor = this.factor;
						this.factor = this.factor.StepTowards(this.factorPerStep, factorLimit);
						if (this.factor >= 1f)
						{
							this.shakeMove.SetShake(0f, 6f);
							this._molstromBattle.Hurt();
						}
						else if (this.factor >= factorLimit && previousFactor < factorLimit)
						{
							this.shakeMove.SetShake(0f, 3f);
						}
						if (!AudioManager.isSoundPlaying("earthquake"))
						{
							AudioManager.PlaySound("SpikeWallBaseQuake", "earthquake");
						}
						this.self.Offset = new Vector2(2 - 4.Randomize(), 2 - 4.Randomize());
						this.CreateDustEffect();
					}
					else if (AudioManager.isSoundPlaying("earthquake"))
					{
						AudioManager.stopSound("earthquake");
					}
					// The battle's collision wall follows the wall, 260 px above its floored Y, on
					// every frame the wall is not pushed back.
					this._molstromBattle.sprCollisionWall.Y = this.pos.Y.Floor() - 260;
				}
				else if (this.factor > 0f)
				{
					// Factor drops by 0.05 per frame. The camera shake and crash sound play once,
					// on the frame factor reaches 0 or below, because later frames fail factor >
					// 0.
					this.factor -= 0.05f;
					if (this.factor <= 0f)
					{
						this.level.cam.SetShakeAmount(5f, 0.2f);
						AudioManager.PlaySound("SpikeWallBaseCrashWithCeiling", "sndExplodeBig");
					}
				}
			}
			else
			{
				// When the wall is more than 15° from both fall angles it retracts by 0.05 per
				// frame with a smaller jitter. Within 15° but off the exact angle, factor holds.
				float fallAngleTolerance = 15f.Rad();
				float turnToFallAngle1 = Geometry.TurnDistance(this.self.angle, this.fallAngle1.Rad());
				float turnToFallAngle2 = Geometry.TurnDistance(this.self.angle, this.fallAngle2.Rad());
				if (turnToFallAngle1.Abs() > fallAngleTolerance && turnToFallAngle2.Abs() > fallAngleTolerance && this.factor > 0f)
				{
					this.factor = this.factor.StepTowards(0.05f, 0f);
					this.self.Offset = new Vector2(1 - 2.Randomize(), 1 - 2.Randomize());
				}
			}
			this.pos = Tween.ByFunction(this.origPos, this.targetPos, this.factor, Tween.LinearTween);
			this.self.SetPosition(this.pos);
		}

		/// <summary>
		/// Each spike keeps its construction-time polar offset (distance, direction) from the wall.
		/// Adding the wall angle to the direction turns the spike with the wall, so spikesPositions
		/// must line up index by index with spikeList.
		/// </summary>
		protected void UpdateSpikes(float angleOffset)
		{
			for (int i = 0; i < this.spikeList.Length; i++)
			{
				if (this.spikeList[i] != null)
				{
					Vector2 vec = new Vector2(this.self.X, this.self.Y);
					Geometry.MoveInDirection(ref vec, this.spikesPositions[i].X, this.spikesPositions[i].Y + this.self.angle);
					this.spikeList[i].SetPosition(vec);
					this.spikeList[i].angle = this.self.angle + angleOffset;
					this.spikeList[i].Offset = this.self.Offset;
				}
			}
		}

		protected void UpdateHandles(float angleOffset)
		{
			this.handle1.UpdatePos(angleOffset);
			this.handle2.UpdatePos(angleOffset);
		}

		/// <summary>
		/// Places sprBack dist px from pos along the wall angle plus angleOffset, but sprBack is
		/// rotated by the wall angle alone.
		/// </summary>
		protected void UpdateBackPos(int dist, float angleOffset)
		{
			Vector2 vec = this.pos;
			Geometry.MoveInDirection(ref vec, dist, this.self.angle + angleOffset);
			this.sprBack.SetPosition(vec);
			this.sprBack.angle = this.self.angle;
			this.sprBack.Offset = this.self.Offset;
		}

		public SpikeWallWebHandle handle1;

		public SpikeWallWebHandle handle2;

		/// <summary>
		/// Interpolation position between origPos (0) and targetPos (1).
		/// </summary>
		public float factor;

		public ShakerMovement shakeMove;

		public bool pushedBack;

		/// <summary>
		/// Per-frame change of factor. It is overwritten each frame at a fall angle unless both
		/// handles are pulled, in which case it accumulates.
		/// </summary>
		public float factorPerStep = 0.001f;

		protected int shakeCooldown;

		protected Vector2 origPos;

		protected Vector2 targetPos;

		protected Vector2 pos;

		protected TextureSprite sprBack;

		protected TextureSprite[] spikeList;

		protected Vector2[] spikesPositions;

		protected RoomMolstrom molstromRoom;

		protected MolstromBattle _molstromBattle;

		/// <summary>
		/// Countdown to bringing out the spikes; handleTimer below does the same for the handles.
		/// </summary>
		private int spikeTimer = 120;

		private int handleTimer = 160;

		protected int createSpikeOffsetX;

		protected int createSpikeOffsetY;

		/// <summary>
		/// Whole degrees, compared with the wall angle rounded and taken % 360.
		/// </summary>
		protected int fallAngle1;

		protected int fallAngle2;
	}
}
