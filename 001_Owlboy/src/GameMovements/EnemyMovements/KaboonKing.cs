/*
 * A boss state machine for a king NPC with six KaboonBack helpers. Outside calls (GetAngry,
 * StartSlam, Defeat, HitByDagger) set the state and animation, and Update advances each state with
 * the shared actionDelay countdown. currentAngryCounter counts GetAngry calls and picks the phase
 * music and intro sounds at counts 2 and 4. Each slam launches the next helper in kaboonList. If
 * the level flag marks this fight as finished, the king and all helpers are destroyed on load.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;
using Color = Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class KaboonKing : SpriteAnimator, IRastaDaggerHitable
	{
		private enum State
		{
			Cutscene,
			HitByDagger,
			Idle,
			Angry,
			Defeated,
			Scared,
			AngryToIdle,
			Slam,
		}

		/// <summary>
		/// Countdown in updates shared by every state; what happens when it reaches zero depends on
		/// the current state.
		/// </summary>
		private int actionDelay = 0;
		/// <summary>
		/// While positive it counts down, and the full-colour shader stays on until it reaches 0.
		/// </summary>
		private int flashDelay = 0;
		/// <summary>
		/// Idle cycles left before a blink; it resets to 3, so every third idle cycle is a blink.
		/// </summary>
		private int blinkCount = 0;

		private State state = State.Cutscene;
		private ShakerMovement shakeMove;
		private TextureSpriteAnimator anims;

		/// <summary>
		/// Index into kaboonList of the next helper to launch; it advances once per slam.
		/// </summary>
		private int currentKaboon = 0;
		private int currentAngryCounter = 0;

		private List<KaboonBack> kaboonList;

		public KaboonKing(Level level, TextureSprite self) : base(level, self)
		{
			// Update checks animation index 4 for the slam sound and shake, and slam is the fifth
			// animation defined here, so keep this order.
			self.CreateAnimations(level, 10, true);
			self.DefineAnimation(1, "stare", -1, 0, 0.12f);
			self.DefineAnimation(4, 0, 0, 0.12f, 0, "stareBlink");
			self.DefineAnimation(2, 0, 0, 0.08f, -1, "shocked");
			self.DefineAnimation(4, -1, 2, 0.08f, -1, "shockedAngry");
			self.DefineAnimation(6, 2, 0, 0.1f, -1, "slam");
			self.DefineAnimation(2, 0, 0, 0.1f, -1, "sit");
			self.DefineAnimation(6, 0, 0, 0.2f, -1, "idle");
			self.DefineAnimation(9, 0, 0, 0.2f, -1, "idleBlink");
			self.DefineAnimation(2, -1, 0, 0.12f, -1, "idleAngry");
			self.DefineAnimation(3, -1, 1, 0.08f, -1, "idleScared");

			anims = self.Animator;

			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
			// White full-colour shader, switched on through UseEffect while flashDelay counts
			// down.
			self.Shader = new FullColorShader(_spriteHandler, Color.White);
			self.Shader.LoadEffect();
		}

		public override void LoadAdditionalContent()
		{
			kaboonList = new List<KaboonBack>();
			// Needs NPCs named kaboonBack1 to kaboonBack6 already registered, which KaboonBack
			// does in its constructor. Each one starts frozen on frame 0.
			for (int i = 0; i < 6; i++)
			{
				KaboonBack boulder = level.npcList["kaboonBack" + (i + 1).ToString()].MustGetAnimator<KaboonBack>();
				boulder.StopAnimation();
				kaboonList.Add(boulder);
			}

			// A flag value of 1 means this fight is over, so the king and all six helpers are
			// removed.
			if (level.Flags["Dungeon2Lava\\Monkies1End"] == 1)
			{
				foreach (KaboonBack kaboon in kaboonList)
				{
					kaboon.self.destroy();
				}
				self.destroy();
			}

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (flashDelay > 0)
			{
				flashDelay--;
				self.UseEffect = flashDelay > 0;
			}

			// Each slam impact on frame 2 plays a sound. The third loop (CurrentLoop 2) shakes the
			// camera twice as hard, unless the king is defeated.
			if (anims.CurrentAnimation == 4)
			{
				//Sound Effects
				if (anims.ChangedFrameTo(2))
				{
					AudioManager.PlaySound("KaboonKingSlam", "sndBoulderLand");
					//Cam Shake
					if (anims.CurrentLoop == 2 && state != State.Defeated)
					{
						level.cam.SetWildShake(16, 0.5f, 3);
					}
					else
					{
						level.cam.SetWildShake(8, 0.5f, 3);
					}
				}
			}

			switch (state)
			{
				case State.Idle:
					// Reached after AngryToIdle plays idleAngry reversed. When that finishes, the
					// idleAngry details are reset and normal idling resumes.
					if (anims.CheckAnimationFinished("idleAngry"))
					{
						anims.setAnimation("idle", true, 0);
						anims.setAnimationDetails(8, 2, -1, 0, 0.12f, -1, "idleAngry");
						anims.Reversed = false;
						actionDelay = 100;
					}

					actionDelay--;
					if (actionDelay <= 0)
					{
						// Example: with blinkCount at 3, two plain idle cycles of 100 updates
						// play, then one blink cycle of 130 updates.
						blinkCount--;
						if (blinkCount <= 0)
						{
							blinkCount = 3;
							anims.setAnimation("idleBlink", true, 0);
							actionDelay = 130;
						}
						else
						{
							anims.setAnimation("idle", true, 0);
							actionDelay = 100;
						}
					}
					break;
				case State.Angry:
					// GetAngry sets 90 updates of idleAngry before the slam starts.
					if (anims.AnimationPlaying == "idleAngry" && actionDelay > 0)
					{
						actionDelay--;
						if (actionDelay <= 0)
						{
							if (currentAngryCounter == 2)
							{
								AudioManager.PlaySound("Kaboon Phase 2 Intro", "Kaboon Phase 2 Intro");
							} else if (currentAngryCounter == 4)
							{
								AudioManager.PlaySound("Kaboon Phase 3 Intro", "Kaboon Phase 3 Intro");
							}
							anims.setAnimation("slam", true, 0);
							state = State.Slam;
							actionDelay = 0;
						}
					}

					break;

				case State.Slam:

					// On the third slam loop the animation freezes on frame 4 for 60 updates with
					// a vertical shake.
					if (anims.AnimationPlaying == "slam" && anims.CurrentLoop == 2)
					{
						if (anims.ChangedFrameTo(4))
						{
							anims.FreezeFrame = 4;
							actionDelay = 60;
							shakeMove.SetShakeAmount(0, -4);
						}
					}

					if (actionDelay > 0)
					{
						actionDelay--;

						// The next helper jumps 45 updates into the freeze, when the countdown
						// reaches 15.
						if (actionDelay == 15)
						{
							kaboonList[currentKaboon].Jump();
							currentKaboon++;
						}

						if (actionDelay <= 0)
						{
							// A count of 0 means the slam came from StartSlam before any GetAngry
							// call.
							if (currentAngryCounter == 0)
							{
								AudioManager.PlayMusicGround("King Kaboon Phase 1");
							}
							else if (currentAngryCounter == 2) {
								AudioManager.PlayMusicGround("King Kaboon Phase 2");
							}
							else if (currentAngryCounter == 4)
							{
								AudioManager.PlayMusicGround("King Kaboon Phase 3");
							}
							anims.setAnimation("sit", false, 0);
							state = State.AngryToIdle;
						}
					}
					break;

				case State.AngryToIdle:

					// Once sit finishes, idleAngry plays forward for 30 updates, then in reverse
					// as the king returns to Idle.
					if (anims.AnimationFinished && anims.AnimationPlaying == "sit")
					{
						anims.setAnimationDetails(8, 2, 0, 0, 0.12f, -1, "idleAngry");
						anims.setAnimation("idleAngry", false, 0);
						actionDelay = 30;
					}

					if (actionDelay > 0)
					{
						actionDelay--;
						if (actionDelay <= 0)
						{
							state = State.Idle;
							anims.setAnimationDetails(8, 2, 0, 0, 0.12f, -1, "idleAngry");
							anims.Reversed = true;
							anims.setAnimation("idleAngry", false, 0);
							actionDelay = 100;
						}
					}
					break;

				case State.Defeated:

					// Defeat sets actionDelay to 0, so this countdown is skipped unless something
					// else sets it.
					if (actionDelay > 0)
					{
						actionDelay--;
						if (actionDelay <= 0)
						{
							anims.setAnimation("slam", true, 0);
						}
					}

					// When the defeat slam finishes, the king roars, the camera shakes, and he
					// turns to Scared for 240 updates before idleScared.
					if (anims.AnimationPlaying == "slam" && anims.AnimationFinished)
					{
						AudioManager.PlaySound("KaboonKingGuardianRoar", "guardian3Roar");
                        AudioManager.PlaySound("KaboonKingGuardianRoar2", "rumble3");
                        level.cam.SetShakeAmount(12f, 0.25f);
                        anims.setAnimation("shocked", false, 0);
						state = State.Scared;
						actionDelay = 240;
					}
					break;

				case State.Scared:
					if (actionDelay > 0)
					{
						actionDelay--;
						if (actionDelay <= 0)
						{
							anims.setAnimation("idleScared", false, 0);
                        }
					}
                    break;

				// Nothing advances here; the state holds until another outside call changes it.
				case State.HitByDagger:
					break;
			}

			base.Update(parent);
		}

		public void GetAngry()
		{
			state = State.Angry;
			actionDelay = 90;
			anims.setAnimation("idleAngry", true, 0);

			// The counter persists across calls. Counts 2 and 4 fade the ground music, and the
			// later Angry and Slam steps play the matching intro sound and phase music.
			currentAngryCounter++;
			if (currentAngryCounter == 2)
			{
				AudioManager.FadeGroundMusic();
			}
			else if (currentAngryCounter == 4)
			{
				AudioManager.FadeGroundMusic();
			}
		}

		public void StartSlam()
		{
			// Repeated calls during a slam are ignored, so the helpers are not restarted mid-slam.
			if (state != State.Slam)
			{
				foreach (KaboonBack kaboon in kaboonList)
				{
					kaboon.Activate();
				}
				state = State.Slam;
				anims.setAnimation("slam", true, 0);
			}
		}

		public void Defeat()
		{
			anims.setAnimationDetails(4, 6, 3, 0, 0.06f, -1, "slam");
			anims.setAnimation("slam", true, 0);
			state = State.Defeated;
			actionDelay = 0;
		}

		/// <summary>
		/// Dagger hit: the king shows a shocked face, and all helpers switch to the faster
		/// Antagonize animation.
		/// </summary>
		public void HitByDagger(TextureSprite knife)
		{
			AudioManager.PlaySound("KaboonKingHitByDagger", "sndLavaMonkeyAppear");
			AudioManager.PlaySound("KaboonKingHitByDagger2", "sndGrab");
			anims.setAnimation("shocked", false, 0);
			actionDelay = 360;
			state = State.HitByDagger;
			foreach (KaboonBack kaboon in kaboonList)
			{
				kaboon.Antagonize();
			}
		}
	}
}
