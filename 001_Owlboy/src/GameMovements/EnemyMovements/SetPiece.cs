/*
 * Describes a group of backdrop tiles, given either as a "backdrops" list or as a name with min
 * and max indices, and registers itself with the level's interactors. LoadAdditionalContent builds
 * a BackgroundTileCombiner for one layer or for a list of layers and draws self through a
 * TileCombinerRenderer. GetSprite creates hidden sprites registered as targets of that renderer. A
 * guard flag means the combiner is built only once, and GetSprite can be called before the level
 * loads content.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace Owlboy.GameMovements.EnemyMovements {
    public class SetPiece : SpriteAnimator {
        protected readonly string layerName;
        protected readonly string[] layerNames;
        protected readonly string[] backdrops;
        private readonly List<TextureSprite> producedSprites;
        protected BackgroundTileCombiner combiner;
        protected TileCombinerRenderer renderer;

        /// <summary>
        /// "layer" is read with Get in all cases. An explicit backdrops list takes priority over a
        /// name range. When neither form is complete, an ArgumentException is thrown.
        /// </summary>
        public SetPiece(Level level, TextureSprite self, Arguments args) : base(level, self) {
            layerName = args.Get<string>("layer");

            var lay = args.GetMaybe<List<string>>("layers");
            if (lay.HasValue) {
                layerNames = lay.Value.ToArray();
            }
            var backs = args.GetMaybe<List<string>>("backdrops");

            var rest = backs.OrElse(null);

            var name = args.GetMaybe<string>("name");
            var min = args.GetMaybe<int>("min");
            var max = args.GetMaybe<int>("max");

            if (rest != null) {
                backdrops = rest.ToArray();
            } else if (name.HasValue && min.HasValue && max.HasValue) {
                var minIndex = min.Value;
                var maxIndex = max.Value;
                var baseName = name.Value;
                backdrops = Parse.GetNameRange(baseName, minIndex, maxIndex);
            } else {
                throw new System.ArgumentException(
                    "Specify a list of backdrops that are part of the set piece, or specify a name for the backdrop, along with a min and max index for the backdrops.");
            }

            Stationary = false;
            level.AddToInteractors(this);
        }

        public string LayerName => layerName;

        private bool initialized;

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            if (initialized) {
                return;
            }

            // The combiner's origin is the first defined rectangle's position, or (0,0) when there
            // is none.
            var origin = self.definedRectangles.GetMaybe(0)
                .Map(r => r.ToVector2())
                .OrElse(Vector2.Zero);

            // A "layers" list, when given, is used in place of the single layer name.
            if (layerNames != null) {
                combiner = new BackgroundTileCombiner(level, origin, layerNames, backdrops);
            } else {
                combiner = new BackgroundTileCombiner(level, origin, layerName, backdrops);
            }

            renderer = new TileCombinerRenderer(level, combiner, Rectangle.Empty);

            self.SpriteRenderer = renderer;
            // Adds self to the layer's RendertargetModifiedSprites.
            self.Layer.RendertargetModifiedSprites.Add(self);
            initialized = true;
        }

        /// <summary>
        /// Builds the combiner on first use if the level has not done so yet. The returned sprite
        /// is invisible and is registered with the shared renderer through AddTargetSprite.
        /// </summary>
        public virtual TextureSprite GetSprite() {
            if (!initialized) {
                LoadAdditionalContent();
            }

            var setPieceSprite = new TextureSprite(_spriteHandler);
            setPieceSprite.AlterableStrings["layer"] = layerName;
            setPieceSprite.Visible = false;
            renderer.AddTargetSprite(setPieceSprite);
            return setPieceSprite;
        }

        /// <summary>
        /// Depends on renderer, which exists only after LoadAdditionalContent or GetSprite has run.
        /// </summary>
        public void CopyTo(TextureSprite target) {
            renderer.CopyTo(target);
        }
    }
}
