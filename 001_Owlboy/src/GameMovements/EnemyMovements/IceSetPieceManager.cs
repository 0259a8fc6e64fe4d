/*
 * Places four named ice set pieces on their own parallax layers around one shared point.
 * LoadAdditionalContent resolves each name to its stored sprite's SetPiece and that piece's layer.
 * PlaceAt needs LoadAdditionalContent to have run first; it maps the point into each layer's
 * coordinates and adds a fixed offset for each piece.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class IceSetPieceManager : SpriteAnimator
    {
        private SetPiece[] paraSetPieces;
        private SpriteList[] layers;
        private bool placed;
        /// <summary>
        /// Index order must match the offsets in PlaceAt, which are read by the same index.
        /// </summary>
        private readonly string[] setPieceNames = new[]
        {
            "AboveIce",
            "Para1Ice",
            "Para2Ice",
            "Para4Ice"
        };

        public IceSetPieceManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            paraSetPieces = setPieceNames.Select(GetSetPiece).ToArray();
            layers = paraSetPieces.Select(GetSpriteList).ToArray();
        }

        public void PlaceAt(Vector2 basePos)
        {
            var offsets = new[]
            {
                new Vector2(-107, 7),
                new Vector2(100, -50),
                new Vector2(120, 190),
                new Vector2(-100, -250)
            };
            for (var i = 0; i < paraSetPieces.Length; i++)
            {
                var setPiece = paraSetPieces[i];
                var layer = layers[i];
                var self = setPiece.self;
                var offset = offsets[i];

                var al = layer.scrollingCoeff.X;
                var at = layer.scrollingCoeff.Y;
                // The point is scaled by the layer's scrolling coefficient, shifted by half the
                // screen, and then offset. With basePos (1000, 500), coefficient (0.5, 0.5) and a
                // 1280x720 screen, the first piece lands at (-140, -110) + (-107, 7) = (-247,
                // -103).
                var ax = (int) (basePos.X * al) - level.cam.getRealScreenWidth() / 2;
                var ay = (int) (basePos.Y * at) - level.cam.getRealScreenHeight() / 2;
                var com = new Vector2(ax, ay);
                
                self.Layer = layer;
                self.SetPosition(com + offset);
                // A zero origin makes the computed position the piece's top-left corner.
                self.origin = Vector2.Zero;
            }
        }

        private SetPiece GetSetPiece(string name)
        {
            var sprite = level.storedSprites[name];
            return sprite.MustGetAnimator<SetPiece>();
        }

        private SpriteList GetSpriteList(SetPiece setPiece)
        {
            return level.layerDictionary[setPiece.LayerName];
        }
    }
}
