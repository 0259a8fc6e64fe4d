/*
 * Drives a wind hole that pushes NPCs along one of four directions and can be plugged with a
 * throwable plug item. The constructor adds two sprites to the level: a wind sprite and an overlay
 * drawn above the hole. The first active Update finds the plug items; later frames snap a free
 * plug into the hole, clip the wind column against obstacles, push every overlapping NPC's
 * InertiaMovement, and spawn particles through the WindParticleController it was given. The angle
 * (0, 90, 180 or 270) chooses the push direction, the column length (power), the wind sprite
 * offset and the particle velocity. isPluggedIndex links the hole to its plug in plugList, with -1
 * meaning unplugged.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class WindHoleMovementBackup : SpriteAnimator
    {
        #region Variables

        /// <summary>
        /// Items whose texture matches one of the two plug textures, filled once on the first
        /// active Update.
        /// </summary>
        private List<Sprite> plugList;
        private TextureSprite wind;
        /// <summary>
        /// Overlay that copies the hole's position and angle each frame and is drawn two z-levels
        /// above it.
        /// </summary>
        private TextureSprite aboveSprite;
        private bool plugListInitialized;
        private SortedList<string, Sprite> enemList;
        private SortedList<string, Sprite> npcList;
        private SortedList<string, Sprite> itemList;
        private CameraMovement camera;
        /// <summary>
        /// When true, plug detection is skipped entirely, so the hole can never be plugged.
        /// </summary>
        private bool unpluggable;
        private bool isBlocked;
        /// <summary>
        /// Index into plugList of the plug sitting in the hole, or -1 when none.
        /// </summary>
        private int isPluggedIndex;
        private int angle;
        /// <summary>
        /// Length of the wind column: collision height for 0 and 180, width for 90 and 270. It is
        /// passed as the particles' travel distance.
        /// </summary>
        private int power;
        /// <summary>
        /// Collision saved at construction and restored each visible frame before obstacle
        /// clipping, so one frame's clip does not shrink the column for good.
        /// </summary>
        private Rectangle originalCollision;
        /// <summary>
        /// Radians handed to AddAngleAndForce: angle 0 gives PiOver2, 90 gives 0, 180 gives
        /// 3·PiOver2, 270 gives Pi.
        /// </summary>
        private float windDirection;
        private SortedList<string, Sprite> obstacleList;
        private WindParticleController windParticles;
        /// <summary>
        /// Frames left before the next particle. Setting it to 20 after a spawn gives one particle
        /// every 21 frames while the wind is unblocked.
        /// </summary>
        private int windDelay;
        #endregion

        public WindHoleMovementBackup(SpriteHandler sprites, Sprite hero, SpriteList currentLayer, Sprite parent, SortedList<string, Sprite> enemList, SortedList<string, Sprite> npcList, SortedList<string, Sprite> itemList, SortedList<string, Sprite> obstacleList, int angle, CameraMovement camera, bool isUnpluggable, WindParticleController windParticles, bool displacement) : base(sprites)
        {
            active = true;
            this.windParticles = windParticles;
            windDelay = 0;
            this.camera = camera;
            // Bottom origin lets the 50x92 wind sprite extend away from the hole when rotated by
            // angle. Its 0.5 alpha is also the ceiling that Update fades back up to.
            wind = new TextureSprite(_spriteHandler, "Levels\\Level2\\Wind", 50, 92);
            wind.setOriginBottom();
            wind.SendToFront = true;
            wind.Alpha = 0.5f;
            wind.angle = MathHelper.ToRadians(angle);
            var windAnimator = new TextureSpriteAnimator(sprites, 1);
            windAnimator.active = true;
            windAnimator.setAnimationDetails(0, 6, -1, 0, 0.09f, -1, "", 0, null);
            wind.AddAnimator(windAnimator);
            wind.AddAnimator(new DepthMovement(_spriteHandler, parent.zOrder + 1));
            level.spriteLayer.AddSprite(wind);
            // The sprite is added after the layer may already have loaded its content, so its
            // texture is loaded here in that case.
            if (currentLayer.contentLoaded)
            {
                wind.SpriteRenderer.loadTexture();
            }

            isPluggedIndex = -1;
            plugList = new List<Sprite>();
            isBlocked = false;
            this.enemList = enemList;
            this.npcList = npcList;
            this.itemList = itemList;
            this.obstacleList = obstacleList;
            unpluggable = isUnpluggable;
            this.angle = angle;
            power = 0;
            // Any other angle leaves windDirection at 0 and power at 0.
            switch (angle)
            {
                case 0:
                    windDirection = MathHelper.PiOver2;
                    power = parent.collisionDefinition.Height;
                    break;
                case 90:
                    windDirection = 0f;
                    power = parent.collisionDefinition.Width;
                    break;
                case 180:
                    windDirection = MathHelper.Pi + MathHelper.PiOver2;
                    power = parent.collisionDefinition.Height;
                    break;
                case 270:
                    windDirection = MathHelper.Pi;
                    power = parent.collisionDefinition.Width;
                    break;
            }

            originalCollision = parent.collisionDefinition;

            var texReference = parent.SpriteRenderer as TextureSpriteRenderer;
            // The overlay reuses the hole's texture. This expects the parent's renderer to be a
            // TextureSpriteRenderer.
            aboveSprite = new TextureSprite(_spriteHandler, texReference.textureName, 80, 28);
            aboveSprite.setOriginMiddle();
            TextureSpriteAnimator aboveSpriteAnimator = AnimationCreator.CreateWindHoleAnims(sprites, aboveSprite);
            aboveSpriteAnimator.setAnimation(1, false, 0);
            level.spriteLayer.AddSprite(aboveSprite);

            movementType = "Wind";

            if (currentLayer.contentLoaded)
            {
                aboveSprite.SpriteRenderer.loadTexture();
            }
        }

        private void updatePowerVariable(Sprite parent)
        {
            switch (angle)
            {
                case 0:
                    power = parent.collisionDefinition.Height;
                    break;
                case 90:
                    power = parent.collisionDefinition.Width;
                    break;
                case 180:
                    power = parent.collisionDefinition.Height;
                    break;
                case 270:
                    power = parent.collisionDefinition.Width;
                    break;
            }
        }

        public override void Update(Sprite parent)
        {
            // base.Update runs before the active check, so it also runs while the hole is
            // inactive.
            base.Update(parent);

            if (!active)
                return;

            // Plug discovery happens once, on the first active frame; items added to itemList
            // afterwards never become plugs.
            if (plugListInitialized == false)
            {
                for (int i = 0; i < itemList.Values.Count; i++)
                {
                    var asTexSprite = itemList.Values[i] as TextureSprite;

                    // Exact match against lower-case paths, so a texture name in other casing is
                    // not treated as a plug.
                    if (asTexSprite.Texture == "levels\\level2\\plug_40x30_strip6" || asTexSprite.Texture == "levels\\level2\\plugbrick_40x30")
                    {
                        plugList.Add(asTexSprite);
                    }
                }
                plugListInitialized = true;
            }

            // The hole is pushed to the lowest z-order. The plug (zOrder+1) then draws between the
            // hole and the overlay (zOrder+2).
            parent.zOrder = int.MinValue;
            aboveSprite.angle = parent.angle;
            aboveSprite.zOrder = parent.zOrder + 2;
            aboveSprite.X = parent.X;
            aboveSprite.Y = parent.Y;

            if (isPluggedIndex < 0 && !unpluggable)
            {
                // The search area is narrowed to a 24-pixel band across the hole's position. For
                // angles 0 and 180 with parent.Y = 200 the band spans Y 188 to 212 at the full
                // collision width; for 90 and 270 it is a vertical band around parent.X.
                Rectangle collRect = parent.collisionRect;

                if (angle == 180 || angle == 0)
                {
                    collRect.Y = parent.Y - 12;
                    collRect.Height = 24;
                }
                else
                {
                    collRect.X = parent.X - 12;
                    collRect.Width = 24;
                }

                for (int i = 0; i < plugList.Count; i++)
                {
                    Sprite curPlug = plugList[i];
                    if (collRect.Intersects(curPlug.collisionRect))
                    {
                        foreach (SpriteAnimator curAnimator in curPlug.SpriteAnimators)
                        {
                            var asPickup = curAnimator as PickUpItem;
                            if (asPickup != null)
                            {
                                // A plug the hero is holding is skipped; this break leaves only
                                // the animator loop, so the next plug is still tested.
                                if (asPickup.IsPickedUp)
                                    break;

                                // Plugging stops the throw, turns gravity off so the plug stays
                                // put, and switches its texture animator to animation 1; the else
                                // branch further down undoes these steps.
                                asPickup.ResetThrow();

                                isBlocked = true;
                                isPluggedIndex = i;

                                foreach (SpriteAnimator curPlugAnimator in curPlug.SpriteAnimators)
                                {
                                    var gravity = curPlugAnimator as Gravity;
                                    if (gravity != null)
                                    {
                                        gravity.active = false;
                                    }

                                    var texSpriteAnimator = curPlugAnimator as TextureSpriteAnimator;
                                    if (texSpriteAnimator != null)
                                    {
                                        texSpriteAnimator.setAnimation(1, true, 0);
                                    }
                                }
                                // Leaves the loop over this plug's animators once its PickUpItem
                                // is handled; the loop over plugs keeps going.
                                break;
                            }
                        }
                    }
                }
            }

            // Everything below runs only while the hole's collision overlaps the camera's bounding
            // box. Offscreen holes move no plug, push nothing and spawn no particles.
            if (camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
            {
                parent.collisionDefinition = originalCollision;

                updatePowerVariable(parent);

                // X is reassigned to itself through its setter right after collisionDefinition
                // changes and before collisionRect is read again; keep this order.
                parent.X = parent.X;

                // Only horizontal columns are clipped. For angle 90, a hole with Left 100 and an
                // obstacle with Left 180 gives width 80 and power 80; for 270 the width runs from
                // the obstacle's right edge to the hole's right edge. Platforms and obstacles
                // without a non-empty first obstacle rectangle are ignored.
                for (int i = 0; i < obstacleList.Count; i++)
                {
                    if (!obstacleList.Values[i].IsPlatform && parent.collisionRect.Intersects(obstacleList.Values[i].collisionRect) && obstacleList.Values[i].ObstacleCollisionList.Length > 0 && obstacleList.Values[i].ObstacleCollisionList[0] != Rectangle.Empty)
                    {
                        if ((obstacleList.Values[i].collisionRect.Left < parent.collisionRect.Right) && (angle == 90))
                        {
                            parent.collisionDefinition.Width = obstacleList.Values[i].collisionRect.Left - parent.collisionRect.Left;
                            parent.X = parent.X;
                            updatePowerVariable(parent);
                        }
                        else if ((obstacleList.Values[i].collisionRect.Right > parent.collisionRect.Left) && (angle == 270))
                        {
                            parent.collisionDefinition.Width = parent.collisionRect.Right - obstacleList.Values[i].collisionRect.Right;
                            parent.X = parent.X;
                            updatePowerVariable(parent);
                        }
                    }
                }

                // Blocking is recomputed every visible frame. A plug in the hole blocks the wind.
                isBlocked = false;

                if (isPluggedIndex >= 0 || active == false)
                {
                    isBlocked = true;
                }

                if (!isBlocked)
                {
                    for (int i = 0; i < level.enemyList.Values.Count; i++)
                    {
                        var curEnem = enemList.Values[i] as TextureSprite;
                        if (curEnem != null && curEnem.collisionRect.Intersects(parent.collisionRect))
                        {   // a nest!
                            // A nest sprite with this texture overlapping the column blocks the
                            // wind like a plug.
                            if (curEnem.Texture == "levels\\level2\\nest-behind")
                            {
                                isBlocked = true;
                            }
                        }
                    }
                }

                if (!isBlocked)
                {
                    // Every overlapping NPC except plugs gets a force of 0.6 along windDirection
                    // on each of its InertiaMovement animators, every frame it stays in the
                    // column.
                    foreach (Sprite cur in level.npcList.Values)
                    {
                        if (cur.collisionRect.Intersects(parent.collisionRect) && !plugList.Contains(cur))
                        {
                            foreach (SpriteAnimator curAnim in cur.SpriteAnimators)
                            {
                                var asInertiaMove = curAnim as InertiaMovement;
                                if (asInertiaMove != null)
                                {
                                    asInertiaMove.AddAngleAndForce(windDirection, 0.6f);
                                }
                            }
                        }
                    }

                    // The wind sprite sits 30 pixels out from the hole along the blow direction.
                    if (angle == 0)
                    {
                        wind.X = parent.X;
                        wind.Y = parent.Y - 30;
                    }
                    else if (angle == 90)
                    {
                        wind.X = parent.X + 30;
                        wind.Y = parent.Y;
                    }
                    else if (angle == 180)
                    {
                        wind.X = parent.X;
                        wind.Y = parent.Y + 30;
                    }
                    else if (angle == 270)
                    {
                        wind.X = parent.X - 30;
                        wind.Y = parent.Y;
                    }
                    // Fading in at 0.01 per frame, it takes about 50 frames to go from 0 back to
                    // 0.5.
                    if (wind.Alpha < 0.5f)
                    {
                        wind.Alpha += 0.01f;
                    }
                }
                else
                {
                    // Blocking hides the wind at once, while unblocking fades it back in.
                    wind.Alpha = 0f;
                    if (isPluggedIndex >= 0)
                    {
                        // update plug
                        plugList[isPluggedIndex].X = parent.X;
                        plugList[isPluggedIndex].Y = parent.Y;
                        plugList[isPluggedIndex].angle = parent.angle;
                        plugList[isPluggedIndex].zOrder = parent.zOrder + 1;

                        switch (angle)
                        {
                            case 0:
                                plugList[isPluggedIndex].Y -= 6;
                                break;
                            case 90:
                                plugList[isPluggedIndex].X += 6;
                                break;
                            case 180:
                                plugList[isPluggedIndex].Y += 6;
                                break;
                            case 270:
                                plugList[isPluggedIndex].X -= 6;
                                break;
                        }

                        // get unplugged
                        foreach (SpriteAnimator curAnimator in plugList[isPluggedIndex].SpriteAnimators)
                        {
                            var asPickup = curAnimator as PickUpItem;
                            if (asPickup != null)
                            {
                                if (!asPickup.IsPickedUp)
                                    break;

                                plugList[isPluggedIndex].angle = 0;

                                foreach (SpriteAnimator curPlugAnimator in plugList[isPluggedIndex].SpriteAnimators)
                                {
                                    var gravity = curPlugAnimator as Gravity;
                                    if (gravity != null)
                                    {
                                        gravity.active = true;
                                    }

                                    var texSpriteAnimator = curPlugAnimator as TextureSpriteAnimator;
                                    if (texSpriteAnimator != null)
                                    {
                                        texSpriteAnimator.setAnimation(0, true, 0);
                                    }
                                }

                                isPluggedIndex = -1;
                                break;
                            }
                        }
                    }
                }

                if (!isBlocked && windDelay == 0)
                {
                    float xSpeed = 0;
                    float ySpeed = 0;
                    // Base speed is 2 pixels per frame along the blow axis, scaled by a random
                    // factor in 0.5 to 1.0. With angle 90 and NextDouble 0.4, xSpeed becomes 2 ×
                    // 0.7 = 1.4. Next(3) picks animation 0, 1 or 2.
                    switch (angle)
                    {
                        case 0:
                            ySpeed = -2;
                            break;
                        case 90:
                            xSpeed = 2;
                            break;
                        case 180:
                            ySpeed = 2;
                            break;
                        case 270:
                            xSpeed = -2;
                            break;
                    }

                    float speedMult = ((float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f + 0.5f);

                    windParticles.CreateNewParticle(parent.X, parent.Y, _spriteHandler.RandomGenerator.Next(3), xSpeed * speedMult, ySpeed * speedMult, power);

                    windDelay = 20;
                }
                else if (windDelay > 0)
                {
                    windDelay--;
                }
            }
        }
    }
}
