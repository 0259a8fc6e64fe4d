/*
 * Moves a battle bullet sprite along one of two paths chosen in the constructor. Without gravity,
 * it flies up and sideways until it passes the top or left edge of the map. A pirate bullet gets a
 * gravity movement and falls down and to the right until a ground or distance test ends it. It may
 * then explode and play an impact sound before being destroyed. AutoCollide replaces the ground
 * test with a distance test around the map origin that uses a random radius.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class AdventBattleBullet : SpriteAnimator
    {
        public float Speed { get; set; }
        public int CollisionDelay { get; set; }

        /// <summary>
        /// collisionSeed doubles as the switch: -1 means off; otherwise it holds a random extra
        /// radius from Next(200), between 0 and 199.
        /// </summary>
        public bool AutoCollide
        {
            get { return this.collisionSeed != -1; }
            set
            {
                if (value)
                    collisionSeed = GameInfo.random.Next(200);
                else
                {
                    collisionSeed = -1;
                }
            }
        }
        float offsetY, offsetX;
        int origX, origY;
        bool left;
        Gravity gravity;
        SpriteList explosionLayer;
        int collisionDelay;
        int collisionSeed;

        public AdventBattleBullet(Level level, TextureSprite self, SpriteList explosionLayer, bool left, bool pirateBullet) : base(level, self)
        {
            this.left = left;
            this.explosionLayer = explosionLayer;

            origX = self.X;
            origY = self.Y;

            if (pirateBullet)
            {
                // A 1x1 collision box at the bottom-right corner, so ground checks test only that
                // pixel.
                self.collisionDefinition = new Rectangle(self.Width - 1, self.Height - 1, 1, 1);
                gravity = MovementCreator.CreateGravityMovement(self, level);
            }
            else if (!left)
            {
                self.flipped = SpriteEffects.FlipHorizontally;
            }
            collisionSeed = -1;

        }


        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (gravity == null)
                {
                    if (left)
                    {
                        // Offsets are floats added to the start position each frame, so fractional
                        // speeds still move the sprite. For example, Speed 1.5 heading left moves
                        // 1.5 left and 3 up per frame.
                        offsetX -= Speed;
                    }
                    else
                    {
                        offsetX += Speed;
                    }
                    offsetY -= Speed * 2;
                    self.X = (int)(origX + offsetX);
                    self.Y = (int)(origY + offsetY);
                    // Destroyed only once the sprite is entirely past the left or top edge.
                    if (self.X + self.Width < 0 || self.Y + self.Height < 0)
                    {
                        self.destroy();
                    }
                }
                else
                {
                    bool gravityCondition;
                    if (AutoCollide)
                    {
                        // Keeps falling while within 800 plus the seed of the origin, or while X
                        // or Y is at or below zero, and while above 1050 scaled by the layer's
                        // vertical scroll. With seed 100 the radius is 900, so a bullet at (500,
                        // 600) continues but one at (600, 700) stops.
                        gravityCondition =
                            (self.X <= 0 || self.Y <= 0
                            || Math.Pow(self.X, 2) + Math.Pow(self.Y, 2) <
                            Math.Pow(800 + collisionSeed, 2))
                            && self.Y < 1050f * self.Layer.scrollingCoeff.Y;
                    }
                    else
                    {
                        // Keeps falling until the gravity bottom-collision flag is set, but never
                        // stops within 700 pixels of the origin. This is evaluated before
                        // CheckBottom below, so it reads the flag from the previous frame.
                        gravityCondition = (
                            ! gravity.collision[3] ||
                            self.X * self.X + self.Y * self.Y < 700 * 700);
                    }

                    int right = self.X + self.Width, bottom = self.Y + self.Height;
                    float scrollerX = self.Layer.scrollingCoeff.X, scrollerY = self.Layer.scrollingCoeff.Y;

                    // Destroyed without any effect on reaching the map's right or bottom edge.
                    if (right >= GameInfo.mapSize.X || bottom >= GameInfo.mapSize.Y)
                    {
                        self.destroy();
                    }
                    else
                    {
                        level.col.CheckBottom(self, gravity, null);

                        if (gravityCondition)
                        {
                            // Position uses the previous frame's offsets, so the increment below
                            // only shows on the next frame. The bullet moves 1 right for every 2
                            // down.
                            self.Y = (int)(origY + offsetY);
                            self.X = (int)(origX + offsetX);
                            offsetY += 2f * Speed;
                            offsetX += 1f * Speed;
                        }
                        else
                        {
                            // Auto-collided bullets disappear without an explosion.
                            if (!AutoCollide)
                            {
                                level.effects.CreateExplosionEffect(
                                    self.X + self.Width,
                                    self.Y + self.Height,
                                    explosionLayer);
                            }

                            // The sound plays only for bullets inside the view, and only when
                            // Utility.Randomize(3) returns 0; it passes two randomized arguments.
                            if (Utility.Randomize(3) == 0 && self.IsInsideView(level))
                            {
                                AudioManager.PlaySoundPitched(
                                    "adventBulletImpactGround", 
                                    "sndBoulderLand", 
                                    Utility.Randomize(.5f), 
                                    Utility.Randomize(3f));
                            }

                            self.destroy();
                        }
                    }
                }

                // Counts collisionDelay down by one per active frame and stops at zero.
                if (collisionDelay > 0)
                    collisionDelay--;
            }
        }

    }

}
