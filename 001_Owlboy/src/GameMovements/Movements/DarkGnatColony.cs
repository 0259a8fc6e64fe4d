/*
 * Builds a vertical column of dark gnats and makes them rustle in a wave down the column at random
 * intervals while the colony is in view. The first drawn light that reaches the colony scatters
 * every gnat toward the hero and sets the colony inactive, which stops all of this logic.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DarkGnatColony : SpriteAnimator
	{
		public DarkGnatColony(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			darkGnatList = new List<DarkGnat>();
			// args[0] is the gnat count and must be at least one, because the rustle start shakes
			// the first gnat. An args[1] equal to "true" makes the gnats delete themselves
			// offscreen.
			int gnatCount = args[0].AsInt();
			SpriteList layer = self.Layer;
			bool deleteOffscreenGnats = false;
			if (args.Length > 1 && !args[1].IsNull())
			{
				deleteOffscreenGnats = (args[1] == "true");
			}
			for (int i = 0; i < gnatCount; i++)
			{
				TextureSprite gnat = TextureSprite.CreateSprite(level, "Enemies\\DarkMite\\sprDarkMite_14x14_strip6", 14, 14, self.X + 3 - Utility.Randomize(4), self.Y + i * 3, layer);
				var animator = new DarkGnat(level, gnat, false);
				gnat.setOriginMiddle();
				animator.shakeDecay = 0.1f;
				gnat.AddAnimator(animator);
				darkGnatList.Add(animator);
				if (deleteOffscreenGnats)
				{
					animator.SetDeleteOffscreen(true);
				}
			}
			
			rustleTimer = 240 + Utility.Randomize(120);
		}
		
		public override void Update(Sprite parent)
		{
			if (active)
			{
				if (rustleTimer > 0)
				{
					// The countdown of 240 plus a random part of up to 120 ticks only runs while
					// the colony is on screen.
					if (self.IsInsideView(level))
					{
						rustleTimer--;
						if (rustleTimer <= 0)
						{
							AudioManager.PlaySound("DarkGnatColonyRustle", "bush5");
							rustleIndex = 0;
							darkGnatList[0].SetShakeAmount(2f, 0);
						}
					}
				}
				else if (level.ticks % 3 == 0)
				{
					rustleIndex++;
					if (rustleIndex < darkGnatList.Count)
					{
						darkGnatList[rustleIndex].SetShakeAmount(2f, 0);
					}
					// With five gnats, indexes 1 to 4 are shaken on every third tick, and reaching
					// index 4 restarts the countdown.
					if (rustleIndex >= darkGnatList.Count - 1)
					{
						rustleTimer = 240 + Utility.Randomize(120);
					}
				}
				foreach (Owlboy.LightSystem.LightSources.LightSource light in level.CurrentlyDrawnLights)
				{
					float distanceToLight = Geometry.PointDistance(light.self.Pos, self.Pos);
					if (light.GetRadius() > distanceToLight)
					{
						foreach (DarkGnat gnat in darkGnatList)
						{
							gnat.Scatter();
							gnat.SetTarget(level.hero);
						}
						AudioManager.PlaySound("DarkGnatColonyBeeDeath", "sndBeeDie", 12f);
						active = false;
						break;
					}
				}
			}

			base.Update(parent);
		}

		private List<DarkGnat> darkGnatList;
		private int rustleTimer, rustleIndex;
	}
}
