/*
 * Moves a 300 by 300 sprite along waypoints read from its arguments once the hero comes within 128
 * pixels. Each frame it first moves by its velocity and then steers: on each axis the velocity
 * changes by 0.1 toward the current waypoint, capped at maxSpeed. Within 16 pixels of a waypoint
 * it targets the next one, and at the last one it snaps there and stops. Position is kept as
 * floats and written to the sprite as integers every active frame.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LavaCorridor : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        private float velocityX;
        private float velocityY;
        private Vector2 pos;
        private bool activated;
        private int stage;
        /// <summary>
        /// Per-axis speed cap in pixels per frame.
        /// </summary>
        private float maxSpeed = 1f;
        private List<Vector2> wayPoints;
        private Vector2 wayPoint;
        private Vector2 finalWaypoint;
        private int targetIndex;
        private int currentWaypoint;

        public LavaCorridor(SpriteHandler spriteHandler, TextureSprite self, string[] args) : base(spriteHandler)
        {
            this.self = self;
            self.SetDestinationRectX(self.X);
            self.SetDestinationRectHeight(self.Y);
            self.SetDestinationRectWidth(300);
            self.SetDestinationRectHeight(300);
            self.Width = 300;
            self.Height = 300;
            self.zOrder = int.MinValue;
            pos.X = self.X;
            pos.Y = self.Y;
            wayPoints = new List<Vector2>();
            // Arguments are read as x,y pairs: {"100","200","300","50"} gives (100, 200) then
            // (300, 50). int.Parse throws on non-integer text, and wayPoints[0] needs at least one
            // pair.
            for (int i = 0; i < args.Length; i += 2)
            {
                wayPoints.Add(new Vector2(int.Parse(args[i]), int.Parse(args[i + 1])));
            }
            finalWaypoint = wayPoints[wayPoints.Count - 1];
            wayPoint = wayPoints[0];

            // Active from construction; movement still waits for the hero to come near.
            active = true;
            self.Visible = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            if (activated == true)
            {
                pos.X += velocityX;
                pos.Y += velocityY;

                // Velocity changes by 0.1 per frame toward the waypoint with no braking, so the
                // sprite can overshoot and swing back. From rest it takes 10 frames to reach the
                // 1-pixel cap.
                if (wayPoint.X < pos.X)
                {
                    velocityX -= .1f;
                    if (velocityX < -maxSpeed)
                    {
                        velocityX = -maxSpeed;
                    }
                }
                else
                {
                    velocityX += .1f;
                    if (velocityX > maxSpeed)
                    {
                        velocityX = maxSpeed;
                    }
                }

                if (wayPoint.Y < pos.Y)
                {
                    velocityY -= .1f;
                    if (velocityY < -maxSpeed)
                    {
                        velocityY = -maxSpeed;
                    }
                }
                else
                {
                    velocityY += .1f;
                    if (velocityY > maxSpeed)
                    {
                        velocityY = maxSpeed;
                    }
                }

                // 16 pixels is the arrival radius. At the last waypoint this branch runs every
                // frame, holding the sprite on the truncated waypoint.
                if (Vector2.Distance(new Vector2(pos.X, pos.Y), wayPoint) < 16f)
                {
                    if (currentWaypoint < wayPoints.Count - 1)
                    {
                        currentWaypoint++;
                        wayPoint = wayPoints[currentWaypoint];
                    }
                    else
                    {
                        velocityX = 0;
                        velocityY = 0;
                        pos.X = (int)wayPoint.X;
                        pos.Y = (int)wayPoint.Y;
                    }
                }
            }
            else
            {
                var hero = level.hero;
                // Until activation, the distance is measured from pos, the sprite's starting
                // point. The initial velocityX of -1 starts it moving left.
                if (Vector2.Distance(new Vector2(hero.X, hero.Y), pos) < 128f)
                {
                    activated = true;
                    velocityX = -1;
                }

            }
            self.X = (int)pos.X;
            self.Y = (int)pos.Y;
        }
    }
}
