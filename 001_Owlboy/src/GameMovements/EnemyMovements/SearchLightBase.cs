/*
 * Drives a rotating searchlight beam. The beam sweeps through a list of angles with an eased
 * motion and pauses between stops. When the hero is caught in the beam, it calls AlertEvent, turns
 * red, points at the hero and shakes. It then enters TargetFound, where it fades out. Subclasses
 * call InitAngles from their constructors and call UpdateSearch or UpdateTargetFound from their
 * Update. The base Update only copies this sprite's offset and angle onto the beam sprite.
 * ReturnToSearch resumes the sweep from wherever the light is pointing.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects;

namespace Owlboy.GameMovements.EnemyMovements
{
	/**
	 * Search Light behavior that, when spotting hero, will trigger PirateCannons.
	 */
	public class SearchLightBase : SpriteAnimator
	{
		public enum State { Search, TargetFound }
		public State currentState;
		protected int idleDelay;
		protected int idleDelayMax;
		/// <summary>
		/// This is the eased progress from prevAngle to targetAngle, from 0 to 1. It is public so
		/// that a synchronizer can overwrite it.
		/// </summary>
		public float moveFactor;
		protected TextureSprite light;
		protected ShakerMovement shakeMove;
		protected PreciseCollisionChecker colChecker;
		protected CrateAreaManager hideManager;
		protected Rad targetAngle;
		protected Rad prevAngle;
		protected List<Rad> targetAngleList;
		protected int targetAngleIndex;
		private LevelManagerPirateAttack pirateAttackManager;

		public SearchLightBase(Level level, TextureSprite self)
			: base(level, self)
		{
			light = TextureSprite.CreateSprite(level, "Misc\\Lights\\yellowSearchLight_237x82", 237, 82, self.X, self.Y, self.Layer);
			// The beam pivots on a point 30 pixels before its texture's left edge, at half its
			// 82-pixel height.
			light.origin = new Vector2(-30, 41);
			light.Alpha = 0.6f;
			light.zOrder = self.zOrder + 1;

			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);
			colChecker = new PreciseCollisionChecker(level, light);
		}

		/// <summary>
		/// The light starts on the first angle and heads toward the second, so targetAngleIndex
		/// points to the next destination.
		/// </summary>
		protected void InitAngles(List<Rad> angleList)
		{
			targetAngleList = angleList;
			if (targetAngleList.Count > 0)
			{
				self.angle = targetAngleList[0].Angle;
				prevAngle = targetAngleList[0];
				targetAngle = targetAngleList[1];
				targetAngleIndex = 1;
			}
		}

		/// <summary>
		/// Both managers are optional, and each is looked up only if the level holds a sprite under
		/// the given key.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			if (level.npcList.ContainsKey("CrateAreaManager"))
			{
				hideManager = level.npcList["CrateAreaManager"].MustGetAnimator<CrateAreaManager>();
			}
			if (level.npcList.ContainsKey("LevelManager"))
			{
				Option<LevelManagerPirateAttack> optManager = level.npcList["LevelManager"].TryGetAnimator<LevelManagerPirateAttack>();
				if (optManager.HasValue)
				{
					pirateAttackManager = optManager.Value;
				}
			}
			base.LoadAdditionalContent();
		}
		public override void Update(Sprite parent)
		{
			light.Offset = self.Offset;
			light.angle = self.angle;
		}

		/// <summary>
		/// Detection runs only when the beam is at full alpha, 0.6. After ReturnToSearch with alpha
		/// 0 and idleDelay 120, the trace goes like this. The light stays dark for 120 ticks. It
		/// then fades in at 0.01 per tick, which takes 60 ticks. Only after that do detection and
		/// sweeping resume.
		/// </summary>
		protected void UpdateSearch()
		{
			if (light.Alpha.IsCloseTo(0.6f))
			{
				if (CheckFoundHero())
				{
					AlertEvent();
					//player is spotted
					AudioManager.PlaySound("SearchLightProxCannonTargetFound", "sndAlarmOnce", 6);
					light.Tint = Color.Red;
					this.self.angle = self.Pos.PointDirection(level.hero.CenterPos);
					shakeMove.SetShake(3, 3);
					this.currentState = State.TargetFound;
					return;
				}
			}

			if (idleDelay > 0)
			{
				idleDelay--;
				return;
			}

			light.Alpha = light.Alpha.StepTowards(0.01f, 0.6f);

			//move light
			if (light.Alpha.IsCloseTo(0.6f)
				&& targetAngleList.Count > 0
				&& moveFactor < 1)
			{
				// Progress rises by 0.02 per tick, so each sweep between two angles takes 50
				// ticks.
				moveFactor += 0.02f;
				if (moveFactor > 1)
				{
					moveFactor = 1;
				}
				Rad angle = new Rad(Tween.ByFunction(prevAngle, targetAngle, moveFactor, Tween.EaseInSine));
				self.angle = angle.Angle;

				bool isInsideView = self.IsInsideView(level);
				// A random one-pixel offset makes the base rattle while it turns.
				self.Offset = Geometry.ToVector(1, Geometry.Rad(Utility.Randomize(360)));
				if (isInsideView && level.ticks % 7 == 0)
				{
					// The sound's pitch follows moveFactor, so it rises over the course of the
					// sweep.
					AudioManager.PlaySoundPitched("SearchLightBaseMove", "crushSmall", moveFactor, 3);
				}
				//reached target angle
				if (moveFactor >= 1)
				{
					// When a sweep ends, the angle snaps exactly to the target. The next
					// destination index wraps back to 0, and the idle pause starts before the next
					// sweep.
					this.self.angle = targetAngle;
					prevAngle = targetAngle;
					targetAngleIndex++;
					if (targetAngleIndex >= targetAngleList.Count)
					{
						targetAngleIndex = 0;
					}
					targetAngle = targetAngleList[targetAngleIndex];
					idleDelay = idleDelayMax;
					moveFactor = 0;
					if (isInsideView)
					{
						shakeMove.SetShakeAmount(2, 2, true);
						AudioManager.PlaySound("SearchLightBaseReachedTarget", "crush", 3);
					}
				}
			}
		}

		/// <summary>
		/// The base version throws, so each subclass that calls UpdateSearch has to override this.
		/// </summary>
		protected virtual void AlertEvent()
		{
			throw new ArgumentException("No Event Implemented in sub-class");
		}

		/// <summary>
		/// The check also sends away any gunner inside the beam's rectangle that the hero isn't
		/// carrying, and it does this even while the hero is hidden. The hero is never spotted when
		/// hidden by the crate manager or when 50 units or closer to the light's base.
		/// </summary>
		protected bool CheckFoundHero()
		{
			bool isHidden = false;
			if (hideManager != null)
			{
				isHidden = hideManager.IsHidden(level.hero);
			}
			//teleport away gunners caught in the light
			foreach (Sprite gunner in level.gunnerList)
			{
				if (level.heroMove.CarryingSprite != gunner
					&& gunner.CollidesWith(light.RealDestRect))
				{
					level.callGunners.TeleportAway(gunner);
				}
			}
			if (!isHidden)
			{
				TextureSprite hero = level.hero;
				float distance = this.self.DistanceTo(hero);
				if (distance > 50)
				{
					// The beam's transform is recomputed just before testing, because its angle
					// and offset change every tick.
					colChecker.RecalculateTransform();
					return colChecker.CollidesWith(level.hero.collisionRect);
				}
			}
			return false;
		}

		protected void UpdateTargetFound()
		{
			light.Alpha = light.Alpha.StepTowards(0.01f, 0);
		}

		/// <summary>
		/// The sweep restarts from the current angle, which may be pointing at the hero. It heads
		/// back toward the destination stored at targetAngleIndex after a 120-tick pause.
		/// </summary>
		public void ReturnToSearch()
		{
			light.Tint = Color.White;
			currentState = State.Search;
			idleDelay = 120;
			moveFactor = 0;
			prevAngle = this.self.angle.AsRad();
			if (targetAngleList.Count > 0)
			{
				targetAngle = targetAngleList[targetAngleIndex];
			}
		}
		
		/// <summary>
		/// Draws the sprite, then places a 2-by-2 marker every 16 pixels over the beam rectangle.
		/// Each marker is red where the precise checker reports a hit and yellow where it does not.
		/// </summary>
		private void DebugDraw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			renderer.DrawSprite(spriteBatch, parent, 0, 0);
			Texture2D whiteSquare = TextureHandler.GetTexture("white", CurrentLoadHandle);
			Rectangle rect = parent.RealDestRect;
			for (int i = rect.Left; i < rect.Right; i += 16)
			{
				for (int j = rect.Top; j < rect.Bottom; j += 16)
				{
					Rectangle r = new Rectangle(i, j, 2, 2);
					bool res = colChecker.CollidesWith(r);
					Color c = res ? Color.Red : Color.Yellow;
					spriteBatch.Draw(whiteSquare, r, new Rectangle(0, 0, 32, 32), c, 0, Vector2.Zero, SpriteEffects.None, 0);
				}
			}
		}
	}
}
