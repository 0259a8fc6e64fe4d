/*
 * Lets the hero feed certain villagers by throwing edible items at them. Each update compares what
 * the hero carries now with what it carried on the previous frame. When a carried consumable that
 * restores health is let go, it is tracked as thrown food until it lands or touches one of the
 * named NPCs. A touch starts the thanks event on that NPC, destroys the food, scatters glow
 * particles and makes the NPC blink through its Blinker. The NPC sprites are looked up in
 * LoadAdditionalContent, which has to run before Update.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements {
	public class FeedVillagerManager : SpriteAnimator {
		/// <summary>
		/// Food to drop from thrownFood once the scan is over, because the set cannot be changed
		/// while it is being enumerated.
		/// </summary>
		private readonly FastClearList<Consumable> toRemove;
		private readonly HashSet<Consumable> thrownFood;
		private readonly string thanksEvent = "Vellie/thanksForFood";
		/// <summary>
		/// Pool of 20 premade glow particles, reused for the feeding sparkle.
		/// </summary>
		private readonly Pool<ReuseSprite> glow;
		/// <summary>
		/// What the hero held on the previous update, used to catch the moment food is released.
		/// </summary>
		private Option<Consumable> mCarriedLast;
		private TextureSprite[] npcs;
		private readonly string[] feedableNPCs = {
			"Kid",
			"Sleepy",
			"Toby",
			"Bomboman",
			"Mandolyn",
			"GuardRight",
			"Professor",
			"PropellerHead",
			"BirdGuy"
		};

		public FeedVillagerManager(Level level, TextureSprite self) : base(level, self) {
			AddEvent(thanksEvent);
			toRemove = new FastClearList<Consumable>();
			thrownFood = new HashSet<Consumable>();
			glow = new Pool<ReuseSprite>(20, level.effects.PremakeGlowParticle);
			self.destroy();
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
			// Each name has to exist in level.storedSprites. Every NPC found gets its own Blinker,
			// which also replaces that NPC's shader.
			npcs = feedableNPCs.Select(mm).ToArray();
			foreach (TextureSprite npc in npcs) {
				npc.AddAnimator(new Blinker(level, npc));
			}
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			Option<Consumable> carriedFood = TryGetCarriedFood();
			// Food counts as thrown only on the frame it stops being held: holding an apple on one
			// update and nothing on the next adds the apple. Switching straight from one food to
			// another records nothing.
			if (carriedFood != mCarriedLast && !carriedFood.HasValue) {
				thrownFood.Add(mCarriedLast.Value);
			}
			mCarriedLast = carriedFood;
			toRemove.Clear();
			foreach (Consumable food in thrownFood) {
				Gravity gravity = food.Gravity;
				// Food resting on the ground stops being tracked, but it is still tested against
				// the NPCs on this frame.
				if (gravity.CheckBottom()) {
					toRemove.Add(food);
				}
				TextureSprite[] array = npcs;
				foreach (TextureSprite textureSprite in array) {
					// NPCs that are fully transparent or marked for deletion are skipped. If one
					// piece of food overlaps several NPCs in the same frame, each of them is
					// thanked.
					if (textureSprite.Alpha > 0f && !textureSprite.ShouldDelete() && food.self.CollidesWith(textureSprite)) {
						LevelCreator.StartEvent(level, thanksEvent, textureSprite);
						food.self.destroy();
						toRemove.Add(food);
						glow.PlaceSeveral(textureSprite.collisionRect, 10, level.layerDictionary["above1"]);
						Blinker blinker = textureSprite.MustGetAnimator<Blinker>();
						blinker.Blink();
					}
				}
			}
			// A food can be queued twice, once for landing and once for a hit; removing it from
			// the set a second time is harmless.
			foreach (Consumable food in toRemove) {
				thrownFood.Remove(food);
			}
		}

		/// <summary>
		/// Returns the carried consumable only when the hero is carrying a sprite whose Consumable
		/// has HpToRecover above zero. Anything else yields the null option that Update tests with
		/// HasValue.
		/// </summary>
		private Option<Consumable> TryGetCarriedFood() {
			if (level.heroMove.isCarrying) {
				Option<Sprite> carryingSprite = level.heroMove.CarryingSprite.ToOption();
				if (carryingSprite.HasValue) {
					Sprite sprite = carryingSprite.Value;
					Option<Consumable> consumable = sprite.TryGetAnimator<Consumable>();
					if (consumable.HasValue && consumable.Value.HpToRecover > 0) {
						return consumable;
					}
				}
			}
			return (Consumable)null;
		}

		private TextureSprite mm(string s) {
			return (TextureSprite)level.storedSprites[s];
		}

		/// <summary>
		/// Flashes an NPC white through a blend shader whose alpha follows a hop curve between 0
		/// and 0.6 while ratio is below 1.
		/// </summary>
		private class Blinker : SpriteAnimator {
			private readonly BlendColorShader blinkShader;
			private float ratio;

			public Blinker(Level level, TextureSprite self) : base(level, self) {
				ratio = 1f;
				blinkShader = new BlendColorShader(_spriteHandler, Color.White);
				self.Shader = blinkShader;
			}

			/// <summary>
			/// A blink that is already in progress is not restarted.
			/// </summary>
			public void Blink() {
				if (Done)
					ratio = 0f;
			}

			private bool Done {
				get { return ratio >= 1f; }
			}

			public override void Update(Sprite parent) {
				base.Update(parent);
				if (!active)
					return;
				ratio += 0.04f;
				ratio = Utility.Max(ratio, 1f);
				self.UseEffect = ratio < 1f;
				blinkShader.Alpha = Tween.ByFunction(0f, 0.6f, ratio, Tween.Hop);
			}
		}
	}
}
