/*
 * Moves a spark that triggers the first nearby hazard, coil or chaser and then destroys itself.
 * The target lists are filtered from the level's interactive objects once, at construction, so
 * objects added later are never checked.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using GamedevUtility;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class ElectricMovement : SpriteAnimator
	{
		/// <summary>
		/// Radius passed to Geometry.CircleCollision for every check. It stays 0 unless set.
		/// </summary>
		public float ActivateDistance { get; set; }

		private readonly List<HazardActivatedPillar> pillars;
        private readonly List<Coil> coils;
		private readonly List<HazardFirePillar> firePillars;
        private readonly List<EnemyChaser> chasers; 

		public ElectricMovement(Level level, TextureSprite self) : base(level, self)
		{
			pillars = level.interactiveObjectList.OfType<HazardActivatedPillar>().ToList();
            coils = level.interactiveObjectList.OfType<Coil>().ToList();
			firePillars = level.interactiveObjectList.OfType<HazardFirePillar>().ToList();
            chasers = level.interactiveObjectList.OfType<EnemyChaser>().ToList();
			// Updating offscreen lets the spark keep checking for targets while out of view.
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

		    if (!active) return;
		    // Kinds are tried in a fixed order: activated pillars, coils, fire pillars, then
		    // chasers. The first match found is triggered, the spark is destroyed and Update
		    // returns, so each spark triggers at most one object.
		    var pillars = from HazardActivatedPillar pillar in this.pillars
                where Geometry.CircleCollision(self.X, self.Y, ActivateDistance, pillar.self.collisionRect)
                select pillar;

			// The queries are lazy, so each loop evaluates objects only up to the first match.
			foreach (var pillar in pillars)
			{
                pillar.Activate();
				self.destroy();
				return;
			}

            var coils = from Coil coil in this.coils
                        where Geometry.CircleCollision(self.X, self.Y, ActivateDistance, coil.self.collisionRect)
                        select coil;

            foreach (var coil in coils)
            {
                coil.SendSparks();
                self.destroy();
                return;
            }

            var firePillars = from HazardFirePillar firePillar in this.firePillars
                where Geometry.CircleCollision(self.X, self.Y, ActivateDistance, firePillar.self.collisionRect)
                select firePillar;

			foreach (var firePillar in firePillars)
			{
                firePillar.Activate();
				self.destroy();
				return;
			}

            var chasers = from EnemyChaser dude in this.chasers
                          where Geometry.CircleCollision(self.X, self.Y, ActivateDistance, dude.self.collisionRect)
                          select dude;

			foreach (var dude in chasers)
			{
                dude.GiveShock();
				self.destroy();
				return;
			}
		}
	}
}
