/*
 * Marks every hiding gawk and masked hiding gawk among the level's enemies as a persistent chaser
 * when content loads, and records the ones whose sprite overlaps any of this manager's defined
 * rectangles. ResetMazeGawks later respawns exactly that recorded set, so it has an effect only
 * after LoadAdditionalContent has run.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.NPCMovements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerAegoliusLab : LevelManager
    {
        /// <summary>
        /// Filled once during LoadAdditionalContent; an enemy that carries both animator types is
        /// added twice and respawned twice.
        /// </summary>
        private readonly List<IRespawnable> respawnables;

        public LevelManagerAegoliusLab(Level level, TextureSprite self) : base(level, self)
        {
            this.respawnables = new List<IRespawnable>();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            foreach (Sprite enemy in level.enemyList.Values)
            {
                var gawkAnimator = enemy.TryGetAnimator<GawkHiding>();
                if (gawkAnimator.HasValue)
                {
                    var v = gawkAnimator.Value;
                    v.ChasesPersistently = true;
                    if (this.IsInRespawnArea(v.self)) this.respawnables.Add(v);
                }

                var maskedGawk = enemy.TryGetAnimator<GawkMaskedHiding>();
                if (maskedGawk.HasValue)
                {
                    var v = maskedGawk.Value;
                    v.ChasesPersistently = true;
                    if (this.IsInRespawnArea(v.self)) this.respawnables.Add(v);
                }
            }
        }

        /// <summary>
        /// Returns true on the first rectangle the sprite collides with; if this manager has no
        /// defined rectangles, no sprite counts as being in the area.
        /// </summary>
        private bool IsInRespawnArea(Sprite sprite)
        {
            foreach (Rectangle rect in this.self.definedRectangles)
            {
                if (sprite.CollidesWith(rect)) return true;
            }
            return false;
        }

        /// <summary>
        /// Respawns only the gawks recorded at load, so a gawk outside every defined rectangle is
        /// left as it is.
        /// </summary>
        public void ResetMazeGawks()
        {
            foreach (IRespawnable respawnable in this.respawnables) respawnable.Respawn();
        }
    }
}
