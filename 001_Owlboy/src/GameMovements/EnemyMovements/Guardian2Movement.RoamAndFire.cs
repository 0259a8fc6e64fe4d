/*
 * Runs a burrowing guardian's roaming passes and its fire-breath attack, one call per game tick.
 * Roam switches on RoamStep: each of four routes plays warning effects at a fixed emerge point,
 * steers roam's target angle from the body's position, sets off a one-shot exit burst guarded by
 * exitShake, and picks a new random route once the body is far enough past the room. BreatheFire
 * steps a None, Charge, Breathe, Retract state machine paced by animation frames and timer. When
 * its retract finishes it sets roamDelay and roamWarningEffectDelay, and those two counters gate
 * Roam's warnings and movement. Both methods share firebreathAngle, targetAngle, headTurnedCounter
 * and the shockwave sprite with CreateShockwave.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
	
	public partial class Guardian2Movement : BaseEnemyMovement, IActivatable
	{
		/// <summary>
		/// Effects and steering run on every call whatever State is, but roam, waveMove and chain
		/// only advance when State is Action.Roam and roamDelay has run out.
		/// </summary>
		private void Roam()
		{
			// Read before this tick's steering; only WaveFromAbove's exit test uses it.
			float distanceCovered = roam.DistanceCovered;
			// The warning counter drops once per call here, while roamDelay drops at the bottom.
			// From BreatheFire's values (90 and 180), roamDelay reads 0 at the switch on call 91,
			// when the counter is already 89.
			if (roamWarningEffectDelay > 0)
			{
				camFactor = 0.5f;
				roamWarningEffectDelay--;
			}
			switch (RoamStep)
			{
			case RoamingAction.WaveFromAbove:
				currentEffectPos = new Vector2(43026f, 815f);
				// Warning effects need roamDelay spent and the counter in 1..119, so after
				// BreatheFire they run while the counter falls from 89 to 1.
				if (roamDelay <= 0 && roamWarningEffectDelay > 0 && roamWarningEffectDelay < 120)
				{
					if (roamWarningEffectDelay == 90)
					{
						// The equality test plays the sound on one tick of the countdown only.
						AudioManager.PlaySound("EmergeWarning", "rockGate");
					}
					// The tick modulos stagger the warning: rubble every third tick and a small
					// explosion every fifth.
					if (level.ticks % 3 == 0)
					{
						CreateRubbleEffect(43026, 815, 32f, 8f, 12f, 80f, 100f);
					}
					if (level.ticks % 5 == 0)
					{
						// Each explosion lands at a random offset of up to Randomize(64), in a
						// random direction around the emerge point.
						Vector2 explosionPos = new Vector2(43026f, 815f) + Geometry.ToVector(Utility.Randomize(64), Geometry.Rad(Utility.Randomize(360f)));
						level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
					}
				}
				// True only while the head is up and to the left of the upper hole.
				bool nearUpperHole = self.X < 43174 && self.Y < 805;
				// A heading near 90 means Y is increasing. Once the body is past Y 915 it is
				// turned to -85 to climb back out.
				if (89f < roam.TargetAngle && roam.TargetAngle < 91f)
				{
					roam.TargetSpeed = 9f;
					if (self.Y > 915)
					{
						roam.TargetAngle = -85f;
						roam.TurnSpeed = 0.035f;
					}
					// This band is 10 units tall, so at speed 9 the camera stir is set on about
					// one or two ticks of the descent.
					if (self.Y > 620 && self.Y < 630)
					{
						level.cam.SetStirAmount(4);
					}
					// The hole is placed once, late in the countdown (30 or less), and only while
					// it is not already visible.
					if (nearUpperHole && roamWarningEffectDelay <= 30 && !guardianHole.self.Visible)
					{
						PlaceGuardianHole(43050, 795, -90f);
					}
				}
				if (self.Y > 809 && !rockSpawner.active)
				{
					MakeTremor(120);
				}
				if (nearUpperHole && self.Y > 600)
				{
					UpdateWallSmoke(Geometry.Rad(90));
					CreateHoleDebris(self.X, 843, 90f);
				}
				else
				{
					UpdateWallSmoke(Geometry.Rad(90));
				}
				// The exit branch runs while heading roughly 270 (upward) between Y 600 and 844.
				// exitShake makes the shake and the 15 rock, rubble and explosion bursts happen
				// once, until the flag is cleared.
				if (263f < roam.TargetAngle && roam.TargetAngle < 277f && self.Y < 844 && self.Y > 600)
				{
					if (!exitShake)
					{
						exitShake = true;
						level.cam.SetWildShake(24, 0.5f);
						for (int i = 0; i < 15; i++)
						{
							CreateRockEffect(43538, 843, 16f, 8f, 12f, 260f, 280f);
							CreateRubbleEffect(43538, 843, 16f, 8f, 12f, 260f, 280f);
						}
						for (int i = 0; i < 15; i++)
						{
							Vector2 explosionPos = new Vector2(43538f, 843f) + Geometry.ToVector(Utility.Randomize(96f), Geometry.Rad(Utility.Randomize(360f)));
							level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
						}
					}
					currentEffectPos = new Vector2(43538f, 843f);
					MaintainBurrowHole(43538, 800, 270f);
					CreateHoleDebris(43538, 843, 90f);
				}
				// The route ends only after 1200 units of travel with both the head and the first
				// neck part back above Y 700.
				if (distanceCovered > 1200f && self.Y < 700 && neckParts[0].Y < 700)
				{
					RoamStep = RandomRoamingAction();
				}
				break;
			case RoamingAction.WaveFromBelow:
				currentEffectPos = new Vector2(43575f, 1155f);
				if (roamDelay <= 0 && roamWarningEffectDelay > 0 && roamWarningEffectDelay < 120)
				{
					if (roamWarningEffectDelay == 89)
					{
						AudioManager.PlaySound("EmergeWarning", "rockGate");
					}
					if (level.ticks % 3 == 0)
					{
						CreateRubbleEffect(43575, 1155, 32f, 12f, 16f, 260f, 280f);
					}
					if (level.ticks % 6 == 0)
					{
						CreateRubbleEffect(43575, 1155, 32f, 8f, 12f, 260f, 280f);
					}
					if (level.ticks % 5 == 0)
					{
						Vector2 explosionPos = new Vector2(43575f, 1180f) + Geometry.ToVector(Utility.Randomize(64), Geometry.Rad(Utility.Randomize(360f)));
						level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
					}
				}
				// Above Y 1050 the heading is forced to 91, so the body drives downward.
				if (self.Y < 1050)
				{
					roam.TargetAngle = 91f;
				}
				if (self.Y < 1288 && !rockSpawner.active)
				{
					MakeTremor(120);
				}
				if (self.X > 43431 && self.Y > 1178)
				{
					UpdateWallSmoke(-Geometry.Rad(90));
				}
				else
				{
					UpdateWallSmoke(-Geometry.Rad(90));
				}
				// On the upward pass above Y 1160 the hole is placed at the body's current X once,
				// while debris is thrown every tick.
				if (269f < roam.TargetAngle && roam.TargetAngle < 271f && self.Y < 1160)
				{
					if (!guardianHole.self.Visible)
					{
						AudioManager.PlaySound("Guardian2PlaceHole", "guardianPullAway");
						PlaceGuardianHole(self.X, 1192, 90f);
					}
					CreateHoleDebris(self.X, 1170, -90f);
				}
				// The exit burst is drawn at 43017,1154, not at currentEffectPos.
				if (89f < roam.TargetAngle && roam.TargetAngle < 93f && self.Y > 1134)
				{
					if (!exitShake)
					{
						exitShake = true;
						level.cam.SetWildShake(24, 0.5f);
						currentEffectPos = new Vector2(43575f, 1139f);
						for (int i = 0; i < 15; i++)
						{
							CreateRockEffect(43017, 1154, 16f, 8f, 12f, 260f, 280f);
							CreateRubbleEffect(43017, 1154, 16f, 8f, 12f, 260f, 280f);
						}
						for (int i = 0; i < 15; i++)
						{
							Vector2 explosionPos = new Vector2(43017f, 1154f) + Geometry.ToVector(Utility.Randomize(96f), Geometry.Rad(Utility.Randomize(360f)));
							level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
						}
					}
					MaintainBurrowHole(43048, 1192, 90f);
					if (self.Y < 1466)
					{
						CreateHoleDebris(43048, 1172, 270f);
					}
				}
				// This tests CurrentAngle, not TargetAngle, so the route ends only after the body
				// has actually turned downward and is past Y 2300.
				if (89f < roam.CurrentAngle && roam.CurrentAngle < 93f && self.Y > 2300)
				{
					RoamStep = RandomRoamingAction();
				}
				break;
			case RoamingAction.HorizontalCut:
				if (Input.State.KeyPressed(Keys.NumPad0))
				{
					TurnToSide(true);
				}
				if (Input.State.KeyPressed(Keys.NumPad1))
				{
					TurnToSide(false);
				}
				currentEffectPos = new Vector2(42969f, 885f);
				if (roamDelay <= 0 && roamWarningEffectDelay > 0 && roamWarningEffectDelay < 120)
				{
					if (roamWarningEffectDelay == 90)
					{
						AudioManager.PlaySound("EmergeWarning", "rockGate");
					}
					if (level.ticks % 3 == 0)
					{
						CreateRubbleEffect(42969, 885, 16f, 6f, 12f, -30f, 30f);
					}
					if (level.ticks % 6 == 0)
					{
						CreateRockEffect(42969, 885, 16f, 4f, 8f, -30f, 30f);
					}
					if (level.ticks % 5 == 0)
					{
						Vector2 explosionPos = new Vector2(42969f, 885f) + Geometry.ToVector(Utility.Randomize(64), Geometry.Rad(Utility.Randomize(360f)));
						level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
					}
				}
				// Headings are classed from the current angle, so a turn still in progress counts
				// as neither.
				bool movingRight = Utility.IsCloseTo(roam.CurrentAngle, 0f);
				bool movingLeft = Utility.IsCloseTo(roam.CurrentAngle, 180f);
				// Heading into a side wall within 50 units turns the body downward at the faster
				// turn speed 0.15. TurnToSide runs only when the target actually changes, so the
				// sprite turns once per change.
				bool atSideWall = (movingLeft && self.X < roomRect.Left + 50) || (roomRect.Right - 50 < self.X && movingRight);
				if (atSideWall)
				{
					if (!Utility.IsCloseTo(roam.TargetAngle, 90f))
					{
						TurnToSide(true);
					}
					roam.TurnSpeed = 0.15f;
					roam.TargetAngle = 90f;
				}
				bool belowRoom = self.Y > roomRect.Bottom;
				bool movingDown = Utility.IsCloseTo(roam.CurrentAngle, 90f);
				// Below the room the body is forced straight down. Otherwise a downward move picks
				// its horizontal direction from its side of the room's centre.
				if (belowRoom)
				{
					roam.TargetAngle = 90f;
				}
				else if (movingDown)
				{
					// For example, a body right of centre heads 180 (left). At exactly the centre
					// X neither branch runs and the current target is kept.
					if (self.X > roomRect.Center.X)
					{
						if (!Utility.IsCloseTo(roam.TargetAngle, 180f))
						{
							TurnToSide(false);
						}
						roam.TargetAngle = 180f;
					}
					else if (self.X < roomRect.Center.X)
					{
						if (!Utility.IsCloseTo(roam.TargetAngle, 0f))
						{
							TurnToSide(true);
						}
						roam.TargetAngle = 0f;
					}
				}
				// The band runs from 20 above the room's bottom to 200 below it. The burst plays
				// once, and debris is thrown every tick inside the band.
				if (self.Y > roomRect.Bottom - 20 && self.Y < roomRect.Bottom + 200)
				{
					if (!exitShake)
					{
						exitShake = true;
						level.cam.SetWildShake(24, 0.5f);
						currentEffectPos = new Vector2(43575f, 1139f);
						for (int i = 0; i < 15; i++)
						{
							CreateRockEffect(43575, 1139, 16f, 8f, 12f, 205f, 250f);
							CreateRubbleEffect(43575, 1139, 16f, 8f, 12f, 205f, 250f);
						}
						for (int i = 0; i < 15; i++)
						{
							Vector2 explosionPos = new Vector2(43580f, 1150f) + Geometry.ToVector(Utility.Randomize(64f), Geometry.Rad(Utility.Randomize(360f)));
							level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
						}
					}
					CreateHoleDebris(43577 - Utility.Randomize(40), roomRect.Bottom - 20, 225f);
				}
				// The route ends 800 units below the room.
				if (self.Y > roomRect.Bottom + 800)
				{
					RoamStep = RandomRoamingAction();
				}
				break;
			case RoamingAction.VerticalCut:
				currentEffectPos = new Vector2(43296f, 822f);
				if (roamDelay <= 0 && roamWarningEffectDelay > 0 && roamWarningEffectDelay < 120)
				{
					if (roamWarningEffectDelay == 89)
					{
						AudioManager.PlaySound("EmergeWarning", "rockGate");
					}
					if (level.ticks % 3 == 0)
					{
						CreateRubbleEffect(43296, 822, 16f, 8f, 12f, 70f, 110f);
					}
					if (level.ticks % 6 == 0)
					{
						CreateRubbleEffect(43296, 822, 16f, 8f, 12f, 70f, 110f);
					}
					if (level.ticks % 5 == 0)
					{
						Vector2 explosionPos = new Vector2(43296f, 822f) + Geometry.ToVector(Utility.Randomize(32), Geometry.Rad(Utility.Randomize(360f)));
						level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
					}
				}
				// The hole is re-placed on every tick the body spends between Y 700 and 900.
				if (self.Y > 700 && self.Y < 900)
				{
					PlaceGuardianHole(43290, 788, 270f);
				}
				// RoamStep changes here, but the rest of this case still runs on this tick.
				if (self.Y > 2000)
				{
					RoamStep = RandomRoamingAction();
				}
				if (self.Y > 786 && self.Y < 1100)
				{
					CreateHoleDebris(self.X, roomRect.Y, 90f);
				}
				// Everything after this runs only while Y is strictly between 1160 and 1260.
				if (!(self.Y > 1160) || !(self.Y < 1260))
				{
					break;
				}
				// The warning loop is stopped and the pull-away sound plays only while the hole is
				// still hidden.
				if (!guardianHole.self.Visible)
				{
					AudioManager.stopSound("rockGate");
					AudioManager.PlaySound("Guardian2PlaceHole", "guardianPullAway");
				}
				if (!exitShake)
				{
					exitShake = true;
					level.cam.SetWildShake(24, 0.5f);
					currentEffectPos = new Vector2(43296f, 1150f);
					for (int i = 0; i < 15; i++)
					{
						CreateRockEffect(43296, 1150, 16f, 12f, 16f, 260f, 280f);
						CreateRubbleEffect(43296, 1150, 16f, 12f, 16f, 260f, 280f);
					}
					for (int i = 0; i < 15; i++)
					{
						Vector2 explosionPos = new Vector2(43296f, 1150f) + Geometry.ToVector(16f + Utility.Randomize(96f), Geometry.Rad(Utility.Randomize(360f)));
						level.effects.CreateSmallExplosion(explosionPos, aboveLayer);
					}
				}
				PlaceGuardianHole(self.X, roomRect.Bottom, 90f);
				CreateHoleDebris(self.X, 1170, -90f);
				break;
			}
			// While roamDelay counts down, the effects above still play but nothing moves.
			if (roamDelay > 0)
			{
				roamDelay--;
				return;
			}
			// Wave routes tick roam and chain only. The other routes reset the wave to amplitude
			// 40 and clear its offsets each tick before ticking it.
			bool isWave = Utility.Is(RoamStep, RoamingAction.WaveFromBelow, RoamingAction.WaveFromAbove);
			if (State == Action.Roam)
			{
				if (!isWave)
				{
					waveMove.Amplitude = 40f;
					waveMove.ResetOffsets();
					roam.Tick();
					waveMove.Tick();
					chain.Tick();
				}
				else
				{
					roam.Tick();
					chain.Tick();
				}
			}
		}

		/// <summary>
		/// Plays head animation 5, flips every neck part vertically, and plays animation 2 on each
		/// neck part that has an animator.
		/// </summary>
		private void TurnUp()
		{
			anims.PlayAnimation(5);
			foreach (TextureSprite neckPart in neckParts)
			{
				FlipVertical(neckPart);
				if (neckPart.Animator != null)
				{
					neckPart.Animator.PlayAnimation(2);
				}
			}
		}

		/// <summary>
		/// Every sixth timer tick, while the body's rect is not fully inside the room, this marches
		/// from the body in 16-unit steps until it hits an obstacle tile or has gone 200 units.
		/// That is at most 13 steps, ending 208 units out. The float.MinValue default means "aim at
		/// the room centre", and that angle is worked out on the first step. A smoke particle is
		/// then jittered sideways and launched back along the angle.
		/// </summary>
		private void UpdateWallSmoke(float angle = float.MinValue)
		{
			Vector2 smokePos = Utility.AsVector2(self.Position);
			float distance = 0f;
			if (timer % 6 == 0 && !roomRect.Contains(self.collisionRect))
			{
				while (!level.col.IsObstacleTile(Utility.Floor(smokePos.X), Utility.Floor(smokePos.Y)) && distance < 200f)
				{
					if (angle == float.MinValue)
					{
						angle = Geometry.PointDirection(smokePos, Utility.AsVector2(roomRect.Center));
					}
					Geometry.MoveInDirection(ref smokePos, 16f, angle);
					distance += 16f;
				}
				// A right-angle turn from the march direction gives the sideways axis for the
				// jitter.
				float direction = angle + Geometry.Rad(90);
				// 32 minus Randomize(64) centres the sideways jitter on zero.
				int sideOffset = 32 - Utility.Randomize(64);
				Geometry.MoveInDirection(ref smokePos, sideOffset, direction);
				TextureSprite textureSprite = TextureSprite.CreateSprite("levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10, Utility.Floor(smokePos.X), Utility.Floor(smokePos.Y), "aboveLayer", level);
				textureSprite.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.02f, textureSprite));
				// The launch angle spreads randomly over a 30-degree cone centred on the march
				// angle.
				float particleAngle = angle - Geometry.Rad(15) + Utility.Randomize(Geometry.Rad(30));
				int speed = 3 + Utility.Randomize(2);
				Vector2 smokeVelocity = Geometry.ToVector(speed, particleAngle);
				textureSprite.AddAnimator(new ParticleMovement(level, textureSprite)
				{
					hspeed = smokeVelocity.X,
					vspeed = smokeVelocity.Y,
					gravity = 0.08f
				});
			}
		}

		/// <summary>
		/// Call once per tick while breathing fire. timer, animation frames and the
		/// animation-finished flags move the state machine on, and the overlay, position and
		/// screen-fade code below runs in every state.
		/// </summary>
		private void BreatheFire()
		{
			if (smokeDelay > 0)
			{
				smokeDelay--;
				// On the tick smokeDelay reaches zero, every smoke puff gets a 240-tick fade
				// delay.
				if (smokeDelay <= 0)
				{
					foreach (Guardian2Smoke smoke in smokeList)
					{
						smoke.SetFadeDelay(240);
					}
				}
			}
			switch (fireBreathState)
			{
			case FireBreathState.None:
				// Charging starts when the snake animation reaches frame 2. The charge sound is
				// scheduled 40 ticks later, and the beam arc is set from the side: -45 to 45
				// degrees on the left, 135 to 225 on the right.
				if (snakeAnims.CurrentFrame == 2)
				{
					snakeAnims.setCustomSpeed(2f);
					anims.setCustomSpeed(2f);
					if (fireBreathState == FireBreathState.None)
					{
						BeamSpawner animator = firebreathOverlay.GetAnimator<BeamSpawner>();
						Delay(40, delegate
						{
							AudioManager.PlaySound("Guardian2ChargeFirebreath", "sndGunCharge02");
						});
						animator.minAngle = OnLeftSide ? -Geometry.Rad(45) : Geometry.Rad(135);
						animator.maxAngle = OnLeftSide ? Geometry.Rad(45) : Geometry.Rad(225);
						animator.active = true;
						firebreathOverlay.Alpha += 1E-05f;
						fireBreathState = FireBreathState.Charge;
					}
				}
				break;
			case FireBreathState.Charge:
				// Needs snake frame 3 and timer at zero. The 20-tick timer then holds off the
				// first Breathe step.
				if (snakeAnims.CurrentFrame == 3 && timer == 0)
				{
					snakeAnims.setCustomSpeed(0.12f);
					anims.PlayAnimation(1);
					anims.setCustomSpeed(0.1f);
					timer = 20;
					firebreathOverlay.GetAnimator<BeamSpawner>().active = false;
					fireBreathState = FireBreathState.Breathe;
				}
				break;
			case FireBreathState.Breathe:
			{
				if (timer != 0)
				{
					break;
				}
				// seed jitters this tick's flame by up to 0.08 radians either way.
				float seed = Utility.Randomize(0.16f) - 0.08f;
				Point spawnPos = FireSpawnPos(firebreathAngle, seed, out float _);
				Rad heroDirection = Rad.Direction(Utility.AsVector2(spawnPos), level.hero.CenterPos);
				// targetAngle moves a fixed fireBreatheTurnRate toward the hero each tick, with
				// the sign from TurnDistance. headTurnedCounter adds the rate's magnitude each
				// tick.
				float turnDistance = Geometry.TurnDistance((float)targetAngle, (float)heroDirection);
				float turnStep = ((turnDistance > 0f) ? ((float)fireBreatheTurnRate) : ((float)(-((float)fireBreatheTurnRate))));
				targetAngle += turnStep;
				headTurnedCounter += (float)fireBreatheTurnRate.Abs();
				// The visible breath angle eases toward targetAngle with step 0.1, so it lags
				// behind the aim.
				firebreathAngle = Geometry.MoveTowardsAngle(firebreathAngle, (float)targetAngle, 0.1f);
				// fireRectY keeps the fractional climb of 1.5 per tick that the int rectangle
				// would lose.
				fireRectY -= 1.5f;
				fireRect.Y = (int)fireRectY;
				int dustX = 0;
				dustX = ((!onLeftSide) ? (42948 + Utility.Randomize(212)) : (43410 + Utility.Randomize(233)));
				level.effects.CreateDustEffect(dustX, (int)fireRectY + Utility.Randomize(96), 1, 1, aboveLayer);
				// The rising fireRect sets a 240-tick fade on the fires of the list for the other
				// side that it overlaps.
				if (OnLeftSide)
				{
					foreach (Guardian2FireRight fire in fireListRight)
					{
						if (fire.self.DestinationRect.Intersects(fireRect))
						{
							fire.SetFadeDelay(240);
						}
					}
				}
				else
				{
					foreach (Guardian2FireLeft fire in fireListLeft)
					{
						if (fire.self.DestinationRect.Intersects(fireRect))
						{
							fire.SetFadeDelay(240);
						}
					}
				}
				float breathAngle = firebreathAngle + seed;
				Rad turnThreshold = fireBreatheTurnRate.Abs() * 10f;
				// The head faces opposite the breath direction.
				self.angle = breathAngle + Geometry.Rad(180);
				// The threshold is 10 times the turn rate, so flames start on about the eleventh
				// Breathe tick. Each flame tick adds 2 to baseScreenFade, which climbs from 0 to a
				// cap of 50.
				if (timer == 0 && headTurnedCounter > (float)turnThreshold)
				{
					CreateFireBreatheEffect(breathAngle, seed);
					if (baseScreenFade < 50)
					{
						baseScreenFade += 2;
					}
				}
				// Head animation 1 replays animRepeatCounter more times, then animation 2 starts
				// and the state moves to Retract.
				if (anims.CurrentAnimation == 1 && anims.AnimationFinished)
				{
					if (animRepeatCounter > 0)
					{
						anims.setAnimation(1, force: true);
						animRepeatCounter--;
					}
					else
					{
						anims.setAnimation(2, force: false);
						fireBreathState = FireBreathState.Retract;
					}
				}
				break;
			}
			case FireBreathState.Retract:
				if (anims.CurrentAnimation == 2)
				{
					// On the tick animation 2 begins, the breath angle is flipped by 180 degrees,
					// and the flag is cleared so the flip happens once. A targetAngle of
					// float.MinValue skips the head swing.
					if (anims.AnimationChangedThisStep && (float)targetAngle != float.MinValue)
					{
						firebreathAngle += Geometry.Rad(180);
						anims.AnimationChangedThisStep = false;
					}
					if ((float)targetAngle != float.MinValue)
					{
						firebreathAngle = Geometry.MoveTowardsAngle(firebreathAngle, (float)(onLeftSide ? Geometry.Rad(180) : Geometry.Rad(0)), onLeftSide ? 0.1f : 0.1f);
						self.angle = firebreathAngle;
					}
					if (anims.AnimationFinished)
					{
						snakeAnims.setAnimation(4, loop: false);
					}
				}
				// The overlay fade is added once, guarded by HasAnimator. When the non-looping
				// snake animation 4 ends, roamDelay becomes 90 and the warning counter 180, which
				// is what Roam's countdown starts from.
				if (snakeAnims.CurrentAnimation == 4)
				{
					if (!firebreathOverlay.HasAnimator<FadeOutMovement>())
					{
						firebreathOverlay.AddAnimator(new FadeOutMovement(level, firebreathOverlay)
						{
							Step = 0.05f
						});
						firebreathOverlay.GetAnimator<BeamSpawner>().active = false;
					}
					if (snakeAnims.AnimationFinished)
					{
						roamDelay = 90;
						roamWarningEffectDelay = roamDelay + 90;
						State = Action.Idle;
						lastAction = Action.BreatheFire;
					}
				}
				break;
			}
			// Outside None, overlay alpha ramps by 0.01 per tick up to 0.6, then flickers between
			// 0.6 and 0.6 plus Randomize(0.3).
			if (fireBreathState != FireBreathState.None)
			{
				if (firebreathOverlay.Alpha < 0.6f)
				{
					firebreathOverlay.Alpha += 0.01f;
				}
				else
				{
					firebreathOverlay.Alpha = 0.6f + Utility.Randomize(0.3f);
				}
			}
			// The overlay sits about 50.5 units from the body (the length of -45,-23), rotated
			// with the body's angle and mirrored by side.
			Vector2 baseOffset = Utility.AsVector2(new Point(-45, -23));
			float direction = (onLeftSide ? (self.angle + Geometry.Rad(40)) : (self.angle - Geometry.Rad(215)));
			Vector2 vector = Geometry.ToVector(baseOffset.Length(), direction);
			Vector2 position = (onLeftSide ? (self.Pos - vector) : (self.Pos + vector));
			firebreathOverlay.SetPosition(position);
			if (baseScreenFade > 0)
			{
				bool snakeRetracting = snakeAnims.CurrentAnimation == 4;
				bool headRetracting = anims.CurrentAnimation == 2;
				// During either retract animation the fade steps from the frame's current value
				// toward 0 by 1 per tick. Otherwise it flickers up to 15 above baseScreenFade.
				if (snakeRetracting || headRetracting)
				{
					baseScreenFade = Utility.StepTowards(level.MainGameFrame.ScreenFade, 1, 0);
					level.MainGameFrame.ScreenFade = baseScreenFade;
				}
				else
				{
					level.MainGameFrame.ScreenFade = baseScreenFade + Utility.Randomize(15);
				}
			}
		}

		/// <summary>
		/// Returns the mouth point: the length of -50,-23 (about 55 units) laid along the shot
		/// angle turned 28 degrees on the left or back 29 on the right. That turned angle is also
		/// handed out as the particle angle.
		/// </summary>
		private Point FireSpawnPos(float shootAngle, float seed, out float particleAngle)
		{
			particleAngle = (onLeftSide ? (shootAngle + Geometry.Rad(28)) : (shootAngle - Geometry.Rad(29)));
			Vector2 position = Utility.AsVector2(new Point(-50, -23));
			Vector2 vector = Geometry.ToVector(position.Length(), particleAngle);
			return Utility.AsPoint(self.Pos + vector);
		}

		/// <summary>
		/// Each call emits 5 pixel sparks and two flame particles from the mouth and keeps the
		/// light on for 30 ticks. It ends by calling CreateShockwave with no force, so a shockwave
		/// appears only when that method's conditions hold.
		/// </summary>
		private void CreateFireBreatheEffect(float shootAngle, float seed)
		{
			float particleAngle;
			Point point = FireSpawnPos(shootAngle, seed, out particleAngle);
			int x = point.X;
			int y = point.Y;
			new PixelParticleEffect(level, x, y, particleAngle)
			{
				Amount = 5,
				Colors = new System.Collections.Generic.List<Color>
				{
					new Color(255, 128, 0),
					new Color(255, 255, 0),
					new Color(255, 255, 128),
					new Color(255, 255, 255)
				},
				GravityForce = 0f,
				Friction = 0.005f,
				MinSpeed = 4f,
				MaxSpeed = 7f,
				FadeOut = 0.01f,
				Layer = level.spriteLayer
			}.Create();
			lightManager.SetLightDuration(30);
			CreateFlameParticle(level, self, point, shootAngle, 0f, seed);
			CreateFlameParticle(level, self, point, shootAngle, 0f, seed);
			CreateShockwave();
		}

		/// <summary>
		/// Spawns a shockwave if forced, or if all of these hold: no live one exists, the head has
		/// turned less than 50 times the turn rate, and the breath is within 0.2 radians of its
		/// target. With the 10-times flame threshold, shockwaves can only start roughly between
		/// Breathe ticks 11 and 50. Returns the current field, new or not.
		/// </summary>
		public Option<TextureSprite> CreateShockwave(float? waveAngle = null, bool force = false)
		{
			bool facingTarget = Utility.Abs(firebreathAngle % Geometry.Rad(360) - (float)(targetAngle % Geometry.Rad(360))) < 0.2f;
			bool noShockwave = shockwave == null || shockwave.ShouldDelete();
			bool earlyInTurn = headTurnedCounter < (float)(fireBreatheTurnRate.Abs() * 50f);
			if (force || (noShockwave && earlyInTurn && facingTarget))
			{
				AudioManager.PlaySound("Guardian2CreateShockwave", "sndHeavyShot1");
				AudioManager.PlaySound("Guardian2CreateShockwave2", "flameSpark");
				shockwave = TextureSprite.CreateSprite(level, "levels\\dungeon2\\sprShockwave_216x105_strip6", 216, 105, 0, 0, level.layerDictionary["aboveLayer"], true);
				shockwave.Alpha = 0f;
				shockwave.setOriginBottom();
				shockwave.CreateAnimations(level, 1, false, null);
				shockwave.DefineAnimation(6, 0, 0, 0.09f, -1);
				if (OnLeftSide)
				{
					// The offset length (about 33.5 for 30,-15) is rotated by the body angle and
					// mirrored by side, matching the overlay placement in BreatheFire.
					Point p = new Point(-30, -15);
					Vector2 offset = Utility.AsVector2(p);
					Vector2 rotatedOffset = Geometry.ToVector(offset.Length(), self.angle + Geometry.Rad(40));
					p = Utility.AsPoint(rotatedOffset);
					shockwave.Visible = true;
					shockwave.Animator.PlayAnimation(0);
					shockwave.X = self.X - p.X;
					shockwave.Y = self.Y - p.Y;
				}
				else
				{
					Point p = new Point(30, -15);
					Vector2 offset = Utility.AsVector2(p);
					float direction = self.angle - Geometry.Rad(215);
					Vector2 rotatedOffset = Geometry.ToVector(offset.Length(), direction);
					p = Utility.AsPoint(rotatedOffset);
					shockwave.Visible = true;
					shockwave.Animator.PlayAnimation(0);
					shockwave.X = self.X + p.X;
					shockwave.Y = self.Y + p.Y;
				}
				shockwave.Alpha = 1f;
				// Without waveAngle, the wave is rotated a quarter turn back from the body angle.
				// The sprite is removed once its animation ends.
				shockwave.angle = (waveAngle.HasValue ? waveAngle.Value : (self.angle + (-1.5707964f)));
				shockwave.Animator.PlayAnimation(0, force: true);
				shockwave.AddAnimator(new DestroyAfterAnimation(level.sprites, shockwave.Animator));
			}
			return shockwave;
		}
	}
}
