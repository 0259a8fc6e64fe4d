/*
 * Spawns pooled sprites below the camera as it scrolls down, and returns them once they pass above
 * it. LoadAdditionalContent can pre-fill the view when FillsScreen is set. Each Update then
 * recycles at most one sprite from the head of activeSprites, adds clamped camera travel to
 * movedY, and calls SpawnAt once that travel passes currentSpawnDist. SpawnAt draws from the
 * queues in sprites and appends to activeSprites, so the head is the oldest spawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
   public class FallSetPieceManager<T> : DirectionalSetPieceManager<T> where T : SetPiece
    {
        /// <summary>
        /// Camera travel needed before the next spawn. It starts at 0, so the first downward camera
        /// move spawns at once.
        /// </summary>
        private int currentSpawnDist;
        private int movedY = 0;
        private int previousCamY;

        public FallSetPieceManager(Level level, TextureSprite self, int distancePerSpawn, int minX, int maxX, int numSimultaneous = 3) : base(level, self, distancePerSpawn, numSimultaneous + 10)
        {
            this.MaxX = maxX;
            this.MinX = minX;

            // Update keeps running while the owner sprite is off screen, so spawning and recycling
            // go on.
            self.UpdateOffscreen = true;
        }
        public Option<SpriteList> Layer { get; set; }
        public Option<bool> Flip { get; set; }
        public int MaxX { get; set; }
        public int MinX { get; set; }
        public int RandomnessY { get; set; }
        public bool FillsScreen { get; set; }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            if(FillsScreen)
            {
                SpriteList layer = Layer.OrElse(self.Layer);

                float camBot = this.chase.GetCamBot(layer.scrollingCoeff.Y);
                float camTop = this.chase.GetCamTop(layer.scrollingCoeff.Y);

                // Steps down from the camera top by DistancePerSpawn, stopping at NumSimultaneous
                // sprites or one step past camBot. For example, camTop 0, camBot 700 and a step of
                // 200 give 0, 200, 400, 600 and 800.
                for(int y = (int) camTop, i = 0; i < this.NumSimultaneous && y < camBot + this.DistancePerSpawn ; y += this.DistancePerSpawn, i++)
                {
                    bool flip = this.Flip.HasValue ? this.Flip.Value : Utility.Randomize(1f) < 0.5f;

                    int x = flip ? this.MinX : this.MaxX;

                    SpawnAt(x, y, flip, layer);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(this.destroyed)
            {
                return;
            }

            SpriteList usedLayer = Layer.OrElse(self.Layer);

            //Clamp down on the number of simultaneous sprites that are on-screen
            if(activeSprites.Count > 0)
            {
                TextureSprite next = activeSprites.Peek();

                float camTop = this.chase.GetCamTop(usedLayer.scrollingCoeff.Y);

                // Recycles only when the head's bottom edge is above the camera top. This runs
                // before the active check, so cleanup continues while spawning is off.
                if(next.Y + next.Height < camTop)
                {
                    TextureSprite spr = activeSprites.Dequeue();
                    spr.Layer.Remove(spr);

                    int index = spr.AlterableValues["queueIndex"];

                    sprites[index].Enqueue(spr);
                }
            }

            if(!this.active)
            {
                return;
            }

            int camY = (int) level.cam.y;
            int cameraMovedY = (camY - this.previousCamY);
            // A 300-pixel camera jump counts as only 50.
            cameraMovedY = cameraMovedY > 50 ? 50 : cameraMovedY < -50 ? -50 : cameraMovedY;
            this.movedY += cameraMovedY;
            this.previousCamY = camY;

            if(this.movedY <= this.currentSpawnDist)
            {
                return;
            }

            // With currentSpawnDist 200 and movedY 220, 20 is kept and the new sprite sits 20
            // higher, at Bottom + 480, which keeps the spacing even.
            this.movedY -= currentSpawnDist;

            int rand = this.RandomnessY > 0 ? Utility.Randomize(this.RandomnessY) : -Utility.Randomize(Utility.Abs(this.RandomnessY));

            this.currentSpawnDist = this.DistancePerSpawn + rand;

            bool flip = this.Flip.HasValue ? this.Flip.Value : Utility.Randomize(1f) < 0.5f;

            int xCoord = flip ? this.MinX : this.MaxX;

            int spawnAt = this.level.cam.Bottom(usedLayer.scrollingCoeff.Y)
                + 500
                - this.movedY;

            SpawnAt(xCoord, spawnAt, flip, usedLayer);             
        }

        private void SpawnAt(int x, int y, bool flip, SpriteList layer)
        {
            // An empty queue makes the search step to lower indexes, wrapping from 0 to the last,
            // until a non-empty queue is found.
            int index = Utility.Randomize(this.sprites.Count);

            Queue<TextureSprite> sprQueue = this.sprites[index];
            while(sprQueue.Count == 0)
            {
                index -= 1;
                if(index < 0)
                {
                    index = sprites.Count - 1;
                }

                sprQueue = this.sprites[index];
            }

            TextureSprite outSpr = sprQueue.Dequeue();

            outSpr.X = x;
            outSpr.Y = y;
            outSpr.IsFlipped = flip;
            outSpr.Layer = layer;

            activeSprites.Enqueue(outSpr);
        }
    }
}
