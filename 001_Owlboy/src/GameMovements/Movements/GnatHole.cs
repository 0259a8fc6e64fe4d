/*
 * Drives a gnat chase. StartGnatSpew resets the sounds and begins a stream of glowing particles
 * from the hole, SpawnGnats releases 50 chasing gnats, and EndChase stops the chase sounds and
 * sends each gnat toward one of the eye lights of the OwlClock stored as Owlclock2.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class GnatHole : SpriteAnimator
	{	
		public GnatHole(Level level, TextureSprite self) : base(level, self)
		{
			gnats = 250;
			origGnatNumber = gnats;
		}

		public void StartGnatSpew()
		{
			// The first particle appears 60 ticks after this call.
			spawnCooldown = 60;
			AudioManager.StopAllSounds();
			AudioManager.PlaySound("GnatHoleSpew", "sndBeeDie", 12f);
			AudioManager.PlaySound("GnatHoleSpew", "Guardian2Battle", 12f);
			AudioManager.PlaySound("GnatHoleSpew", "beeBuzzLoop", 12f);
		}
		
		public void EndChase()
		{
			AudioManager.stopSound("Guardian2Battle");
			AudioManager.stopSound("beeBuzzLoop");
			OwlClock glowEyes = level.npcList["Owlclock2"].GetAnimator<OwlClock>();
			LightWithTargetedRadius lightL = glowEyes.eyeLightL;
			LightWithTargetedRadius lightR = glowEyes.eyeLightR;
			if (gnatList != null)
			{
				for (int i = 0; i < gnatList.Count; i++)
				{
					DarkGnat animator = gnatList[i];
					animator.SetDeleteOffscreen(true);
					// Even indexes go to the left eye light and odd ones to the right, splitting
					// the swarm in two.
					if (i % 2 == 0)
					{
						animator.SetInsideLight(lightL);
					}
					else
					{
						animator.SetInsideLight(lightR);
					}
				}
			}
		}
		
		public void SpawnGnats(int x, int y)
		{
			// A new list replaces the old one, so EndChase no longer reaches gnats from an earlier
			// call.
			gnatList = new List<DarkGnat>();
			SpriteList layerBelow = self.Layer;
			for (int i = 0; i < 50; i++)
			{
				TextureSprite gnat = TextureSprite.CreateSprite(level, "Enemies\\DarkMite\\sprDarkMite_14x14_strip6", 14, 14, x, y, layerBelow);
				var animator = new DarkGnat(level, gnat, true);
				gnat.setOriginMiddle();
				animator.shakeDecay = 0.1f;
				gnat.AddAnimator(animator);
				animator.Scatter();
				animator.SetTarget(level.hero);
				gnatList.Add(animator);
			}
		}
		
		public override void Update(Sprite parent)
		{
			if (spawnCooldown > 0)
			{
				spawnCooldown--;
				// With 250 particles, the first comes at tick 60 and the rest follow every 15
				// ticks, the last at tick 3795. Once the count is spent, the cooldown stays at 0
				// and spawning stops.
				if (spawnCooldown == 0 && gnats > 0)
				{
					gnats--;
					TextureSprite gnat = TextureSprite.CreateSprite(level, "Enemies\\DarkMite\\flyGlow_strip6", 14, 14, self.X + 8 - Utility.Randomize(16), self.Y - 4 + Utility.Randomize(8), self.Layer);
					gnat.AddAnimator(new GnatHoleParticle(level, gnat, self.X + 32 - Utility.Randomize(64)));
					gnat.SetSourceRect(Utility.Randomize(5) * 16, 0, 14, 14);
					gnat.setOriginMiddle();
					gnat.UpdateOffscreen = true;
					spawnCooldown = 15;
				}
			}

			base.Update(parent);
		}

		private int spawnCooldown;
		private int gnats;
		private int origGnatNumber;
		private List<DarkGnat> gnatList;
	}
}
