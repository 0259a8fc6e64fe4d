/*
 * Makes an examinable object that holds a golden coin in reserve. The coin sprite is created with
 * no layer and is not placed until ShowCoin runs. The object can only be interacted with while the
 * "BigCoins" flag is above zero, and Update re-checks this every tick. Interacting starts the
 * event named in the first argument.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ExtraRejection : BaseNPCMovement
	{
		public readonly GoldenCoin goldenCoin;
		private readonly string eventName;

		public ExtraRejection(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			this.eventName = args[0];
			// The coin is created with a null layer, so the GoldenCoin constructor skips its
			// already-collected check and never destroys this copy.
			TextureSprite sprCoin = TextureSprite.CreateSprite(level, "Misc\\Coins\\spr_goldenCoin_32x32_strip34", 32, 32, self.X, self.Y, null, false);
			goldenCoin = new GoldenCoin(level, sprCoin, "doNothing");
			sprCoin.AddAnimator(goldenCoin);

			IsFlyingInteraction = true;
			Tooltip = "examine";
			AddEvent(eventName);
		}

		public GoldenCoin ShowCoin()
		{
			// ShowCoin recovers the hidden coin sprite and moves it onto this object's layer. It
			// returns the GoldenCoin so the caller can drive its states.
			TextureSprite sprCoin = goldenCoin.self;
			sprCoin.Recover();
			sprCoin.Layer = null;
			sprCoin.Layer = self.Layer;
			return goldenCoin;
		}

		public override void Interact()
		{
			base.Interact();
			StartEvent(eventName);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Interactability is recomputed every tick, so it changes as soon as "BigCoins"
			// changes.
			this.IsInteractable = level.Flags["BigCoins"] > 0;
		}
	}
}
