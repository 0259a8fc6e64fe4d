/*
 * Runs a timed chase-bomb alarm: it keeps a shared pool of 10 chase bombs and, once content is
 * loaded, the list of every ChaseBombHole interactor in the level. Setting AlarmActive to true
 * points the camera at the best hole and allows three bombs to spawn. Update then moves the holes'
 * Spawning flag to whichever hole is currently best. GetMaybeBomb hands out pooled bombs until
 * that allowance is used up. The alarm switches itself off once nothing is left to spawn and the
 * pool is full again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AlarmSystem : SpriteAnimator
    {
        /// <summary>
        /// Pool capacity; Update also compares the pool's count against it to tell when every bomb
        /// has been returned.
        /// </summary>
        private const int PoolSize = 10;
        
        private readonly Pool<ReuseSprite> bombPool;

        /// <summary>
        /// Filled in LoadAdditionalContent, so GetClosestHole must not run before content is
        /// loaded.
        /// </summary>
        private List<ChaseBombHole> bombHoles;
        /// <summary>
        /// Hole that currently has Spawning set, or empty when no hole is spawning.
        /// </summary>
        private Option<ChaseBombHole> closestHole;
        private int spawnDelay;
        /// <summary>
        /// Bombs still allowed; GetMaybeBomb decrements it and returns nothing once it reaches
        /// zero.
        /// </summary>
        private int toSpawn;
        private bool m_alarmActive;

        public AlarmSystem(Level level, TextureSprite self) : base(level, self)
        {
            bombPool = Pool.SharedSprites<ChaseBomb>("chasebomb", level, PoolSize, "Enemies\\Chasebomb\\spr_ChaseBomb_58x56", 58, 56);
            // Keeps the alarm updating while it is offscreen, so the countdown and the auto
            // switch-off still happen.
            self.UpdateOffscreen = true;
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            bombHoles = level.Interactors.Equals<ChaseBombHole>();
        }

        public bool AlarmActive
        {
            get => m_alarmActive;
            set
            {
                // Only the off-to-on transition sets up a new wave; setting true while already
                // active keeps the current counters.
                if (!m_alarmActive && value)
                {
                    ChaseBombHole closest = GetClosestHole();
                    level.cam.setTarget(closest.self);
                    spawnDelay = 20;
                    // The first hole is chosen after 20 frames, and up to 3 bombs may be taken in
                    // total.
                    toSpawn = 3;
                }
                else if (!value)
                {
                    spawnDelay = 0;
                    toSpawn = 0;
                }

                m_alarmActive = value;
            }
        }
        
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The else branch runs whenever the wave is finished or idle; it clears the Spawning
            // flag on the last hole.
            if (spawnDelay > 0 && toSpawn > 0)
            {
                spawnDelay--;
                if (spawnDelay <= 0)
                {
                    var closest = GetClosestHole();
                    if (closest != closestHole )
                    {
                        closestHole.Try(s => s.Spawning = false);
                        closest.Spawning = true;
                        closestHole = closest;
                    }
                    // While bombs remain, the best hole is re-checked every 90 frames, so spawning
                    // follows the hero between holes.
                    spawnDelay = 90;
                }
            }
            else
            {
                spawnDelay = 0;
                closestHole.Try(s => s.Spawning = false);
                closestHole = (ChaseBombHole)null;
            }

            // Turns itself off only when no bombs are left to spawn and every bomb is back in the
            // pool.
            if (toSpawn == 0 && bombPool.Count == PoolSize)
            {
                AlarmActive = false;
            }
        }

        public Option<ReuseSprite> GetMaybeBomb(int x, int y, SpriteList layer)
        {
            if (toSpawn > 0)
            {
                toSpawn--;
                return bombPool.PlaceParticle(x, y, layer);
            }
            return (ReuseSprite)null;
        }

        private ChaseBombHole GetClosestHole()
        {
            // Holes overlapping the camera view win over nearer offscreen holes. Example:
            // offscreen hole A at distance 100, visible hole B at 300 gives B. The reverse case
            // also keeps the visible hole. Between two visible holes, the nearer one wins. An
            // empty list returns null.
            var view = level.cam.ViewRect;
            ChaseBombHole target = null;
            float dist = float.MaxValue;
            foreach (ChaseBombHole bombhole in bombHoles)
            {
                float d = level.hero.DistanceTo(bombhole.self);
                var oldTargetVisible = target != null && target.self.CollidesWith(view);
                var visible = bombhole.self.CollidesWith(view);
                var oneOfThemVisible = visible && !oldTargetVisible;
                if (d < dist || oneOfThemVisible)
                {
                    var onlyOldTargetVisible = oldTargetVisible && !visible;
                    if (!onlyOldTargetVisible)
                    {
                        target = bombhole;
                        dist = d;
                    }
                }
            }
            return target;
        }
    }
}
