/*
 * Base for managers that spawn copies of every set piece of type T found in the level.
 * LoadAdditionalContent gathers the matching set pieces, optionally only those on layerName. For
 * each one it builds a queue of NumSimultaneous sprites from that piece's GetSprite, and each
 * sprite is tagged with its queue's index in sprites. Destroy destroys whatever is in
 * activeSprites and marks the manager inactive and destroyed.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;


namespace Owlboy.GameMovements.EnemyMovements {
    public abstract class DirectionalSetPieceManager<T> : ChaseAnimator where T : SetPiece {
        protected readonly List<Queue<TextureSprite>> sprites;
        protected readonly Queue<TextureSprite> activeSprites;
        protected Option<string> layerName;
        protected Type type;
        protected bool destroyed;

        protected DirectionalSetPieceManager(Level level, TextureSprite self, int distancePerSpawn, int numSimultaneous) :
            base(level, self) {
            sprites = new List<Queue<TextureSprite>>();
            activeSprites = new Queue<TextureSprite>();
            DistancePerSpawn = distancePerSpawn;
            NumSimultaneous = numSimultaneous;
        }

        public Option<Color> Tint { get; set; }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();

            var parents = level.Interactors.Are<T>();
            type = typeof(T);

            var k = 0;
            // k counts only accepted parents, so each queue's tag matches its position in sprites.
            // For example, with layerName "x" and parents A(x), B(y), C(x), A gets queue 0 and C
            // gets queue 1.
            for (var j = 0; j < parents.Count; j++) {
                var parent = parents[j];

                if (!layerName.HasValue || parent.LayerName == layerName.Value) {
                    var enumerable = GetSetPiecesFromParent(parent, NumSimultaneous, k);
                    // The Queue constructor runs the iterator at once, so GetSprite is called
                    // NumSimultaneous times here. Tint is also read at this point, so it has to be
                    // set before this method runs.
                    var list = new Queue<TextureSprite>(enumerable);

                    sprites.Add(list);
                    k++;
                }
            }
        }

        public void Destroy() {
            foreach (var activeSprite in activeSprites) {
                activeSprite.destroy();
            }

            active = false;
            destroyed = true;
        }

        public int DistancePerSpawn { get; set; }

        public int NumSimultaneous { get; set; }

        private IEnumerable<TextureSprite> GetSetPiecesFromParent(SetPiece parent, int count, int queueIndex) {
            for (var i = 0; i < count; i++) {
                TextureSprite spawned = parent.GetSprite();
                // Sprites get white when no tint was given.
                spawned.Tint = Tint.HasValue ? Tint.Value : Color.White;

                spawned.AlterableValues["queueIndex"] = queueIndex;
                yield return spawned;
            }
        }
    }
}
