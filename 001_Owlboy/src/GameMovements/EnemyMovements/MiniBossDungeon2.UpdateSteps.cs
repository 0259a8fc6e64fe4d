/*
 * Per-tick update steps for a two-stage dungeon miniboss: a multi-part arm that aims at the hero
 * and can stick into shock plugs, a lightning shield that reflects bullets, chase sparks,
 * fractional horizontal jump motion, contact damage, hand pickups plugged into sockets, and a
 * timed defeat sequence. The steps share boss-wide fields such as attachedPlug, plugAttachedTime,
 * armAnimFrame, animTimer, timer, anchorTarget and xSpeed, so one step's writes steer the others.
 * For example, attaching a plug in the arm step switches that step into its tug-and-shock branch,
 * and the final shock hands control back by clearing attachedPlug and setting timer. The nested
 * LightningShield is a self-contained animator that owns its sound cue and can schedule its own
 * destruction.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public partial class MiniBossDungeon2 : BaseEnemyMovement, IRastaDaggerHitable
	{
        private partial class RageJump : SpriteAnimator
        {
            private const int MaxJumps = 7;
            private readonly TextureSpriteAnimator anims;
            private readonly MiniBossDungeon2 boss;
            private readonly int midPoint;
            private int startX;
            private int targetX;
            private int jumpDelay;
            private int jumpTimes;
            private int origY;
            private float ratio;

            public bool Completed;
            public bool Started;

            /// <summary>
            /// Starts inactive with a 60-tick jump delay and a ratio of 1; it reuses the boss's
            /// body animator rather than creating its own.
            /// </summary>
            public RageJump(Level level, TextureSprite self, MiniBossDungeon2 boss, int midPoint) : base(level, self)
            {
                this.boss = boss;
                this.midPoint = midPoint;

                anims = boss.BossAnims;

                jumpDelay = 60;
                ratio = 1;

                active = false;
            }

            /// <summary>
            /// Captures the sprite's current Y as the baseline height before marking the rage jump
            /// as started.
            /// </summary>
            public void Start()
            {
                origY = self.Y;
                Started = true;
            }
        }

        /// <summary>
        /// Shield sprite around the boss; it starts its spark cue and keeps that cue's volume tied
        /// to the shield's state, plus the charge-loop song volume. A positive ticksBeforeFade
        /// makes it destroy itself after that many ticks; zero or less keeps it alive until
        /// something else destroys it.
        /// </summary>
        private class LightningShield : SpriteAnimator
        {
            private readonly MiniBossDungeon2 miniboss;
            private readonly GameCue lightningShieldSound;
            private int ticksBeforeFade;
            private float appearRatio;

            public LightningShield(Level level, TextureSprite self, MiniBossDungeon2 miniboss, bool goToNextAnimation, int ticksBeforeFade) : base(level, self)
            {
                this.ticksBeforeFade = ticksBeforeFade;
                this.miniboss = miniboss;

                self.setOriginBottom();
                self.CreateAnimations(level, 2);
                // The first animation chains into the second only when goToNextAnimation is set;
                // otherwise -1 means it does not chain.
                self.DefineAnimation(6, 0, 0, 0.06f, goToNextAnimation ? 1 : -1);
                self.DefineAnimation(6, -1, 0, 0.06f, -1);
                self.Animator.PlayAnimation(0);

                self.Alpha = 0.9f;

                lightningShieldSound = new GameCue("mibossSparks");
                // Starts at -96 so the cue is inaudible until the first Update sets a real volume.
                lightningShieldSound.Play(-96f);

            }

            /// <summary>
            /// Each tick sets the volume, counts down to self-destruction, and eases the scale in.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);

                var minVolume = -20f;
                var maxVolume = 8f;

                if (ticksBeforeFade > 0 && ticksBeforeFade <= 60)
                {
                    // Volume ramps from maxVolume down to -96 over the last 30 ticks; between 60
                    // and 31 ticks left the ratio is held at 0, so the volume stays at
                    // maxVolume.
                    var stepRatio  = Utility.Clamp(1f - ticksBeforeFade / 30f, 0, 1);
                    // Example: with 15 ticks left, stepRatio is 0.5, so the volume is halfway
                    // between 8 and -96, which is -44.
                    var volume = Tween.ByFunction(maxVolume, -96f, stepRatio, Tween.LinearTween);

                    lightningShieldSound.SetVolume(volume);
                    AudioManager.SetSongVolume("sndBulletChargeLoop", volume);
                }
                else
                {
                    // Outside the fade window the volume follows the parent's alpha linearly:
                    // alpha 0 gives -20, alpha 0.5 gives -6, alpha 1 gives 8.
                    var volumeRatio = minVolume + (maxVolume-minVolume) * parent.Alpha;

                    lightningShieldSound.SetVolume(volumeRatio);
                    AudioManager.SetSongVolume("sndBulletChargeLoop", volumeRatio);
                }

                // The counter only runs when it started positive. The sprite is destroyed on the
                // tick it reaches zero, which triggers the ring of sparks in OnDestroy.
                if (ticksBeforeFade > 0)
                {
                    ticksBeforeFade--;
                    if (ticksBeforeFade <= 0)
                    {
                        self.destroy();
                    }
                }

                // appearRatio moves toward 1 in steps and drives a snap-out tween, so the shield
                // pops from 0.9 scale to slightly past 1 and settles at 1.
                appearRatio = appearRatio.StepTowards(0.15f, 1);
                var size = Tween.ByFunction(0.9f, 1f, appearRatio, new Tween.SnapOut(1.1f));

                self.SetScale(size);
            }

            public override void OnDestroy(Sprite parent)
            {
                base.OnDestroy(parent);

                // 40 sparks placed every 9 degrees on a circle of half the sprite width around its
                // position; then both sounds started by the constructor are stopped.
                var center = self.Pos;
                const int arcs = 40;
                for (var i = 0; i < arcs; i++)
                {
                    const int arcSize = 360 / arcs;
                    var arc = arcSize * i;
                    var target = Geometry.ToVector(self.Width / 2, Rad.FromDeg(arc));

                    miniboss.CreateShieldSparkEffect(center + target);
                };

                lightningShieldSound.Stop();
                AudioManager.stopSound("sndBulletChargeLoop");
            }
        }

		/// <summary>
		/// Runs the arm animator, then does one of two things: it aims the arm at the hero within a
		/// cone and checks for plug contact, or, once a plug is held, drives the tug, stretch,
		/// wiggle and shock timeline. It finishes by advancing the shared flicker frame that every
		/// arm part displays.
		/// </summary>
		private void UpdateArmAnimations()
		{
			ArmAnims.Update(self);
			// armAnimFrame = 1 starts the three-step flicker below. It triggers at StretchUp frame
			// 9 and at StiffToOpen frame 18, the only integer between 17 and 19.
			if (ArmAnims.active)
			{
				foreach (var part in armParts)
				{
					if (part.Animator != null)
					{
						if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp && ArmAnims.CurrentFrame == 9)
						{
							armAnimFrame = 1;
						}

						if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StiffToOpen &&
						    ArmAnims.CurrentFrame > 17 && ArmAnims.CurrentFrame < 19)
						{
							armAnimFrame = 1;
						}
					}
				}
			}
			else
			{
                foreach (var part in armParts)
                {
                    if (part.Animator != null)
                    {
                        if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp)
                        {
                            part.Animator.CurrentFrame = 0;
                        }
                    }
                }
            }

			// Precedence makes this (active and StiffToOpen) or attachedPlug is set, so a held
			// plug keeps this branch running even after the arm animator stops.
			if (ArmAnims.active && ArmAnims.CurrentAnimation == (int)ArmAnimations.StiffToOpen || attachedPlug != null)
			{
				var isAttached = attachedPlug != null;
				if (!isAttached)
				{
					var isFlipped = ArmAnims.Flipped;
					var arm = armParts[0];
					var armAngle = Rad.Direction(arm.Pos, level.hero.Pos);
					// The aim tracks the hero up to frame 10, then holds its last value for the
					// rest of the animation.
					aimAngle = ArmAnims.CurrentFrame > 10 ? aimAngle : armAngle;

					// Aim is clamped to a cone around straight down. Unflipped that is 210 degrees
					// with limits 150 to 240; flipped it is -30 degrees with limits -60 to 30.
					var downAngle = isFlipped ? Rad.FromDeg(-30 ) : Rad.FromDeg(210);
					var leftAngleFromDown = Rad.FromDeg(isFlipped ? -30 : -60);
					var rightAngleFromDown = Rad.FromDeg(isFlipped ? 60 : 30);

					var leftAngle = downAngle + leftAngleFromDown;
					var rightAngle = downAngle + rightAngleFromDown;

					if (aimAngle < leftAngle)
					{
						aimAngle = leftAngle;
					}

					if (aimAngle > rightAngle)
					{
						aimAngle = rightAngle;
					}

					// Every part is rotated about armParts[0] by the offset between the clamped
					// aim and straight down, and the same amount is added to its angle.
					// armParts[0] itself has zero length from the pivot, so only its angle
					// changes.
					var changedAngle = (float) (aimAngle - downAngle);

					foreach (var part in armParts)
					{
						var dir = part.Pos - arm.Pos;
						var dist = dir.Length();
						var partAngle = dir.GetAngle();
						var newDir = Geometry.ToVector(dist, partAngle + changedAngle);
						part.SetPosition(arm.Pos + newDir);
						part.angle += (float) changedAngle;
					}

					// The first visible arm part touching a free plug sticks: the plug is
					// recorded, the attach clock resets, and the arm animation freezes on frame
					// 17. The boss X and the shoulder offset are stored so the tug can be measured
					// from them. A plug that already has a hand only breaks the plug loop for the
					// current part, so later parts are still tested.
					foreach (var arrow in armParts)
					{
						foreach (var plug in plugs)
						{
							if (plug.self.CollidesWith(arrow))
							{
								if (plug.HasAHandStuckInIt)
								{
									break;
								}
								AudioManager.PlaySound("MinibossGetsStuckInPlug", "midbossArmStuck");
								plug.HitWithHand();
								attachedPlug = plug;
								plugAttachedTime = 0;
								ArmAnims.FreezeFrame = 17;

								tugStartX = Boss.X;
								shoulderDistX = arm.X - Boss.X;
								break;
							}
						}
					}
				}
				else
				{
					var arm = armParts[0];

					// The boss is yanked toward the plug around ticks 40 and 80. Example: at tick
					// 35 the closest distance is 5, the ratio is 0.5, and the boss sits at an
					// eased half JumpHeight. At tick 40 it is at full JumpHeight, and at ticks 50
					// to 70 the distance clamps to 10, so the offset is 0.
					var firstShockFrame = 40;
					var secondShockFrame = 80;
					var shockDuration = 10;
					var distToFirst = (plugAttachedTime - firstShockFrame).Abs();
					var distToSecond = (plugAttachedTime - secondShockFrame).Abs();
					var closestDistance = Math.Min(distToFirst, distToSecond);

					if (plugAttachedTime == ShockDelay)
					{
						AudioManager.PlaySound("ShockPlugShock", "midbossElectroArm");
					}

					var clampedMin = Utility.Clamp(closestDistance.Abs(), 0, shockDuration);
					var tuggingRatio = 1f - (clampedMin / (float)shockDuration);
					var tuggingOffset = Tween.ByFunction(0, JumpHeight, tuggingRatio, Tween.EaseOutSine);

					// The offset is mirrored when the boss faces the other way, and the arm root
					// is moved with the body so the shoulder offset captured at attach time is
					// kept.
					var newTugging = Boss.IsFlipped ? -tuggingOffset : tuggingOffset;
					Boss.X = (int)(tugStartX + newTugging);
					arm.X = Boss.X + shoulderDistX;

					var plug = attachedPlug.self;
					var dir = Rad.Direction(arm.Pos, plug.Pos);
					// The arm is laid out as a straight line toward the plug, stretched JumpHeight
					// past it. Part i sits at i/(Length-2) of that length, so with 10 parts part 8
					// sits at the full length and part 9 at 1.125 of it.
					var dist = arm.DistanceTo(plug) + JumpHeight;
					var armDir = dir + Rad.Pi;
					for (var i = 0; i < armParts.Length; i++)
					{
						var part = armParts[i];
						var ratio = i / (float)(armParts.Length - 2);
						var relative = Geometry.ToVector(dist * ratio, dir);
						var frameOffset = armParts.Length - 1 - i;
						// Each part swells up to 1.7 times its scale when the attach clock is
						// nearest 180 + 2 × (Length-1-i), so the bulge runs from the last part
						// toward the root. It falls off linearly over JumpHeight ticks either
						// side.
						var wiggleTime = 180 + 2 * frameOffset;
						var distance = Geometry.Distance(wiggleTime, plugAttachedTime);
						var appear = Utility.Clamp((JumpHeight - distance) / JumpHeight, 0, 1);
						var randNum = i > 4 ? 4 : 2;

						// Parts beyond index 4 jitter by 4 and the rest by 2 while the flicker is
						// on; with armAnimFrame at 0 they hold a fixed offset of half that.
						part.offsetX = armAnimFrame != 0 ? Utility.Randomize(randNum) : randNum / 2;
						part.offsetY = armAnimFrame != 0 ? Utility.Randomize(randNum) : randNum / 2;
						part.SetPosition(arm.Pos + relative);
						part.angle = (float)armDir;
						part.SetScale(1 + 0.7f * appear);
					}

					// Example: with 10 parts the final shock lands at tick 201. The arm is hidden
					// and released, the boss plays shocked, and dust and blobs burst from each
					// part. If every plug then has a hand, all plugs shock and the shock event
					// starts; otherwise only this plug does.
					var finalWiggle = 180 + 3 * (armParts.Length - 3);
					if (plugAttachedTime == finalWiggle)
					{
						ArmAnims.SetPartsAlpha(0);
						ArmAnims.FreezeFrame = -1;
						ArmAnims.active = false;
						BossAnims.PlayAnimation("shocked");
						foreach (var part in armParts)
						{
							part.offsetX = 0;
							part.offsetY = 0;
							level.effects.CreateDustEffect(part.X, part.Y, 1, self.Layer.AssertNonNull(), 0.005f, -1, -3, -2, 2, 1, 1);

							MinibossTakeDamageMovement.CreateBlobs(level, 2, part, -Geometry.Rad(BaseDarkness), 180, null, null, null, 2, 100);
						}

						var allHaveHands = true;
						foreach (var shockPlug in plugs)
						{
							allHaveHands &= shockPlug.HasAHand();
						}

						if (allHaveHands)
						{
							// Clearing attachedPlug here ends the attached branch on the next
							// tick, so the return-from-shock step below is reached only in the
							// single-plug case.
							attachedPlug = null;
							foreach (var p in plugs)
							{
								p.Shock();
							}
							StartEvent(@"Dungeon2\minibossShock");
						}
						else
						{
							attachedPlug.Shock();
						}
					}

					// 60 ticks after the shock the boss recovers, the plug goes back to its filled
					// idle look, and timer is set to 60.
					if (plugAttachedTime == finalWiggle + 60)
					{
						BossAnims.PlayAnimation("returnFromShock");
						attachedPlug.PlayFilledNonShocking();
						attachedPlug = null;
						timer = 60;
					}

					if (plugAttachedTime > 300)
					{
						plugAttachedTime = 0;
					}

					// Past ShockDelay, a finished flicker (frame 0) is restarted every tick, so
					// the arm keeps flickering while the plug shows its shock animation.
					if (plugAttachedTime > ShockDelay && armAnimFrame == 0)
					{
						armAnimFrame = 1;

						if (attachedPlug != null)
						{
							attachedPlug.PlayFilledShockAnimation();
						}
					}

					Hand.Alpha = 0;
					// The clock is advanced last, so every check above sees the same value for
					// this tick.
					plugAttachedTime++;
				}
			}

			// Every 5 ticks the flicker moves 1 → 2 → 0 and then stays at 0 until something sets
			// it back to 1. While it rests at 0, an attached plug is shown in its non-shocking
			// state.
			if (animTimer % 5 == 0)
			{
				if (armAnimFrame > 0)
				{
					armAnimFrame = armAnimFrame == 1 ? 2 : 0;
				}
				else
				{
					if (attachedPlug != null)
					{
						attachedPlug.PlayFilledNonShocking();
					}
				}
			}

			foreach (var part in armParts)
			{
				if(part.Animator != null)
					part.Animator.CurrentFrame = armAnimFrame;
			}

			if (hatMovement.Grabbed)
			{
				Hand.Animator.PlayAnimation(1);
			}
			else
			{
				Hand.Animator.setAnimation(0);
				Hand.Animator.active = false;
			}

			animTimer++;
		}

		/// <summary>
		/// After 160 ticks with sparks waiting, one spark is released every 30 ticks, the first at
		/// tick 180. The timer pauses while the boss is shocked and resets only once the list is
		/// empty.
		/// </summary>
		private void UpdateChaseSparks()
		{
			if (BossAnims.CurrentAnimation == (int)Dungeon2Miniboss.Shocked)
			{
				return;
			}

			if (chaseSparks.Count > 0)
			{
				chaseSparkTimer++;
				if (chaseSparkTimer > 160 && chaseSparkTimer % 30 == 0)
				{
					var ch = chaseSparks[currentChaseSpark];
					ch.Chase();
					// RemoveAt shifts later sparks down before the index advances, so with sparks
					// A, B, C, D the release order is A, C, B, D; the index wraps to 0 when it
					// runs past the end.
					chaseSparks.RemoveAt(currentChaseSpark);
					currentChaseSpark++;

					if (currentChaseSpark >= chaseSparks.Count)
					{
						currentChaseSpark = 0;
					}

					if (chaseSparks.Count == 0)
					{
						currentChaseSpark = 0;
						return;
					}
				}
			}
			else
			{
				chaseSparkTimer = 0;
			}
		}

		/// <summary>
		/// Both counters stop at zero and are never driven negative here.
		/// </summary>
		private void UpdateTimer()
		{
			if (timer > 0)
			{
				timer--;
			}

			if (disabledTimer > 0)
			{
				disabledTimer--;
			}
		}

		/// <summary>
		/// Emits one falling pixel particle in dark and tan tones from each arm part except the
		/// last, on every call. While the first part is still above 0.2 alpha, it also switches on
		/// every arm fade-out animator.
		/// </summary>
		private void CheckWitherArms()
		{
			for (var i = 0; i < armParts.Length - 1; i++)
			{
				var part = armParts[i];
				var position = part.Position;
				var colors = new List<Color>
				{
					new Color(46, 31, 31),
					new Color(179, 148, 117),
					new Color(125, 48, 26)
				};

				new PixelParticleEffect(level, position.X, position.Y, 0)
				{
					Amount = 1,
					Offset = 5,
					OffsetAngle = 360f,
					FadeOut = 0.1f,
					Colors = colors,
					GravityForce = 0.8f,
					Layer = level.layerDictionary["foreground"]
				}.Create();
			}

			if (armParts[0].Alpha > 0.2f)
			{
				foreach (var armFadeout in armFadeOuts)
				{
					armFadeout.active = true;
				}
			}
		}

		/// <summary>
		/// While the bottom check leaves gravity.collision[3] unset and the boss is jumping or
		/// falling, X speed is accumulated with its fractional remainder carried over. Example: at
		/// 1.5 per tick the boss moves 1 then 2; at -1.5 truncation gives -1 then -2.
		/// </summary>
		private void UpdateMotion()
		{
			level.col.CheckBottom(Boss, gravity);

			if (!gravity.collision[3])
			{
				if (BossAnims.CurrentAnimation == (int)Dungeon2Miniboss.Jumping ||
					BossAnims.CurrentAnimation == (int)Dungeon2Miniboss.Falling)
				{
					cumulativeX += xSpeed;
					Boss.X += (int)cumulativeX;
					cumulativeX = cumulativeX - (int) cumulativeX;

					// jumpTimer counts only airborne ticks, and only when the queued step after
					// idling is a jump.
					if (stepAfterIdle == ActionAfterIdle.Jump)
					{
						jumpTimer++;
					}
				}
			}

            // Facing follows the sign of xSpeed; zero leaves the last facing in place.
            if (xSpeed < 0)
            {
                Boss.flipped = SpriteEffects.None;
            }
            else if (xSpeed > 0)
            {
                Boss.flipped = SpriteEffects.FlipHorizontally;
            }
        }

        /// <summary>
        /// Resets bullet collision to Reflect each call, then does four things: the shield reflects
        /// nearby bullets, the body and visible arm parts hurt the hero, and plugged hands may end
        /// the music.
        /// </summary>
        private void CheckCollisions()
        {
            var hasLightningShield = lightningShield != null && !lightningShield.ShouldDelete();
            bulletCollision = BulletCollisionType.Reflect;

            if (hasLightningShield)
            {
                foreach (var bullet in level.bulletList.Values)
                {
                    // A bullet counts as inside the shield when its center is within half the
                    // shield's width of the boss center. Only lightweight bullets not yet
                    // reflected are handled, so each one triggers the flash and ten sparks once.
                    var distance = Geometry.PointDistance(bullet.Center, Boss.Center);
                    var radius = lightningShield.DestinationRect.Width / 2;
                    if (distance < radius)
                    {
                        var lightweight = bullet.TryGetAnimator<LightweightBullet>();
                        if (lightweight.HasValue)
                        {
                            var l = lightweight.Value;
                            var bulletMovement = l.AsBulletMovement;
                            if (!bulletMovement.reflected)
                            {
                                bulletMovement.Reflect(lightningShield);

                                AudioManager.PlaySound("MinibossDungeon2ReflectBulet", "impact");
                                AudioManager.PlaySound("MinibossDungeon2ReflectBulet2", "sndPillarBreak");

                                lightningShield.Animator.PlayAnimation(0);

                                // The shield is mirrored toward the side the bullet came from.
                                lightningShield.IsFlipped = bullet.X > self.X;

                                level.MainGameFrame.SetScreenFlashEffect(Color.LightBlue, 0.3f, 0.05f);
                                for (var i = 0; i < 10; i++)
                                {
                                    CreateShieldSparkEffect(bullet.Pos);
                                }
                            }
                        }
                    }
                }
            }

            var collisionRect = hurtsHeroRect.WithOffset(Boss.Pos);
            // Body contact is skipped during animations 13 and 14, and damage is applied only
            // while no game event is running. The last argument passes 1 when the shield is up.
            var hasStagger = BossAnims.CurrentAnimation == 13 || BossAnims.CurrentAnimation == 14;
            if (level.hero.CollidesWith(collisionRect) && !hasStagger)
            {
                var reflected = 0;
                if (hasLightningShield)
                {
                    reflected = 1;
                }

                if(level.gameEvents.isEmpty())
                    level.heroMove.HurtPlayer(10, true, false, true, 30, Boss, 30, 0, reflected);
            }

            if (ArmAnims.active)
            {
                foreach (var part in armParts)
				{
                    // Arm parts hurt only when visible and only when the hero is neither flashing
                    // nor invincible nor inside an event.
                    if (part.Alpha != 0 && part.collisionRect.Intersects(level.hero.collisionRect) && level.heroMove.flashingDelay == 0 && !level.heroMove.invincible && level.gameEvents.isEmpty())
                    {
                        level.heroMove.HurtPlayer(10, true, false, true, 30, part, 30);
					}
				}
			}

			if (handPickup1.active || handPickup2.active)
			{
				var allShocked = true;
				foreach (var plug in plugs)
				{
					// &= does not short-circuit, so both hands are tested against every plug. The
					// music stops only when every check reports a hand stuck in or just inserted
					// into the plug.
					allShocked &= HandShockCheck(plug, handPickup1, hand1Move);
					allShocked &= HandShockCheck(plug, handPickup2, hand2Move);
				}

                if (allShocked)
				{
					AudioManager.StopMusic();
				}
			}
		}

		private void CreateShieldSparkEffect(Vector2 pos)
		{
            // The spark heads from the boss center toward pos, turned by 10 minus a random amount
            // up to 20 degrees. It spawns 64 pixels out along that line and flies outward with
            // friction and no gravity until it fades or leaves the screen.
            var center = Boss.Center.AsVector2();
			var dir = center.PointDirection(pos) + (10-Utility.Randomize(20)).ToRadians();

            var sparkCenter = center + Geometry.ToVector(64, dir);

			var rand = 1 + Utility.Randomize(3);
			const int spriteWidth = 16;
			const int spriteHeight = 16;
			// The strip file is picked by a random index offset by 1.
			var path = $@"Effects\Sparks\spark{rand}_16x16_strip3";
			var strip = TextureSprite.CreateSprite(level, path, spriteWidth, spriteHeight, sparkCenter, self.Layer);
			strip.setOriginMiddle();
			strip.zOrder = 300001;
			strip.AddAnimator(new LightweightAnimator(level, strip, 3, 0.12f, false, false));
			strip.AddAnimator(new FadeOutAndDestroy(level, strip, 0.1f, 10 + Utility.Randomize(5), false));
			strip.AddAnimator(new DeleteOffScreen(level, strip));
			const float speedPerSecond = 5f;
			const float randomPerSecond = 3f;
			var sparkVelocity = Geometry.ToVector(speedPerSecond + Utility.Randomize(randomPerSecond), dir);
			var movement = new ParticleMovement(level.sprites, strip)
			{
				hspeed = sparkVelocity.X,
				vspeed = sparkVelocity.Y,
				frictionX = 0.5f,
				frictionY = 0.5f,
				gravity = 0
			};

			strip.AddAnimator(movement);
		}

		/// <summary>
		/// A hand pickup that the hero is not carrying and that touches a plug with no hand gets
		/// plugged. That disables the pickup, hits the plug, sets timer to 100 and starts the shock
		/// event. The result is true if the plug just received a hand or already had one before the
		/// check.
		/// </summary>
		private bool HandShockCheck(ShockPlug plug, PickUpItem pickup, MinibossHandMovement hand)
		{
			var isCarriedByHero = level.heroMove.isCarrying && level.heroMove.CarryingSprite == hand.self;
			var hasAHand = plug.HasAHandStuckInIt;
			var isCollidingWithPlug = plug.self.CollidesWith(pickup.self);
			var wasJustShocked = false;

			if (!hasAHand && !isCarriedByHero && isCollidingWithPlug)
			{
				pickup.self.Active = false;
				hand.Plugged = true;
				plug.HitWithHand();
				timer = 100;
				StartEvent(@"Dungeon2\minibossShock");
				wasJustShocked = true;
			}

			return wasJustShocked || hasAHand;
		}

		public void ActivatePlugs()
		{
			foreach (var plug in plugs)
			{
				plug.Activate();
			}
		}

		private void CheckDamaged()
		{
		}

		/// <summary>
		/// Hides the arm, switches the body to Stunned, spawns the two hands with opposite flags,
		/// and restarts the stun clock.
		/// </summary>
		private void SpawnHands()
		{
			ArmAnims.SetPartsAlpha(0);
			BossAnims.setAnimation((int)Dungeon2Miniboss.Stunned, false);
			hand1Move.Spawn(Boss, false);
			hand2Move.Spawn(Boss, true);
			stunnedTimer = 0;
		}

		/// <summary>
		/// While killed, the body loops animation 10, and the hub and hat are removed once the
		/// screen fade reaches 255.
		/// </summary>
		private void CheckKilled()
		{
			if (killed)
			{
				level.MainGameFrame.BackBufferColor = Color.White;

				if (BossAnims.CurrentAnimation != 10 || BossAnims.AnimationFinished)
					BossAnims.PlayAnimation(10, true);

				var fade = level.MainGameFrame.ScreenFade;
				if (fade == 255)
				{
					HubAnims.setAnimation(0);
					HubAnims.active = false;
					hatMovement.Kill();
				}

				timer++;
				if (numberOfDefeatExplosions < 30)
				{
					// The gap between steps shrinks by 10 each time, with a floor of 10; starting
					// from 60 it would run 60, 50, 40, 30, 20, 10, 10 and so on. Only the 29th
					// step produces effects here.
					defeatedCooldown--;
					if (defeatedCooldown <= 0)
					{
						numberOfDefeatExplosions++;
						if (numberOfDefeatExplosions == 29)
						{
							level.cam.SetWildShake(6, 0.5f, 3);

							// The final step shakes the camera, bursts blobs and an explosion
							// cloud, destroys every arm part, marks every plug's battle as over,
							// and destroys the boss and this mover. It then stops updating and
							// returns.
							MinibossTakeDamageMovement.CreateBlobs(level, 100, Boss, -Geometry.Rad(BaseDarkness), 180, 20, 0, -50, 2, 100);

							var explosion = TextureSprite.CreateSprite(level, @"Effects\explosionCloud_104x128_strip18", 104, 128, Boss.X, Boss.Y - 50, level.spriteLayer);
							explosion.origin = new Vector2(52, 78);
							var explosionAnim = new LightweightAnimator(level, explosion, 19, 0.06f, false, true);
							explosion.AddAnimator(explosionAnim);
							explosion.AddAnimator(new LightweightAnimatorDestroyer(level, explosion, explosionAnim, 18));


							foreach (var armPart in armParts)
							{
								armPart.destroy();
							}

							foreach (var plug in plugs)
							{
								plug.BossBattleOver = true;
							}

							Boss.destroy();
							self.destroy();
                            active = false;
                            return;
                        }

                        defeatedCooldown = defeatedStepsToTake;
                        defeatedStepsToTake -= 10;

						if (defeatedCooldown < 10)
						{
							defeatedCooldown = 10;
						}
					}
				}
			}
		}

		/// <summary>
		/// The arm faces the same way as the body. During body animations 5 and 8, each arm
		/// animation picks a fixed start and end point on the boss, and the anchor eases from the
		/// start to anchorTarget.
		/// </summary>
		private void UpdateAnchor()
		{
			ArmAnims.Flipped = Boss.flipped == SpriteEffects.FlipHorizontally;
			var point = Boss.Position;

			var bossAnim = BossAnims.CurrentAnimation;
			switch (bossAnim)
			{
				// RageJumpSlam
				case 5:
				{
					var armsAnim = ArmAnims.CurrentAnimation;
					switch (armsAnim)
					{
						case (int)ArmAnimations.StretchUp:
						{
							if (ArmAnims.CurrentFrame < 16)
							{
								var start = GetPointOnBoss(168, 210);
								// A new target restarts the ease at ratio 0 with that case's
								// speed. At 0.05 per tick the ease takes 20 ticks; at 0.3 it takes
								// 4.
								if (!start.Equals(anchorTarget))
								{
									anchorTarget = start;
									tweenSpeed = 0.05f;
									anchorMoveRatio = 0;
								}

								point = GetPointOnBoss(155, 220);
							}
							else
							{
								var start = GetPointOnBoss(168, 210);
								if (!start.Equals(anchorTarget))
								{
									anchorTarget = start;
									tweenSpeed = 0.3f;
									anchorMoveRatio = 0;
								}

								point = GetPointOnBoss(110, 220);
							}
							break;
						}
						case (int)ArmAnimations.OpenToStiff:
						{
							var start = GetPointOnBoss(190, 250);
							if (!start.Equals(anchorTarget))
							{
								anchorTarget = start;
								tweenSpeed = 0.05f;
								anchorMoveRatio = 0;
							}

							point = GetPointOnBoss(205, 260);
							break;
						}
						case (int)ArmAnimations.StiffToOpen:
						{
							if (ArmAnims.CurrentFrame < 16)
							{
								var start = GetPointOnBoss(168, 210);
								if (!start.Equals(anchorTarget))
								{
									anchorTarget = start;
									tweenSpeed = 0.05f;
									anchorMoveRatio = 0;
								}

								point = GetPointOnBoss(155, 220);
							}
							break;
						}
					}
					break;
				}
				// RagejumpWave
				case 8:
				{	
					var armsAnim = ArmAnims.CurrentAnimation;
					switch (armsAnim)
					{
						case (int)ArmAnimations.StretchUp:
						{
							var start = GetPointOnBoss(110, 220);
							if (!start.Equals(anchorTarget))
							{
								anchorTarget = start;
								tweenSpeed = 0.12f;
								anchorMoveRatio = 0;
							}
							else if (ArmAnims.CurrentFrame == 16)
							{
								BossAnims.PlayAnimation((int)Dungeon2Miniboss.RageJumpSlam);
							}
							
							point = GetPointOnBoss(143, 218);
							break;
						}
						case (int)ArmAnimations.OpenToStiff:
						{
							var start = GetPointOnBoss(135, 235);
							if (!start.Equals(anchorTarget))
							{
								anchorTarget = start;
								tweenSpeed = 0.05f;
								anchorMoveRatio = 0;
							}
							
							point = GetPointOnBoss(190, 250);
							break;
						}
						case (int)ArmAnimations.StiffToOpen:
						{
							var start = GetPointOnBoss(110, 240);
							if (!start.Equals(anchorTarget))
							{
								anchorTarget = start;
								tweenSpeed = 0.05f;
								anchorMoveRatio = 0;
							}
							
							point = GetPointOnBoss(145, 240);
							break;
						}
						case (int)ArmAnimations.Stretch:
						{
							var start = GetPointOnBoss(110, 215);
							if (!start.Equals(anchorTarget))
							{
								anchorTarget = start;
								tweenSpeed = 0.05f;
								anchorMoveRatio = 0;
							}
							
							point = GetPointOnBoss(143, 218);
							break;
						}
					}
					break;
				}
			}

			// With no target yet, the anchor sits on the boss position; it is always kept
			// invisible.
			if (anchorTarget != null)
			{
				var setPoint = Tween.ByFunction(point, anchorTarget.Value, anchorMoveRatio, Tween.EaseOutSine);
				anchor.SetPosition(setPoint);
				anchorMoveRatio += tweenSpeed;
				anchorMoveRatio = Utility.Clamp(anchorMoveRatio, 0, 1);
            }
			else
			{
				anchor.SetPosition(Boss.Position);
            }

			anchor.Alpha = 0;
		}

		/// <summary>
		/// Turns a pixel position on the boss texture into world coordinates relative to its
		/// origin, mirrored when flipped. Example: with origin (150, 200), the point (168, 210)
		/// becomes (+18, +10), or (-18, +10) when flipped.
		/// </summary>
		private Point GetPointOnBoss(int x, int y)
		{
			var relX = x - (int) Boss.origin.X;
			var relY = y - (int) Boss.origin.Y;

			if (Boss.IsFlipped)
			{
				relX = -relX;
			}
			return new Point(Boss.X + relX, Boss.Y + relY);
		}


		/// <summary>
		/// Returns true when a jump toward self.X starts, and false when the boss is already within
		/// 8 pixels of it.
		/// </summary>
		private bool JumpToMiddle()
		{
			JumpTarget = RoomPosition.Middle;

			if (Boss.X < self.X - 8 || Boss.X > self.X + 8)
			{
				if (SecondStage)
				{
					var relativeX = self.X - Boss.X;
					// The second stage sets the speed so the gap is crossed over 12 + 2/ratioSpeed
					// ticks. Example: with ratioSpeed 0.5 that is 16 ticks, so a 160-pixel gap
					// gives a speed of 10.
					var time = 15 + 1f / ratioSpeed * 2 - 3;
					var speed = relativeX / time;

					xSpeed = speed;
					BossAnims.setAnimation((int)Dungeon2Miniboss.Jumping, false);
					jumpBottom = Boss.Y;
					AudioManager.PlaySound("MinibossDungeon2Jump", "Flame", 4);
					return true;
				}

				// The first stage uses a fixed upward force of -10 and the current speed toward
				// the target, whatever the distance.
				gravity.force = -10;

				var moveSpeed = Boss.X > self.X ? -CurrentSpeed : CurrentSpeed;
				xSpeed = moveSpeed;
				BossAnims.setAnimation((int)Dungeon2Miniboss.Jumping, false);
				jumpBottom = Boss.Y;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Stops horizontal motion and faces the sprite, using the same convention as UpdateMotion:
		/// a target to the right means FlipHorizontally.
		/// </summary>
		private void FaceSprite(Sprite sprite)
		{
			xSpeed = 0;
			Boss.flipped = sprite.X > Boss.X ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
		}
	}
}
