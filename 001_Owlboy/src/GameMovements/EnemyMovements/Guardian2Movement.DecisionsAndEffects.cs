/*
 * Runs the boss's state machine. Each MakeBadDecisions call advances the current State (Idle,
 * ReadyForEmerge, Emerge, Roar, Burrow, Roam or an attack), and DecideNextMove picks the next
 * state from lastAction, blinking and SecondStage. The RoamStep setter places the head and
 * configures roam for each sweep pattern. RandomizeRoamActions and RandomRoamingAction hand out
 * those patterns from the shuffled roamActions array, sharing roamActionIndex with DecideNextMove.
 * UpdateTimer counts the shared timers down to zero, which several states wait on, and the other
 * helpers spawn rock, rubble, explosion and flame particles and chain the head, neck and hole
 * animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Utility = GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
	public partial class Guardian2Movement : BaseEnemyMovement, IActivatable
	{
		/// <summary>
		/// Advances the current State by one step; most cases only set State, and DecideNextMove or
		/// the next call acts on it.
		/// </summary>
		private void MakeBadDecisions()
		{
			switch (State)
			{
			case Action.Idle:
				DecideNextMove();
				break;
			// Emerge handles snake animation 2: it opens the entry hole once the head crosses the
			// wall line and sprays debris during its first two frames. The guardianHole Visible
			// check keeps PlaceGuardianHole from repeating every frame.
			case Action.Emerge:
				if (snakeAnims.CurrentAnimation == 2)
				{
					snakeAnims.active = true;
					if (OnLeftSide)
					{
						if (self.X > 42936 && !guardianHole.self.Visible)
						{
							PlaceGuardianHole(42940, 1165, 180f);
						}
						if (snakeAnims.CurrentFrame < 2)
						{
							CreateHoleDebris(42960, 1100, 0f);
						}
					}
					else
					{
						if (self.X < 43650 && !guardianHole.self.Visible)
						{
							AudioManager.PlaySound("Guardian2PlaceHole", "guardianPullAway");
							PlaceGuardianHole(43650, 1165, 0f);
						}
						if (snakeAnims.CurrentFrame < 2)
						{
							CreateHoleDebris(43630, 1100, 180f);
						}
					}
				}
				// The first finished emergence always leads to a Roar; later ones return to Idle.
				// When blinking, lastAction becomes Emerge, so DecideNextMove's blinking branch
				// falls through to the cutscene roar.
				if (snakeAnims.AnimationFinished)
				{
					if (!hasRoared)
					{
						State = Action.Roar;
						lastAction = Action.Roar;
						hasRoared = true;
					}
					else
					{
						State = Action.Idle;
					}
					if (blinking)
					{
						lastAction = Action.Emerge;
					}
				}
				break;
			// Counts emergeDelay down while spraying rubble every 3rd tick, rocks every 6th and an
			// explosion every 5th around the emerge point. The defaults are for the right wall;
			// for example emergeAngle 180 aims the rubble between 165 and 195 degrees.
			case Action.ReadyForEmerge:
				{
					emergeDelay--;
					int emergeX = 43610;
					int emergeY = 1137;
					float emergeAngle = 180f;
					if (OnLeftSide)
					{
						emergeX = 42983;
						emergeY = 1137;
						emergeAngle = 0f;
					}
					if (level.ticks % 3u == 0)
					{
						CreateRubbleEffect(emergeX, emergeY, 32f, 8f, 12f, emergeAngle - 15f, emergeAngle + 15f);
					}
					if (level.ticks % 6u == 0)
					{
						CreateRockEffect(emergeX, emergeY, 32f, 6f, 10f, emergeAngle - 15f, emergeAngle + 15f);
					}
					if (level.ticks % 5u == 0)
					{
						Vector2 explosionPos = new Vector2(emergeX, emergeY) + Geometry.ToVector(16f + Utility.Randomize(32f), Geometry.Rad(Utility.Randomize(360f)));
						level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
					}
					// Once the delay runs out, a single frame switches to Emerge with a camera
					// shake and 15 rocks, 15 rubble pieces and 15 explosions.
					if (emergeDelay <= 0)
					{
						State = Action.Emerge;
						level.cam.SetWildShake(24, 0.5f, 3);
						Vector2 emergePoint = new Vector2(emergeX, emergeY);
						for (int l = 0; l < 15; l++)
						{
							CreateRockEffect(emergeX, emergeY, 16f, 4f, 8f, emergeAngle - 35f, emergeAngle + 35f);
							CreateRubbleEffect(emergeX, emergeY, 16f, 6f, 10f, emergeAngle - 35f, emergeAngle + 35f);
						}
						for (int m = 0; m < 15; m++)
						{
							Vector2 explosionPos = emergePoint + Geometry.ToVector(32f + Utility.Randomize(96f), Geometry.Rad(Utility.Randomize(360f)));
							level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
						}
					}
					break;
				}
			case Action.Roar:
				// This condition can hold for several frames, so the isSoundPlaying check keeps
				// the roar from restarting. The frame rate drops to 30 for slow motion and goes
				// back to 60 at snake frame 16, where the snake animation is also halved in speed.
				if (anims.CurrentAnimation == 1 && anims.CurrentFrame == 0 && anims.CurrentLoop == 0)
				{
					if (!AudioManager.isSoundPlaying("sndGuardianRoar"))
					{
						AudioManager.PlaySound("Guardian2Roar", "sndGuardianRoar");
					}
					GameInfo.ScreenManager.SetFrameRate(30f);
				}
				if (snakeAnims.CurrentFrame == 16)
				{
					snakeAnims.setCustomSpeed(0.5f);
					GameInfo.ScreenManager.SetFrameRate(60f);
				}
				if (snakeAnims.AnimationFinished)
				{
					blinking = false;
					State = Action.Idle;
					lastAction = Action.Roar;
					timer = 120;
				}
				break;
			// Burrow effects start only once the head's centre is below y 1142. exitShake makes
			// the big shake and burst happen once per burrow; the RoamStep setter clears it.
			case Action.Burrow:
				if (self.collisionRect.Center.Y > 1142)
				{
					if (!exitShake)
					{
						exitShake = true;
						level.cam.SetWildShake(24, 0.5f, 3);
						for (int j = 0; j < 15; j++)
						{
							CreateRockEffect(self.X, 1170, 16f, 4f, 8f, 235f, 305f);
							CreateRubbleEffect(self.X, 1170, 16f, 6f, 10f, 235f, 305f);
						}
						for (int k = 0; k < 15; k++)
						{
							Vector2 position = new Vector2(self.X, 1170f) + Geometry.ToVector(32f + Utility.Randomize(96f), Geometry.Rad(Utility.Randomize(360f)));
							level.effects.CreateSmallExplosion(position, aboveLayer);
						}
					}
					MaintainBurrowHole(self.X, 1205, 90f);
					CreateHoleDebris(self.X, 1170, -90f);
					// While below ground, a zero timer restarts the camera stir and sets timer to
					// 90, so the stir is reapplied every 90 frames.
					if (timer == 0)
					{
						level.cam.SetStirAmount(4);
						timer = 90;
					}
				}
				if (snakeAnims.AnimationFinished)
				{
					State = Action.Roam;
				}
				break;
			case Action.BreatheFire:
				BreatheFire();
				break;
			case Action.ShootProjectiles:
				ShootProjectiles();
				break;
			case Action.Slam:
				// Runs on every frame spent in Slam, so the gunner is thrown and the hero kept
				// flipped for the whole slam.
				level.heroMove.ThrowGunner(2, 90);
				level.hero.IsFlipped = true;
				SlamAndCheckPickedUp();
				break;
			case Action.Roam:
				// Roam waits for timer to reach zero, which UpdateTimer counts down.
				if (timer == 0)
				{
					Roam();
				}
				break;
			}
		}

		public void BlowAwayHero()
		{
			level.hero.AddAnimator(new HeroBlownAwayByRoar(level, level.hero));
		}

		/// <summary>
		/// Places one pooled rock particle at a random point on a circle of radius posRadius around
		/// (x, y) and launches it at a random speed and angle within the given ranges, in degrees.
		/// When the pool returns no sprite, nothing is spawned.
		/// </summary>
		private void CreateRockEffect(int x, int y, float posRadius, float minSpeed, float maxSpeed, float minAngle, float maxAngle)
		{
			Vector2 spawnPos = new Vector2(x, y) + Geometry.ToVector(posRadius, Geometry.Rad(Utility.Randomize(360)));
			float speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
			float angle = minAngle + Utility.Randomize(maxAngle - minAngle);
			Vector2 launchVelocity = Geometry.ToVector(speed, Geometry.Rad(angle));
			Option<ReuseSprite> option = rockPool.PlaceParticle(spawnPos, aboveLayer);
			if (option.HasValue)
			{
				ParticleMovement particleMovement = option.Value.MustGetAnimator<ParticleMovement>();
				particleMovement.hspeed = launchVelocity.X;
				particleMovement.vspeed = launchVelocity.Y;
				// Gravity force is seeded from the initial vertical speed; rotation is a random
				// spin of up to 10 either way.
				particleMovement.grav.force = particleMovement.vspeed;
				particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
			}
		}

		/// <summary>
		/// Same as CreateRockEffect, but draws from rubblePool.
		/// </summary>
		private void CreateRubbleEffect(int x, int y, float posRadius, float minSpeed, float maxSpeed, float minAngle, float maxAngle)
		{
			Vector2 spawnPos = new Vector2(x, y) + Geometry.ToVector(posRadius, Geometry.Rad(Utility.Randomize(360)));
			float speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
			float angle = minAngle + Utility.Randomize(maxAngle - minAngle);
			Vector2 launchVelocity = Geometry.ToVector(speed, Geometry.Rad(angle));
			Option<ReuseSprite> option = rubblePool.PlaceParticle(spawnPos, aboveLayer);
			if (option.HasValue)
			{
				ParticleMovement particleMovement = option.Value.MustGetAnimator<ParticleMovement>();
				particleMovement.hspeed = launchVelocity.X;
				particleMovement.vspeed = launchVelocity.Y;
				particleMovement.grav.force = particleMovement.vspeed;
				particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
			}
		}

		/// <summary>
		/// While headFlameTimer is positive, it shakes the head and on even ticks fires three flame
		/// sprites at about -120, -125 and -130 degrees, each with 0 to 9 degrees of random spread.
		/// It also sends a burst of pixel sparks from every head shot point.
		/// </summary>
		private void CheckHeadFlameEffect()
		{
			if (headFlameTimer <= 0)
			{
				return;
			}
			SetShakeAmount(4f, 4f, true);
			if (headFlameTimer % 2 == 0)
			{
				CreatePropulsionParticle(0, 0f - Utility.ToRadians(120) + Utility.ToRadians(GameInfo.random.Next(10)));
				CreatePropulsionParticle(1, 0f - Utility.ToRadians(125) + Utility.ToRadians(GameInfo.random.Next(10)));
				CreatePropulsionParticle(2, 0f - Utility.ToRadians(130) + Utility.ToRadians(GameInfo.random.Next(10)));
				List<Color> colors = new List<Color>
				{
					new Color(255, 255, 128),
					new Color(255, 128, 0),
					new Color(255, 255, 255)
				};
				for (int i = 0; i < headShotPoints.Length; i++)
				{
					Point point = headShotPoints[i];
					// Shot point X offsets are negated so the sparks leave on the opposite side of
					// the head's origin, matching CreatePropulsionParticle's self.X - point.X.
					int mirroredX = -point.X;
					PixelParticleEffect pixelParticleEffect = new PixelParticleEffect(level, self.X + mirroredX, self.Y + point.Y, Utility.ToRadians(-120 + i * 5));
					pixelParticleEffect.Amount = 2;
					pixelParticleEffect.OffsetAngle = 30f;
					pixelParticleEffect.Colors = colors;
					pixelParticleEffect.GravityForce = 0f;
					pixelParticleEffect.MinSpeed = 5f;
					pixelParticleEffect.MaxSpeed = 7f;
					pixelParticleEffect.FadeOut = 0.03f;
					pixelParticleEffect.Layer = level.layerDictionary["aboveLayer"];
					pixelParticleEffect.Create();
				}
			}
		}

		/// <summary>
		/// Shakes the camera, swaps the rock gate sound for the emerge sounds and places 15
		/// explosions within 32 to 128 pixels of currentEffectPos.
		/// </summary>
		private void EmergeEffect()
		{
			level.cam.SetWildShake(24, 1f, 3);
			AudioManager.stopSound("rockGate");
			AudioManager.PlaySound("Guardian2Noise", "sndGuardianReadyJump");
			AudioManager.PlaySound("Guardian2EmergeEffect", "guardianPullAway");
			for (int i = 0; i < 15; i++)
			{
				Vector2 position = currentEffectPos + Geometry.ToVector(32f + Utility.Randomize(96f), Geometry.Rad(Utility.Randomize(360f)));
				level.effects.CreateSmallExplosion(position, aboveLayer);
			}
		}

		/// <summary>
		/// Builds one animated fire sprite at head shot point index and gives it a
		/// Guardian2FireBreath that doesn't hurt the hero and flies at 6 to 6.5 under gravity,
		/// fading over 40 frames.
		/// </summary>
		private void CreatePropulsionParticle(int index, float shotAngle)
		{
			TextureSprite textureSprite = new TextureSprite(_spriteHandler, 55, 55, "levels\\level2\\molt-fire");
			textureSprite.SpriteRenderer.loadTexture();
			Point point = headShotPoints[index];
			Vector2 offset = Utility.AsVector2(point);
			float angle = Geometry.ToAngle(offset);
			// Rotates the shot point offset by 180 degrees minus the head angle (radians) so the
			// flame starts at the point's current place on the turned head.
			Vector2 rotatedOffset = Geometry.ToVector(offset.Length(), angle + (Geometry.Rad(180) - self.angle));
			point = Utility.AsPoint(rotatedOffset);
			textureSprite.X = self.X - point.X;
			textureSprite.Y = self.Y + point.Y;
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			textureSprite.angle = shotAngle;
			textureSprite.SendToFront = true;
			TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(level.sprites, 1);
			textureSpriteAnimator.setAnimationDetails(0, 9, 0, 0, 0.05f, -1, "");
			textureSpriteAnimator.active = true;
			textureSprite.AddAnimator(textureSpriteAnimator);
			// A horizontally flipped head gives a vertically flipped flame, since the flame sprite
			// is rotated to shotAngle.
			if (self.flipped.HasFlag(SpriteEffects.FlipHorizontally))
			{
				textureSprite.flipped = SpriteEffects.FlipVertically;
			}
			float flySpeed = (float)(GameInfo.random.NextDouble() * 0.5) + 6f;
			// The flight direction is shotAngle plus the head angle minus pi, so it is relative to
			// where the head points.
			Guardian2FireBreath guardian2FireBreath = new Guardian2FireBreath(level, 600, 5, flySpeed, shotAngle + self.angle - Geometry.Rad(180), textureSprite);
			guardian2FireBreath.HurtHero = false;
			guardian2FireBreath.ApplyGravity = true;
			guardian2FireBreath.FadeOutTime = 40;
			textureSprite.AddAnimator(guardian2FireBreath);
			FlameParticleMovement component = new FlameParticleMovement(level.sprites, textureSpriteAnimator, guardian2FireBreath);
			textureSprite.AddAnimator(component);
			level.layerDictionary["lavalayer"].AddSprite(textureSprite);
		}

		/// <summary>
		/// In snake animation 6, the burrow hole and debris are kept up while the head is below y
		/// 1182 and the first neck part is still above it, meaning the body straddles the ground
		/// line. At frame 15 the animation drops to half speed.
		/// </summary>
		private void CheckCurrentAnimation()
		{
			int currentAnimation = snakeAnims.CurrentAnimation;
			if (currentAnimation == 6 && self.Y > 1182 && neckParts[0].Y < 1182)
			{
				MaintainBurrowHole(self.X, 1200, 90f);
				CreateHoleDebris(self.X, 1200, -90f);
			}
			if (currentAnimation == 6 && snakeAnims.CurrentFrame == 15)
			{
				snakeAnims.setCustomSpeed(0.5f);
			}
		}

		/// <summary>
		/// Chains head animations: 0 goes to 1, and 1 goes to 2 unless breathing fire, which keeps
		/// the head on 1. Animations 2 and 3 return to 0, show the tumour and stop the animator.
		/// Animation 5 resets every neck part and the overlay to animation 0.
		/// </summary>
		private void CheckAnimationFinished()
		{
			if (anims.AnimationFinished)
			{
				int currentAnimation = anims.CurrentAnimation;
				switch (currentAnimation)
				{
				case 0:
					anims.setAnimation(1);
					break;
				case 1:
					if (State != Action.BreatheFire)
					{
						anims.setAnimation(2);
					}
					break;
				case 2:
				case 3:
					anims.setAnimation(0, force: true);
					tumour.Hide = false;
					anims.active = false;
					break;
				case 5:
				{
					foreach (TextureSprite neckPart in neckParts)
					{
						if (neckPart.Animator != null)
						{
							neckPart.Animator.PlayAnimation(0);
						}
					}
					anims.PlayAnimation(0);
					headOverlay.Animator.PlayAnimation(0);
					break;
				}
				}
			}
			if (guardianHole.AnimationFinished)
			{
				int currentAnimation = guardianHole.CurrentAnimation;
				if (currentAnimation != 0)
				{
					if (currentAnimation == 1)
					{
						guardianHole.self.Visible = false;
					}
				}
				else
				{
					// The entry hole stays open (animation 0) until no neck part overlaps it; then
					// it plays animation 1 to close and is hidden when that ends.
					Rectangle collisionRect = guardianHole.self.DestinationRect;
					if (!neckParts.Any((TextureSprite part) => collisionRect.Intersects(part.DestinationRect)))
					{
						guardianHole.PlayAnimation(1);
					}
				}
			}
			if (guardianExitHole.AnimationFinished && guardianExitHole.CurrentAnimation == 1)
			{
				guardianExitHole.self.Visible = false;
			}
			// When holeFadeDelay reaches zero the exit hole starts closing. The CurrentAnimation
			// check stops animation 1 from being restarted on later frames, since the delay stays
			// at zero.
			if (holeFadeDelay == 0 && guardianExitHole.CurrentAnimation != 1)
			{
				guardianExitHole.PlayAnimation(1);
			}
		}

		/// <summary>
		/// Hurts the hero when the hero's centre is within half a neck part's height of that part's
		/// centre. The anchor and head are excluded, as are the whole Slam state and snake
		/// animation 5 after frame 5.
		/// </summary>
		private void CheckCollisions()
		{
			foreach (TextureSprite neckPart in neckParts)
			{
				TextureSprite hero = level.hero;
				if (neckPart != anchor && neckPart != self && State != Action.Slam && (snakeAnims.CurrentAnimation != 5 || snakeAnims.CurrentFrame <= 5) && Geometry.PointDistance(neckPart.X, neckPart.Y, hero.X, hero.CenterY) < neckPart.Height / 2f)
				{
					level.heroMove.HurtPlayer(20, true, false, true, 30, neckPart, 30, 0, 0, 0, false, "sndHit", false);
				}
			}
		}

		/// <summary>
		/// Matches only if the sprite's Texture holds the body path in lowercase.
		/// </summary>
		private bool IsNeckPart(TextureSprite spr)
		{
			return spr.Texture == "levels\\dungeon2\\sprGuardianBody_61x104".ToLowerInvariant();
		}

		/// <summary>
		/// Counts each timer down and stops at zero. Callers test for exactly zero, so letting a
		/// timer go negative would stall them.
		/// </summary>
		private void UpdateTimer()
		{
			if (timer > 0)
			{
				timer--;
			}
			if (holeFadeDelay > 0)
			{
				holeFadeDelay--;
			}
			if (flashingDelay > 0)
			{
				flashingDelay--;
			}
			if (reflectFlash > 0)
			{
				reflectFlash--;
			}
			if (headFlameTimer > 0)
			{
				headFlameTimer--;
			}
		}

		private void ResetAnchorPoint()
		{
			anchor.SetPosition(currentAnchor);
		}

		/// <summary>
		/// Stirs the camera and keeps the rock spawner running for activeFor frames, 120 by
		/// default.
		/// </summary>
		private void MakeTremor(int activeFor = 120)
		{
			level.cam.SetStirAmount(3);
			rockSpawner.ActiveFor(activeFor);
		}

		/// <summary>
		/// While blinking, the side and last action decide: on the left it burrows; on the right
		/// after a burrow it re-emerges on the right; otherwise it roars with cutscene bars.
		/// </summary>
		private void DecideNextMove()
		{
			if (blinking)
			{
				if (OnLeftSide)
				{
					State = Action.Burrow;
					lastAction = Action.Burrow;
				}
				else if (lastAction == Action.Burrow)
				{
					OnLeftSide = false;
					State = Action.ReadyForEmerge;
					EmergeEffectTimer = 0;
				}
				else
				{
					level.CutsceneManager.RequestCutsceneBars("guardian2");
					State = Action.Roar;
				}
				return;
			}
			switch (lastAction)
			{
			// After a roar it waits for timer (120 when the roar ends), then burrows in the first
			// stage or slams in the second.
			case Action.Roar:
				if (timer != 0)
				{
					break;
				}
				if (!SecondStage)
				{
					State = Action.Burrow;
				}
				else
				{
					State = Action.Slam;
				}
				break;
			case Action.Slam:
				State = Action.Burrow;
				break;
			case Action.Roam:
			// Steps cyclically through idleActions, wrapping to 0 after the last entry. In the
			// second stage a Burrow entry becomes Slam. This shares roamActionIndex with
			// RandomRoamingAction.
			case Action.BreatheFire:
			case Action.ShootProjectiles:
				roamActionIndex++;
				if (roamActionIndex > idleActions.Length - 1)
				{
					roamActionIndex = 0;
				}
				State = idleActions[roamActionIndex];
				if (SecondStage && State == Action.Burrow)
				{
					State = Action.Slam;
				}
				break;
			case Action.Burrow:
				break;
			}
		}

		/// <summary>
		/// Each sweep pattern puts the head at its start point with a fixed angle, speed and turn
		/// rate. It also raises roamDelay to 30 when it isn't positive.
		/// </summary>
		private RoamingAction RoamStep
		{
			get
			{
				return m_roamStep;
			}
			set
			{
				exitShake = false;
				switch (value)
				{
				case RoamingAction.VerticalCut:
					if (roamDelay <= 0)
					{
						roamDelay = 30;
					}
					roam.ResetDistanceMeasure();
					roam.TurnSpeed = 0.02f;
					self.Y = 120;
					self.X = roomRect.Center.X;
					roam.SetAngleInstant(90f);
					roam.SetSpeedInstant(7f);
					break;
				case RoamingAction.WaveFromAbove:
					if (roamDelay <= 0)
					{
						roamDelay = 30;
					}
					foreach (TextureSprite neckPart in neckParts)
					{
						neckPart.flipped = SpriteEffects.None;
					}
					TurnUp();
					anims.PlayAnimation(5);
					level.cam.SetStirAmount(4);
					roam.ResetDistanceMeasure();
					roam.TurnSpeed = 0.02f;
					roam.SetSpeedInstant(6f);
					roam.SetAngleInstant(90f);
					self.X = roomRect.X + 100;
					self.Y = roomRect.Y - 700;
					break;
				case RoamingAction.WaveFromBelow:
					if (roamDelay <= 0)
					{
						roamDelay = 30;
					}
					foreach (TextureSprite neckPart in neckParts)
					{
						neckPart.flipped = SpriteEffects.None;
					}
					TurnUp();
					anims.PlayAnimation(5);
					level.cam.SetStirAmount(4);
					roam.SetSpeedInstant(9f);
					roam.TargetSpeed = 9f;
					roam.TurnSpeed = 0.035f;
					self.X = 43564;
					self.Y = 1906;
					roam.SetAngleInstant(-90f);
					roam.ResetDistanceMeasure();
					break;
				case RoamingAction.HorizontalCut:
					if (roamDelay <= 0)
					{
						roamDelay = 30;
					}
					self.flipped = SpriteEffects.FlipVertically;
					foreach (TextureSprite neckPart in neckParts)
					{
						neckPart.flipped = SpriteEffects.FlipVertically;
					}
					level.cam.SetStirAmount(4);
					roam.ResetDistanceMeasure();
					roam.TurnSpeed = 0.02f;
					waveMove.Offset = 300f;
					self.Y = roomRect.Y + 100;
					self.X = 42350;
					roam.SetAngleInstant(0f);
					roam.SetSpeedInstant(8f);
					break;
				}
				// The warning effect fires 90 frames and the emergence 60 frames after roamDelay;
				// for example, roamDelay 0 becomes 30, giving 120 and 90. Setting None leaves
				// roamDelay and EmergeEffectTimer as they were.
				roamWarningEffectDelay = roamDelay + 90;
				if (value != RoamingAction.None)
				{
					EmergeEffectTimer = roamDelay + 60;
				}
				// A changed step while blinking cancels the sweep and re-emerges on the other wall
				// at once.
				if (m_roamStep != value && blinking)
				{
					OnLeftSide = !OnLeftSide;
					State = Action.ReadyForEmerge;
					EmergeEffectTimer = 0;
					lastAction = Action.Roam;
				}
				m_roamStep = value;
			}
		}

		private int EmergeEffectTimer
		{
			get
			{
				return emergeEffectTimer;
			}
			set
			{
				emergeEffectTimer = value;
			}
		}

		/// <summary>
		/// Resets the index and reshuffles the sweep order for a new round of roaming.
		/// </summary>
		private void RandomizeRoamActions()
		{
			roamActionIndex = 0;
			Utility.Shuffle(roamActions);
			int noneIndex = 0;
			for (int i = 0; i < roamActions.Length; i++)
			{
				if (roamActions[i] == RoamingAction.None)
				{
					noneIndex = i;
					break;
				}
			}
			// Move whichever entry is None into slot 2, so after every shuffle the third roam step
			// is the one that sends the serpent back underground. If roamActions has no None, noneIndex
			// stays 0 and slot 0 is swapped with slot 2.
			Utility.Swap(roamActions, noneIndex, 2);
		}

		/// <summary>
		/// Returns the step at roamActionIndex and then advances it. An index past the array end
		/// reads as None (through OrElse). With None at slot 2, the first two calls give sweeps and
		/// the third flips OnLeftSide and starts ReadyForEmerge.
		/// </summary>
		private RoamingAction RandomRoamingAction()
		{
			Option<RoamingAction> maybe = Option.GetMaybe(roamActions, roamActionIndex);
			RoamingAction result = maybe.OrElse(RoamingAction.None);
			if (result == RoamingAction.None)
			{
				OnLeftSide = !OnLeftSide;
				State = Action.ReadyForEmerge;
				lastAction = Action.Roam;
				EmergeEffectTimer = 0;
			}
			roamActionIndex++;
			return result;
		}

	}
}
