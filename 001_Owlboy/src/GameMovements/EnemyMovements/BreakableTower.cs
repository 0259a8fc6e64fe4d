/*
 * Turns a tower sprite into rubble bursts driven by level arguments. rubbleTypes and rubbleAmounts
 * are lists split on apostrophes and paired by index with the first rectCount defined rectangles.
 * The constructor sums the amounts per type to size three debris pools. It then takes those
 * rectangles off the sprite, so a subclass constructor sees only the rectangles that follow.
 * LoadAdditionalContent must run before PartialCollapse, which places debris on the above layer.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Steamworks;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BreakableTower : BaseEnemyMovement
	{
		private readonly Pool<TowerDebris> brownDebris;

		private readonly Pool<TowerDebris> greyDebris;

		private readonly Pool<TowerDebris> metalDebris;

		private readonly BreakableTower.RubbleType[] rubbleTypes;

		private readonly Rectangle[] spawnRects;

		private readonly int[] rubbleAmounts;

		private SpriteList aboveLayer;

		public BreakableTower(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// Names are parsed with Enum.Parse, so each entry must match Grey, Brown or Metal
			// exactly, or the constructor throws.
			this.rubbleTypes = ((from str in args.Get<string>("rubbleTypes").Split(new char[]
			{
				'\''
			})
			select this.ParseRubbleType(str)).ToArray<BreakableTower.RubbleType>());
			this.rubbleAmounts = (from str in args.Get<string>("rubbleAmounts").Split(new char[]
			{
				'\''
			})
			select int.Parse(str)).ToArray<int>();
			Option<int> optionalRec = args.GetMaybe<int>("rubbleRectCount");
			// Without a rubbleRectCount argument every defined rectangle is a rubble spawn, and
			// none are left over for subclasses.
			int rectCount = optionalRec.OrElse(self.definedRectangles.Count);
			if (this.rubbleTypes.Length != this.rubbleAmounts.Length || this.rubbleTypes.Length != rectCount)
			{
				throw new ArgumentException("Please pass as many amounts as you pass rubble types.");
			}
			// Per-type totals size each pool for one full collapse, e.g. types Brown'Grey'Brown
			// with amounts 5'3'2 give 7 brown, 3 grey and 0 metal.
			int brownCount = 0;
			int greyCount = 0;
			int metalCount = 0;
			for (int i = 0; i < this.rubbleTypes.Length; i++)
			{
				BreakableTower.RubbleType rubbleType = this.rubbleTypes[i];
				int rubbleAmount = this.rubbleAmounts[i];
				if (rubbleType != BreakableTower.RubbleType.Brown)
				{
					if (rubbleType != BreakableTower.RubbleType.Grey)
					{
						if (rubbleType == BreakableTower.RubbleType.Metal)
						{
							metalCount += rubbleAmount;
						}
					}
					else
					{
						greyCount += rubbleAmount;
					}
				}
				else
				{
					brownCount += rubbleAmount;
				}
			}
			this.brownDebris = Pool.CreateAnims<TowerDebris>(level, brownCount, Sprites.BrownRubble);
			this.greyDebris = Pool.CreateAnims<TowerDebris>(level, greyCount, Sprites.GreyRubble);
			this.metalDebris = Pool.CreateAnims<TowerDebris>(level, metalCount, Sprites.MetalDebris);
			this.spawnRects = self.definedRectangles.Take(rectCount).ToArray<Rectangle>();
			// The consumed rectangles are removed so that later readers of definedRectangles, such
			// as BrokenTowerCenter's dust areas, start after the rubble rectangles.
			self.definedRectangles = self.definedRectangles.Skip(rectCount).ToList<Rectangle>();
		}

		public override void LoadAdditionalContent()
		{
			this.aboveLayer = level.layerDictionary["aboveLayer"];
		}

		private BreakableTower.RubbleType ParseRubbleType(string str)
		{
			return (BreakableTower.RubbleType)Enum.Parse(typeof(BreakableTower.RubbleType), str);
		}

		/// <summary>
		/// Spawns rubbleAmount pieces of the matching debris type in each spawn rectangle. Each
		/// piece gets speed 2 at a random angle between -3.14 and 0 radians.
		/// </summary>
		protected void PartialCollapse()
		{
			for (int rectIndex = 0; rectIndex < this.spawnRects.Length; rectIndex++)
			{
				BreakableTower.RubbleType rubbleType = this.rubbleTypes[rectIndex];
				int rubbleAmount = this.rubbleAmounts[rectIndex];
				Rectangle spawnRect = this.spawnRects[rectIndex];
				for (int i = 0; i < rubbleAmount; i++)
				{
					Option<TowerDebris> option;
					switch (rubbleType)
					{
						case BreakableTower.RubbleType.Grey:
							option = this.greyDebris.PlaceParticle(spawnRect, this.aboveLayer);
							break;
						case BreakableTower.RubbleType.Brown:
							option = this.brownDebris.PlaceParticle(spawnRect, this.aboveLayer);
							break;
						case BreakableTower.RubbleType.Metal:
							option = this.metalDebris.PlaceParticle(spawnRect, this.aboveLayer);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					// When the pool has no free piece the spawn is skipped silently.
					if (option.HasValue)
					{
						TowerDebris debris = option.Value;
						debris.Velocity = ((float)2).ToVectorFast((float)Rad.Between(-3.14f, 0f));
					}
				}
			}
		}

		private enum RubbleType
		{
			Grey,
			Brown,
			Metal
		}
	}
}
