/*
 * Spawns pooled set pieces as the camera scrolls sideways and recycles them once they pass the
 * camera's right edge. Update adds up camera movement and calls Spawn each time the total passes
 * DistancePerSpawn. GetFirstSpawnPosition and SpriteOffset are the hooks subclasses override to
 * place pieces elsewhere.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System.Collections.Generic;


namespace Owlboy.GameMovements.EnemyMovements
{
    public class SlopeSetPieceManager<T> : DirectionalSetPieceManager<T>
        where T :SetPiece
    {
        /// <summary>
        /// Per-frame camera moves of this size or more are not counted as scrolling.
        /// </summary>
        const int CLOSE = 50;
        protected SpriteList layer;
        protected int movedX;
        protected int previousCamX;
        int numSpawned;
        int distanceX;
        int zOrder;

        public int PerSpawn { get; set; }
        public int SpacingX { get; set; }
        public int SpacingY { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int RandomX { get; set; }

        public SlopeSetPieceManager(Level level, TextureSprite self, int distancePerSpawn, int numSimultaneous, string layerName, int zOrder)
               : base(level, self, distancePerSpawn, numSimultaneous)
        {
            this.layerName = layerName;
            this.zOrder = zOrder;
            PerSpawn = 1;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // The layer comes from the layer string of the first queued sprite. sortList is set so
            // that zOrder decides draw order.
            var spr = sprites[0].Peek();

            string layerStr = spr.AlterableStrings["layer"];
            layer = level.layerDictionary[layerStr];
            layer.sortList = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            
            if(destroyed)
            {
                return;
            }

            // Recycling runs even when inactive. Once the oldest active sprite is past the
            // camera's right edge, it leaves its layer and returns to the queue given by its
            // queueIndex. At most one sprite is recycled per frame.
            if (activeSprites.Count > 0)
            {
                var front = activeSprites.Peek();
                var cameraRight = level.cam.Right(layer.scrollingCoeff.X);

                if (front.X > cameraRight)
                {
                    var tosser = activeSprites.Dequeue();
                    tosser.Layer.Remove(tosser);
                    var index = tosser.AlterableValues["queueIndex"];
                    sprites[index].Enqueue(tosser);
                }
            }


            if (!active)
            {
                return;
            }

            int camX = (int)level.cam.x;
            int camDeltaX = camX - previousCamX;

            // Jumps of 50 or more are dropped, so a sudden large camera move does not trigger
            // spawns.
            if (camDeltaX < CLOSE)
            {
                movedX += camDeltaX;
            }

            previousCamX = camX;

            // At most one spawn per frame. With DistancePerSpawn 300 and movedX 305, one spawn
            // happens and movedX becomes 5.
            if (Utility.Abs(movedX) > DistancePerSpawn)
            {
                if(movedX < 0)
                {
                    movedX += DistancePerSpawn;
                }
                else
                {
                    movedX -= DistancePerSpawn;
                }

                Spawn();
            }
        }

        protected virtual void Spawn()
        {
            int perPick = PerSpawn;
            GetFirstSpawnPosition(out int x, out int y);

            for (; perPick > 0; perPick--)
            {
                // Each piece is taken from a randomly chosen pool queue.
                var clonedSprite = sprites.GetRandomItem().Dequeue();

                SpriteOffset(clonedSprite, out int offsetX, out int offsetY);

                clonedSprite.X = x + offsetX + XOffset;
                clonedSprite.Y = y + offsetY + YOffset;
                clonedSprite.Tint = Tint.OrElse(Color.White);
                clonedSprite.Layer = layer;
                clonedSprite.zOrder = zOrder - numSpawned;

                activeSprites.Enqueue(clonedSprite);

                // Later pieces in the same batch step by SpacingX plus a random spread of RandomX,
                // and by SpacingY.
                x += SpacingX + Utility.Randomize(RandomX);
                y += SpacingY;
            }
        }

        protected virtual void GetFirstSpawnPosition(out int x, out int y)
        {
            x = level.cam.Left(layer.scrollingCoeff.X);
            // The default spawn point is the camera's bottom-left in the layer's parallax, with
            // random vertical jitter.
            y = level.cam.Bottom(layer.scrollingCoeff.Y) + Utility.Randomize(30);
        }

        protected virtual void SpriteOffset(TextureSprite sprite, out int offsetX, out int offsetY)
        {
            // Default offsets put the piece's bottom-right corner on the spawn point.
            offsetX = -sprite.DestinationRect.Width;
            offsetY = -sprite.DestinationRect.Height;
        }
    }
}
