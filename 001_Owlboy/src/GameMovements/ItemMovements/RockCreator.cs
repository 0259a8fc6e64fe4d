/*
 * Spawns rocks with dust under the parent sprite while it lies inside the camera's overall
 * bounding box, one each time a counter passes 240/maxRocks. Spawn points step along a row 20
 * pixels apart. The counter advances only while fewer than maxRocks active rocks and enemies
 * overlap the parent, so a crowded spot gets no new rocks. The rock and dust particle controllers
 * are supplied by the caller.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.ItemMovements
{
	public class RockCreator : SpriteAnimator
	{
	    #region Private Variables
        private Tile[,] collisionMap;
        private CameraMovement camera;
        private SpriteList currentLayer;
        private Sprite hero;

        private SortedList<string, Sprite> enemList;
        private SortedList<string, Sprite> rockList;

        private SortedList<string, Sprite> obstacles;

        private int countDown;
        private int rockPosition;
        /// <summary>
        /// Also the divisor of 240 for the spawn threshold, so it has to be at least 1.
        /// </summary>
        private int maxRocks;

        private RockParticles rocks;
        private AnimatedParticleController dust;
        #endregion

        public RockCreator(SpriteHandler spriteHandler, Tile[,] collisionMap, CameraMovement camera, SpriteList currentLayer,
            Sprite hero, Sprite parent, SortedList<string, Sprite> enemList, SortedList<string, Sprite> rockList, SortedList<string, Sprite> obstacles, int maxRocks,
            AnimatedParticleController dust, RockParticles rocks)
            : base (spriteHandler)
	    {
            active = true;
            this.collisionMap = collisionMap;
            this.camera = camera;
            this.currentLayer = currentLayer;
            this.hero = hero;
            this.enemList = enemList;
            this.rockList = rockList;
            this.obstacles = obstacles;

            // Starting at 220, the first rock appears on the first update in view when maxRocks is
            // 2 or more (threshold 120 or less); with maxRocks 1 it needs 21 advancing updates.
            countDown = 220;
            _spriteHandler.AddCustomTexture("Rock");
            _spriteHandler.AddCustomTexture("dust");

            movementType = "RockCreator";

            // Spawn slot index, cycling from -1 to maxRocks-2.
            rockPosition = -1;
            this.maxRocks = maxRocks;

            this.rocks = rocks;
            this.dust = dust;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
            if (camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
                    {
                            Rectangle rect = camera.GetOverallBoundingBox();
                            parent.X = parent.X;

                            bool CreateRock = true;

                            // Check that no other rocks or enemies occupy the space you were going to put one of your rocks
                            int rocksOverlappingWithTargetSpace = 0;
                            for (int k = 0; k < rockList.Values.Count; k++)
                            {
                                Sprite rockSprite = rockList.Values[k];
                                Rectangle r = rockSprite.collisionRect;
                                // Each rock's box is extended 13 pixels downward before the
                                // overlap test.
                                r.Height = r.Height + 13;
                                if (rockSprite.Active && parent.collisionRect.Intersects(r))
                                {
                                    rocksOverlappingWithTargetSpace++;
                                }
                            }

                            // Enemies are counted without the Active check that rocks get.
                            for (int k = 0; k < enemList.Values.Count; k++)
                            {
                                Sprite enemySprite = enemList.Values[k];
                                if (parent.collisionRect.Intersects(enemySprite.collisionRect))
                                {
                                    rocksOverlappingWithTargetSpace++;
                                }
                            }

                            if (rocksOverlappingWithTargetSpace >= maxRocks)
                            {
                                CreateRock = false;
                            }

                            if (CreateRock)
                            {
                                countDown++;
                            }
                        // Integer division: maxRocks 3 gives a threshold of 80, so a rock every 81
                        // advancing updates.
                        if (countDown > (240 / maxRocks))
                        {
                            countDown = 0;
                            // With maxRocks 3, slots -1, 0 and 1 put rocks 20 left of, at, and 20
                            // right of the parent, then wrap; with maxRocks 1, every rock lands 20
                            // left.
                            int x = parent.X + rockPosition * 20;
                            int y = parent.Y;

                            dust.CreateNewParticle(x, y, 0);
                            rocks.CreateNewParticle(x, y);
                            rockPosition++;
                            if (rockPosition > (-1 + (maxRocks - 1)))
                            {
                                rockPosition = -1;
                            }
                        }
                    }
            }
        }
	}
}
