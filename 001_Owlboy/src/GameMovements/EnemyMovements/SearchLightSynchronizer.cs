/*
 * Links a group of searchlights and chase-bomb cannons that are named in the "lights" and
 * "cannons" arguments. LoadAdditionalContent resolves those names to animators, adds each light
 * sprite to this manager, and registers every cannon with every light, so a spotting by any light
 * alerts all the cannons. Update then forces all the lights out as soon as one of them finds the
 * hero. It brings them all back once no cannon has bombs left, and it copies the first light's
 * sweep progress to the others.
 */
using GamedevUtility;
using System.Collections.Generic;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	/**
	 * Synchronizes SearchLightProxCannons:
	 * - when one spots hero, all of them will trigger
	 * - while cannons are firing, all search lights will remain idle
	 */
	public class SearchLightSynchronizer : SpriteManager
	{
		private readonly List<string> searchLightNames;
		private readonly List<string> cannonNames;
		private readonly List<SearchLightProxCannon> searchLights;
		private readonly List<ChaseBombCannon> cannons;
		private bool deactivated;
		private int reactivateDelay;

		public SearchLightSynchronizer(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			this.searchLightNames = args.Get<List<string>>("lights");
			this.cannonNames = args.Get<List<string>>("cannons");

			this.searchLights = new List<SearchLightProxCannon>();
			this.cannons = new List<ChaseBombCannon>();
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			// Names are looked up in storedSprites with MustGetAnimator, so each named sprite has
			// to exist and carry the expected animator type before this runs.
			foreach (string name in searchLightNames)
			{
				SearchLightProxCannon searchLightProxCannon = level.storedSprites[name].MustGetAnimator<SearchLightProxCannon>();
				this.searchLights.Add(searchLightProxCannon);
				AddSprite(searchLightProxCannon.self);
			}

			foreach (string name in cannonNames)
			{
				ChaseBombCannon cannon = level.storedSprites[name].MustGetAnimator<ChaseBombCannon>();
				this.cannons.Add(cannon);
				// Cannons are registered only with lights that have already been resolved, which
				// is why the lights are loaded first.
				foreach (SearchLightProxCannon searchLight in searchLights)
				{
					searchLight.AddCannon(cannon);
				}
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// detect hero and trigger cannons if at least one light switches
			if (!deactivated)
			{
				foreach (SearchLightProxCannon searchLight in searchLights)
				{
					if (searchLight.currentState == SearchLightBase.State.TargetFound)
					{
						// A single light in TargetFound is enough to deactivate the whole group.
						this.deactivated = true;
						break;
					}
				}
				if (deactivated)
				{
					// turn off all lights instantly instead of waiting for the cannons to finish
					foreach (SearchLightProxCannon searchLight in searchLights)
					{
						// The other lights are switched to TargetFound directly, without their own
						// AlertEvent, so the cannons are alerted only by the light that spotted
						// the hero.
						searchLight.currentState = SearchLightBase.State.TargetFound;
					}
				}
			}
			else
			{
				// reactivate all lights after all cannons finish firing
				if (AllBombsDestroyed())
				{
					// reactivateDelay is only decremented here, so it starts at 0. It drops to -1
					// on the first tick with no bombs left, and that same tick reactivates the
					// group.
					reactivateDelay--;
					if (reactivateDelay <= 0)
					{
						this.deactivated = false;
						foreach (SearchLightProxCannon searchLight in searchLights)
						{
							searchLight.ReturnToSearch();
						}
					}
				}
			}

			// set synchronous movement
			bool notDeactivated = AllSearchLightsSearching();
			// The sync runs when at least one light is searching. Every light then gets the first
			// light's moveFactor, which keeps their sweeps in phase.
			if (notDeactivated)
			{
				Option<SearchLightProxCannon> optSL = Option.GetMaybe(searchLights, 0);
				if (optSL.HasValue)
				{
					foreach (SearchLightProxCannon searchLight in searchLights)
					{
						searchLight.moveFactor = optSL.Value.moveFactor;
					}
				}
			}
		}

		/// <summary>
		/// This returns true as soon as any single light is in the Search state.
		/// </summary>
		private bool AllSearchLightsSearching()
		{
			foreach (SearchLightProxCannon searchLight in searchLights)
			{
				if (searchLight.currentState == SearchLightBase.State.Search)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This returns true when no cannon has bombs, including when the cannon list is empty.
		/// </summary>
		private bool AllBombsDestroyed()
		{
			foreach (ChaseBombCannon cannon in cannons)
			{
				if (cannon.HasBombs)
				{
					return false;
				}
			}
			return true;
		}
	}
}
