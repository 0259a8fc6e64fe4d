/*
 * Drives a web, marked Obsolete, strung between two anchor bullets. Its centre springs toward the
 * anchors' current midpoint, holds a tangled enemy at that centre and jolts it at random. Once
 * both anchors have stopped, it scans the strand for enemies and fire. The constructor links the
 * two anchor bullets as sisters, and Update recomputes the midpoint every frame so the centre
 * follows moving anchors. TangleEnemy records the enemy's movement, which Update later reads for
 * its wiggle flag. DestroyThisWeb emits particles along both strands and destroys the anchors,
 * strands, list entry and the web itself, while tightening throws.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.BulletMovements
{
    [Obsolete]
    public class EdgyTwigWebController : TwigWebController
    {
        private Vector2 pos;
        private Vector2 velocity;
        private Vector2 midPoint;
        /// <summary>
        /// Set by TangleEnemy; Update reads its wiggleWhenTrappedInWeb flag whenever targetEnemy is
        /// set.
        /// </summary>
        private BaseEnemyMovement currentlyTangledEnemyMovement;

        /// <summary>
        /// While true, and once both anchors have stopped, Update scans the strand every frame. It
        /// is cleared when fire is found, and it is passed as an out argument to TangleInWeb, which
        /// assigns it.
        /// </summary>
        private bool searchForEnemy = true;
        /// <summary>
        /// Updates until the next random jolt of a tangled enemy; the first jolt comes after 180
        /// updates.
        /// </summary>
        private int squiggleCooldown = 180;

        public EdgyTwigWebController(Level level, TextureSprite self, TextureSprite sprAnchor1, TextureSprite sprAnchor2, TextureSprite sprWeb1, TextureSprite sprWeb2, TwigWebAnchor bullet1, TwigWebAnchor bullet2) : base(level, self)
        {
            this.sprAnchor1 = sprAnchor1;
            this.sprAnchor2 = sprAnchor2;
            this.bullet1 = bullet1;
            this.bullet2 = bullet2;

            midPoint.X = (sprAnchor1.X + sprAnchor2.X) / 2;
            midPoint.Y = (sprAnchor1.Y + sprAnchor2.Y) / 2;

            pos = new Vector2(self.X, self.Y);

            this.sprWeb1 = sprWeb1;
            this.sprWeb2 = sprWeb2;

            //Connect the web anchors to each other
            bullet1.SetSisterBullet(bullet2);
            bullet2.SetSisterBullet(bullet1);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The midpoint follows the anchor sprites every update, so the web re-centres while
            // the anchors are still flying.
            midPoint.X = (sprAnchor1.X + sprAnchor2.X) / 2;
            midPoint.Y = (sprAnchor1.Y + sprAnchor2.Y) / 2;

            Vector2 tempPosition = pos;

            if (pos.X > midPoint.X)
                velocity.X -= 0.5f;

            if (pos.X < midPoint.X)
                velocity.X += 0.5f;

            if (pos.Y > midPoint.Y)
                velocity.Y -= 0.5f;

            if (pos.Y < midPoint.Y)
                velocity.Y += 0.5f;

            velocity = Utility.Clamp(velocity, 16);

            pos += velocity;

            // Crossing damping: X keeps half its speed and Y three quarters. A speed of 2 or less
            // is zeroed and snapped to the midpoint, so the oscillation dies out after a few
            // overshoots.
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

            // A tangled enemy is pinned to the web centre each frame, so jolts added to the web
            // velocity move the enemy too. If the enemy is flagged for deletion, the whole web is
            // destroyed with it.
            if (targetEnemy != null)
            {
                targetEnemy.X = self.X;
                targetEnemy.Y = self.Y;

                if (currentlyTangledEnemyMovement.wiggleWhenTrappedInWeb)
                {
                    squiggleCooldown--;
                    if (squiggleCooldown <= 0)
                    {
                        // Jolt in a random direction with force 3 plus Utility.Randomize(1). A
                        // burning web jolts again after 10 plus Randomize(10) updates and an
                        // unburnt one after 15 plus Randomize(30), so a burning web jolts more
                        // often.
                        float angle = Geometry.Rad(Utility.Randomize(360));
                        int force = 3 + Utility.Randomize(1);
                        if (onFire)
                        {
                            squiggleCooldown = 10 + Utility.Randomize(10);
                        }
                        else
                        {
                            squiggleCooldown = 15 + Utility.Randomize(30);
                        }
                        velocity.X += force * Geometry.Cos(angle);
                        velocity.Y += force * Geometry.Sin(angle);
                    }
                }

                if (targetEnemy.ShouldDelete())
                {
                    DestroyThisWeb();
                }
            }

            //If this web is on fire, it will disappear after some time.
            if (onFire)
            {
                // All four sprites share anchor 1's alpha, which drops 0.1 per update. From full
                // opacity the web fades out in roughly ten updates, after which DestroyThisWeb
                // runs.
                sprAnchor1.Alpha -= 0.1f;
                sprAnchor2.Alpha = sprAnchor1.Alpha;
                sprWeb1.Alpha = sprAnchor1.Alpha;
                sprWeb2.Alpha = sprAnchor1.Alpha;

                if (sprAnchor1.Alpha <= 0)
                {
                    DestroyThisWeb();
                }
            }

            // The scan runs only after both anchor bullets have speed 0, that is, once the strand
            // is fully laid.
            if (searchForEnemy && bullet1.speed == 0 && bullet2.speed == 0)
            {
                if (!webIsComplete)
                {
                    webIsComplete = true;
                }

                // Walks from anchor 1 toward anchor 2 in 8-px steps, with a 16x16 box centred on
                // each sample; the first box lies 8 px past anchor 1. Finding fire ends this scan
                // and all later ones. Enemy hits go through CheckEnemyTangle, which can also end
                // the walk through reachedEnd.
                Vector2 p1 = new Vector2(sprAnchor1.X, sprAnchor1.Y);
                Vector2 p2 = new Vector2(sprAnchor2.X, sprAnchor2.Y);
                Vector2 p = p1;
                float pointDirection = Geometry.PointDirection(p1.X, p1.Y, p2.X, p2.Y);
                Rectangle collisionRect = new Rectangle((int)p.X - 8, (int)p.Y - 8, 16, 16);

                bool reachedEnd = false;
                while (!reachedEnd)
                {
                    Geometry.MoveInDirection(ref p, 8, pointDirection);

                    collisionRect.X = (int)p.X - 8;
                    collisionRect.Y = (int)p.Y - 8;

                    bool onFireLooked = false;
                    if (!onFire)
                        onFireLooked = LookForFire(collisionRect);
                    if (onFireLooked)
                    {
                        searchForEnemy = false;
                        return;
                    }

                    //Look for other enemies
                    FastClearList<Sprite> list = level.enemySearcher.GetCloseSprites(collisionRect);

                    //Detect tangles and create effects
                    CheckEnemyTangle(list, collisionRect, ref reachedEnd);

                    // The walk stops once the sample passes anchor 2 on either axis, whichever way
                    // the strand runs. With anchor 2 up and to the left of anchor 1, it ends as
                    // soon as p.X drops below p2.X or p.Y drops below p2.Y.
                    if (p1.X <= p2.X && p.X > p2.X)
                        reachedEnd = true;

                    if (p1.X >= p2.X && p.X < p2.X)
                        reachedEnd = true;

                    if (p1.Y <= p2.Y && p.Y > p2.Y)
                        reachedEnd = true;

                    if (p1.Y >= p2.Y && p.Y < p2.Y)
                        reachedEnd = true;
                }
            }
        }

        /// <summary>
        /// Empty override: shaking this web from outside has no effect.
        /// </summary>
        public override void Wiggle(float speed, float angle)
        {
        }

        /// <summary>
        /// TangleInWeb receives this web's centre by reference and may move it. Through its out
        /// argument it also decides whether scanning continues.
        /// </summary>
        public override void TangleEnemy(TextureSprite sprEnemy, BaseEnemyMovement enemyMove)
        {
            bool webAnchorHit;

            enemyMove.TangleInWeb(this, sprEnemy, out webAnchorHit, ref pos, out searchForEnemy);
            currentlyTangledEnemyMovement = enemyMove;
        }

        public override void DestroyThisWeb()
        {
            //Create web destroy effect
            float angle = Geometry.PointDirection(sprAnchor1.X, sprAnchor1.Y, pos.X, pos.Y);
            Vector2 newPoint = new Vector2(sprAnchor1.X, sprAnchor1.Y);
            while (Vector2.Distance(newPoint, pos) > 32)
            {
                Geometry.MoveInDirection(ref newPoint, 8, angle);
                level.effects.CreatePixelParticle(newPoint.X + 8 - Utility.Randomize(16), newPoint.Y + 8 - Utility.Randomize(16), 0, onFire ? Color.Red : Color.White, 0.025f, 0);
            }

            angle = Geometry.PointDirection(pos.X, pos.Y, sprAnchor2.X, sprAnchor2.Y);
            newPoint = new Vector2(pos.X, pos.Y);
            while (Vector2.Distance(newPoint, new Vector2(sprAnchor2.X, sprAnchor2.Y)) > 32)
            {
                Geometry.MoveInDirection(ref newPoint, 8, angle);
                level.effects.CreatePixelParticle(newPoint.X + 8 - Utility.Randomize(16), newPoint.Y + 8 - Utility.Randomize(16), 0, onFire ? Color.Red : Color.White, 0.025f, 0);
            }

            // Tear-down order: anchors and strands first, then the level.twigWebList entry if
            // present, then the web sprite itself.
            sprAnchor1.destroy();
            sprAnchor2.destroy();
            sprWeb1.destroy();
            sprWeb2.destroy();

            if (level.twigWebList.Contains(this))
                level.twigWebList.Remove(this);

            self.destroy();
        }

        /// <summary>
        /// Always throws NotImplementedException, so callers must not try to tighten this web type.
        /// </summary>
        public override void ApplyPullForce(float force = 2.5f)
        {
            throw new NotImplementedException("Tightening webs not supported in edgy webs.");
        }
    }
}
