/*
 * Drives a frog that opens its mouth when the hero comes near and, when the hero steps into its
 * mouth and the hero's drop call hands over a sprite, curls up and rolls along the ground. Update
 * plays the mouth animations from two level rectangles and starts the roll; after that
 * CheckMovement runs each frame to ease speed, follow the ground, fall off ledges and spin the
 * sprite. Landing in a rolling-checker area takes that area's speed; hitting a wall or landing
 * elsewhere calls CheckDestroyBoulderBlock, which breaks a nearby boulder block or sends the frog
 * back to its start through Reset. Bullets have no effect on it.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GamedevUtility;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyFrogMovement : BaseEnemyMovement
    {
        private Vector2 currentPos;

        /// <summary>
        /// Hero overlap with rectOpenMouth opens the mouth; rectEat is tested only while the hero
        /// is inside rectOpenMouth, and overlap with it starts the roll.
        /// </summary>
        Rectangle rectOpenMouth;
        Rectangle rectEat;

        TextureSpriteAnimator anims;
        Gravity grav;

        /// <summary>
        /// Float X accumulator, so speeds below one pixel per frame still move the sprite; reset
        /// together with the start position.
        /// </summary>
        float xPos;

        /// <summary>
        /// velocity is the horizontal speed being eased toward, currentVelocityX the eased speed
        /// actually applied, and targetVelocity the speed restored after landing.
        /// </summary>
        float velocity;
        float targetVelocity;
        float currentVelocityX;

        /// <summary>
        /// falling means airborne and dropping 2 pixels per frame; rolling means curled up and
        /// moving, which turns off the mouth logic.
        /// </summary>
        bool falling;
        bool rolling;

        /// <summary>
        /// Starting position used by Reset.
        /// </summary>
        Point orgPos;

        /// <summary>
        /// Swaps in the frog textures and builds an 8-animation animator; the frame counts passed
        /// to setAnimationDetails match the strip counts in the texture names.
        /// </summary>
        public EnemyFrogMovement(Level level, TextureSprite self, Rectangle rectOpenMouth, Rectangle rectEat, Gravity grav)
            : base(level, self)
        {
            string newPath = "Enemies\\Frog\\";
            List<string> newSpritePath = new List<string>();
            newSpritePath.Add(newPath + "spr_frogIdle_83x74_strip6");
            newSpritePath.Add(newPath + "spr_frogMouthOpen_83x74_strip3");
            newSpritePath.Add(newPath + "spr_frogMouthOpened_83x74_strip8");
            newSpritePath.Add(newPath + "spr_frogMouthClose_83x74_strip3");
            newSpritePath.Add(newPath + "spr_frogEatLoop_83x74_strip6");
            newSpritePath.Add(newPath + "spr_frogSwallow_83x74_strip6");
            newSpritePath.Add(newPath + "spr_frogCurlUp_83x74_strip2");
            newSpritePath.Add(newPath + "spr_frogSpitOut_83x74_strip11");

            self.SetNewTexture(83, 74, newSpritePath);
            self.SpriteRenderer.loadTexture();

            this.rectOpenMouth = rectOpenMouth;
            this.rectEat = rectEat;

            anims = new TextureSpriteAnimator(_spriteHandler, 8);
            anims.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(1, 3, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(2, 8, -1, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(3, 3, 0, 0, 0.12f, -1, "", 0, null);

            anims.setAnimationDetails(4, 6, -1, 2, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(5, 6, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(6, 2, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(7, 11, 0, 0, 0.12f, -1, "", 0, null);
            anims.active = true;

            this.grav = grav;

            self.AddAnimator(anims);
            xPos = self.X;
            targetVelocity = 0;
            currentVelocityX = 0;

            orgPos = new Point(self.X, self.Y);
        }

        /// <summary>
        /// Empty override: bullets neither damage the frog nor reach the base handler.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
        }

        public override void Update(Sprite parent)
        {
            if (this.active == true)
            {
                Sprite hero = level.hero;

                if (rolling == false)
                {
                    // Chains the one-shot animations: opening (1) into held open (2), and closing
                    // (3) back to idle (0).
                    if (anims.AnimationFinished == true)
                    {
                        switch (anims.CurrentAnimation)
                        {
                            case 1:
                                anims.setAnimation(2, false);
                                break;
                            case 3:
                                anims.setAnimation(0, false);
                                break;
                        }
                    }

                    // Opening starts only if the mouth is not already opening or open, so a hero
                    // standing in the area does not restart it every frame; a closing mouth is
                    // reopened.
                    if (hero.collisionRect.Intersects(rectOpenMouth) == true)
                    {
                        if (anims.CurrentAnimation != 1 && anims.CurrentAnimation != 2)
                        {
                            anims.setAnimation(1, false);
                        }

                        if (hero.collisionRect.Intersects(rectEat) == true)
                        {
                            // The roll starts only when the hero's Drop returns a sprite. It
                            // follows the frog's facing: unflipped rolls left at -2, flipped rolls
                            // right at 2; currentVelocityX still eases up from zero.
                            TextureSprite boulder = level.heroMove.Drop();

                            if (boulder != null)
                            {
                                rolling = true;

                                anims.setAnimation(6, false);

                                if (self.flipped == SpriteEffects.None)
                                {
                                    targetVelocity = -2f;
                                    velocity = -2f;
                                }
                                else
                                {
                                    targetVelocity = 2f;
                                    velocity = 2f;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The hero has left the area while the mouth is held open, so the mouth
                        // closes.
                        if (anims.CurrentAnimation == 2)
                        {
                            anims.setAnimation(3, false);
                        }
                    }
                }
                else
                {
                    // While rolling, movement waits until the curl-up animation has moved past its
                    // first frame.
                    if (anims.CurrentAnimation == 6)
                    {
                        if (anims.CurrentFrame > 0)
                        {
                            CheckMovement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the frog to its start, idle and not rolling, with all speeds cleared; xPos must
        /// be reset too, or the next CheckMovement would write the old X back.
        /// </summary>
        void Reset()
        {
            self.X = orgPos.X;
            self.Y = orgPos.Y;
            self.angle = 0;
            anims.setAnimation(0, false);

            rolling = false;
            falling = false;

            velocity = 0;
            targetVelocity = 0;
            currentVelocityX = 0;

            xPos = orgPos.X;
        }

        /// <summary>
        /// One rolling step: ground and falling state first, then speed easing, a wall test in the
        /// direction of travel, and finally the horizontal move.
        /// </summary>
        void CheckMovement()
        {
            level.col.CheckBottom(self, grav, null);
            if (grav.collision[3] == true)
            {
                // Just landed: a rolling checker whose first defined rectangle overlaps the frog
                // sets the new speed to 1.5 times its rollingSpeed (the last overlapping checker
                // wins), and the eased speed restarts from zero. Landing anywhere else goes to
                // CheckDestroyBoulderBlock.
                if (falling == true)
                {
                    bool boulderRollingMachineFound = false;

                    foreach (BoulderRollingCheckerMovement boulderRollingCheckerMovement in level.boulderRollingCheckerList)
                    {
                        if (self.collisionRect.Intersects(boulderRollingCheckerMovement.self.definedRectangles[0]))
                        {
                            boulderRollingMachineFound = true;
                            targetVelocity = boulderRollingCheckerMovement.rollingSpeed * 1.5f;
                        }
                    }

                    if (boulderRollingMachineFound == true)
                    {
                        velocity = targetVelocity;
                        currentVelocityX = 0;
                        falling = false;
                    }
                    else
                    {
                        CheckDestroyBoulderBlock();
                    }
                }
            }
            else
            {
                // Just lost the ground: the frog probes up to 4 pixels down so it follows small
                // steps without falling. If ground is found it stays there at its target speed;
                // otherwise Y is restored and the following frames fall.
                if (falling == false)
                {
                    falling = true;
                    int oldY = self.Y;

                    for (int i = 0; i < 4; i++)
                    {
                        self.Y++;
                        level.col.CheckBottom(self, grav, null);

                        if (grav.collision[3] == true)
                        {
                            falling = false;
                            velocity = targetVelocity;
                            break;
                        }
                    }

                    if (falling == true)
                    {
                        self.Y = oldY;
                    }
                }
                else
                {
                    // Falls straight down at 2 pixels per frame with horizontal speed cleared.
                    self.Y += 2;
                    velocity = 0;
                    currentVelocityX = 0;
                }
            }

            // Eases by 0.1 per frame toward velocity; for example, going from 0 to -2 takes 20
            // frames.
            if (currentVelocityX < velocity)
            {
                currentVelocityX += 0.1f;
            }
            if (currentVelocityX > velocity)
            {
                currentVelocityX -= 0.1f;
            }

            // Only the side the frog is moving toward is probed; a wall there goes to
            // CheckDestroyBoulderBlock, otherwise the sprite turns by currentVelocityX degrees per
            // frame so it looks like it is rolling.
            if (velocity > 0)
            {
                level.col.CheckRight(self, grav, null);
                if (grav.collision[0] == true)
                {
                    CheckDestroyBoulderBlock();
                }
                else
                {
                    self.angle += MathHelper.ToRadians(currentVelocityX);
                }
            }

            if (velocity < 0)
            {
                level.col.CheckLeft(self, grav, null);
                if (grav.collision[2] == true)
                {
                    CheckDestroyBoulderBlock();
                }
                else
                {
                    self.angle += MathHelper.ToRadians(currentVelocityX);
                }
            }

            // X is truncated from the float accumulator.
            xPos += currentVelocityX;
            self.X = (int)xPos;
        }

        /// <summary>
        /// Breaks the first boulder block in the interactive list whose position is within 128
        /// pixels of the frog's and stops searching; if none is that close, the frog resets to its
        /// start. After a break the rolling state is left as it was.
        /// </summary>
        void CheckDestroyBoulderBlock()
        {
            bool found = false;
            foreach (SpriteAnimator sprite in level.interactiveObjectList)
            {
                BoulderBlockMovement boulderBlock = sprite as BoulderBlockMovement;
                if (boulderBlock != null)
                {
                    float dist = Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(boulderBlock.self.X, boulderBlock.self.Y));
                    if (dist < 128)
                    {
                        boulderBlock.Break(self);
                        found = true;
                        break;
                    }
                }
            }

            if (found == false)
            {
                Reset();
            }
        }
    }
}
