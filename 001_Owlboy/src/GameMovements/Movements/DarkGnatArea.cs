/*
 * Punishes the hero for staying in full darkness. Each tick it checks whether any drawn light with
 * a radius over 30 reaches the hero. While none does, a countdown runs down, then hurts the hero
 * and releases pooled gnats around it. Any such light, a cutscene or darkness below full opacity
 * resets the countdown and sends every recorded gnat into hiding.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DarkGnatArea : SpriteAnimator
	{
		public DarkGnatArea(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			gnatHurtDelay = 120;
			darkGnats = new List<DarkGnatHiding>();
			
			// Gnats come from a pool of 15. CreateGnat records each gnat it builds so that Update
			// can set Hide on all of them.
			gnatPool = new Pool<ReuseSprite>(15, CreateGnat);
		}
		
		private ReuseSprite CreateGnat(Pool<ReuseSprite> pool)
		{
			var reuse = new ReuseSprite(level, pool, "Enemies\\DarkMite\\sprDarkMite_14x14_strip6", 14, 14);
			var gnat = new DarkGnatHiding(level, reuse);
			reuse.AddAnimator(gnat);
			darkGnats.Add(gnat);
			return reuse;
		}

		public override void LoadAdditionalContent()
		{
			// Update dereferences this field, so this lookup must run before the first Update.
			darknessControl = level.npcList["DarknessControl"].MustGetAnimator<DarknessControlMovement>();
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			bool hideGnat = false;
			if (darknessControl.self.Alpha >= 1 && !level.CutsceneIsPlaying)
			{
				bool lightWithinArea = false;
				foreach (LightSource light in level.CurrentlyDrawnLights)
				{
					float lightRadius = light.GetRadius();
					if (lightRadius > 30f)
					{
						float distance = Geometry.PointDistance(light.self.Pos, level.hero.CenterPos);
						if (lightRadius > distance)
						{
							// Give us some wiggle room before a collision happens
							gnatHurtDelay = 300;
							lightWithinArea = true;
							break;
						}
					}
				}

				// This ends true only when darkness is full, no cutscene plays and no light with a
				// radius over 30 covers the hero's center.
				hideGnat = !lightWithinArea;
			}

			if (hideGnat)
			{
				gnatHurtDelay--;
				if (gnatHurtDelay <= 0)
				{
					level.heroMove.HurtPlayer(3, true, true, false, 30, null, 30, 0, 0, 0, false, "sndHit", false);
					// After the first hit, later hits come every 120 ticks while the darkness
					// lasts, compared with 300 ticks after any reset.
					gnatHurtDelay = 120;
					AudioManager.PlaySound("darkGnatHurtOtus", "sndBeeDie");
					AudioManager.PlaySound("darkGnatImpact", "impact");
					gnatPool.PlaceSeveral(level.hero.CenterPos, 15, level.spriteLayer);
				}
			}
			else
			{
				gnatHurtDelay = 300;
				foreach (DarkGnatHiding gnat in darkGnats)
				{
					gnat.Hide = true;
				}
			}
		}
		
		private DarknessControlMovement darknessControl;
		private int gnatHurtDelay;
		private Pool<ReuseSprite> gnatPool;
		private List<DarkGnatHiding> darkGnats;
	}
}
