/*
 * Drives a pillar platform that rises while the hero stands on it in hero animation 25 or 26 and
 * is flipped, and that otherwise sinks toward its lower stop. Its position is kept as a float with
 * a velocity and clamped between _minY (the upper stop, the smaller Y) and _maxY (the lower stop).
 * Each tick the position is copied to the sprite's integer Y and to the standing-check band.
 * Reaching a stop plays lock sounds and shakes the pillar, and also the hero when standing on it;
 * reaching _fallY switches for good to a gravity fall. LoadAdditionalContent hands the pillar to
 * an AbyssDeathManager's restart list when one exists, and Restart restores the constructor
 * values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.Movements
{
	public class PlatformPillar : SpriteAnimator, IRestartable
	{
		/// <summary>
		/// These are the constructor values of Y and of the three stops, which Restart copies back.
		/// </summary>
		private int origY;
		private int origMinY;
		private int origMaxY;
		private int origFallY;

		public bool PlayerOnTop { get; private set; }

		private int _minY;
		private int _maxY;
		/// <summary>
		/// int.MaxValue keeps the fall from triggering unless a third argument is given.
		/// </summary>
		private int _fallY = int.MaxValue;
		private int flashDelay;
		/// <summary>
		/// This is how many ticks to wait: 60 after the pillar is set at the lower stop, 180 after
		/// it arrives at the upper stop.
		/// </summary>
		private int fallDelay;
		private float _yPos;
		private float _velocityY;

		private float maxSpinSpeed;
		/// <summary>
		/// A fractional animation frame that velocity advances, so the spin follows the speed and
		/// direction of travel.
		/// </summary>
		private float currentFrame;

		/// <summary>
		/// The band just above the platform top, used to detect the hero standing on it.
		/// </summary>
		private Rectangle _checkRect;

		private TextureSpriteAnimator anims;
		private ShakerMovement shakeMove;
		private AbyssDeathManager abyssManager;

		private bool isFalling;

		private GameCue sndPlatform;

		public PlatformPillar(Level level, TextureSprite self, String[] arguments) : base(level, self)
		{
			_yPos = self.Y;

			// The solid top is 134 pixels wide and 26 tall, centred horizontally, and ends at the
			// sprite's Y.
			self.collisionDefinition = new Rectangle(-67, -26, 134, 26);
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
			self.ObstacleEnabled = true;
			level.AddToObstacleList(self);

			// The band runs from 59 to 34 pixels above the sprite's Y. Later only its Y is
			// refreshed, because the pillar moves only vertically.
			_checkRect.X = self.X - 67;
			_checkRect.Y = self.Y - 34 - 25;
			_checkRect.Width = 134;
			_checkRect.Height = 25;

			// The arguments are: [0] upper stop Y, [1] lower stop Y, optional [2] fall Y, and
			// optional [3] sinking top speed in tenths, so "35" gives 3.5.
			_minY = int.Parse(arguments[0]);
			_maxY = int.Parse(arguments[1]);

			//Optional arguments
			if (arguments.Length > 2) { _fallY = GamedevUtility.Parse.AsInt(arguments[2]); }

			maxSpinSpeed = 3;
			if (arguments.Length > 3) { maxSpinSpeed = Parse.AsFloat(arguments[3]) / 10; }

			anims = new TextureSpriteAnimator(level, self, 1);
			anims.setAnimationDetails(0, 3, -1, 0, 0.12f, -1, "", 0, null);
			anims.active = false;
			anims.Loop = true;

			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			self.AddAnimator(anims);
			currentFrame = 0;

			self.Shader = new FullColorShader(_spriteHandler, Color.White);
			self.Shader.LoadEffect();

			origY = self.Y;
			origMinY = _minY;
			origMaxY = _maxY;
			origFallY = _fallY;

			self.zOrder = -1;

			sndPlatform = new GameCue("platformSpinning");
		}

		public void Restart()
		{
			// This stops the loop sound and clears the motion, so the pillar rests at its original
			// Y. flashDelay, fallDelay and PlayerOnTop keep their current values.
			sndPlatform.Stop();

			isFalling = false;
			_velocityY = 0;
			currentFrame = 0;

			self.Y = origY;
			_yPos = origY;

			_minY = origMinY;
			_maxY = origMaxY;
			_fallY = origFallY;
		}

		public override void LoadAdditionalContent()
		{
			if (level.npcList.ContainsKey("AbyssDeathManager"))
			{
				var deathManager = level.npcList["AbyssDeathManager"].MustGetAnimator<AbyssDeathManager>();
				deathManager.AddToRestartList(this);
			}

			base.LoadAdditionalContent();
		}

		/// <summary>
		/// The new stop takes effect on the next Update. If the pillar is above it, sinking
		/// resumes; if it is below, _yPos is clamped up to it. A stop moved down to or past _fallY
		/// lets the fall trigger.
		/// </summary>
		public void SetNewMaxY(int newMaxY)
		{
			_maxY = newMaxY;
			AudioManager.PlaySound("PlatformPillarStartMoving", "break");
			AudioManager.PlaySound("PlatformPillarBreakStopper", "platformBreak");
			shakeMove.SetShakeAmount(0, 3, false);

			if (PlayerOnTop)
			{
				level.heroMove.SetShakeAmount(0, 3, false);
			}
		}



		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// While flashDelay counts down from 7, the full-colour shader is on, which gives a
			// white flash that ends when the count reaches 0.
			if (flashDelay > 0)
			{
				flashDelay--;
				self.UseEffect = (flashDelay > 0);
			}

			if (isFalling)
			{
				// In free fall, 0.3 is added each tick until velocity reaches at least 12. The
				// stops no longer apply, so the pillar keeps dropping until Restart.
				if (_velocityY < 12) { _velocityY += 0.3f; }

				_yPos += _velocityY;
				self.Y = (int)_yPos;
			}
			else
			{

				if (sndPlatform.IsPlaying())
				{
					if (self.IsInsideView(level))
					{
						sndPlatform.IncreaseVolume(5, 0);
					}
					else
					{
						sndPlatform.DecreaseVolume(1, -96);
					}
				}

				PlayerOnTop = level.hero.collisionRect.Intersects(_checkRect);
				// Lifting needs both the overlap with the band and hero animation 25 or 26. Any
				// other state goes to the sinking branch below.
				if (PlayerOnTop && (level.heroMove.animator.CurrentAnimation == 25 || level.heroMove.animator.CurrentAnimation == 26))
				{
					if (level.hero.IsFlipped)
					{
						// The shake starts only while the hero animation is on frame 0.
						if (level.heroMove.animator.CurrentFrame == 0) { shakeMove.SetShake(2, 0); level.heroMove.SetShakeAmount(2, 0, false); }

						// The hero is held still, and off-screen updating keeps the pillar rising
						// even after it leaves the view.
						level.heroMove.horizontalSpeed = 0;
						self.UpdateOffscreen = true;

						if (_yPos > _minY)
						{
							if (_velocityY > -2)
							{
								// Upward acceleration is 0.025 per tick, down to -2. Pitch follows
								// speed, so a velocity of -1.5 gives a pitch of 0.15.
								_velocityY -= 0.025f;

								if (!sndPlatform.IsPlaying())
								{
									sndPlatform.Play();
									sndPlatform.SetVolume(-16);
								}

								float newPitch = Utility.Abs(_velocityY) * 0.1f;
								sndPlatform.SetPitch(newPitch);
							}
						}
						else if (!shakeMove.Shaking && _yPos <= _minY)
						{
							//Stop Sounds
							if (sndPlatform.IsPlaying()) { sndPlatform.Stop(); }

							// This is the arrival at the upper stop while lifting: the sounds play
							// only when the pillar is visible, but the shakes always happen.
							if (self.IsInsideView(level))
							{
								AudioManager.PlaySound("PlatformPillarReachedLocation", "break");
								AudioManager.PlaySound("PlatformPillarReachedLocation2", "platformLocked");
							}

							shakeMove.SetShakeAmount(0, 3, false);
							level.heroMove.SetShakeAmount(0, 3, false);
						}
					}
					else if (_yPos >= _maxY && !shakeMove.Shaking)
					{
						//Stop Sounds
						if (sndPlatform.IsPlaying()) { sndPlatform.Stop(); }

						// When the hero is not flipped at the lower stop, this delay is set, and
						// the sinking branch counts it down before it accelerates again.
						fallDelay = 60;
						if (self.IsInsideView(level))
						{
							AudioManager.PlaySound("PlatformPillarReachedLocation", "break");
							AudioManager.PlaySound("PlatformPillarReachedLocation2", "platformLocked");
						}

						shakeMove.SetShakeAmount(0, 3, false);
						level.heroMove.SetShakeAmount(0, 3, false);
					}
				}
				else //Platform Movement+
				{
					// When sinking, the pillar waits out any delay, then accelerates by 0.02 per
					// tick up to maxSpinSpeed. Pitch scales with the fraction of top speed, so 1.5
					// out of 3 gives 0.125.
					if (fallDelay > 0) { fallDelay--; }
					else if (_yPos < _maxY)
					{
						//Adjust Speed
						if (_velocityY < maxSpinSpeed) { _velocityY += 0.02f; }

						if (!sndPlatform.IsPlaying())
						{
							sndPlatform.Play();
							sndPlatform.SetVolume(-16);
						}

						float newPitch = (Utility.Abs(_velocityY) / maxSpinSpeed) * 0.25f;
						sndPlatform.SetPitch(newPitch);
					}
				}
				
				_yPos += _velocityY;

				if (Utility.Abs(_velocityY) > 0)
				{
					// The frame moves by a quarter of the velocity per tick and wraps in both
					// directions, so a velocity of -2 steps back half a frame per tick.
					currentFrame += (_velocityY / 4);
					if (currentFrame >= anims.CurrentMaxFrame) { currentFrame = 0; }
					if (currentFrame < 0) { currentFrame = anims.CurrentMaxFrame - 1; }

					anims.CurrentFrame = (int)currentFrame;
				}

				// This clamps at the upper stop. The lock effects play only when the pillar was
				// not moving down and no delay is running; the 180-tick delay then holds it up
				// before it sinks.
				if (_yPos < _minY)
				{
					if (_velocityY <= 0)
					{
						if (fallDelay <= 0)
						{
							if (self.IsInsideView(level))
							{
								AudioManager.PlaySound("PlatformPillarCorrect", "break");
								AudioManager.PlaySound("PlatformPillarReachedLocation2", "platformLocked");
							}
							shakeMove.SetShakeAmount(0, 3, false);
							sndPlatform.Stop();

							if (level.hero.collisionRect.Intersects(_checkRect))
							{
								level.heroMove.SetShakeAmount(0, 3, false);
							}

							fallDelay = 180;
						}
					}

					_velocityY = 0;
					_yPos = _minY;
				}

				//Kill Player
				if (_velocityY < 0 && Collisions.StandingOn(level.hero, self))
				{
					// A rising pillar hurts a hero standing on it with 10000 damage when the hero
					// gravity's CheckTop returns true. The camera is then pointed back at the
					// hero.
					if (level.heroMove.PlayerGravity.CheckTop(null))
					{
						level.heroMove.HurtPlayer(10000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
						level.cam.setTarget(level.hero);
					}
				}

				// This clamps at the lower stop. The effects play only if the pillar arrived
				// moving down, and off-screen updating is switched back off.
				if (_yPos >= _maxY) {
					if (_velocityY > 0)
					{
						self.UpdateOffscreen = false;
						sndPlatform.Stop();
						if (self.IsInsideView(level))
						{
							AudioManager.PlaySound("PlatformPillarCorrect", "break"); 
							AudioManager.PlaySound("PlatformPillarReachedLocation2", "platformLocked");
						}
						shakeMove.SetShakeAmount(0, 3, false);

						if (level.hero.collisionRect.Intersects(_checkRect))
						{
							level.heroMove.SetShakeAmount(0, 3, false);
						}
					}

					_yPos = _maxY;
					_velocityY = 0;
				}

				// The sprite Y and the band follow the float position only after both clamps.
				self.Y = (int)_yPos;
				_checkRect.Y = self.Y - 59;

				// _yPos has already been clamped to _maxY, so this can trigger only when _fallY is
				// not greater than _maxY.
				if (_yPos >= _fallY)
				{
					isFalling = true;
					flashDelay = 7;
					sndPlatform.Stop();
					if (self.IsInsideView(level))
					{
						AudioManager.PlaySound("PlatformPillarLanded", "break");
						AudioManager.PlaySound("PlatformPillarReachedLocation2", "platformLocked");
					}
					shakeMove.SetShakeAmount(0, 3, false);

					if (PlayerOnTop)
					{
						level.heroMove.SetShakeAmount(0, 3, false);
					}
				}
			}
		}	
	}
}
