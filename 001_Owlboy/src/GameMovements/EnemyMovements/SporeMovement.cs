/*
 * Moves a spore along a waypoint path by steering toward each point in turn with speed capped per
 * axis. At the last point it starts the linked vine's animation, makes the vine an obstacle and
 * pops. Touching a boulder block also pops it, and no vine appears. A finished pop hides the
 * sprite; if no vine was made, the owning plant's resetSpore is called. reset puts the path state
 * back to the start for reuse.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System.Collections;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SporeMovement : BaseEnemyMovement
    {
        private TextureSpriteAnimator anims;
        /// <summary>
        /// Index into wayPoints of the target being steered toward; wayPoint holds that target's
        /// value.
        /// </summary>
        int currentWaypoint;
        Vector2 wayPoint;
        float velocityX;
        float velocityY;
        /// <summary>
        /// Float position that carries sub-pixel motion; the parent sprite gets it cast to int each
        /// update.
        /// </summary>
        public float posX;
        public float posY;
        float maxSpeed = 1;
        List<Vector2> wayPoints;

        SortedList<string, Sprite> obstacleList;
        bool spawnedVine;
        VineMovement vine;

        public Vector2 finalWaypoint;

        SporePlantMovement plant;

        public SporeMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, Sprite hero, string[] movementArgs, TextureSprite self, SpriteList layer, SortedList<string, Sprite> obstacleList, VineMovement vine, SporePlantMovement plant) : base(spriteHandler)
        {
            this.active = true;
            this.anims = anims;
            this.obstacleList = obstacleList;
            this.vine = vine;
            this.self = self;
            enemyDamage = 30;
            this.plant = plant;

            wayPoints = new List<Vector2>();
            // Path coordinates come from movementArgs in X/Y pairs from index 2 on: for
            // {"a","b","10","20","30","40"} the path is (10,20) then (30,40). At least one pair is
            // needed, as wayPoints[0] is read below.
            for (int i = 2; i < movementArgs.Length; i+=2)
            {
                wayPoints.Add(new Vector2(Int32.Parse(movementArgs[i]), Int32.Parse(movementArgs[i + 1])));
            }

            finalWaypoint = wayPoints[wayPoints.Count - 1];

            wayPoint = wayPoints[0];
            posX = self.X;
            posY = self.Y;
        }

        /// <summary>
        /// Restores the state from the constructor so the same spore can fly the path again, taking
        /// its start from the sprite's current X/Y.
        /// </summary>
        public void reset()
        {
            currentWaypoint = 0;
            velocityX = 0;
            velocityY = 0;
            wayPoint = wayPoints[0];
            posX = self.X;
            posY = self.Y;
            spawnedVine = false;
            self.Visible = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (parent.Visible)
            {
                // Movement stops once a vine is made or while the pop animation (1) plays.
                if (spawnedVine == false && anims.CurrentAnimation != 1)
                {
                    // Position moves by the previous velocity before steering changes it, so the
                    // turn shows one update later.
                    posX += velocityX;
                    posY += velocityY;
                    // Each axis speeds up by 0.1 per update toward the target and is capped at ±1;
                    // starting from rest it takes 10 updates to reach full speed, and passing the
                    // target makes it turn back the same way.
                    if (wayPoint.X < posX)
                    {
                        velocityX -= 0.1f;
                        if (velocityX < -maxSpeed)
                            velocityX = -maxSpeed;
                    }
                    else
                    {
                        velocityX += 0.1f;
                        if (velocityX > maxSpeed)
                            velocityX = maxSpeed;
                    }
                    if (wayPoint.Y < posY)
                    {
                        velocityY -= 0.1f;
                        if (velocityY < -maxSpeed)
                            velocityY = -maxSpeed;
                    }
                    else
                    {
                        velocityY += 0.1f;
                        if (velocityY > maxSpeed)
                            velocityY = maxSpeed;
                    }
                    // Within 16 px counts as reaching the point, because this coarse steering may
                    // never hit it exactly.
                    if (Vector2.Distance(new Vector2(posX, posY), wayPoint) < 16)
                    {
                        if (currentWaypoint < wayPoints.Count - 1)
                        {
                            currentWaypoint++;
                            wayPoint = wayPoints[currentWaypoint];
                        }
                        else
                        {
                            vine.animations.setAnimation(1, true);
                            vine.self.ObstacleEnabled = true;
                            playSoundPop();
                            velocityX = 0;
                            velocityY = 0;
                            anims.setAnimation(1, false);
                            spawnedVine = true;
                            // Snaps to the final point so the sprite pops right where the vine
                            // starts.
                            posX = (int)wayPoint.X;
                            posY = (int)wayPoint.Y;
                        }
                    }

                    parent.X = (int)posX;
                    parent.Y = (int)posY;

                    // Running into any boulder block within 16 px pops the spore early, and no
                    // vine is made.
                    foreach (BoulderBlockMovement boulderBlock in MainGameFrame.boulderBlockList)
                    {
                        if (Vector2.Distance(new Vector2(posX, posY), new Vector2(boulderBlock.self.X, boulderBlock.self.Y)) < 16)
                        {
                            playSoundPop();

                            velocityX = 0;
                            velocityY = 0;
                            anims.setAnimation(1, false);
                        }
                    }
                }
                // After the non-looping pop finishes, the animation goes back to 0 and the sprite
                // is hidden, which stops this Update until it is shown again.
                if (anims.CurrentAnimation == 1 && anims.AnimationFinished)
                {
                    anims.setAnimation(0, true);
                    parent.Visible = false;

                    if (spawnedVine == false)
                    {
                        plant.resetSpore();
                    }
                }
            }
        }

        public void playSoundPop()
        {
            if (MainGameFrame.cameraMain.IsInCurrentView(self.X, self.Y))
            {
                // NextDouble is in [0, 1), so times 3 and truncated it gives 0, 1 or 2 to pick one
                // of the three pop sounds; the sound plays only when the spore is on screen.
                int randomSound = (int)(MainGameFrame.random.NextDouble() * 3);

                switch (randomSound)
                {
                    case 0:
                        AudioManager.playSound("sndPop01");
                        break;
                    case 1:
                        AudioManager.playSound("sndPop02");
                        break;
                    case 2:
                        AudioManager.playSound("sndPop03");
                        break;
                }
            }
        }
    }

}
