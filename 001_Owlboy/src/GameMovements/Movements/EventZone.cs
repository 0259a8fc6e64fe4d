/*
 * Starts a named event each time the hero enters a rectangle. Once the game flag of the same name
 * equals 1, the zone deactivates for good.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class EventZone : SpriteAnimator
	{
		private readonly Rectangle rect;
		private readonly string eventName;
		private readonly Sprite hero;
		private bool leftRect;
		
		public EventZone(Level level, TextureSprite self, Rectangle checkRect, string eventName) : base(level, self)
		{
			rect = checkRect;
			this.eventName = eventName;
			hero = level.hero;
			leftRect = true;
			
			LevelCreator.AddEvent(level, eventName);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(!active)
				return;
			
			if(level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName) && level.CurrentPlayerInfo.gameFlags[eventName] == 1)
			{
				active = false;
				return;
			}

			// leftRect works as an edge detector: the event fires only on entry, and the hero must
			// leave the rectangle before it can fire again.
			if(hero.collisionRect.Intersects(rect) && leftRect)
			{
				StartEvent(eventName);
				leftRect = false;
			}
			else if(!hero.collisionRect.Intersects(rect))
			{
				leftRect = true;
			}
		}
	}
}
