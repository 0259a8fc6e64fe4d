/*
 * Shows a leaderboard panel above a sign, fading it in while the hero stands in the sign's box,
 * and lets the sign be shot apart. The constructor builds a black backing sprite and a text sprite
 * whose renderer calls DrawScores on every draw. LoadAdditionalContent then finds the
 * CannonScoresManager and builds the five score strings, so it must run before anything is drawn.
 * Update fades alpha and slides the panel, and DrawScores sizes the backing to the widest line it
 * drew. Subclasses change the title and which of the manager's lists GetScoreStrings reads. Three
 * hits from the handled damage sources destroy the sign and both panel sprites.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
	public class CannonHighscoreSignBase : SpriteAnimator, IShootable
	{
		public CannonHighscoreSignBase(Level level, TextureSprite self) : base(level, self)
		{
			// Placeholder title; each shown subclass replaces it with a localized one after this
			// constructor returns.
			signTitle = new FreeTypeFont(CurrentLoadHandle, "none", 14f);
			// Drawn in place of any row whose score is 0 or less.
			empty = new FreeTypeFont(CurrentLoadHandle, "---", 14f);
			self.SetCollisionDefinition(-24, -40, 48, self.Height);
			// The lowest order puts the sign behind everything, and the backing sits one below the
			// text so the text draws over it.
			self.zOrder = int.MinValue;
			sprBack = TextureSprite.CreateSprite(level, "black", self.X, self.Y, 32, 32, level.spriteLayer);
			sprBack.Alpha = 0f;
			sprBack.zOrder = 2147483646;
			sprText = TextureSprite.CreateSprite(level, "white", self.X, self.Y, 32, 32, level.spriteLayer);
			// The text sprite has no image of its own; its renderer draws every score line through
			// DrawScores.
			sprText.SpriteRenderer = new GenericRenderer(self, new Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer>(DrawScores));
			sprText.zOrder = int.MaxValue;
			self.Shader = new FullColorShader(level.sprites);
			self.Shader.LoadEffect();
			// A sign placed without an id gets a unique one.
			if (Utility.IsNull(self.spriteID))
			{
				self.spriteID = "signBoguin" + GameInfo.UniqueSpriteId;
			}
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);
			level.AddToEnemyList(self);
			// With no cloud service, or before the penguins flag is set, the sign and its sprites
			// are removed at once; hp 0 also makes bulletCollision report Nothing.
			if (GameInfo.CloudService == null || level.Flags["PenguinsAtCannon"] <= 0)
			{
				hp = 0;
				self.destroy();
				sprText.destroy();
				sprBack.destroy();
			}
			bmFont = BitmapFonts.PaddedFloatFont;
			sFont = TextureHandler.GetFont("SpriteFont1", CurrentLoadHandle);
		}

		public override void LoadAdditionalContent()
		{
			// Looks the manager up by its npc name, so that npc must exist in the level when
			// content loads.
			manager = level.npcList["CannonScoresManager"].MustGetAnimator<CannonScoresManager>();
			GetScoreStrings();
			base.LoadAdditionalContent();
		}

		protected void FreeScoreStrings()
		{
			if (scores != null)
			{
				foreach (FreeTypeFont freeTypeFont in scores)
				{
					freeTypeFont.Dispose();
				}
			}
		}

		/// <summary>
		/// Draws one line centered on the sign's X plus xOffset, at thisOffsetY plus the current
		/// slide offset, and raises maxSize to that line's width. When FreeType is unavailable, it
		/// draws the same displayText with the bitmap font, so measuring and centering use that
		/// font instead.
		/// </summary>
		private void DrawString(ScaledSpriteBatch sb, FreeTypeFont font, int xOffset, int thisOffsetY, ref float maxSize, Color color)
		{
			Vector2 vector = self.Pos + new Vector2(xOffset, thisOffsetY + offsetY);
			if (!FreeTypeFont.NoFreeTypeFound)
			{
				font.Precalculate(sb);
				float x = font.MeasureString().X;
				vector.X -= x / 2f;
				font.DrawString(sb, vector, color);
				maxSize = Math.Max(maxSize, x);
				return;
			}
			IFont paddedFloatFont = BitmapFonts.PaddedFloatFont;
			string text = font.displayText;
			float width = paddedFloatFont.MeasureString(text).X;
			vector.X -= width / 2f;
			paddedFloatFont.DrawOnMap(sb, text, vector, color, 1f, int.MaxValue, -1, false, false);
			maxSize = Math.Max(maxSize, width);
		}

		protected virtual void DrawScores(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
		{
			if (alpha > 0f)
			{
				float maxWidth = 0f;
				// The title is drawn dimmer, at 60% of alpha, at -124; the rows begin 20 pixels
				// lower at -104.
				DrawString(spriteBatch, signTitle, 0, -124, ref maxWidth, new Color(1f, 1f, 1f, alpha * 0.6f));
				FreeTypeFont topScoreFont = scores[0];
				float x = topScoreFont.MeasureString().X;
				maxWidth = Math.Max(maxWidth, x);
				// The rank 1 row is tinted yellow; a row with a score of 0 or less shows the "---"
				// font instead of its text.
				if (scoreValues[0] > 0)
				{
					DrawString(spriteBatch, topScoreFont, 0, -104, ref maxWidth, new Color(1f, 1f, 0.4f, alpha));
				}
				else
				{
					DrawString(spriteBatch, empty, 0, -104, ref maxWidth, new Color(1f, 1f, 0.4f, alpha));
				}
				// Rows 1 to 4 step down 16 pixels each, so row 4 lands at -104 + 64 = -40.
				for (int i = 1; i < 5; i++)
				{
					FreeTypeFont rowFont = scores[i];
					if (scoreValues[i] > 0)
					{
						DrawString(spriteBatch, rowFont, 0, -104 + i * 16, ref maxWidth, new Color(1f, 1f, 1f, alpha));
					}
					else
					{
						DrawString(spriteBatch, empty, 0, -104 + i * 16, ref maxWidth, new Color(1f, 1f, 1f, alpha));
					}
				}
				// The text block is 10 pixels taller when the bitmap font is in use.
				int textHeight = (FreeTypeFont.NoFreeTypeFound ? 94 : 84);
				// The backing is 6 pixels wider than the text on each side: a widest line of 100
				// gives a width of 112 and an X of self.X - 56.
				sprBack.SetDestinationRectWidth((int)maxWidth + 12);
				sprBack.SetDestinationRectHeight(textHeight + 20);
				sprBack.X = base.self.X - (int)(maxWidth / 2f) - 6;
				// The top edge sits 5 pixels above the title line (-129 against -124) and moves
				// with the same slide offset.
				sprBack.Y = base.self.Y - 129 + offsetY;
			}
			// This is set outside the check so the backing keeps following alpha down to zero and
			// vanishes with the text; it never goes above half opacity.
			sprBack.Alpha = alpha / 2f;
		}

		public override void Update(Sprite parent)
		{
			// After a hit, flashDelay counts down from 7, so the flash effect stays on for 6
			// updates.
			if (flashDelay > 0)
			{
				flashDelay--;
				self.UseEffect = flashDelay > 0;
			}
			if (self.CollidesWith(level.hero) && !level.CutsceneIsPlaying)
			{
				// Alpha moves by 0.05 per update, so a full fade in or out takes 20 updates.
				alpha = Utility.StepTowards(alpha, 0.05f, 1f);
				if (!inside)
				{
					inside = true;
					for (int i = 0; i < 10; i++)
					{
						GetScoreStrings();
					}
				}
			}
			else
			{
				alpha = Utility.StepTowards(alpha, 0.05f, 0f);
				if (inside)
				{
					inside = false;
				}
			}
			// offsetY runs from 0 at alpha 0 to -24 at alpha 1 along an ease-out sine curve,
			// lifting the panel as it appears.
			offsetY = (int)Tween.ByFunction(0f, -24f, alpha, Tween.EaseOutSine);
			base.Update(parent);
		}

		/// <summary>
		/// Builds one font per row from the global top list as "rank. name - time"; for example,
		/// rank 1, name "abc" and time "01.02.083" give "1. abc - 01.02.083". The raw score is kept
		/// beside it so DrawScores can tell which rows are empty.
		/// </summary>
		protected virtual void GetScoreStrings()
		{
			FreeScoreStrings();
			scores = new FreeTypeFont[5];
			scoreValues = new int[5];
			for (int i = 0; i < 5; i++)
			{
				LeaderboardEntry topScore = manager.GetTopScore(i);
				scoreValues[i] = topScore.score;
				string topScoreString = manager.GetTopScoreString(i);
				string text = topScore.rank.ToString() + ". " + Truncate(topScore.name) + " - " + topScoreString;
				scores[i] = new FreeTypeFont(CurrentLoadHandle, text, 14f);
			}
		}

		/// <summary>
		/// Names longer than MaxNameLength are cut to 17 characters plus "...", which makes exactly
		/// 20; a 25-character name keeps its first 17 characters.
		/// </summary>
		protected string Truncate(string text)
		{
			string truncated = text;
			if (text.Length > MaxNameLength)
			{
				truncated = text.Substring(0, 17) + "...";
				return truncated;
			}
			return truncated;
		}

		private const int MaxNameLength = 20;

		private readonly IFont bmFont;

		private readonly Font sFont;

		protected CannonScoresManager manager;

		protected TextureSprite sprText;

		protected TextureSprite sprBack;

		protected float alpha;

		protected int offsetY;

		protected FreeTypeFont[] scores;

		protected int[] scoreValues;

		protected bool inside;

		protected FreeTypeFont signTitle;

		protected FreeTypeFont empty;

		private ShakerMovement shakeMove;

		private int flashDelay;

		/// <summary>
		/// Hits left. It starts at 3 and is set to 0 when the constructor removes the sign.
		/// </summary>
		private int hp = 3;

		public BulletCollisionType bulletCollision
		{
			get
			{
				// Bullets get Destroy while any hp remains and Nothing after that.
				BulletCollisionType result;
				if (hp > 0)
				{
					result = BulletCollisionType.Destroy;
				}
				else
				{
					result = BulletCollisionType.Nothing;
				}
				return result;
			}
		}

		public bool IgnoreAim
		{
			get
			{
				return false;
			}
		}

		public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (bullet != null)
			{
				BulletType getBulletType = bullet.GetBulletType;
				// Only these two bullet types cost hp, and all others have no effect. A hit that
				// leaves hp above 0 flashes for 7 updates, shakes the sign and plays a sound. The
				// hit that brings hp to 0 plays the explosion and destroys the sign and both panel
				// sprites instead.
				if (getBulletType == BulletType.GeddyBullet || getBulletType == BulletType.AlphonseShotgunBlast)
				{
					if (hp > 0)
					{
						hp--;
						if (hp <= 0)
						{
							AudioManager.PlaySound("signExplode", "sndEnemyDeath");
							level.effects.CreateSmallColorfulExplosion(self.collisionRect.Center.AsVector2(), level.spriteLayer);
							self.destroy();
							sprText.destroy();
							sprBack.destroy();
							return;
						}
						flashDelay = 7;
						shakeMove.SetShake(3f, 0f);
						AudioManager.PlaySound("signHit", "sndHit");
						Point center = self.collisionRect.Center;
						level.effects.CreateHitSteamEffect(center.X, center.Y, 0f, 360f, 3, 8, level.spriteLayer, 99999, -1f);
					}
				}
			}
		}

		public bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			// Only the "twigWeb" action hurts the sign, with the same hit and destroy effects as
			// bulletDamage. It returns true for that action and false for any other.
			if (action == "twigWeb")
			{
				hp--;
				if (hp <= 0)
				{
					AudioManager.PlaySound("signExplode", "sndEnemyDeath");
					level.effects.CreateSmallColorfulExplosion(self.collisionRect.Center.AsVector2(), level.spriteLayer);
					self.destroy();
					sprText.destroy();
					sprBack.destroy();
				}
				else
				{
					flashDelay = 7;
					shakeMove.SetShake(3f, 0f);
					AudioManager.PlaySound("signHit", "sndHit");
					Point center = self.collisionRect.Center;
					level.effects.CreateHitSteamEffect(center.X, center.Y, 0f, 360f, 3, 8, level.spriteLayer, 99999, -1f);
				}
				return true;
			}
			return false;
		}
	}
}
