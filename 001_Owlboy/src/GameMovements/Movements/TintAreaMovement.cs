/*
 * Switches the level's shared tint manager to this area's color, ambient sound and layer list
 * while the hero overlaps any of the sprite's defined rectangles. On the first overlapping frame
 * the manager is activated and tagged with this sprite's ID. On later frames its exit timer is
 * only refreshed to 5, so the same area is not activated again. The rectangles can be added or
 * removed at runtime.
 */
using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.Screens;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
	public class TintAreaMovement : SpriteAnimator
	{
		#region constructor
		float tintR = 255;
		float tintG = 255;
		float tintB = 255;
		float tintPerStep = 2;

		string[] layerNames;
		TintAreaManager tintAreaManager;
		public string environmentSoundName = "null";
		float startVolume;
		bool cameraSensitive;
        public TintAreaMovement(Level level, TextureSprite self, float red, float green, float blue, float tintPerStep, string environmentSoundName, float startVolume, string[] layerNames)
            : base(level, self)
        {
            // The manager must be registered under the key TintAreaManager and carry a
            // TintAreaManager animator, or construction throws.
            tintAreaManager = level.npcList["TintAreaManager"].GetAnimator<TintAreaManager>();
            if (tintAreaManager == null)
            {
                throw new ArgumentException("No Tint Manager Found on map!\n" +
                    "Make sure spritename of tintManager is 'TintAreaManager',\n" +
                    "and that it's first in the sprite list");
            }
            tintR = red;
            tintG = green;
            tintB = blue;
            this.tintPerStep = tintPerStep;
            this.environmentSoundName = environmentSoundName;
            this.startVolume = startVolume;
            this.layerNames = layerNames;
            // The area keeps checking overlap even while its sprite is off screen.
            self.UpdateOffscreen = true;
        }
		#endregion
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;


			Rectangle heroRect = level.hero.collisionRect;
			if (cameraSensitive)
			{
				heroRect = level.cam.GetViewRect();
			}
			// Only the first overlapping rectangle counts, and the loop breaks after it.
			for (int i = 0; i < self.definedRectangles.Count; i++)
			{
				Rectangle rectangle = self.definedRectangles[i];
				if (rectangle.Intersects(heroRect))
				{
					// Comparing against the manager's current owner ID activates the tint only
					// when the hero arrives from another area or from none.
					if (tintAreaManager.currentTintMovementId != self.spriteID)
					{
						tintAreaManager.isInsideArea = true;
						tintAreaManager.Activate(tintR, tintG, tintB, environmentSoundName, startVolume, layerNames);
						// Refreshed to 5 on every overlapping frame, whether or not this area is
						// new to the manager.
						tintAreaManager.exitAreaTimer = 5;
						tintAreaManager.currentTintMovementId = self.spriteID;
						tintAreaManager.SetTintPerStep(tintPerStep);
					}
					else
					{
						tintAreaManager.exitAreaTimer = 5;
					}
					break;
				}
			}
		}
		public void SetTintPerStep(float tintPerStep)
		{
			this.tintPerStep = tintPerStep;
		}

		public void RemoveEffectArea(int x, int y)
		{
			// Removes only the first rectangle whose top-left corner matches. Breaking right after
			// the removal avoids continuing the enumeration over the changed list.
			foreach (var item in self.definedRectangles)
			{
				if (item.X == x && item.Y == y)
				{
					self.definedRectangles.Remove(item);
					break;
				}
			}
		}

		public void AddEffectArea(int x, int y, int x2, int y2)
		{
			// Takes two corners rather than a size. For example, (10, 20, 50, 80) becomes a
			// rectangle at (10, 20) that is 40 wide and 60 tall.
			Rectangle area = new Rectangle(x, y, x2 - x, y2 - y);
			self.definedRectangles.Add(area);
		}
	}
}
