/*
 * Drives a breakable brick. Bullets reflect off it, and projectile hits lower its health; at 0
 * health it shakes for 30 frames, falls under gravity, and breaks into four small block pieces
 * once gravity.collision[3] is set. When a brick starts to fall, it marks its id in the
 * bricksFallen array of every brick in the level's enemy list and sets their fallTimer to 1. On
 * the next frame, bricks 1 and 2 check fixed pairs of fallen ids and may start falling too. While
 * its health is 0, it also fades out any npc list entry whose key starts with "Web" and overlaps
 * it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BrickMovement : BaseEnemyMovement
    {
        /// <summary>
        /// -1 means idle. A positive value counts down in Update, and the chain check runs on the
        /// frame it reaches 0.
        /// </summary>
        public int fallTimer;

        CameraMovement camera;
        Tile[,] collisionMap;
        int shakeTimer = 0;

        Gravity gravity;

        SortedList<string, Sprite> npcList;
        SortedList<string, Sprite> enemyList;

        SpriteList currentLayer;

        int brickId;
        /// <summary>
        /// Indexed by brick id; each falling brick sets its own entry in every brick's array.
        /// </summary>
        public bool[] bricksFallen;



        /// <summary>
        /// Reflect makes base bulletDamage bounce bullets, and health 1 means a single projectile
        /// hit starts the fall. The constructor also registers the "brick_fall" event and the small
        /// block texture used by the debris.
        /// </summary>
        public BrickMovement(Level level, TextureSprite self, SpriteList currentLayer, int newBrickId) :
            base(level.sprites, self)
        {
            active = true;
            enemyDamage = 0;
            heroCollisionSoundEffect = "";
            bulletCollision = BulletCollisionType.Reflect;
            collisionMap = level.collisions;
            gravity = null;
            health = 1;

            _spriteHandler.AddCustomEvent("brick_fall");

            npcList = level.npcList;
            enemyList = level.enemyList;

            this.currentLayer = currentLayer;

            _spriteHandler.AddCustomTexture("levels\\level1\\block-small");

            camera = level.cam;

            fallTimer = -1;

            brickId = newBrickId;
            bricksFallen = new bool[4];

            InvulnerableToPunch = false;
        }

        /// <summary>
        /// Base reflection handling runs first. Only projectile hits lower health, so a
        /// non-projectile bullet leaves the brick intact.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, null);

            if (isProjectile)
            {
                health--;
            }
        }

        public override void Update(Sprite parent)
        {
            TextureSprite sprEnemy = parent as TextureSprite;

            // Parents that are not a TextureSprite, and inactive bricks, are skipped entirely.
            if (sprEnemy != null && active)
            {
                int oldx = sprEnemy.X;

                sprEnemy.X = oldx;

                if (fallTimer > 0)
                {
                    fallTimer--;

                    // Brick 1 falls once brick 0 and either 2 or 3 have fallen; brick 2 falls once
                    // brick 3 and either 0 or 1 have fallen. Other ids never start falling from
                    // this check.
                    if (fallTimer <= 0)
                    {
                        for (int i = 0; i < enemyList.Values.Count; i++)
                        {
                            BrickMovement enemy = enemyList.Values[i].GetAnimator<BrickMovement>();

                            if (enemy != null)
                            {
                                if (brickId == 1)
                                {
                                    if (bricksFallen[0] && bricksFallen[2] || bricksFallen[0] && bricksFallen[3])
                                    {
                                        health = 0;
                                    }
                                }

                                if (brickId == 2)
                                {
                                    if (bricksFallen[1] && bricksFallen[3] || bricksFallen[0] && bricksFallen[3])
                                    {
                                        health = 0;
                                    }
                                }
                            }
                        }
                    }
                }

                if (health <= 0)
                {
                    // 30 frames of moving 4 pixels at a time, down on odd counts and up on even
                    // ones; 15 moves each way bring the brick back to its starting height.
                    if (shakeTimer < 30)
                    {
                        shakeTimer++;

                        if ((shakeTimer % 2) == 0)
                        {
                            sprEnemy.Y -= 4;
                        }
                        else
                        {
                            sprEnemy.Y += 4;
                        }
                    }
                    else if (gravity == null)
                    {
                        gravity = MovementCreator.CreateGravityMovement(_spriteHandler, sprEnemy, collisionMap, null);
                        parent.AddAnimator(gravity);
                        
                        for (int i = 0; i < enemyList.Values.Count; i++)
                        {
                            foreach (SpriteAnimator enemy in enemyList.Values[i].SpriteAnimators)
                            {
                                BrickMovement brick = enemy as BrickMovement;

                                if (brick != null)
                                {
                                    // This marks the brick for every brick, itself included, and a
                                    // fallTimer of 1 makes each one run the chain check on its
                                    // next Update.
                                    brick.bricksFallen[brickId] = true;
                                    brick.fallTimer = 1;
                                }
                            }
                        }
                    }

                    else if (gravity.collision[3])
                    {
                        // The smash sound plays only when the camera can see the brick.
                        if (camera.IsInCurrentView(parent.X, parent.Y))
                        {
                            AudioManager.PlaySound("brickBreak", "sndRockSmash");
                        }

                        Random random = new Random();
                        // i runs from -2 to 1 to make four pieces. Each piece gets a horizontal
                        // factor of i + 0.5 (-1.5, -0.5, 0.5, 1.5) and a gravity force of -3 + |i|
                        // (-1, -2, -3, -2), so the middle pieces get the most negative force.
                        for (int i = -2; i < 2; i++)
                        {
                            TextureSprite spr = new TextureSprite(_spriteHandler, "levels\\level1\\block-small", 15, 14);
                            spr.SpriteRenderer.loadTexture();
                            spr.DestinationRect = new Rectangle(0, 0, 15, 14);
                            spr.setOriginBottom();
                            spr.collisionDefinition = new Rectangle(-7, -14, 15, 14);
                            spr.X = parent.collisionRect.X + (parent.collisionRect.Width / 2);
                            spr.Y = parent.collisionRect.Y + (parent.collisionRect.Height / 2);

                            // Each piece gets its own Gravity, separate from the brick's field of
                            // the same name.
                            Gravity gravity = MovementCreator.CreateGravityMovement(_spriteHandler, spr, collisionMap, null);
                            spr.AddAnimator(gravity);
                            gravity.force = -3 + Math.Abs(i);

                            BrickParticleMovement move = new BrickParticleMovement(_spriteHandler, gravity, spr.X, i + 0.5f);
                            spr.AddAnimator(move);
                            spr.angle = MathHelper.Pi * (float)random.NextDouble();

                            currentLayer.AddSprite(spr);
                        }

                        // The brick is removed only after every piece has been placed at its
                        // collision centre.
                        parent.destroy();

                    }

                    // This runs on every frame while health is 0, including the shake frames.
                    foreach (string key in npcList.Keys)
                    {
                        if (key.Substring(0, 3) == "Web")
                        {
                            if (npcList[key].DestinationRect.Intersects(parent.DestinationRect))
                            {
                                Sprite web = npcList[key];
                                FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.1f, web);
                                web.AddAnimator(fade);
                            }
                        }
                    }
                }
            }
        }
    }
}
