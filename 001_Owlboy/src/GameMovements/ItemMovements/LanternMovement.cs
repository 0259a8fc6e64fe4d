/*
 * A throwable lantern pickup capped at speed 7. HitEnemy scans the level's enemies for active ones
 * whose IDs start with "tnt". It lights any PirateExplosives animator that overlaps the lantern
 * and has no fuse lit yet. LightFuse still does nothing unless that explosive was made lightable.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.ItemMovements {
    public class LanternMovement : PickUpItem
	{
		public LanternMovement(Level level, TextureSprite self)
			: base(level, self, null, 0, 0, -1, false, 0)
		{
			IsThrowable = true;
			SpeedMax = 7;
		}

		public override void Update(Sprite parent)
		{
			TextureSprite self = parent as TextureSprite;
		}

		protected void HitEnemy()
		{
			SortedList<string, Sprite> enemies = level.enemyList;
            foreach (var s in enemies.Values)
            {
                if (s.Active && s.spriteID.StartsWith("tnt"))
                {
                    foreach (var spriteAnimator in s.SpriteAnimators)
                    {
                        PirateExplosives tnt = spriteAnimator as PirateExplosives;
                        if (tnt != null)
                        {
							// Skipping fuses that are already lit keeps an overlap from restarting
							// the countdown each time this runs.
							if (!tnt.FuseLit && tnt.self.collisionRect.Intersects(self.collisionRect)) 
							{
								tnt.LightFuse();
							}
						}
					}
				}
			}
		}
    }
}
