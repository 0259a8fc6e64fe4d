/*
 * Watches a group of proxy-bomb pirate spotters and turns their states into two level events. One
 * event starts when any pirate begins chasing, and the other starts when none are chasing any
 * more. The constructor reads both event names from the first two arguments. The remaining
 * arguments are enemy ids, which are resolved to pirate animators at load time. Each Update first
 * prunes deleted pirates and then compares the group's chasing state with isSpotted, so each event
 * fires on a change rather than every tick.
 */
using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PirateSpotManager : SpriteAnimator
	{
		public PirateSpotManager(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.args = args;
			this.eventOnSpot = args[0];
			this.eventOnHide = args[1];
			this.AddEvent(this.eventOnSpot);
			this.AddEvent(this.eventOnHide);
		}

		public override void LoadAdditionalContent()
		{
			this.pirateList = new List<PirateSpotterProxyBomb>();
			for (int i = 2; i < this.args.Count; i++)
			{
				string enemyId = this.args[i];
				PirateSpotterProxyBomb pirate = this.level.enemyList[enemyId].MustGetAnimator<PirateSpotterProxyBomb>();
				this.pirateList.Add(pirate);
			}
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			// Remove invalidates the enumerator, so the loop breaks right after removing a pirate.
			// At most one deleted pirate is dropped per tick, and any others are dropped on later
			// ticks.
			using (List<PirateSpotterProxyBomb>.Enumerator enumerator = this.pirateList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PirateSpotterProxyBomb pirate = enumerator.Current;
					if (pirate.self.ShouldDelete())
					{
						this.pirateList.Remove(pirate);
						if (this.pirateList.Count <= 0 && this.isSpotted)
						{
							// Clearing isSpotted here stops the spotted branch below from starting
							// the hide event a second time in the same tick.
							this.isSpotted = false;
							this.self.UpdateOffscreen = false;
							this.StartEvent(this.eventOnHide);
						}
						break;
					}
				}
			}
			// While not spotted, any chasing pirate raises the alarm. While spotted, the alarm
			// clears only on a tick when no pirate in the list is chasing.
			if (!this.isSpotted)
			{
				foreach (PirateSpotterProxyBomb pirate in this.pirateList)
				{
					if (pirate.IsChasing())
					{
						this.isSpotted = true;
						this.self.UpdateOffscreen = true;
						this.StartEvent(this.eventOnSpot);
					}
				}
			}
			else
			{
				bool anyChasing = false;
				foreach (PirateSpotterProxyBomb pirateSpotterProxyBomb in this.pirateList)
				{
					if (pirateSpotterProxyBomb.IsChasing())
					{
						anyChasing = true;
					}
				}
				if (!anyChasing)
				{
					this.isSpotted = false;
					this.self.UpdateOffscreen = false;
					this.StartEvent(this.eventOnHide);
				}
			}
			base.Update(parent);
		}

		private List<PirateSpotterProxyBomb> pirateList;

		private Arguments args;

		private string eventOnSpot;

		private string eventOnHide;

		private bool isSpotted;
	}
}
