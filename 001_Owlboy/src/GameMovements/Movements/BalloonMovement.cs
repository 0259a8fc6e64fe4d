/*
 * Keeps a balloon hanging from a ring sprite, then lets it float away. The constructor builds a
 * separate string sprite from the balloon's own texture and picks left- or right-side animations.
 * Update first looks up the ring by id in the shared ring list and finds its RingMovement. After
 * that, each frame it places the balloon at the ring's left or right balloon offset with eased
 * vertical motion. Once the ring's Finished value turns nonzero, the balloon is launched by a
 * BulletMovement and faded out, while the string keeps copying its X and alpha.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class BalloonMovement : SpriteAnimator
    {
        /// <summary>
        /// Shared lookup of ring sprites by id; if ringId is absent from it, Update destroys the
        /// balloon and its string.
        /// </summary>
        SortedList<string, Sprite> ringList;

        String ringId;
        Sprite ring;
        RingMovement ringMovement;
        TextureSpriteAnimator anims;
        bool onLeftSide;
        TextureSprite balloonString;
        bool attached;
        bool released;
        bool ranOnce;
        float y;
        Random random;

        public BalloonMovement(SpriteHandler sprites, String ringId, TextureSpriteAnimator anims, SortedList<string, Sprite> ringList, bool isOnLeftSide, SpriteList currentLayer, TextureSpriteRenderer render)
            : base(sprites)
        {
            this.ringList = ringList;
            onLeftSide = isOnLeftSide;
            this.ringId = ringId;
            this.active = true;
            attached = true;
            released = false; 
            random = new Random();
            this.anims = anims;
            ranOnce = false;
            y = 0;
            // The string reuses the first texture name and the source rectangle size of the
            // balloon's renderer.
            balloonString = new TextureSprite(_spriteHandler, render.textureName[0], render.SourceRect.Width, render.SourceRect.Height);
            
            TextureSpriteAnimator ropeAnimator = AnimationCreator.CreateBalloonAnims(sprites, balloonString);
            
            balloonString.setOriginMiddle();
            // Origin at the horizontal middle and top edge, so setting the string's Y pins its
            // upper end to the attachment point.
            balloonString.SetOriginY(0);

            // The two sides use different animation indices: rope 3 and balloon 0 on the left,
            // rope 2 and balloon 1 on the right.
            if (onLeftSide)
            {
                ropeAnimator.setAnimation(3, false, 0);
                anims.setAnimation(0,false,0);
            }
            else
            {
                ropeAnimator.setAnimation(2, false, 0);
                anims.setAnimation(1, false, 0);
            }
            currentLayer.AddSprite(balloonString);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Setup phase, repeated each frame until both the ring and a RingMovement on it
                // are found; if the ring has no RingMovement, the search runs again next frame.
                if (ring == null || ringMovement == null)
                {
                    if (ringList.ContainsKey(ringId))
                    {
                        parent.addLinkedSprite(balloonString);
                        ring = ringList[ringId];
                        foreach (SpriteAnimator anim in ring.SpriteAnimators) 
                        {
                            if (anim as RingMovement != null)
                            {
                                ringMovement = anim as RingMovement;
                                // Returning here skips positioning for this frame, so the balloon
                                // first moves on the next Update.
                                return;
                            }
                        }
                    }
                    else
                    {
                        parent.destroy();
                        balloonString.destroy();
                        return;
                    }
                    
                }
                else
                {
                    //go to ring
                    if (attached)
                    {
                        float speedChange = 0;

                        int goToX = ring.X;
                        int goToY = ring.Y;
                        if (onLeftSide)
                        {                          
                            // Left balloons ease more slowly, with a factor of 0.06 - 0.02 = 0.04
                            // instead of 0.06.
                            speedChange = 0.02f;
                            goToX += (int)ringMovement.balloonPositionLeft.X - 6;
                            goToY += (int)ringMovement.balloonPositionLeft.Y - 14;
                            // The ring decides depth: the balloon is either sent to the front or
                            // pushed behind everything with the lowest z order.
                            if (ringMovement.balloonLeftToFront)
                                parent.SendToFront = true;
                            else
                                parent.zOrder = Int32.MinValue;
                        }
                        else
                        {
                            goToX += (int)ringMovement.balloonPositionRight.X + 6;
                            goToY += (int)ringMovement.balloonPositionRight.Y - 19;
                            if (ringMovement.balloonRightToFront)
                                parent.SendToFront = true;
                            else
                                parent.zOrder = Int32.MinValue;
                        }

                        // On the first positioned frame y snaps straight to the target instead of
                        // easing in from the spawn height.
                        if (!ranOnce)
                        {
                            y = goToY + 4;
                            ranOnce = true;
                        }
                        else
                        {
                            // Moves a fraction of the remaining gap each frame, measured from the
                            // integer parent.Y. For example, on the right side with a target of
                            // 100 and parent.Y of 80, y grows by 20 * 0.06 = 1.2.
                            y += (goToY + 4 - parent.Y) * (0.06f - speedChange);
                        }

                         
                        // The string's top tracks the exact attachment point, while the balloon
                        // body eases toward a spot 4 pixels lower.
                        balloonString.Y = goToY;
                        parent.X = goToX;
                        parent.Y = (int)y;


                        // Stays attached only while Finished is 0; any other value switches to the
                        // release branch on the next frame.
                        attached = ringMovement.Finished == 0;
                    }
                    //released from ring
                    else
                    {
                        if (!released)
                        {
                            released = true;
                            // Random tilt between 0.1257 and 0.2513 radians, positive for left
                            // balloons and negative for right ones.
                            float radians;
                            if (onLeftSide)
                                radians = (float)random.NextDouble() * 0.12566371f + 0.12566371f;
                            else
                                radians = (float)random.NextDouble() * -0.12566371f - 0.12566371f;
                            
                            
                            // The heading is -π/2 minus the tilt, so the two sides lean to
                            // opposite sides of that angle.
                            BulletMovements.BulletMovement txtTilesprite = new BulletMovements.BulletMovement(_spriteHandler, new SortedList<string, Sprite>(), -1, 0, 0.8f, (-(float)Math.PI / 2f) - (radians), parent, null);
                            // Inserted at the head of the balloon's animator list rather than
                            // appended.
                            parent.SpriteAnimators.Insert(0, txtTilesprite);
                            // Fades the balloon by 0.02 per step and then destroys it.
                            parent.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.02f, parent));

                        }
                        else
                        {
                            // After release, the string's top follows the balloon's Y; on the
                            // release frame itself it keeps its last attached Y.
                            balloonString.Y = parent.Y;
                        }

                    }

                    // Runs for both attached and released balloons once setup is done, so the
                    // string always shares the balloon's X and transparency.
                    balloonString.X = parent.X;
                    balloonString.Alpha = parent.Alpha;
                }
            }
        }
    }
}
