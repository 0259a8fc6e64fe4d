/*
 * Drives a rocket liftoff scene. LoadAdditionalContent parks the hero offscreen, fixes the camera
 * on a stored camera sprite, hands this rocket to the speedline manager and starts a wind loop.
 * Each Update then eases the rocket's Y toward targetY, shakes it, spawns fire, optionally scrolls
 * the ceiling and background layers, and fades the wind loop up until a collision stops it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class RisingRocket : D3Rocket, IVelocity
	{
		public RisingRocket(Level level, TextureSprite self) : base(level, self)
		{
			MoveHelper.SafeSetOriginMiddle(self);
			y = self.Y;
			self.Layer = level.spriteLayer;
			collideDelay = 20;

			lastTargetY = self.Y;
			
			fwooshSound = new GameCue("sndGustyWindLoop");
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			var manager = level.storedSprites["Speedlines"].MustGetAnimator<EnemyMovements.ChaseSpeedlineManager>();
			manager.MovingObject = this;
			manager.active = true;

			level.hero.SetPosition(-1000, -1000);

			var camera = level.storedSprites["Camera"];

			level.cam.setTarget(camera);
			level.cam.fixTarget();
			
			self.Animator.PlayAnimation("liftoff", false);
			Velocity = Geometry.ToVector(50f, Rad.FromDeg(-90f));
			volume = -20f;
			fwooshSound.Play();
			fwooshSound.SetVolume(volume);
		}

		public float targetY {
			get => m_targetY;
			set {
				m_targetY = value;
				// Setting targetY restarts the ease from the current Y with the ratio at 0. Before
				// any assignment, the target is 0.
				lastTargetY = self.Y;
				ratio = 0f;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// With a panSpeed of 0.02, the ratio reaches 1 after 50 ticks.
			ratio += panSpeed;
			y = Tween.ByFunction(lastTargetY, targetY, ratio, Tween.EaseInOutSine);

			if (moveCeiling)
			{
				var aboveLayer = (ShiftableSpriteList) level.layerDictionary["aboveLayer"];
				aboveLayer.OffsetY += 16;

				collideDelay--;
				// After 20 ticks of ceiling movement the smash sound plays once, guarded by
				// collided, and from then on a white flash is requested every tick.
				if (collideDelay <= 0)
				{
					if (!collided)
					{
						AudioManager.PlaySound("RisingRocketCollided", "sndRockSmash3", 4f);
					}

					level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f,0);
					collided = true;
				}
			}

			if (moveBackground)
			{
				var bgLayer = (ShiftableSpriteList) level.layerDictionary["bg"];
				bgLayer.OffsetY += 6;
			}
			
			self.Y = (int)y;
			SetShakeAmount(2f, 2f);
			SpawnFire();
			SpawnFire();
			
			if (self.IsInsideView(level))
			{
				if (!collided)
				{
					// Starting from -20 in steps of 0.5, the volume reaches 4 after 48 in-view
					// ticks.
					volume = Utility.StepTowards(volume, 0.5f, 4f);
					fwooshSound.SetVolume(volume);
				}
				else
				{
					fwooshSound.Stop();
				}
			}
			
			level.storedSprites["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>().SetTime(1440, true);
		}

		public bool moveCeiling, moveBackground;
		public float panSpeed;
		public bool collided;
		
		private readonly GameCue fwooshSound;
		private float ratio, y, lastTargetY, volume;
		private int collideDelay;
		private float m_targetY;
	}
}
