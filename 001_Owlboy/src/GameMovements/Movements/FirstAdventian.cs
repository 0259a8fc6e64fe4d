/*
 * Controls an NPC that hides behind bushes and comes out only while the hero stands in its first
 * defined rectangle. The first time the hero enters that area it starts the find event. The find
 * flag, read at load, stops that event from firing again. After that, whenever no game event is
 * running, it runs toward its show X or its hide X and can be talked to only when it stands
 * exactly at show X. Its public methods are called from outside, likely by scripted events:
 * shaking, scared speech bubbles, throwing a reused fruit and shaking the bushes that ShakeBush
 * registers at load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class FirstAdventian : BaseNPCMovement, IAnimationController {
		/// <summary>
		/// Speech keys, localised when shown and cycled in order, wrapping back to the first.
		/// </summary>
		private readonly List<String> randomScaredQuotes;
		private readonly String findEvent;
		private readonly String talkEvent;
		private readonly List<ShakeBush> bushList;
		private readonly ShakerMovement shakeMove;
		private readonly Rectangle insideRect;
		private readonly FruitBlue fruit;
		private readonly int origX;
		private readonly int hideX;

		private bool hasBeenFound;
		/// <summary>
		/// Countdown that holds the NPC back at hide X for a while after each talk; it starts at 0,
		/// so at first it does not delay anything.
		/// </summary>
		private int timer;
		private int currentScaredSpeech;
		/// <summary>
		/// While above zero, counts down to the next scared speech bubble; zero means the bubbles
		/// are off.
		/// </summary>
		private int scaredSpeechTimer;

		public FirstAdventian(Level level, TextureSprite self, Arguments args) : base(level, self) {
			findEvent = args.Get<string>("event");
			talkEvent = self.AlterableStrings["eventOnCheck"];
			hideX = args.Get<int>("hideX");

			origX = args.Get<int>("showX");

			AddEvent(findEvent);
			AddEvent(talkEvent);

			insideRect = self.definedRectangles[0];
			// The NPC starts hidden; Update moves it between here and show X.
			self.X = hideX;
			IsInteractable = false;
			IsFlyingInteraction = false;
			Tooltip = "talk";
			// Keeps updating off screen so the hide and show movement and the removal check still
			// run.
			self.UpdateOffscreen = true;

			self.CreateAnimations(level, 7, true, null);
			self.DefineAnimation(8, -1, 0, 0.06f, -1, "idle", null);
			self.DefineAnimation(8, -1, 0, 0.06f, -1, "scared", null);
			self.DefineAnimation(10, -1, 0, 0.06f, -1, "run", null);
			self.DefineAnimation(12, -1, 0, 0.06f, -1, "talk", null);
			self.DefineAnimation(10, 0, 0, 0.06f, -1, "listening", null);
			self.DefineAnimation(2, -1, 0, 0.08f, -1, "surprised", null);
			self.DefineAnimation(4, -1, 0, 0.08f, -1, "talkShush", null);

			// The fruit is built once here and reused by every ThrowFruit call.
			fruit = CreateFruit();

			// Filled by ShakeBush.LoadAdditionalContent, so it must exist before load-time calls
			// reach AddBush.
			bushList = new List<ShakeBush>();
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			randomScaredQuotes = new List<string>();
			randomScaredQuotes.Add("AW MAN!");
			randomScaredQuotes.Add("AW JEESH!");
			randomScaredQuotes.Add("SWEET MAKER!");
			randomScaredQuotes.Add("SHOW MERCY!");
			randomScaredQuotes.Add("HELP!");
			randomScaredQuotes.Add("MOMMY!");
			randomScaredQuotes.Add("DADDY!");
			randomScaredQuotes.Add("MY KIDS!");
			randomScaredQuotes.Add("MY FAMILY");
			randomScaredQuotes.Add("OH WAIT...");
			randomScaredQuotes.Add("I DON'T HAVE A FAMILY,");
			randomScaredQuotes.Add("STILL,");
			randomScaredQuotes.Add("SPARE ME!");
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
			hasBeenFound = level.FlagIs(findEvent, 1);
		}

		public void Shake() {
			AudioManager.PlaySound("FirstAdventianShake", "sndHit");
			shakeMove.SetShake(3f, 0f);
		}

		public void ShakeViolent() {
			level.cam.SetWildShake(12, 0.25f, 3);
			AudioManager.PlaySound("FirstAdventianShakeViolent", "crush");
			AudioManager.PlaySound("FirstAdventianShakeViolent2", "hitWall2");
			shakeMove.SetShakeAmount(0f, -3f, false);
		}

		public void AddBush(ShakeBush shakebush) {
			bushList.Add(shakebush);
		}

		public void SetScaredSpeechTimer(int time) {
			scaredSpeechTimer = time;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			if (scaredSpeechTimer > 0) {
				scaredSpeechTimer--;

				if (scaredSpeechTimer <= 0) {
					// Each bubble shakes the NPC. Its X offset falls roughly between -16 and 16,
					// and it is lifted 60 to 68 units. Each bubble is set to be destroyed after
					// 45, and the next one follows 45 updates later.
					String test = Localizer.Lang.GetString(randomScaredQuotes[currentScaredSpeech]);
					Shake();
					Speech speech = new Speech(level, self, test, 200);
					speech.SetOffset(16 - Utility.Randomize(32), -(60 + Utility.Randomize(8)));
					speech.Show();
					speech.ShowArrow = false;
					speech.ShowContinueArrow = false;
					speech.SetDestroyTimer(45);

					currentScaredSpeech++;
					if (currentScaredSpeech >= randomScaredQuotes.Count) {
						currentScaredSpeech = 0;
					}
					scaredSpeechTimer = 45;
				}
			}

			// Finding needs no event to be idle; the flag reaches this class through
			// LoadAdditionalContent.
			if (!hasBeenFound) {
				if (level.hero.CollidesWith(insideRect)) {
					StartEvent(findEvent);
					hasBeenFound = true;
				}
			} else {
				// Movement waits until no game event is running, so the NPC stays still during the
				// find and talk scenes.
				if (level.gameEvents.isEmpty()) {
					timer--;
					// After a talk, Interact sets timer to 20, so for 20 idle updates the NPC goes
					// back toward hide X, even with the hero inside.
					if (level.hero.CollidesWith(insideRect) && timer <= 0) {
						self.X = self.X.StepTowards(2, origX);
						self.IsFlipped = true;
						if (self.X == origX) {
							self.Animator.PlayAnimation("idle", false, 0);
							// On arrival it turns to face the hero; while running out it always
							// faces one way.
							self.IsFlipped = self.X > level.hero.X;
						} else {
							self.Animator.PlayAnimation("run", false, 0);
						}
					} else {
						self.X = self.X.StepTowards(2, hideX);
						self.IsFlipped = false;
						self.Animator.PlayAnimation("run", false, 0);
					}

					// Talking is allowed only at exactly show X, never while the NPC is on the way
					// there.
					IsInteractable = self.X == origX;

					// Once this flag is set, the NPC is removed as soon as it is out of view, so
					// it never disappears in front of the player.
					if (level.FlagIs("PirateAttack/showHangarDoor", 1)) {
						if (!self.IsInsideView(level)) {
							self.destroy();
						}
					}
				}
			}
		}

		public override void Interact() {
			StartEvent(talkEvent);
			timer = 20;
		}

		public void ThrowFruit(float strength, float angleAsDeg) {
			Rad angle = Rad.FromDeg(angleAsDeg);
			// The fruit made by CreateFruit starts out destroyed, so each throw moves it back to
			// the NPC, recovers it, makes it fully visible and puts it back in the pickup list.
			fruit.self.SetPosition(self.Pos);
			fruit.self.Recover();
			fruit.self.Layer = self.Layer;
			fruit.grav.IgnoreCollisions = true;
			fruit.self.Alpha = 1f;
			fruit.Launch((float)angle, strength);
			level.AddToPickupList(fruit.self);
			// Collisions stay off for a 34 delay after launch so the fruit does not catch on the
			// ground it is thrown from.
			Delay(34, () => {
				fruit.grav.IgnoreCollisions = false;
			});
		}

		FruitBlue CreateFruit() {
			TextureSprite fruitSprite = TextureSprite.CreateSprite(level, "Levels\\Strato\\_Vegetation\\fruit_18x23", 18, 23, self.X, self.Y, self.Layer);
			fruitSprite.spriteID = self.spriteID + "Fruit";
			fruitSprite.setOriginMiddle();
			// Destroyed right away so the fruit does not show until ThrowFruit recovers it.
			fruitSprite.destroy();

			FruitBlue fruitBlue = new FruitBlue(level, fruitSprite, new Arguments());
			fruitSprite.AddAnimator(fruitBlue);

			return fruitBlue;
		}

		public void RestoreAnimation() {
			self.Animator.PlayAnimation("idle", false, 0);
		}

		public void PlayWalkingAnimation() {
			self.Animator.PlayAnimation("run", false, 0);
		}

		public void ShakeBush() {
			AudioManager.PlaySound("FirstAdventianShakeBush", "bushes");
			foreach (ShakeBush sb in bushList) {
				sb.Shake();
			}
		}
	}
}
