/*
 * A floor switch that spawns a steambomb from a named SteambombCreatorMovement when something with
 * a Gravity animator lands on it. The constructor stores the creator's name from the first
 * argument, and LoadAdditionalContent looks it up in level.npcList, so that load step has to run
 * before the first active Update. Each active update gathers a pressed state from the hero and
 * from the colliding NPC and pickup that the level's searchers return. It acts only when that
 * state changes between pressed and released.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SwitchSteambomb : SpriteAnimator
	{
		private bool isPressed;

		private string steamBombCreatorName;
		private SteambombCreatorMovement steambombCreator;

		public SwitchSteambomb(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			this.steamBombCreatorName = args[0];
			self.SetCollisionDefinition(-10, -21, 20, 20);
			self.Animator = self.MustGetAnimator<TextureSpriteAnimator>();
			self.zOrder = -10000;
			this.isPressed = false;
		}

		public override void LoadAdditionalContent()
		{
			var creator = level.npcList[this.steamBombCreatorName];
			this.steambombCreator = creator.MustGetAnimator<SteambombCreatorMovement>();

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (active)
			{
				// Each later check can only set this flag, so the switch stays pressed while any
				// colliding hero, NPC or pickup is pressing it.
				bool wasPressed = false;
				var hero = this.level.hero;
				if (hero.collisionRect.Intersects(self.collisionRect))
				{
					var gravityOption = hero.TryGetAnimator<Gravity>();
					if (gravityOption.HasValue)
					{
						var gravity = gravityOption.Value;
						wasPressed = gravity.willAffectSwitches && gravity.collision[3];
					}
				}

				var npcHit = this.level.npcSearcher.FindCollidingSprite(self);
				if (npcHit.HasValue)
				{
					var gravityOption = npcHit.Value.TryGetAnimator<Gravity>();
					if (gravityOption.HasValue)
					{
						var gravity = gravityOption.Value;
						wasPressed |= gravity.willAffectSwitches && gravity.CheckBottom();
					}
				}

				var pickupHit = this.level.pickupSearcher.FindCollidingSprite(self);
				if (pickupHit.HasValue)
				{
					var gravityOption = pickupHit.Value.TryGetAnimator<Gravity>();
					if (gravityOption.HasValue)
					{
						var gravity = gravityOption.Value;
						wasPressed |= gravity.willAffectSwitches && gravity.CheckBottom();
					}
				}

				if (wasPressed != isPressed)
				{
					// Only the released-to-pressed edge spawns, so a sprite resting on the switch
					// yields one steambomb; another needs a release and a fresh press.
					if (wasPressed)
					{
						this.steambombCreator.SpawnSteambomb();
						isPressed = true;
						self.Animator.setAnimation(1, false, 0);
						AudioManager.PlaySound("SwitchSteambombSpawnSteambomb", "sndEquip");
						level.effects.CreateLandingDust(self.X, (self.Y + 8), self.Layer);
					}
					else
					{
						isPressed = false;
						self.Animator.setAnimation(0, false, 0);
					}
				}

				self.Animator.setAnimation(isPressed ? 1 : 0, false, 0);
			}

			// This runs even while inactive, so a pressed switch keeps updating offscreen.
			self.UpdateOffscreen = isPressed;

		}
	}
}
