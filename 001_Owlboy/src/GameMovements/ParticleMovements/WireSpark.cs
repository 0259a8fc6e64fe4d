/*
 * Moves a spark toward a named NPC, shocking every wire component it overlaps on each update and
 * destroying itself on reaching that target.
 */
using System;
using System.Linq;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class WireSpark : CutsceneActorMovement
	{
		private readonly TextureSprite target;
		private readonly string eventName;
		private readonly Coil daddy;

		public WireSpark(Level level, TextureSprite self, string targetName, string eventName, Coil parent) : base(level, self)
		{
			this.eventName = eventName;
			daddy = parent;
			self.UpdateOffscreen = true;
			self.SetCollisionDefinition(-10, -10, 20, 20);

			// The first NPC whose spriteID equals targetName becomes the target. If there is none,
			// construction throws.
			foreach (var potentialNpcs in from sa in level.npcList.Values
			                              where sa.spriteID == targetName
			                              select sa)
			{
				target = (TextureSprite)potentialNpcs;
				break;
			}
			if (target == null)
			{
				throw new ArgumentException("The specified target does not exist.");
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active) return;

			// A component that still overlaps on the next update is shocked again.
			foreach (IShockable comp in level.wireComponentList)
			{
			    if (comp.Self.collisionRect.Intersects(self.collisionRect))
			    {
                    comp.GiveShock();
			    }
			}

			if (self.collisionRect.Intersects(target.collisionRect))
			{
				self.destroy();
			}
		}

		public bool IntersectsTarget()
		{
			if (self.collisionRect.Intersects(target.collisionRect))
			{
				FireEvent();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lowers the parent coil's SpawnedSparks count and removes this spark from the NPC list by
		/// spriteID. Update's own destroy on contact does neither.
		/// </summary>
		public void FireEvent()
		{
			daddy.SpawnedSparks--;
			level.npcList.Remove(self.spriteID);

            if (!String.IsNullOrEmpty(eventName))
            {
                StartEvent(eventName);
            }
		}
	}
}
