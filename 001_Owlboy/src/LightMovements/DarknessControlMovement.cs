/*
 * Controls how dark the screen gets as the hero moves through darkness areas. Each area is a
 * rectangle with a darkness level; an area can also blend toward a second level along a direction.
 * Each Update finds the first area the hero's collision rect touches, unless SetInside has
 * overridden that search. Non-directional darkness eases alpha toward a target, while directional
 * areas set it straight from the hero's position. Outside every area the alpha fades to zero. The
 * alpha then drives the front layer's tint and the DarknessRender, which draws the overlay and
 * holds the light and darkness sources registered through this class.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.LightMovements
{
	/// <summary>
	/// One darkness region. dimValue is the darkness (0 to 1) reached at the edge named by the
	/// direction, and dimToValue is the darkness at the opposite edge. With direction None, only
	/// dimValue applies.
	/// </summary>
	public class DarknessArea
	{
		public Rectangle areaRect;
		public float dimValue;
		public float dimToValue;
		public DarknessDirection darknessDirection;

		public DarknessArea(Rectangle areaRect, float dimValue, DarknessDirection darknessDirection, float dimToValue = 0.0f)
		{
			this.areaRect = areaRect;
			this.dimValue = dimValue;
			this.dimToValue = dimToValue;
			this.darknessDirection = darknessDirection;
		}
	}

	public class DarknessControlMovement : SpriteAnimator
	{
		/// <summary>
		/// Order matters: Update uses the first area in this list that the hero touches. Argument
		/// ids are 1-based positions in this list.
		/// </summary>
		private List<DarknessArea> darknessAreas;
		private DarknessArea currentDarknessArea;
		/// <summary>
		/// When true, the hero counts as inside everywhere, and the alpha eases toward targetAlpha
		/// whatever the current area's direction.
		/// </summary>
		public bool darknessAllOver = false;

		/// <summary>
		/// When false, Update skips the area search and keeps the isInside value set by SetInside;
		/// ResetInside turns the search back on.
		/// </summary>
		private bool isLookForHero = false;
		private bool isInside = false;

		private Color layerTint = Color.White;
		private bool tintFrontLayer = false;
		private Color darknessTint = Color.White;

		/// <summary>
		/// Darkness that non-directional mode eases toward; SetTargetAlphaPercent keeps it within
		/// 0..1.
		/// </summary>
		public float targetAlpha = 1;

		private bool willCreateHeroLight = true;

		/// <summary>
		/// Starts with no areas, so the hero is inside only through darknessAllOver or SetInside.
		/// </summary>
		public DarknessControlMovement(Level level, TextureSprite self) : base(level, self)
		{
			this.Init();
			this.darknessAreas = new List<DarknessArea>();
		}

		public DarknessControlMovement(Level level, TextureSprite self, string[] movementArgs) : base(level, self)
		{
			this.Init();
			this.InitDarknessAreas(movementArgs);
		}

		/// <summary>
		/// Gives the hero a light when the level has hero movement and no "HeroLightDisabler" npc.
		/// The radius is 75 when the "buccLantern" flag equals 1. Otherwise the radius is 20,
		/// except in the listed levels, which get no light.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			if (this.willCreateHeroLight)
			{
				var movement = GamedevUtility.Option.ToOption(level.heroMove);
				var customLevelName = level.fileName;

				if (movement.HasValue)
				{
					var platformMovement = movement.Value;
					
					if (!level.npcList.ContainsKey("HeroLightDisabler"))
					{
						var doLanternAffectDarkness = level.Flags["buccLantern"] == 1;
						if (doLanternAffectDarkness)
						{
							platformMovement.CreateHeroLight(75);
						}
						else if (customLevelName != "DungeonVellie" && 
						         customLevelName != "dungeon1_guardian" && 
						         customLevelName != "dungeon1_top" && 
						         customLevelName != "mesosVillage" && 
						         customLevelName != "MesosCorridor" && 
						         customLevelName != "Stratos_Pirateship" && 
						         customLevelName != "tropos_cannonArea")
						{
							platformMovement.CreateHeroLight(20);
						}
					}
				}
			}
			base.LoadAdditionalContent();
		}

		/// <summary>
		/// The flag only matters to a later LoadAdditionalContent. Passing false also removes an
		/// existing hero light at once, while passing true creates nothing now.
		/// </summary>
		public void SetCreateHeroLight(bool will)
		{
			willCreateHeroLight = will;
			var movement = GamedevUtility.Option.ToOption(level.heroMove);
			if (movement.HasValue && !will)
			{
				level.heroMove.RemoveHeroLight();
			}
		}

		/// <summary>
		/// The index is zero-based, unlike the 1-based area ids used by the movement arguments and
		/// SetDimValue.
		/// </summary>
		public DarknessArea GetDarknessArea(int index)
		{
			return this.darknessAreas[index];
		}

		public DarknessArea SetDarknessArea(int index, DarknessArea darknessArea)
		{
			return this.darknessAreas[index] = darknessArea;
		}

		/// <summary>
		/// Turns the controlled sprite into the darkness overlay. A DarknessRender replaces its
		/// renderer. It starts fully transparent with a black tint, keeps updating offscreen and
		/// takes the lowest zOrder.
		/// </summary>
		protected void Init()
		{
			this.movementType = "DarknessControlMovement";

			this.isLookForHero = true;

			this.self.SpriteRenderer = new DarknessRender(this.level, this);
			this.self.Alpha = 0;
			this.self.Visible = true;
			this.self.UpdateOffscreen = true;
			self.zOrder = int.MinValue;
			this.self.Tint = Color.Black;

			darknessAllOver = false;

			// Front-layer tinting is on in every level except "DungeonVellie".
			if (level.fileName != "DungeonVellie")
			{
				tintFrontLayer = true;
			}
		}

		/// <summary>
		/// Builds one fully dark (1), non-directional area per defined rectangle of the sprite. It
		/// then applies argument overrides addressed by 1-based area id.
		/// </summary>
		protected void InitDarknessAreas(string[] movementArgs)
		{
			this.darknessAreas = new List<DarknessArea>();
			foreach (var rect in this.self.definedRectangles)
			{
				this.darknessAreas.Add(new DarknessArea(rect, 1, DarknessDirection.None));
			}
			/*
			<int:areaId>:<left,right,up,down>:<int:maxDarkness>:<int:minDarkness>
			argument1(optional): "1:left:100:0"; areaDefinedRect1; left; maxDarkness is 100%; minDarkness 0%
			argument2(optional): "2:down:40:100"; areaDefinedRect2; down; maxDarkness is 40%; minDarkness 100%
			argument4(optional): "4:20"; areaDefinedRect4; no direction -> darkness instant change from level; maxDarkness is 20%
			*/
			if (movementArgs.Length != 0 && movementArgs[0] != "")
			{
				for (int i = 0; i < movementArgs.Length; i++)
				{
					var args = movementArgs[i].Split(":".ToCharArray());
					// Four or more fields mean id:direction:dimValue:dimToValue, all in percent.
					// For example, "2:down:40:100" gives list entry 1 direction Down, dimValue 0.4
					// and dimToValue 1.0. Fewer fields mean id:dimValue.
					if (args.Length > 3)
					{
						// A non-numeric field makes Int32.Parse throw. An id of 0 or above the
						// area count makes the list index throw.
						int areaIndex = Int32.Parse(args[0]);
						this.darknessAreas[areaIndex - 1].darknessDirection = this.ParseDirection(args[1]);
						this.darknessAreas[areaIndex - 1].dimValue = Int32.Parse(args[2]) / 100.0f;
						this.darknessAreas[areaIndex - 1].dimToValue = Int32.Parse(args[3]) / 100.0f;
					}
					else
					{
						int areaIndex = Int32.Parse(args[0]);
						this.darknessAreas[areaIndex - 1].dimValue = Int32.Parse(args[1]) / 100.0f;
					}
				}	
			}

			// The first area is current by default, so the sprite needs at least one defined
			// rectangle, or indexing the empty list throws.
			this.currentDarknessArea = this.darknessAreas[0];
		}

		/// <summary>
		/// Matching ignores case. Any other word throws ArgumentException, which stops area setup.
		/// </summary>
		private DarknessDirection ParseDirection(string direction)
		{
			switch (direction.ToLowerInvariant())
			{
				case "left":
					return DarknessDirection.Left;
				case "right":
					return DarknessDirection.Right;
				case "up":
					return DarknessDirection.Up;
				case "down":
					return DarknessDirection.Down;
				default:
					throw new System.ArgumentException("No Dirction could be parsed from string");
			}
		}

		public void SetDarknessAllOver(bool darknessAllOver) 
		{
			this.darknessAllOver = darknessAllOver;
		}

		/// <summary>
		/// Forces the inside state and stops the per-update area search until ResetInside.
		/// currentDarknessArea stays on whichever area was found last.
		/// </summary>
		public void SetInside(bool setInside) 
		{
			this.isLookForHero = false;
			this.isInside = setInside;
		}

		public void ResetInside()
		{
			this.isLookForHero = true;
		}

		/// <summary>
		/// Converts a percent to a clamped fraction, so 40 becomes 0.4, 150 becomes 1 and -20
		/// becomes 0. The id is 1-based. Update picks up the new value because it re-targets when
		/// targetAlpha differs from the current area's dimValue.
		/// </summary>
		public void SetDimValue(int darknessAreaId, int dimValue) 
		{
			var dimFraction = dimValue / 100f;
			dimFraction = Utility.Clamp(dimFraction, 0f, 1f);
			this.darknessAreas[darknessAreaId - 1].dimValue = dimFraction;
		}

		public bool IsInsideDarkness
		{
			get { return this.isInside; }
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (this.isLookForHero)
			{
				// Reset each update, so leaving every area takes effect on the next Update.
				this.isInside = false;
				if (this.darknessAllOver)
				{
					this.isInside = true;
				}
				else
				{
					foreach (var darkness in darknessAreas)
					{
						// The first intersecting area wins, and later overlapping areas are
						// ignored.
						if (level.hero.collisionRect.Intersects(darkness.areaRect))
						{
							this.isInside = true;
							// Staying in the same area with an unchanged dimValue skips
							// re-targeting. If dimValue changed, the target is refreshed below.
							if (currentDarknessArea == darkness)
							{
								if(this.targetAlpha == currentDarknessArea.dimValue) {
									break;
								}
							}
							this.currentDarknessArea = darkness;
							this.SetTargetAlphaPercent(darkness.dimValue);
							break;
						}
					}
				}
			}

			if (this.isInside)
			{
				if (this.darknessAllOver || this.currentDarknessArea.darknessDirection == DarknessDirection.None)
				{
					self.Alpha = Utility.StepTowards(self.Alpha, 0.019f, this.targetAlpha);
				}
				else
				{
					// Directional areas use the hero's position, not the collision rect. The alpha
					// is set directly each update with no easing.
					var triggerPosition = level.hero.Position.AsVector2();
					var darknessArea = this.currentDarknessArea.areaRect;

					float tmpDarkness = 0.0f;
					switch(this.currentDarknessArea.darknessDirection) {
						case DarknessDirection.Right:
							// Fraction of the way across the area. For example, with Left 100,
							// Width 200 and hero X 150, it gives 0.25. Right uses 0.25 and Left
							// uses 1 - 0.25 = 0.75. The clamp holds values to 0..1 when the hero's
							// position is past an edge.
							var tmpRight = (triggerPosition.X - darknessArea.Left) / darknessArea.Width;
							tmpRight = Utility.Clamp(tmpRight, 0, 1);
							tmpDarkness = tmpRight;
							break;
						case DarknessDirection.Left:
							var tmpLeft = (triggerPosition.X - darknessArea.Left) / darknessArea.Width;
							tmpLeft = Utility.Clamp(tmpLeft, 0, 1);
							tmpDarkness = 1.0f - tmpLeft;
							break;
						case DarknessDirection.Down:
							var tmpDown = (triggerPosition.Y - darknessArea.Top) / darknessArea.Height;
							tmpDown = Utility.Clamp(tmpDown, 0, 1);
							tmpDarkness = tmpDown;
							break;
						case DarknessDirection.Up:
							var tmpUp = (triggerPosition.Y - darknessArea.Top) / darknessArea.Height;
							tmpUp = Utility.Clamp(tmpUp, 0, 1);
							tmpDarkness = 1.0f - tmpUp;
							break;
					}

					// Interpolates from dimToValue at 0 to dimValue at 1. For example, dimValue
					// 0.4, dimToValue 1.0 and factor 0.25 give 1.0 + 0.25 × (-0.6) = 0.85.
					var darknessDifference = this.currentDarknessArea.dimValue - this.currentDarknessArea.dimToValue;
					var darknessToSet = this.currentDarknessArea.dimToValue + tmpDarkness * darknessDifference;
					darknessToSet = Utility.Clamp(darknessToSet, 0, 1);

					self.Alpha = darknessToSet;
				}
			}
			else if (self.Alpha > 0f)
			{
				// Fades 0.019 per update, so alpha 1 stays above zero for 52 updates and is
				// clamped to 0 on the 53rd.
				self.Alpha -= 0.019f;
				if (self.Alpha <= 0)
				{
					self.Alpha = 0;
				}
			}

			if(tintFrontLayer && level.layerDictionary.ContainsKey("frontlayer")) {
				// The front layer darkens as the darkness grows. For example, alpha 0.5 gives 255
				// - 127.5, which the byte cast truncates to 127.
				byte tintValue = (byte)(255 - (255 * self.Alpha));
				// is on 0 at alpha = 1

				layerTint.R = tintValue;
				layerTint.G = tintValue;
				layerTint.B = tintValue;
				level.layerDictionary["frontlayer"].LayerTint = layerTint;
			}

			// The cast relies on Init having installed a DarknessRender. Any other renderer on the
			// sprite makes it throw InvalidCastException, and the same holds for the source
			// methods below.
			var darknessRender = (DarknessRender)this.self.SpriteRenderer;
			darknessRender.currentDarknessAlpha = self.Alpha;
		}
		
		public void AddDarknessSource(DarknessSource darkness)
		{
			DarknessRender darknessSprite = (DarknessRender)self.SpriteRenderer;
			darknessSprite.AddDarknessSource(darkness);
		}

		public void RemoveDarknessSource(DarknessSource darkness)
		{
			DarknessRender darknessSprite = (DarknessRender)self.SpriteRenderer;
			darknessSprite.RemoveDarknessSource(darkness);
		}

		public void AddLightSource(LightSource light)
		{
			DarknessRender darknessSprite = (DarknessRender)self.SpriteRenderer;
			darknessSprite.AddLightSource(light);
		}

		public void RemoveLightSource(LightSource light)
		{
			DarknessRender darknessSprite = (DarknessRender)self.SpriteRenderer;
			darknessSprite.RemoveLightSource(light);
		}

		/// <summary>
		/// Clamps to 0..1, so 1.3 becomes 1.
		/// </summary>
		public void SetTargetAlphaPercent(float newAlpha)
		{
			this.targetAlpha = newAlpha;
			this.targetAlpha = Utility.Clamp(targetAlpha, 0f, 1f);
		}
	}
}
