/*
 * Makes a searchlight that alerts every registered cannon when it spots the hero. The first
 * argument is the idle pause in ticks between sweeps. The remaining arguments are sweep angles in
 * degrees. Cannons are added after construction through AddCannon.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SearchLightProxCannon : SearchLightBase
	{
		private List<PirateCannonBase> cannonList;

		public SearchLightProxCannon(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			this.idleDelay = 120;
			// This becomes the pause after each sweep, while the first pause is fixed at 120
			// ticks.
			this.idleDelayMax = args[0].AsInt();
			cannonList = new List<PirateCannonBase>();
			var list = new List<Rad>();
			for (int i = 1; i < args.Count; i++)
			{
				string angle = args[i];
				Rad rad = new Rad(Geometry.Rad(angle.AsFloat()));
				list.Add(rad);
			}
			InitAngles(list);
		}
		
		/// <summary>
		/// Duplicates are ignored, so a cannon registered more than once is still alerted only once
		/// per spotting.
		/// </summary>
		public void AddCannon(PirateCannonBase cannon)
		{
			if (!cannonList.Contains(cannon))
			{
				cannonList.Add(cannon);
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// The search is skipped while the animator is inactive or the level has disabled this
			// enemy.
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
			if (cannonList != null)
			{
				foreach (PirateCannonBase cannon in cannonList)
				{
					cannon.Alert(); 
				}
			}
		}
	}
}
