/*
 * Draws an eye whose black pupil slides inside a translucent white circle toward the hero, with
 * smaller eyes fanned out beside it. The Arguments constructor reads depth, side and scale,
 * creates the sprites and spawns the child eyes; Update places the pupil from GetAngles.
 */
using System.Globalization;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class WatchingEye : SpriteAnimator
	{
		private readonly TextureSprite whites;
		private readonly TextureSprite pupil;
		private readonly TextureSprite overlay;
		private int depth;
		private int side;
		private float scale;

		public WatchingEye(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			depth = args.GetMaybe<int>("depth").OrElse(0);
			side = args.GetMaybe<int>("side").OrElse(0);
			scale = args.GetMaybe<float>("scale").OrElse(1f);
			whites = TextureSprite.CreateSprite(level, "sprWhiteCircle_64x64", 64, 64, self.X, self.Y, self.Layer, true);
			whites.setOriginMiddle();
			whites.SetDestinationRectBounds((int) (64f * scale), (int) (64f * scale));
			pupil = TextureSprite.CreateSprite(level, "sprWhiteCircle_64x64", 64, 64, self.X, self.Y, self.Layer, true);
			pupil.SetDestinationRectBounds((int) (24f * scale), (int) (24f * scale));
			pupil.setOriginMiddle();
			pupil.Tint = Color.Black;
			pupil.zOrder = -10000;
			overlay = TextureSprite.FromTextureName(level, "Enemies\\WatchingEye\\tempOverlay_64x64", 64, 64, self.Layer);
			overlay.setOriginMiddle();
			// Spawning stops at depth 2. The root (side 0) adds a child on each side, and each
			// child continues only on its own side at 0.8 times the scale, which makes five eyes.
			// Each child sits 64 * scale to the side and 16 * scale higher.
			if (depth < 2)
			{
				if (side <= 0)
				{
					var childSprite = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.X - (int) (64f * scale), self.Y - (int) (16f * scale), self.Layer, true);
					childSprite.setOriginBottom();
					childSprite.Visible = false;
					var childEye = new WatchingEye(level, childSprite, depth + 1, -1, scale * 0.8f);
					childSprite.AddAnimator(childEye);
				}
				if (side >= 0)
				{
					var childSprite = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.X + (int) (64f * scale), self.Y - (int) (16f * scale), self.Layer, true);
					childSprite.setOriginBottom();
					childSprite.Visible = false;
					var childEye = new WatchingEye(level, childSprite, depth + 1, 1, scale * 0.8f);
					childSprite.AddAnimator(childEye);
				}
			}
		}

		/// <summary>
		/// Packs the values into "key:value" strings; the invariant culture keeps the decimal point
		/// of scale independent of the system locale.
		/// </summary>
		public WatchingEye(Level level, TextureSprite self, int depth, int side, float scale) : this(level, self, (Arguments) new[] { "depth:" + depth, "side:" + side, "scale:" + scale.ToString(CultureInfo.InvariantCulture) })
		{
		}

		public override void Update(Sprite parent)
		{
			Rad angle;
			float length;
			GetAngles(out angle, out length);
			whites.Alpha = 0.6f;
			var pupilOffset = Geometry.ToVector(length, angle);
			pupil.SetPosition(whites.Pos + pupilOffset);
		}

		private void GetAngles(out Rad angle, out float magnitude)
		{
			TextureSprite sprite = level.hero;
			// The pupil offset grows linearly with distance up to 24 pixels, reached at 300 or
			// more, so a hero 150 pixels away gives 12. The hero's position is first scaled by the
			// layer's scrolling coefficient.
			int maxMag = 24;
			int maxDist = 300;
			Vector2 scrollCoef = self.Layer.scrollingCoeff;
			var heroPoint = new Vector2(sprite.X * scrollCoef.X, sprite.Y * scrollCoef.Y);
			float dist = Geometry.PointDistance(self.Pos, heroPoint);
			float coef = dist / maxDist;
			coef = Utility.Clamp(coef, 0, 1);
			angle = Rad.Direction(self.Pos, heroPoint);
			magnitude = maxMag * coef;
		}
	}
}
