/*
 * Keeps a web centre springing toward the midpoint between two strand sprites, holds a caught
 * target hanging under that centre and jolts it at random intervals. The constructor creates both
 * tiling strand sprites at the given anchor coordinates. Update counts down the target's flash and
 * re-centres on the strands' midpoint. It then applies the spring with crossing damping and
 * re-aims both strands at the centre. ShakeWeb and the random jolts feed the same velocity, and
 * CatchTarget moves the centre onto a new target. CreateWebDestroyEffect and DestroyWebsAndAnchors
 * are separate break-up steps.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System;

namespace Owlboy.GameMovements.BulletMovements
{
    public class TwigGunnerWebController : SpriteAnimator
    {
        private Vector2 pos;
        private Vector2 velocity;
        private Vector2 midPoint;
        /// <summary>
        /// The strand sprites stay at their anchor points; only their angle and width change.
        /// Origin (0,4) makes each one rotate about its left end, centred vertically.
        /// </summary>
        public TextureSprite sprWeb1, sprWeb2;
        public TextureSprite sprTarget;
        private BaseEnemyMovement currentlyTangledEnemyMovement;

        /// <summary>
        /// Counts down by one per update toward 0; the target's render effect is on only while it
        /// is positive.
        /// </summary>
        private int flashDelay;
        private int squiggleCooldown = 180;
        /// <summary>
        /// Acceleration per update toward the midpoint on each axis.
        /// </summary>
        private float shakeSpeedX = .5f;
        private float shakeSpeedY = .5f;

        public TwigGunnerWebController(Level level, TextureSprite self, TextureSprite target, int x, int y, int x2, int y2) : base(level, self)
        {
            sprTarget = target;

            sprWeb1 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, x, y, level.spriteLayer, true);
            sprWeb1.origin = new Vector2(0, 4);
            sprWeb1.zOrder = -10000;
            sprWeb1.TexRenderer.Repeat = true;

            sprWeb2 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, x2, y2, level.spriteLayer, true);
            sprWeb2.origin = new Vector2(0, 4);
            sprWeb2.zOrder = -10000;
            sprWeb2.TexRenderer.Repeat = true;

            midPoint.X = (sprWeb1.X + sprWeb2.X) / 2;
            midPoint.Y = (sprWeb1.Y + sprWeb2.Y) / 2;

            pos = new Vector2(self.X, self.Y);

            self.UpdateOffscreen = true;

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            flashDelay = Utility.StepTowards(flashDelay, 1, 0);

            if (sprTarget != null)
            {
                sprTarget.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }

            // The midpoint is recomputed from the strands every update, so moving a strand sprite
            // moves the rest position.
            midPoint.X = (sprWeb1.X + sprWeb2.X) / 2;
            midPoint.Y = (sprWeb1.Y + sprWeb2.Y) / 2;

            Vector2 tempPosition = pos;

            if (pos.X > midPoint.X)
                velocity.X -= shakeSpeedX;

            if (pos.X < midPoint.X)
                velocity.X += shakeSpeedX;

            if (pos.Y > midPoint.Y)
                velocity.Y -= shakeSpeedY;

            if (pos.Y < midPoint.Y)
                velocity.Y += shakeSpeedY;

            // Velocity is capped at 16 per axis. Crossings then keep half the X speed and three
            // quarters of the Y speed, snapping to the midpoint once speed is 2 or less.
            velocity.X = Utility.Clamp(velocity.X, -16, 16);
            velocity.Y = Utility.Clamp(velocity.Y, -16, 16);

            pos += velocity;

            if (velocity.X > 0 && tempPosition.X < midPoint.X && pos.X >= midPoint.X)
            {
                velocity.X = (float)(velocity.X * 0.5);

                if (Math.Abs(velocity.X) <= 2)
                {
                    velocity.X = 0;
                    pos.X = midPoint.X;
                }
            }

            if (velocity.X < 0 && tempPosition.X > midPoint.X && pos.X <= midPoint.X)
            {
                velocity.X = (float)(velocity.X * 0.5);

                if (Math.Abs(velocity.X) <= 2)
                {
                    velocity.X = 0;
                    pos.X = midPoint.X;
                }
            }

            if (velocity.Y > 0 && tempPosition.Y < midPoint.Y && pos.Y >= midPoint.Y)
            {
                velocity.Y = (float)(velocity.Y * 0.75);

                if (Math.Abs(velocity.Y) <= 2)
                {
                    velocity.Y = 0;
                    pos.Y = midPoint.Y;
                }
            }

            if (velocity.Y < 0 && tempPosition.Y > midPoint.Y && pos.Y <= midPoint.Y)
            {
                velocity.Y = (float)(velocity.Y * 0.75);

                if (Math.Abs(velocity.Y) <= 2)
                {
                    velocity.Y = 0;
                    pos.Y = midPoint.Y;
                }
            }

            self.X = (int)pos.X;
            self.Y = (int)pos.Y;

            // The target hangs below the centre by its collision height; a 24-px-tall box puts its
            // Y 24 px below the web centre.
            if (sprTarget != null)
            {
                sprTarget.X = self.X;
                sprTarget.Y = self.Y + sprTarget.collisionRect.Height;

                // Every 120 to 239 updates, the web gets a jolt with force from 1 up to just under
                // 2 in a random direction, which the spring then pulls back.
                squiggleCooldown--;
                if (squiggleCooldown <= 0)
                {
                    squiggleCooldown = 120 + GameInfo.random.Next(120);
                    float joltAngle = MathHelper.ToRadians(GameInfo.random.Next(360));
                    double force = 1 + GameInfo.random.NextDouble();
                    velocity.X += (float)(force * Math.Cos(joltAngle));
                    velocity.Y += (float)(force * Math.Sin(joltAngle));
                }
            }

            UpdateWeb(sprWeb1);
            UpdateWeb(sprWeb2);
        }

        /// <summary>
        /// Replaces the current velocity with the given speed along the given angle in degrees, and
        /// the spring then swings the web back. The named event starts only when
        /// Utility.Randomize(2) returns 0.
        /// </summary>
        public void ShakeWeb(float degrees, float speed, string eventName)
        {
            float angle = Utility.ToRadians(degrees);
            velocity.X = (float)(speed * Math.Cos(angle));
            velocity.Y = (float)(speed * Math.Sin(angle));
            AudioManager.PlaySound("TwigGunnerWebControllerShakeWeb", "sndWebWiggle");

            int rand = Utility.Randomize(2);

            if (rand == 0)
            {
                StartEvent(eventName);
            }
        }

        /// <summary>
        /// Points a strand from its anchor toward the web centre. atan2 gives the angle from the
        /// centre to the anchor, and adding 180 degrees reverses it. The width is set to the
        /// distance, and the source width matches it so the repeating texture tiles instead of
        /// stretching.
        /// </summary>
        private void UpdateWeb(TextureSprite sprWeb)
        {
            int h = (sprWeb.X - self.X);
            int v = (sprWeb.Y - self.Y);

            float angle = (float)(Math.Atan2(v, h));
            sprWeb.angle = angle + Geometry.Rad(180);
            sprWeb.SetDestinationRectWidth((int)(Math.Sqrt(Math.Pow(self.X - sprWeb.X, 2) + Math.Pow(self.Y - sprWeb.Y, 2))));

            TextureSpriteRenderer spriteRenderer = sprWeb.SpriteRenderer as TextureSpriteRenderer;
            spriteRenderer.SetSourceRectWidth(sprWeb.DestinationRect.Width);
        }

        /// <summary>
        /// Walks from each anchor toward the centre in 16-px steps, leaving dust at each step and
        /// stopping within 32 px. An anchor 100 px away yields dust at 84, 68, 52, 36 and 20 px
        /// from the centre. No sprites are destroyed here.
        /// </summary>
        public void CreateWebDestroyEffect()
        {
            Vector2 pStart = new Vector2(self.X, self.Y);
            Vector2 p1 = new Vector2(sprWeb1.X, sprWeb1.Y);
            Vector2 p2 = new Vector2(sprWeb2.X, sprWeb2.Y);
            float pointDirection1 = Geometry.PointDirection(p1, pStart);
            float pointDirection2 = Geometry.PointDirection(p2, pStart);

            //Create web destroy effect
            while (Geometry.PointDistance(p1, pStart) > 32)
            {
                Geometry.MoveInDirection(ref p1, 16, pointDirection1);
                level.effects.CreateDustEffect(Utility.Floor(p1.X), Utility.Floor(p1.Y), 0, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
            }

            while (Geometry.PointDistance(p2, pStart) > 32)
            {
                Geometry.MoveInDirection(ref p2, 16, pointDirection2);
                level.effects.CreateDustEffect(Utility.Floor(p2.X), Utility.Floor(p2.Y), 0, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
            }
        }

        /// <summary>
        /// Only the two strand sprites are destroyed; the web centre and target sprites are left
        /// untouched here.
        /// </summary>
        public void DestroyWebsAndAnchors()
        {
            sprWeb1.destroy();
            sprWeb2.destroy();
        }

        /// <summary>
        /// Stores the target and its enemy movement, pins the centre onto the target and resyncs
        /// pos. Update rebuilds self's position from pos, so skipping the resync would pull the web
        /// back.
        /// </summary>
        public void CatchTarget(TextureSprite sprTarget)
        {
            BaseEnemyMovement eMove = sprTarget.GetAnimator<BaseEnemyMovement>();
            currentlyTangledEnemyMovement = eMove;
            this.sprTarget = sprTarget;
            self.SetPosition(sprTarget.Position);
            pos = self.Position.AsVector2();
        }
    }
}
