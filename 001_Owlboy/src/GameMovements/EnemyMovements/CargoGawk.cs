/*
 * Makes a flying enemy ferry cargo in a loop. It flies to a cargo store's hover point, drops to
 * its pickup point, takes a sprite from it and rises back, then flies one randomly chosen path and
 * returns for more. The CurrentState setter does each phase's setup, such as the target, the
 * gravity pull and the offsets. Update runs the base movement and decides when to advance. The
 * store and the paths are resolved by id at content load, before the first state is set.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Util = GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements {
    public class CargoGawk : PirateGawk {
        /// <summary>
        /// Unnamed arguments are ids of Path sprites in the NPC list, and the cargoStore argument
        /// is the id of the store sprite.
        /// </summary>
        private readonly string[] pathIds;
        private readonly string cargoStoreId;

        private List<Path> paths;

        private Path currentPath;
        private TextureSprite carryingBox;

        private ICargoStore cargoStore;
        private Point carryOffset;
        private Vector2 initialOffset;

        private State m_state;

        public CargoGawk(Level level, TextureSprite self, Arguments args) : base(level, self) {
            pathIds = args.UnnamedArgs;
            cargoStoreId = args.Get<string>("cargoStore");
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();

            var pathCount = pathIds.Length;
            paths = new List<Path>(pathCount);

            for (var i = 0; i < pathCount; i++) {
                var pathId = pathIds[i];
                var npc = level.npcList[pathId];
                paths.Add(npc.MustGetAnimator<Path>());
            }

            var store = level.npcList[cargoStoreId];
            // Uses the first animator that implements ICargoStore. If there is none, cargoStore
            // stays null and the GoingToCargo setup below throws.
            foreach (var animator in store.SpriteAnimators) {
                if (animator is ICargoStore) {
                    cargoStore = (ICargoStore) animator;
                    break;
                }
            }

            CurrentState = State.GoingToCargo;
        }

        private enum State {
            GoingToCargo,
            DescendingTowardsCargo,
            LiftingCargo,
            FollowingPath
        }

        private State CurrentState {
            get => m_state;
            set {
                m_state = value;
                switch (m_state) {
                    case State.GoingToCargo:
                        // Pull values are 0.5 while the gawk is empty and 0.8 from lifting onward;
                        // FollowingPath keeps the 0.8.
                        grav.PullDelay = 0.5f;
                        grav.MaxPull = 0.5f;
                        Target = cargoStore.GetHoverPoint();
                        initialOffset = Target.Value.AsVector2() - self.Pos;
                        // Returning to the store after a finished path destroys the carried
                        // sprite; on the first trip there is none.
                        if (carryingBox != null) {
                            carryingBox.destroy();
                        }
                        break;

                    case State.DescendingTowardsCargo:
                        Target = cargoStore.GetPickupPoint();
                        break;

                    case State.LiftingCargo:
                        grav.PullDelay = 0.8f;
                        grav.MaxPull = 0.8f;
                        Target = cargoStore.GetHoverPoint();
                        carryOffset = cargoStore.GetCarryOffset();
                        break;

                    case State.FollowingPath:
                        // Each trip picks a path at random and rewinds it. Path always has at
                        // least one point, so Target is set here.
                        currentPath = paths.GetRandomItem();
                        currentPath.Reset();
                        Target = currentPath.NextPoint();
                        initialOffset = Target.Value.AsVector2() - self.Pos;
                        break;
                }
            }
        }

        public override void Update(Sprite parent) {
            var targetPos = Target.OrElse(hero.Position);
            switch (CurrentState) {
                case State.GoingToCargo:
                    base.Update(parent);
                    if (ReachedTarget(self, initialOffset, Target.Value.AsVector2())) {
                        CurrentState = State.DescendingTowardsCargo;
                    }
                    
                    break;
                
                case State.DescendingTowardsCargo:
                    base.Update(parent);
                    // Being within 4 pixels of the pickup point vertically counts as arrived. If
                    // the store has nothing to give, the gawk stays in this state and tries again
                    // next frame.
                    if (Util.Abs(targetPos.Y - self.Y) < 4) {
                        var sprite = cargoStore.GetPickupSprite();
                        if (sprite) {
                            carryingBox = sprite.Value;
                            CurrentState = State.LiftingCargo;
                        }
                    }
                    break;
                
                case State.LiftingCargo:
                    base.Update(parent);
                    UpdateCargo();
                    if (Util.Abs(targetPos.Y - self.Y) < 4) {
                        CurrentState = State.FollowingPath;
                    }
                    break;
                
                case State.FollowingPath:
                    base.Update(parent);
                    UpdateCargo();
                    // On passing a waypoint, the next one becomes the target. When the path runs
                    // out, Target is empty and the gawk heads back to the store in the same frame.
                    if (ReachedTarget(self, initialOffset, Target.Value.AsVector2())) {
                        Target = currentPath.NextPoint();
                        if (Target) {
                            initialOffset = Target.Value.AsVector2() - self.Pos;
                        }
                    }

                    if (!Target.HasValue) {
                        CurrentState = State.GoingToCargo;
                    }
                    break;
            }
        }

        private void UpdateCargo() {
            carryingBox.SetPosition(self.X + carryOffset.X, self.Y + carryOffset.Y);
            carryingBox.zOrder = 1;
        }

        /// <summary>
        /// Returns true only when the remaining offset has changed sign on both axes compared with
        /// the offset at the leg's start, so the sprite has reached or passed the target in both X
        /// and Y. For example, a start offset of (+30, -10) that is now (-2, +1) counts as reached;
        /// at (-2, -3), Y has not flipped, so it is not reached yet.
        /// </summary>
        private static bool ReachedTarget(TextureSprite self, Vector2 initialOffset, Vector2 target) {
            var distance = target - self.Pos;
            var noChange = Math.Sign(distance.X) != Math.Sign(initialOffset.X);
            var noChangeY = Math.Sign(distance.Y) != Math.Sign(initialOffset.Y);
            var distanceEnough = noChange && noChangeY;
            return distanceEnough;
        }
    }
}
