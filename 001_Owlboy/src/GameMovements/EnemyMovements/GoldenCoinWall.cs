/*
 * Makes a wall slot that accepts a golden coin. The slot can be examined while flying, and doing
 * so starts the event named in the first argument. InsertCoin shows the coin sprite, shakes it,
 * saves a per-sprite "CoinInserted_" flag, takes one from "BigCoins" and plays the "insert"
 * animation. On later loads the saved flag keeps the coin visible and the slot non-interactable.
 * While on screen, the tooltip says "insert" only when the player has a big coin and the slot is
 * still empty.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class GoldenCoinWall : BaseNPCMovement
	{
		private TextureSprite sprCoin;
		private ShakerMovement coinShake;
		private string eventOnInsert;
		private bool isInserted;

		public GoldenCoinWall(Level level, TextureSprite self, Arguments args)
			: base(level, self) {
			self.CreateAnimations(level, 4);
			self.DefineAnimation(1, -1, 0, 0.12f);
			self.DefineAnimation(7, 0, 0, 0.06f, 2, "insert");
			self.DefineAnimation(7, 0, 0, 0.06f, 3);
			self.DefineAnimation(7, 0, 0, 0.06f, 0);

			// The coin sprite is placed 81 and 47 pixels from the wall's position, and the
			// collision box is offset to match it.
			sprCoin = TextureSprite.CreateSprite(level, "Misc\\Coins\\spr_goldencoin_32x32_strip34", 32, 32, self.X + 81, self.Y + 47, self.Layer);
			coinShake = new ShakerMovement(level, sprCoin);
			coinShake.AddTo(sprCoin);
			self.SetCollisionDefinition(70, 16, 54, 100);

			eventOnInsert = args[0];
			IsFlyingInteraction = true;
			Tooltip = "examine";
			AddEvent(eventOnInsert);

			// The flag key includes the spriteID, so each wall remembers its own insertion.
			this.isInserted = level.Flags["CoinInserted_" + self.spriteID] == 1;
			if (!isInserted)
			{
				sprCoin.Visible = false;
			}
			else
			{
				IsInteractable = false;
			}
		}

		public void InsertCoin()
		{
			AudioManager.PlaySound("insertBleep", "bleep");
			sprCoin.Visible = true;
			coinShake.SetShake(0, 3);
			level.Flags["CoinInserted_" + self.spriteID] = 1;
			isInserted = true;
			// The decrement is not guarded, so callers are expected to check "BigCoins" first, as
			// the tooltip logic does.
			level.Flags["BigCoins"]--;
			IsInteractable = false;
			self.Animator.setAnimation("insert");
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.01f);
		}

		public override void Interact()
		{
			StartEvent(eventOnInsert);
			base.Interact();
		}

		public override void Update(Sprite parent)
		{
			// The tooltip is only updated while the sprite is inside the view.
			if (self.IsInsideView(level))
			{
				if (level.Flags["BigCoins"] > 0 && !isInserted)
				{
					Tooltip = "insert";
				}
				else
				{
					Tooltip = "examine";
				}
			}
			base.Update(parent);
		}
	}
}
