/*
 * Makes a searchlight that starts an event when it spots the hero. The first argument is the event
 * name, and the remaining arguments are sweep angles in degrees. Disable and Enable switch it
 * between the fading TargetFound state and searching.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SearchLightEvent : SearchLightBase
	{
		private string eventOnSpot;
		
		public SearchLightEvent(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			this.idleDelay = 120;
			this.idleDelayMax = 120;
			this.eventOnSpot = args[0];
			AddEvent(eventOnSpot);
			var list = new List<Rad>();
			for (int i = 1; i < args.Count; i++)
			{
				string angle = args[i];
				Rad rad = new Rad(Geometry.Rad(angle.AsFloat()));
				list.Add(rad);
			}
			InitAngles(list);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// The first base.Update call syncs the beam to the light. The state update is skipped
			// while the animator is inactive or the level has disabled this enemy.
			if (!active || !level.CheckEnemyEnabled(self))
			{
				return;
			}

			switch (currentState)
			{
				case State.Search:
					UpdateSearch();
					break;
				case State.TargetFound:
					UpdateTargetFound();
					break;
			}
			base.Update(self);
		}

		protected override void AlertEvent()
		{
			StartEvent(eventOnSpot);
		}

		public void Disable()
		{
			// TargetFound makes the beam fade out and stops detection until Enable is called.
			currentState = State.TargetFound;
		}

		public void Enable()
		{
			// Enable restores the white tint and a 120-tick pause. The light then fades back in
			// before it can detect anything again.
			light.Tint = Color.White;
			this.idleDelay = 120;
			currentState = State.Search;
		}
	}
}
