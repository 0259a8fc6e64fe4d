/*
 * Keeps the set of covers that LogApes jump between and that their bullets collide with. The
 * constructor joins the level's interactors so covers and LogApes can find it. At content load it
 * hands itself to every LogApe in the enemy list and adds the covers named by its unnamed
 * arguments. Covers also register themselves, and the HashSet keeps a cover that arrives both ways
 * only once.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class ApeCoverManager : SpriteAnimator {
        private readonly HashSet<ApeCover> apeCovers;
        private string[] coverIds;

        public ApeCoverManager(Level level, TextureSprite self, Arguments args) : base(level, self) {
            coverIds = args.UnnamedArgs;
            apeCovers = new HashSet<ApeCover>();
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            foreach (var sprite in level.enemyList.Values) {
                var ono = sprite.TryGetAnimator<LogApe>();
                if (ono) {
                    var logApe = ono.Value;
                    logApe.ApeCoverManager = this;
                }
            }

            foreach (var coverId in coverIds) {
                var npc = level.npcList[coverId];
                var cover = npc.MustGetAnimator<ApeCover>();
                apeCovers.Add(cover);
            }
        }

        public void AddCover(ApeCover cover) {
            apeCovers.Add(cover);
        }

        public ApeCover ClosestCover(Sprite sprite) {
            ApeCover best = null;
            var closest = float.MaxValue;
            foreach (var cover in apeCovers) {
                // Squared distance orders covers the same way true distance does. The strict
                // comparison keeps the first of equally close covers, and with no covers the
                // result is null.
                var distance = sprite.DistanceSquared(cover.self);
                if (closest > distance) {
                    best = cover;
                    closest = distance;
                }
            }
            return best;
        }
        
        public bool CollidedWithCover(ApeBullet bullet) {
            foreach (var cover in apeCovers) {
                if (bullet.self.Pos.PointDistance(cover.Position) < cover.Radius) {
                    return true;
                }
            }
            return false;
        }
    }
}
