/*
 * Watches the level's AlarmManager, and when the alarm switches on it activates itself and queues
 * three chase bombs. Bombs are released only after the hero has touched the sprite's first defined
 * rectangle. From then on one bomb comes out every 40 frames until the count is used up, even if
 * the hero walks back out. Each bomb is a newly built sprite given an outward velocity and kept in
 * bombList. LoadAdditionalContent must run first, since it fetches the npc named "AlarmManager".
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChaseBombHoleMothership : SpriteAnimator
	{
		public ChaseBombHoleMothership(Level level, TextureSprite self) : base(level, self)
		{
			bombList = new List<ChaseBomb>();
			self.CreateAnimations(level, 4, true, null);
			self.DefineAnimation(1, "closed", -1, 0, 0.12f, -1, null);
			self.DefineAnimation(5, 0, 0, 0.06f, 0, "close", null);
			self.DefineAnimation(10, 0, 0, 0.06f, 3, "opening", null);
			self.DefineAnimation(1, "opened", -1, 0, 0.12f, -1, null);
		}

		public override void LoadAdditionalContent()
		{
			alarm = level.npcList["AlarmManager"].MustGetAnimator<AlarmManager>();
			base.LoadAdditionalContent();
		}

		public void StartSpawn(int numberOfBombs)
		{
			bombsToSpawn = numberOfBombs;
			// With the timer at 0, the first frame the hero is inside releases a bomb straight
			// away.
			spawnTimer = 0;
		}

		public void StopSpawn()
		{
			bombsToSpawn = 0;
			spawnTimer = 0;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// StartSpawn(3) runs only on the frame the alarm turns on. While the alarm stays on it
			// is not restarted, and after the alarm goes off and on again a new burst of three is
			// queued. Nothing here sets active back to false.
			if (!isAlarmActive)
			{
				isAlarmActive = alarm.AlarmActive;
				if (isAlarmActive)
				{
					active = true;
					StartSpawn(3);
				}
			}
			else
			{
				isAlarmActive = alarm.AlarmActive;
			}
			if (!active)
			{
				return;
			}
			if (bombsToSpawn > 0)
			{
				// Once set, heroInside stays true until the count reaches zero, so leaving the
				// rectangle does not pause spawning.
				if (level.hero.CollidesWith(self.definedRectangles[0]))
				{
					heroInside = true;
				}
				if (heroInside)
				{
					spawnTimer--;
					if (spawnTimer <= 0)
					{
						// Reloaded before the bomb is built, so bombs appear 40 frames apart.
						spawnTimer = 40;
						ChaseBomb item = CreateChaseBomb();
						bombList.Add(item);
						bombsToSpawn--;
						return;
					}
				}
			}
			else
			{
				// Clearing the flag when no bombs remain means the next burst again waits for the
				// hero to enter the rectangle.
				heroInside = false;
				spawnTimer = 0;
			}
		}

		private ChaseBomb CreateChaseBomb()
		{
			// The bomb starts at the hole's own position on the level's sprite layer. It moves out
			// at speed 1 plus a random amount, at an angle near the hole's angle plus 90 degrees.
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Enemies\\ChaseBomb\\spr_ChaseBomb_58x56", 58, 56, self.Pos, level.spriteLayer);
			textureSprite.setOriginMiddle();
			ChaseBomb chaseBomb = new ChaseBomb(level, textureSprite);
			textureSprite.AddAnimator(chaseBomb);
			float speed = 1f + Utility.Randomize(1f);
			float spawnAngle = self.angle + Geometry.Rad(90) - Geometry.Rad(20) + Utility.Randomize(Geometry.Rad(40));
			Vector2 velocity = Geometry.ToVector(speed, spawnAngle);
			chaseBomb.SetVelocity(velocity);
			return chaseBomb;
		}

		private int bombsToSpawn;

		private int spawnTimer;

		/// <summary>
		/// Each created bomb is added here.
		/// </summary>
		private List<ChaseBomb> bombList;

		private AlarmManager alarm;

		private bool isAlarmActive;

		private bool heroInside;
	}
}
