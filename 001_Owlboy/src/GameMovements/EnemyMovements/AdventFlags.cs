/*
 * Breaks a decorated sprite into falling pieces of cloth. The constructor takes the sprite's
 * defined rectangles as spawn points, one tinted flag per point. It fills a pool with one cloth
 * particle per rectangle. Snap destroys the host sprite and places the pieces. The first numLeft
 * pieces are sent up and back before the shared drift takes over.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AdventFlags : SpriteAnimator
	{
		private readonly Pool<ReuseSprite> clothPieces;
		private readonly Vector2[] spawnPositions;
		private readonly Color[] colors;
		/// <summary>
		/// Count of leading flags that are launched upward in Snap, read from the first argument.
		/// </summary>
		private readonly int numLeft;

		public AdventFlags(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.numLeft = args[0].AsInt();
			int rectCount = self.definedRectangles.Count;
			this.clothPieces = Pool.Populate<AdventFlags.Cloth>(level, rectCount, Sprites.Cloth);
			this.spawnPositions = self.definedRectangles.Select((Rectangle r) => r.ToVector2()).ToArray<Vector2>();
			this.colors = new Color[]
			{
				Color.Orange,
				Color.LightYellow,
				Color.LightBlue,
				Color.LightGreen,
				Color.Orange,
				Color.LightYellow,
				Color.LightBlue,
				Color.LightGreen
			};
			// The rectangle count must equal the eight colour entries, because Snap indexes colors
			// by spawn position.
			if (this.spawnPositions.Length != this.colors.Length)
			{
				throw new ArgumentException("Please specify " + this.colors.Length + " rectangles, one for each flag");
			}
		}

		public void Snap()
		{
			self.destroy();
			int i = 0;
			foreach (Vector2 x in this.spawnPositions)
			{
				Option<ReuseSprite> option = this.clothPieces.PlaceParticle(x, self.Layer);
				if (option.HasValue)
				{
					ReuseSprite sprite = option.Value;
					sprite.Tint = this.colors[i];
					if (i < this.numLeft)
					{
						AdventFlags.Cloth bc = sprite.MustGetAnimator<AdventFlags.Cloth>();
						bc.MoveUp();
					}
				}
				// The index advances even when the pool returns no sprite, so colours and the
				// numLeft cut-off stay tied to spawn positions.
				i++;
			}
		}

		private class Cloth : BaseParticle
		{
			private readonly bool isSmall;

			public Cloth(Level level, TextureSprite self) : base(level, self)
			{
				this.isSmall = (self.Width < 20);
				this.velocity = 3f.ToVector(Rad.PiOverFour);
				self.angle = (float)Rad.Random;
			}

			public void MoveUp()
			{
				// Overrides the default 3-unit push at PiOverFour with a faster 4-unit launch at
				// 235 degrees.
				this.velocity = 4f.ToVector(Rad.FromDeg(235f));
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				self.angle += this.isSmall ? 0.01f : this.GetBigClothRotation();
				// Each frame adds gravity and a leftward drift, then a small random nudge, then 8%
				// damping, so pieces settle into a slow wind-blown fall.
				this.velocity.Y += 0.05f;
				this.velocity.X -= 0.07f;
				this.velocity += 0.02f.ToVector(Rad.Random);
				this.velocity *= 0.92f;
				this.UpdatePos();
				// Pieces are only removed once their top edge is below the camera's bottom edge.
				if (self.RealDestRect.Top > level.cam.Bottom())
				{
					self.destroy();
				}
			}

			private float GetBigClothRotation()
			{
				return 0.02f;
			}
		}
	}
}
