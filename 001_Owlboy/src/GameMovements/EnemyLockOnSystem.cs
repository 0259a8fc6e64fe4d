/*
 * Chooses what gamepad aiming points at on each update. With no lock, Update reads the right
 * thumbstick and keeps a transient focused target: the nearest valid sprite within a 35° cone from
 * the hero, or from the carried sprite when there is one. A locked target takes priority over the
 * focused one. CheckLockOn replaces the lock when its sprite dies or is deleted, and lets one
 * stick push move the lock to a neighbour, searched from the locked sprite by
 * SearchForLockOnEnemyInDirection. Each new target starts the camera's crosshair zoom, and
 * ReleaseLockOn clears the lock and the level's lock-on state.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;
using Math = System.Math;

namespace Owlboy.GameMovements {
    public class EnemyLockOnSystem {
        /// <summary>
        /// Last focused target. It is compared on each update so the crosshair zoom starts only
        /// when the target changes, and it is returned unchanged while ForceLock is set.
        /// </summary>
        private Sprite lastEnemyTarget;
        private Sprite focusedEnemy;
        private Sprite lockedEnemy;
        private Input input;
        private PlatformMovement heroMove;
        private CameraMovement cam;
        private Sprite gunner;
        /// <summary>
        /// Set after a stick push moves the lock, so holding the stick doesn't jump again on every
        /// update; cleared when the stick returns to rest.
        /// </summary>
        private bool jumpedToNewTarget;
        /// <summary>
        /// Origin for cone searches: the hero's center, or the carried sprite's center when
        /// something is carried.
        /// </summary>
        private Vector2 centerPoint;

        private readonly Level level;

        public EnemyLockOnSystem(Level level) {
            this.level = level;
        }

        public bool ForceLock { get; set; }

        /// <summary>
        /// Returns the lock if there is one, else the focused sprite, else null, and stores the
        /// result in LockedEnemy. With ForceLock set it returns the last focused target without
        /// refreshing anything. No target is picked while there is no hero movement or the throw
        /// arc is visible.
        /// </summary>
        public Sprite Update() {
            input = Input.State;
            heroMove = level.heroMove;
            cam = level.cam;
            if (ForceLock)
                return lastEnemyTarget;
            if (heroMove == null)
                return null;
            if (cam.ThrowArcRender.IsVisible())
                return null;
            centerPoint = Utility.AsVector2(heroMove.self.Center);
            gunner = heroMove.CarryingSprite;
            if (gunner != null) {
                centerPoint = Utility.AsVector2(gunner.Center);
            }
            // A lock on a sprite that has left the camera view is dropped before any other step.
            if (lockedEnemy != null && !lockedEnemy.IsInsideView(level)) {
                ReleaseLockOn();
            }
            // A stick at rest clears the focus, but an existing lock survives, and CheckLockOn
            // still runs so deaths are handled and jumpedToNewTarget is re-armed.
            if (input.RightThumbstick == Vector2.Zero) {
                focusedEnemy = null;
                lastEnemyTarget = null;
                if (lockedEnemy != null)
                    CheckLockOn();
            }
            else if (lockedEnemy != null)
                CheckLockOn();
            else {
                // Y is negated before Atan2, flipping the stick's vertical axis into the angle
                // used by the cone search.
                var angle = (float)Math.Atan2(-1f * input.RightThumbstick.Y, input.RightThumbstick.X);
                Sprite enemyInLineOfFire = SearchForEnemyInLineOfFire(angle, centerPoint);
                if (enemyInLineOfFire != null) {
                    focusedEnemy = enemyInLineOfFire;
                    // The zoom starts only for a new target, not on every update the same target
                    // stays in the cone.
                    if (lastEnemyTarget != focusedEnemy) {
                        lastEnemyTarget = focusedEnemy;
                        cam.StartZoomInCrosshair(Utility.ToRadians(270));
                    }
                }
                else {
                    focusedEnemy = null;
                    lastEnemyTarget = null;
                }
            }

            LockedEnemy = lockedEnemy ?? focusedEnemy;
            return LockedEnemy;
        }

        public Sprite LockedEnemy { get; set; }

        /// <summary>
        /// When the locked sprite is dead or deleted, this searches a 35° cone from the aim origin
        /// toward where that sprite was, so the lock passes to the nearest survivor on that side or
        /// is released. Otherwise a stick push moves the lock once, until the stick returns to
        /// rest.
        /// </summary>
        private void CheckLockOn() {
            // A locked sprite may be a shootable without a BaseEnemyMovement, in which case it has
            // no health to check.
            Option<BaseEnemyMovement> animator = lockedEnemy.TryGetAnimator<BaseEnemyMovement>();
            if ((animator.HasValue && animator.Value.health <= 0) || lockedEnemy.ShouldDelete()) {
                var angle = Geometry.PointDirection(centerPoint, lockedEnemy.Center.AsVector2());
                Sprite enemyInLineOfFire = SearchForEnemyInLineOfFire(angle, centerPoint);
                if (enemyInLineOfFire != null) {
                    lockedEnemy = enemyInLineOfFire;
                    cam.StartZoomInCrosshair(Utility.ToRadians(270));
                }
                else
                    ReleaseLockOn();
            }
            else if (input.RightThumbstick != Vector2.Zero) {
                if (!jumpedToNewTarget) {
                    jumpedToNewTarget = true;
                    var angle = (float)Math.Atan2(-1f * input.RightThumbstick.Y, input.RightThumbstick.X);
                    SearchForLockOnEnemyInDirection(lockedEnemy.Center.AsVector2(), angle);
                }
            }
            else
                jumpedToNewTarget = false;
        }

        /// <summary>
        /// Tries four 45° cones from searchCenter in order: the pushed direction, then +90°, then
        /// -90°, and last the opposite side. It stops at the first cone that holds anything and
        /// skips the current lock. Each cone reaches 45° to either side, so together the four cover
        /// every direction. A sprite that is found becomes both focus and lock, and the level, GUI,
        /// crosshair and sound show the change; if nothing is found, the lock stays.
        /// </summary>
        private void SearchForLockOnEnemyInDirection(Vector2 searchCenter, float searchAngle) {
            Vector2 aimCenter = searchCenter;
            Sprite enemyInLineOfFire = SearchForEnemyInLineOfFire(searchAngle, aimCenter, 45f, lockedEnemy);
            if (enemyInLineOfFire == null)
                enemyInLineOfFire = SearchForEnemyInLineOfFire(searchAngle + Utility.ToRadians(90), aimCenter,
                    45f, lockedEnemy);
            if (enemyInLineOfFire == null)
                enemyInLineOfFire = SearchForEnemyInLineOfFire(searchAngle - Utility.ToRadians(90), aimCenter,
                    45f, lockedEnemy);
            if (enemyInLineOfFire == null)
                enemyInLineOfFire = SearchForEnemyInLineOfFire(searchAngle + Utility.ToRadians(180), aimCenter,
                    45f, lockedEnemy);
            if (enemyInLineOfFire != null) {
                focusedEnemy = enemyInLineOfFire;
                lockedEnemy = focusedEnemy;
                level.lockOn = true;
                level.guiRender.SetCutsceneFactorPerStep(0.1f);
                level.cam.CrosshairFlash.SetLockedOn(true);
                cam.StartZoomInCrosshair(Utility.ToRadians(270));
                AudioManager.PlaySoundPitched("EnemyLockOnSystemFocusedNewEnemy", "select", 0.1f, -3f, true);
            }
        }

        /// <summary>
        /// Returns the nearest qualifying sprite, measured from aimCenter to its Pos, or null when
        /// none qualify or there is no enemy searcher. A sprite qualifies if its direction lies
        /// within anglePerimeter degrees of aimAngle on either side, it is inside the view, and it
        /// is not enemyToIgnore.
        /// </summary>
        private Sprite SearchForEnemyInLineOfFire(float aimAngle, Vector2 aimCenter, float anglePerimeter = 35f,
            Sprite enemyToIgnore = null) {
            if (level == null || level.enemySearcher == null) {
                return null;
            }
            FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(cam.ViewRect);
            var enemiesInSight = new List<Sprite>();
            Sprite nearestEnemy = null;
            foreach (Sprite checkedEnemy in closeSprites) {
                float angleToCheckedEnemy = Geometry.PointDirection(aimCenter, checkedEnemy.Pos);
                if (Geometry.AngleDistance(aimAngle, angleToCheckedEnemy) < Utility.ToRadians(anglePerimeter) &&
                    checkedEnemy.IsInsideView(level) && checkedEnemy != enemyToIgnore) {
                    Option<BaseEnemyMovement> baseEnemyMovement = checkedEnemy.TryGetAnimator<BaseEnemyMovement>();
                    // Enemies need health left, lock-on not ignored, and visibility. Other sprites
                    // count only if they are shootables that don't ignore aim, and a sprite with
                    // neither animator is never picked.
                    if (baseEnemyMovement.HasValue) {
                        BaseEnemyMovement enemyMovement = baseEnemyMovement.Value;
                        if (enemyMovement.health > 0 &&
                            !enemyMovement.IgnoreLockOn && checkedEnemy.Visible) {
                            enemiesInSight.Add(checkedEnemy);
                        }
                    }
                    else {
                        Option<IShootable> shootableSprite = checkedEnemy.TryGetAnimator<IShootable>();
                        if (shootableSprite.HasValue && !shootableSprite.Value.IgnoreAim) {
                            enemiesInSight.Add(checkedEnemy);
                        }
                    }
                }
            }
            if (enemiesInSight.Count > 0) {
                nearestEnemy = enemiesInSight[0];
                float leastDist = Geometry.PointDistance(aimCenter, enemiesInSight[0].Pos);
                // The strict less-than keeps the earliest-listed sprite when distances are equal.
                foreach (Sprite enemyInSight in enemiesInSight) {
                    float enemyDist = Geometry.PointDistance(aimCenter, enemyInSight.Pos);
                    if (enemyDist < leastDist) {
                        nearestEnemy = enemyInSight;
                        leastDist = enemyDist;
                    }
                }
            }
            return nearestEnemy;
        }

        private void ReleaseLockOn() {
            lockedEnemy = null;
            if (level != null) {
                level.lockOn = false;
                if (level.cam != null && level.cam.CrosshairFlash != null) {
                    level.cam.CrosshairFlash.SetLockedOn(false);
                }
            }
        }
    }
}
