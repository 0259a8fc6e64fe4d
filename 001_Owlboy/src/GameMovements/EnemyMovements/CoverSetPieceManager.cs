/*
 * Places cover set pieces just left of the camera on one layer as the camera travels. Pieces go
 * back to their source queues once they pass the camera's right edge. Recycling runs even while
 * the manager is inactive, so pieces already shown are still cleared.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CoverSetPieceManager<T> : DirectionalSetPieceManager<T> where T : CoverSetPiece
    {
        SpriteList layer;
        int movedX;
        int previousCamX;

        public CoverSetPieceManager(Level level, TextureSprite self) : base(level, self, 500, 10)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // The layer name comes from the "layer" string of the first piece in the first queue,
            // and every piece is drawn on that layer.
            string layerglob = sprites[0].Peek().AlterableStrings["layer"];
            layer = level.layerDictionary[layerglob];
        }

        public int OffsetY
        {
            get;set;
        }

        public int RandomnessY
        {
            get;set;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (activeSprites.Count > 0)
            {
                var front = activeSprites.Peek();
                // Only the front piece is checked, so at most one piece is recycled per frame.
                if (front.X > level.cam.Right(layer.scrollingCoeff.X))
                {
                    var spr = activeSprites.Dequeue();
                    spr.Layer.Remove(spr);
                    var queueIndex = spr.AlterableValues["queueIndex"];
                    sprites[queueIndex].Enqueue(spr);
                }
            }
            if (!active)
            {
                return;
            }
            int camX = (int)level.cam.x;
            // Camera movement counts at most 50 units per frame in either direction, so a 300-unit
            // jump adds only 50.
            movedX += Utility.Min(Utility.Max(camX - previousCamX, -50), 50);
            previousCamX = camX;

            // Once the travelled distance exceeds DistancePerSpawn, it is reduced toward zero by
            // that amount. The spacing then changes by -40 plus Randomize(80).
            if (Utility.Abs(movedX) > DistancePerSpawn)
            {
                if (movedX < 0)
                {
                    movedX += DistancePerSpawn;
                }
                else
                {
                    movedX -= DistancePerSpawn;
                }
                
                DistancePerSpawn += -40 + Utility.Randomize(80);
                // The sign of RandomnessY sets the direction of the vertical jitter.
                int rndY = RandomnessY > 0 ? Utility.Randomize(RandomnessY) : -Utility.Randomize(Utility.Abs(RandomnessY));

                var spr = sprites.GetRandomItem().Dequeue();
                spr.Tint = Tint.OrElse(Color.White);
                spr.X = level.cam.Left(layer.scrollingCoeff.X) - spr.DestinationRect.Width;
                spr.Y = level.cam.Top(layer.scrollingCoeff.Y) - 10 + OffsetY + rndY;
                spr.Layer = layer;
                activeSprites.Enqueue(spr);
            }
        }
    }
}
