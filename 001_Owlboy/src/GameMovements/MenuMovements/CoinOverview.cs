/*
 * Builds the coin overview: one row per map, showing how many coins the player has found out of
 * the total. The constructor calls AddLocation for a fixed list of maps. Only maps with a positive
 * "CoinsIn_" flag get a row, and each new row sits 16 pixels below the last. Each
 * CoinOverviewEntry creates labels for the name, the count, a slash and the total, plus a star
 * that lights up when every coin is collected, and draws two underlines. LoadAdditionalContent
 * switches every place name to the sprite font if any one of them needs it, so all names share one
 * font.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using System.Collections.Generic;
using System.Globalization;

namespace Owlboy.GameMovements.MenuMovements
{
	public class CoinOverview : MenuSpriteAnimator
	{
		private class CoinOverviewEntry : MenuSpriteAnimator
		{
			private readonly bool allCoinsCollected;
			public readonly Label placeName;
			public CoinOverviewEntry(MenuScreen screen, TextureSprite self, string labelName, int money, int maxMoney) : base(screen, self)
			{
				// Must be set before the CreateLabel calls, because CreateLabel reads it to tint
				// completed rows yellow.
				allCoinsCollected = (money == maxMoney);
				placeName = CreateLabel(labelName, self.X, self.Y, false);
				// The x positions 200, 220 and 250 are right edges; CreateLabel shifts each
				// right-aligned label left by its text width.
				CreateLabel(money.ToString(CultureInfo.InvariantCulture), self.X + 200, self.Y, true);
				CreateLabel("/", self.X + 220, self.Y, true);
				CreateLabel(maxMoney.ToString(CultureInfo.InvariantCulture), self.X + 250, self.Y, true);
				TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Pause\\star_15x14", 15, 14, self.X + 260, self.Y + 2, self.Layer, true);
				// The lit star sits on top of the plain one and is visible only when the row is
				// complete.
				TextureSprite textureSprite = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Pause\\activeStar_15x14", 15, 14, self.X + 260, self.Y + 2, self.Layer, true);
				textureSprite.Visible = allCoinsCollected;
				self.SpriteRenderer = new GenericRenderer(self, Draw);
			}
			private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
			{
				Color color = Color.FromNonPremultiplied(235, 220, 189, 255);
				// Uses the entry sprite's "white" texture as a solid source and tints it to draw
				// 1-pixel lines.
				Texture2D texture = self.TexRenderer._texture[0];
				// One underline runs 145 pixels under the name; the other runs from X+175 to X+260
				// under the count.
				Rectangle nameUnderline = new Rectangle(self.X, self.Y + 16, 145, 1);
				Rectangle value = new Rectangle(0, 0, 32, 32);
				sb.Draw(texture, nameUnderline, value, color);
				Rectangle countUnderline = new Rectangle(self.X + 175, self.Y + 16, 85, 1);
				sb.Draw(texture, countUnderline, value, color);
			}
			private Label CreateLabel(string text, int x, int y, bool rightAlign = false)
			{
				TextureSprite textureSprite = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, x, y, self.Layer, true);
				PaddedLabel paddedLabel = new PaddedLabel(screen, textureSprite);
				paddedLabel.Text = text;
				if (allCoinsCollected)
				{
					paddedLabel.Tint = Color.Yellow;
				}
				if (rightAlign)
				{
					// For example, a 10-pixel-wide "12" placed at 200 starts at 190, so it ends at
					// 200.
					int textWidth = (int)paddedLabel.TextWidth(text);
					textureSprite.X -= textWidth;
				}
				textureSprite.AddAnimator(paddedLabel);
				return paddedLabel;
			}
		}
		private readonly List<Label> placeNames;
		private int currentY;
		public CoinOverview(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			placeNames = new List<Label>();
			currentY = self.Y;
			AddLocation("Vellie Cave", "DungeonVellie");
			AddLocation("Vellie", "Vellie");
			// The same map is labelled "Tropos/Strato" once the NowEnteringStrato flag is 1.
			if (screen.GameLevel.Flags["NowEnteringStrato"] == 1)
			{
				AddLocation("Tropos/Strato", "StratosSkies");
			}
			else
			{
				AddLocation("Tropos", "StratosSkies");
			}
			AddLocation("Owl Temple Entrance", "dungeon1_entrance");
			AddLocation("Owl Temple", "dungeon1");
			AddLocation("Floating Continent Jungle", "dungeon2_jungle");
			AddLocation("Floating Continent Molten", "dungeon2_lava");
			AddLocation("Mesos", "mesosVillage");
			AddLocation("Mesos Passage", "MesosCorridor");
			AddLocation("Boguin Cannon", "tropos_cannonArea");
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			bool anyForcesSpriteFont = false;
            foreach (var placeName in placeNames)
            {
                if (placeName.forceSpriteFont)
                {
					anyForcesSpriteFont = true;
                }
            }
			if (anyForcesSpriteFont)
			{
				foreach (var placeName in placeNames)
				{
					placeName.forceSpriteFont = true;
				}
			}
		}
		private void AddLocation(string name, string mapName)
		{
			int x = self.X;
			// A map without a positive flag gets no row. This includes the current level, even
			// when coins were picked up there.
			if (screen.GameLevel.Flags["CoinsIn_" + mapName] > 0)
			{
				int coinCount = 0;
				// For the level the player is in, the live pickup count is used instead of the
				// stored flag.
				if (mapName == screen.GameLevel.fileName)
				{
					coinCount = screen.GameLevel.CoinsPickedUpThisLevel;
				}
				else
				{
					coinCount = screen.GameLevel.Flags["CoinsIn_" + mapName];
				}
				TextureSprite entrySprite = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, x, currentY, self.Layer, true);
				int coinTotal = screen.GameLevel.CoinDictionary[mapName];
				// Clamps the count to the map total. For example, 27 found against 25 shows 25/25,
				// with the star lit.
				if (coinCount > coinTotal)
				{
					coinCount = coinTotal;
				}
				CoinOverviewEntry entry = new CoinOverviewEntry(screen, entrySprite, name, coinCount, coinTotal);
				entrySprite.AddAnimator(entry);
				placeNames.Add(entry.placeName);
				currentY += 16;
				// Hidden once any row is added.
				screen.MenuSprites["No coins found"].Visible = false;
			}
		}
	}
}
