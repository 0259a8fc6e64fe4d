/*
 * Drives the second prisoner, an Anne-based NPC the hero can carry and swing at enemies. When she
 * is not carried, Update escalates help quotes on timers and runs the dynamite throw animation,
 * which launches a pooled dynamite along a Bezier arc to the first prisoner. A successful pickup
 * sets Locked, which turns off her gravity and the gunner calls and switches Update into a state
 * machine. In that machine a drop becomes a hop back into the hero's arms. Holding the attack
 * button charges a swing, and releasing it pushes the hero and hurts nearby enemies.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
	public class SecondPrisoner : BaseAnneMovement, IAnimationController, INPC
	{
		/// <summary>
		/// ThrowTo builds the flight path, and Update advances along it by speed each step. On
		/// arrival it tells the FirstPrisoner animator on Bonanza and schedules its own
		/// destruction.
		/// </summary>
		private class Dynamite : BaseParticle
		{
			private BezierPath path;
			private float ratio;
			private float speed;

			public Dynamite(Level level, TextureSprite self) : base(level, self)
			{
				self.spriteID = "Dynamite";
			}

			/// <summary>
			/// Update calls into this sprite's animator on arrival, so it has to be set before a
			/// throw lands.
			/// </summary>
			public TextureSprite Bonanza { get; set; }

			public void ThrowTo(Vector2 target, float newSpeed)
			{
				var me = self.Pos;
				var he = target;
				float totalWidth = he.X - me.X;
				// The larger Y is the lower point on screen, and both control points sit 128 above
				// it. Example: from (0,100) to (200,60), the control points are (50,-28) and
				// (150,-28).
				float high = Utility.Max(me.Y, he.Y);
				float arch = 128;
				var c1 = new Vector2(me.X + totalWidth * 0.25f, high - arch);
				var c2 = new Vector2(me.X + totalWidth * 0.75f, high - arch);
				path = new BezierPath(me, c1, c2, he);
				speed = newSpeed;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				// ratio is clamped at 1, so after arrival the dynamite stays at the path's end. At
				// the 0.015 speed used for the throw, the flight takes 67 steps.
				if (ratio < 1f)
				{
					self.angle += Geometry.Rad(10);
					ratio += speed;
					if (ratio >= 1f)
					{
						ratio = 1;
						var m = Bonanza.MustGetAnimator<FirstPrisoner>();
						m.GetDynamite();
						Delay(1, self.destroy);
					}
				}
				// path comes from ThrowTo, so ThrowTo has to run before the first update reaches
				// this line.
				ob = path.PositionAt(ratio);
				UpdatePos();
			}

			public override void Reset()
			{
				base.Reset();
				// Resets progress so that a reused pool item starts its flight from the beginning.
				ratio = 0;
			}
		}

		/// <summary>
		/// Thrown is the hop back after a drop, and ReadyToAttack waits for input. DrawArmBack
		/// charges the swing, Attacking applies the push and the hits, and AttackInCutscene plays
		/// the swing for a script.
		/// </summary>
		private enum CarryState
		{
			Thrown,
			ReadyToAttack,
			DrawArmBack,
			Attacking,
			AttackInCutscene,
		}

		/// <summary>
		/// Protests picked at random when she is dropped while locked. Each one goes through the
		/// localizer.
		/// </summary>
		private readonly string[] lines = new string[]
{
			"Hey! Stop that!",
			"Don't drop me!",
			"My leg's broken!",
			"I'll get hurt!",
			"Please stop!"
};

		/// <summary>
		/// Carry offset at rest. The thrown hop adds to it and returns to it when it ends.
		/// </summary>
		private readonly Microsoft.Xna.Framework.Point baseOffset = new Microsoft.Xna.Framework.Point(0, 22);
		/// <summary>
		/// Holds one dynamite sprite. When no item is free, ThrowDynamiteTo does nothing.
		/// </summary>
		private readonly Pool<ReuseSprite> dynamite;
		private readonly Gravity gravity;
		private TextureSprite bonanza;
		private Option<Speech> speech;
		/// <summary>
		/// Steps left before the drop protest is removed. A new protest is shown only after this
		/// reaches 0.
		/// </summary>
		private int timer;
		/// <summary>
		/// Starts at 120 and counts down only while she is on screen.
		/// </summary>
		private int helpSpeechTimer;
		private int helpAnimDelay;
		private int quoteIndex;
		private bool locked;
		/// <summary>
		/// Steps the flash shader stays on. Each flash pulse sets it to 3.
		/// </summary>
		private int attackFlashDelay;
		/// <summary>
		/// Steps until the next charge flash.
		/// </summary>
		private int attackFlashInterval;
		/// <summary>
		/// Charge level, from 0 to 1.
		/// </summary>
		private float attackRatio;
		/// <summary>
		/// Progress of the thrown hop, from 0 to 1.
		/// </summary>
		private float ratio;
		/// <summary>
		/// Push speed on the hero during Attacking, in pixels per step.
		/// </summary>
		private float momentum;
		/// <summary>
		/// Fractional push carried over between steps.
		/// </summary>
		private float cumulativeX;
		private Rad throwAngle;
		private FullColorShader flashShader;
		private CarryState state;
		private List<TextureSprite> afterImageList;

		public SecondPrisoner(Level level, TextureSprite self) : base(level, self)
		{
			dynamite = Pool.Populate<Dynamite>(level, 1, "Misc\\dynamite_29x18", 29, 18);
			self.setOriginBottom();
			self.SetOriginX(42);

			gravity = MovementCreator.CreateGravityMovement(self, level);
			self.AddAnimator(gravity);
			self.canTalk = false;

			// Going through the setter here already turns gravity and the gunner calls on and
			// clears the hero's carry lock.
			Locked = false;
			CarryOffsetY = baseOffset.Y;
			ResizeCollisions = true;
			aboveHeroOnPickup = true;
			yOffsetOnPickup = 20;
			Tooltip = "talk";
			IsInteractable = false;
			IsFlyingInteraction = false;

			helpSpeechTimer = 120;

			flashShader = new FullColorShader(_spriteHandler);
			self.Shader = flashShader;
			self.Shader.LoadEffect();

			level.AddToPickupList(self);
			RestoreAnimation();

			AddEvent("PirateAttack\\secondPrisonerHelp");
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			bonanza = (TextureSprite)level.storedSprites["FirstPrisoner"];
			// Each pooled dynamite gets the FirstPrisoner sprite, which must already be stored in
			// the level.
			foreach (var dn in dynamite)
			{
				dn.MustGetAnimator<Dynamite>().Bonanza = bonanza;
			}
		}

		public bool Locked
		{
			get { return locked; }
			set
			{
				// Only a change from false to true teleports the other two away. Setting true
				// again does nothing extra.
				if (value == true && !locked)
				{
					var mechanic = level.storedSprites["Mechanic"];
					var alphonse = level.storedSprites["Alphonse"];
					level.callGunners.TeleportAway(mechanic);
					level.callGunners.TeleportAway(alphonse);
				}

				locked = value;
				gravity.active = !value;
				level.callGunners.active = !locked;
				level.heroMove.LockedToCarryingSprite = value;
			}
		}

		private CarryState CurrentState
		{
			get { return state; }
			set
			{
				state = value;
				// Every state change first resets both drop flags. Only Thrown sets DontDrop
				// again.
				DontDrop = false;
				DontAutodrop = true;
				switch (state)
				{
					case CarryState.DrawArmBack:
						self.Animator.PlayAnimation("attack");
						break;
					case CarryState.Attacking:
						level.TooltipCheck("whack");
						// Resumes the animator that DrawArmBack paused after its first frame.
						self.Animator.active = true;
						break;
					case CarryState.ReadyToAttack:
						self.Animator.PlayAnimation("hang");
						break;
					case CarryState.Thrown:
						DontDrop = true;
						// The hop restarts at 0, and OnThrown then adds one 0.04 step.
						ratio = 0;
						level.heroMove.animator.PlayAnimation("throw");
						OnThrown();
						break;
					case CarryState.AttackInCutscene:
						self.Animator.PlayAnimation("attack");
						break;
				}
			}
		}

		public string Tooltip { get; private set; }
		public string SecondaryTooltip { get; private set; }
		public bool IsInteractable { get; set; }
		public bool IsFlyingInteraction { get; private set; }

		public void CutsceneAttack()
		{
			CurrentState = CarryState.AttackInCutscene;
		}

		public void Interact()
		{
			StartEvent(self.AlterableStrings["eventOnCheck"]);
		}

		public bool IsReadyToAttack()
		{
			return CurrentState == CarryState.ReadyToAttack;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (attackFlashDelay > 0)
			{
				attackFlashDelay--;
				// A delay of 3 keeps the effect on for the next two updates, because the decrement
				// runs first.
				self.UseEffect = attackFlashDelay > 0;
			}

			if (!active)
				return;

			// Counts as dropped when she is no longer held or a drop was requested. While locked,
			// this becomes a hop back into the hero's arms rather than a real drop.
			bool dropped = !isPickedUp || dropNow;
			if (dropped && Locked && CurrentState != CarryState.Thrown)
			{
				CurrentState = CarryState.Thrown;
			}
			if (self.IsInsideView(level) && helpSpeechTimer > 0)
			{
				helpSpeechTimer--;
				// Once the flag is no longer -1, the timer stays at 0 and no more quotes appear.
				if (helpSpeechTimer <= 0 && level.Flags["PirateAttack/freeSecondPrisoner"] == -1)
				{
					self.Animator.setAnimation("talk");
					helpAnimDelay = 90;
					// Quotes escalate through cases 1 to 12. Every later one takes the default.
					quoteIndex++;
					string text = "HELP";
					switch (quoteIndex)
					{
						case 1:
							text = "Help!";
							break;
						case 2:
							text = "Help!!";
							break;
						case 3:
							text = "HELP!!!";
							break;
						case 4:
							text = "Over here!!";
							break;
						case 5:
							text = "Hey, you, Owl guy!!!";
							break;
						case 6:
							text = "Are you deaf?!";
							break;
						case 7:
							text = "Are you blind?!";
							break;
						case 8:
							text = "Are you blind and deaf?!!!";
							break;
						case 9:
							text = "HELP ME, AHHHH!";
							break;
						case 10:
							text = "WHY ARENT YOU HELPING ME!?";
							break;
						case 11:
							text = "PLEASE, ANYONE!";
							break;
						case 12:
							text = "I give up...";
							break;
						default:
							text = "...";
							break;
					}

					// The bubble appears on a separate speech sprite. It is destroyed after
					// helpAnimDelay, which is 90 steps, the same length as the talk animation.
					var speechSprite = level.npcList["SecondPrisonerSpeech"] as TextureSprite;
					var speech = new Speech(level, speechSprite, Localizer.Lang.GetString(text), 200);
					speech.SetOffset(0, 0);
					speech.Show();
					speech.ShowArrow = true;
					speech.ShowContinueArrow = false;
					speech.SetDestroyTimer(helpAnimDelay);
					helpSpeechTimer = 360;
				}
			}

			// Talk goes back to idle after 90 steps, but only if talk is still playing. The
			// countdown pauses during cutscenes.
			if (!level.CutsceneIsPlaying && helpAnimDelay > 0)
			{
				helpAnimDelay--;
				if (helpAnimDelay <= 0 && self.Animator.AnimationPlaying == "talk")
				{
					self.Animator.setAnimation("idle");
				}
			}

			if (timer > 0)
			{
				timer--;
				if (timer == 0 && speech.HasValue)
				{
					speech.Value.Remove();
					speech = null;
				}
			}

			// While she is carried, Update runs only this state machine and returns before the
			// dynamite code.
			if (Locked)
			{
				if (Input.mouseControl)
				{
					level.guiUpdater.SetTooltipLeft("whack", "mouseLeft");
				}
				else
				{
					level.guiUpdater.SetTooltipRight("whack", "RT");
				}
				switch (CurrentState)
				{
					case CarryState.AttackInCutscene:
						if (self.Animator.AnimationFinished || !level.CutsceneIsPlaying)
							CurrentState = CarryState.ReadyToAttack;
						break;
					case CarryState.Thrown:

						// The hop distance is tweened from 0 to 40 along the Hop curve and
						// projected along the angle captured in OnThrown. The X part is mirrored
						// when the hero is flipped.
						int start = 0;
						int end = 40;
						float dest = Tween.ByFunction(start, end, ratio, Tween.Hop);
						Point rot = Geometry.ToPoint(dest, throwAngle);

						int result = (level.hero.IsFlipped ? -rot.X : rot.X);
						CarryOffsetX = baseOffset.X + result;
						CarryOffsetY = baseOffset.Y + rot.Y;

						// OnThrown already added one step, so the hop ends after about 24 more
						// steps.
						ratio += 0.04f;
						if (ratio >= 1f)
						{
							CarryOffsetX = baseOffset.X;
							CarryOffsetY = baseOffset.Y;
							CurrentState = CarryState.ReadyToAttack;
						}

						self.IsFlipped = rot.X < 0;
						break;
					case CarryState.ReadyToAttack:
						if (level.CutsceneIsPlaying)
							break;
						var heroKeyboard = Input.State;
						if (heroKeyboard.Right)
						{
							self.IsFlipped = false;
						}
						if (heroKeyboard.Left)
						{
							self.IsFlipped = true;
						}

						// X, left mouse or RT starts charging. The same buttons are read again to
						// detect release.
						if (heroKeyboard.X || heroKeyboard.LeftMouse || heroKeyboard.RT)
						{
							CurrentState = CarryState.DrawArmBack;
							attackFlashDelay = 3;
							AudioManager.PlaySoundPitched("SecondPrisonerDrawBack", "break", 0.0f, 6f);
						}
						break;
					case CarryState.DrawArmBack:
						//Was cancelled by cutscene
						if (level.CutsceneIsPlaying)
						{
							CurrentState = CarryState.ReadyToAttack;
							break;
						}

						// Charge rises by 0.012 per step and reaches 1 after 84 steps.
						attackRatio = attackRatio.StepTowards(0.012f, 1);
						attackFlashInterval--;
						if (attackFlashInterval <= 0)
						{
							// Flash spacing shrinks from 20 steps at no charge to 6 at full
							// charge. Example: at a charge of 0.5 it is 13.
							attackFlashInterval = (int)(20 - attackRatio * 14);
							attackFlashDelay = 3;
							if (attackRatio > 0.9f)
							{
								AudioManager.PlaySoundPitched("SecondPrisonerDraw", "break", attackRatio, 6f);
							}
							else
							{
								AudioManager.PlaySoundPitched("SecondPrisonerDraw", "break", attackRatio, 6f);
							}
						}

						if (attackRatio >= 1)
						{
							flashShader.SetColor(Color.Yellow);
						}

						self.IsFlipped = level.hero.IsFlipped;
						// Freezes the swing once it leaves frame 0, holding the drawn-back pose
						// until release.
						if (self.Animator.CurrentFrame > 0)
						{
							self.Animator.active = false;
						}
						var anneKeyboard = Input.State;
						bool buttonIsHeld = anneKeyboard.X || anneKeyboard.LeftMouse || anneKeyboard.RT;
						// While the button is held, charging continues. The code after this runs
						// once, on release.
						if (buttonIsHeld)
						{
							break;
						}

						AudioManager.PlaySound("SecondPrisonerAttack", "crush2", 4);
						// Release sets momentum to 9, or to 12 with a full charge, which also adds
						// extra sound and shake. Charge and flash colour then reset.
						momentum = 9;
						if (attackRatio >= 1)
						{
							AudioManager.PlaySound("SecondPrisonerAttackMax", "impact");
							AudioManager.PlaySoundPitched("SecondPrisonerAttackMax2", "sndReflect05", 0.0f, 6f);
							level.cam.SetWildShake(12, 0.25f, 3);
							momentum = 12;
						}
						flashShader.SetColor(Color.White);
						attackRatio = 0;
						CurrentState = CarryState.Attacking;
						break;
					case CarryState.Attacking:
						//Was cancelled by cutscene
						if (level.CutsceneIsPlaying)
						{
							CurrentState = CarryState.ReadyToAttack;
							break;
						}
						// Fractions are kept. Example: a leftover 0.5 plus momentum 8.7 moves the
						// hero 9 pixels and keeps 0.2.
						cumulativeX += momentum;
						int repeats = (int)cumulativeX;
						var heroGrav = level.heroMove.gravity;
						bool isFlipped = !self.IsFlipped;
						int invert = self.IsFlipped ? -1 : 1;
						// The hero moves one pixel at a time in the direction given by her flip,
						// and the wall on that side is checked after each pixel. On the first
						// collision the hero is stepped back and the loop stops.
						for (int i = 0; i < repeats; i++)
						{
							level.hero.X += invert;
							bool encroaches = isFlipped ? heroGrav.CheckRight() : heroGrav.CheckLeft();
							if (encroaches)
							{
								level.hero.X -= invert;
								break;
							}
						}
						cumulativeX -= (int)cumulativeX;

						momentum = momentum.StepTowards(0.3f, 0);
						// Hits are checked only in the first five frames of the swing. Enemies
						// within 96 of her centre and on her facing side, with 32 pixels of slack
						// behind her, take 50 damage.
						if (self.Animator.AnimationPlaying == "attack" && self.Animator.CurrentFrame < 5)
						{
							var enemies = level.enemySearcher.GetCloseSprites(self.collisionRect);
							int limit = 96;
							foreach (var sprite in enemies)
							{
								var distance = Geometry.PointDistance(self.CenterPos, sprite.CenterPos);
								bool isFacingTheRightWay = self.IsFlipped && sprite.X < self.X + 32 ||
								                           !self.IsFlipped && sprite.X > self.X - 32;
								if (distance < limit && isFacingTheRightWay)
								{
									var s = sprite.TryGetAnimator<IShootable>();
									if (s.HasValue)
									{
										var shootable = s.Value;
										var damaged = shootable.HurtEnemy(50, "anneWhack", this);
										if (damaged)
										{
											level.cam.SetWildShake(12, 0.5f, 3);
											level.effects.CreateHitLines(sprite.CenterX, sprite.CenterY, 4);
										}
									}
								}
							}
						}
						// Attacking continues until the attack animation finishes.
						if (!self.Animator.AnimationFinished && self.Animator.AnimationPlaying == "attack")
						{
							break;
						}
						CurrentState = CarryState.ReadyToAttack;
						break;
				}
				return;
			}

			//Dynamite stuff:
			var anneMove = self.Animator;
			if (anneMove.AnimationPlaying == "throw")
			{
				// On frame 5 of the throw, dynamite is launched toward a point 24 left of and 52
				// above the first prisoner, and the level music pauses.
				if (anneMove.ChangedFrameTo(5))
				{
					AudioManager.PlaySound("AnneThrowDynamite", "click");
					ThrowDynamiteTo(bonanza.X - 24, bonanza.Y - 52, 0.015f);
					level.cam.SetWildShake(6, 0.5f, 3);
					level.effects.CreateLandingDust(self.X + 8, self.Y - 48, self.Layer);
					var npcList = level.npcList;
					var m = npcList["LevelManager"];
					var lm = m.MustGetAnimator<LevelManagerPirateAttack>();
					lm.PauseMusic();
				}
				if (anneMove.AnimationFinished)
				{
					self.Animator.PlayAnimation("replaceDynamite");
				}
			}
			else if (anneMove.AnimationPlaying == "receiveDynamite")
			{
				if (anneMove.AnimationFinished)
				{
					self.Animator.PlayAnimation("idle");
				}
			}
		}

		public void ThrowDynamiteTo(int x, int y, float speed)
		{
			// The launch point is 20 right of and 63 above her origin.
			var start = new Vector2(self.X + 20, self.Y - 63);
			var found = dynamite.PlaceParticle(start, self.Layer);
			if (found.HasValue)
			{
				var spr = found.Value;
				var a = spr.MustGetAnimator<Dynamite>();
				a.ThrowTo(new Vector2(x, y), speed);
			}
		}

		public override bool SpecialAction()
		{
			return false;
		}

		protected virtual void OnThrown()
		{
			self.Animator.PlayAnimation("waveArms");
			ratio += 0.04f;
			// The aim angle is captured once, so the whole hop keeps one direction.
			throwAngle = aimAngle.AsRad();
			// Carried status is restored directly, so she stays in the hero's arms instead of
			// being dropped.
			isPickedUp = true;
			thrown = false;
			heroPickedUp = true;
			level.heroMove.CarryingSprite = self;
			level.heroMove.isCarrying = true;
			dropNow = false;
			PositionNearHero();
			// A protest is shown only when none is active. The timer in Update removes it 60 steps
			// later.
			if (timer == 0 && !speech.HasValue)
			{
				var randomQuote = lines.GetRandomItem();
				var text = Localizer.Lang.GetString(randomQuote);
				var s = new Speech(level, self, text, 200);
				s.SetOffset(0, -self.DestinationRect.Height - 20);
				s.Show();
				speech = s;
				timer = 60;
			}
		}

		public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
		{
			bool success = base.PickUpByHero(origCollisions, origIsCarrying);
			if (!success)
			{
				return false;
			}

			// Locking happens only after the base pickup succeeds.
			Locked = true;
			self.Animator.PlayAnimation("hang");
			self.SetPosition(level.hero.Pos);
			CurrentState = CarryState.ReadyToAttack;
			return true;
		}

		public void RestoreAnimation()
		{
			self.Animator.PlayAnimation("talk");
			self.Animator.FreezeFrame = 0;
		}

		public void PlayWalkingAnimation()
		{
			self.Animator.PlayAnimation("walk");
		}
	}
}
