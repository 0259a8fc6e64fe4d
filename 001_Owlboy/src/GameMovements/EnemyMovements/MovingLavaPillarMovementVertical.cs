/*
 * Moves a lava pillar sprite up and down between the yMin and yMax given in its movement
 * arguments. It speeds up toward each end, then snaps to that end, reverses and pauses for 60
 * updates. While it closes the last 16 pixels at an end, it tests that end's crush rectangle
 * against the hero and hurts him on overlap. The position is kept as a float in yPos and written
 * back to parent.Y as an int on each update. When the first argument is empty, the pillar does not
 * move.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MovingLavaPillarMovementVertical : SpriteAnimator
    {
        private bool activated = true;
        private float velocityY = 0.1f;
        private Sprite hero;
        /// <summary>
        /// Updates left before movement resumes; counts down by one on each Update.
        /// </summary>
        private int delay;
        /// <summary>
        /// Sub-pixel position, because parent.Y holds only the truncated int and small velocity
        /// steps would otherwise be lost.
        /// </summary>
        private float yPos;
        private int yMin;
        private int yMax;

        /// <summary>
        /// Rectangle.Empty means no crush zone at that end, and tryCrushHero then skips it.
        /// </summary>
        private Rectangle crushRectangleBottom;
        private Rectangle crushRectangleTop;

        public MovingLavaPillarMovementVertical(SpriteHandler sprites, Sprite hero, Sprite parent, SortedList<string, Sprite> obstacleList, SortedList<string, Sprite> enemList, SpriteList currentLayer, string[] movementArgs)
            : base(sprites)
        {
            this.hero = hero;
            active = true;

            yPos = parent.Y;

            // Argument layout: 0 yMin, 1 yMax, 2 extra start delay, 3 top crush Y, 4 bottom crush
            // Y, where -1 disables a crush zone; a non-numeric or missing entry makes int.Parse or
            // the indexer throw.
            if (movementArgs[0].Length > 0)
            {
                yMin = int.Parse(movementArgs[0]);
                yMax = int.Parse(movementArgs[1]);

                // A pillar placed exactly at yMin takes the upward branch; on its first move it is
                // already at yMin, so it snaps there, turns downward and waits another 60 updates.
                if (yPos == yMin)
                {
                    velocityY = -0.1f;
                }
                else
                {
                    velocityY = 0.1f;
                }

                delay = 60 + int.Parse(movementArgs[2]);

                crushRectangleTop = Rectangle.Empty;
                crushRectangleBottom = Rectangle.Empty;

                // The crush zone starts 55 units left of the collision box, is as wide as the
                // collision definition and 64 units tall, at the configured Y.
                if (int.Parse(movementArgs[3]) != -1)
                    crushRectangleTop = new Rectangle(parent.collisionRect.Left - 55, int.Parse(movementArgs[3]), parent.collisionDefinition.Width, 64);

                if (int.Parse(movementArgs[4]) != -1)
                    crushRectangleBottom = new Rectangle(parent.collisionRect.Left - 55, int.Parse(movementArgs[4]), parent.collisionDefinition.Width, 64);
            }
            else
            {
                activated = false;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

                if (activated)
                {
                    if (delay > 0)
                    {
                        delay--;
                    }
                    else
                    {
                        // Positive velocity means Y grows toward yMax. Speed builds by 0.1 before
                        // each step, so the first step moves 0.2 and after ten steps it moves 1.1
                        // units per update.
                        if (velocityY > 0)
                        {
                            velocityY += 0.1f;
                            // The crush test runs on every update within 16 units of the end being
                            // approached, so HurtPlayer can be called on several updates in a row.
                            if (active && parent.Y + 16 > yMax)
                            {
                                tryCrushHero(crushRectangleBottom);
                            }
                            // At the end, the sign of the velocity flips, which sends the next
                            // update into the other branch after the 60-update pause.
                            if (parent.Y >= yMax)
                            {
                                parent.Y = yMax;
                                velocityY = -0.1f;
                                delay = 60;
                            }
                        }
                        else
                        {
                            velocityY -= 0.1f;

                            if (active && parent.Y - 16 < yMin)
                            {
                                tryCrushHero(crushRectangleTop);
                            }

                            if (parent.Y <= yMin)
                            {
                                parent.Y = yMin;
                                velocityY = 0.1f;
                                delay = 60;
                            }
                        }

                        yPos += velocityY;
                        // The clamp keeps the float from overshooting; truncation then shows,
                        // e.g., yPos 100.9 as parent.Y 100.
                        yPos = MathHelper.Clamp(yPos, yMin, yMax);
                        parent.Y = (int)yPos;
                    }
                }

            parent.zOrder = int.MinValue; // Bring in Foreground
        }

        /// <summary>
        /// Does nothing for an Empty rectangle; otherwise it compares against the hero's current
        /// collision box.
        /// </summary>
        public void tryCrushHero(Rectangle crushRectangle)
        {
            if (crushRectangle != Rectangle.Empty)
            {
                if (crushRectangle.Intersects(hero.collisionRect))
                {
                    level.heroMove.HurtPlayer(10000, true);
                }
            }
        }
    }
}
