/*
 * Animates a bush sprite that sways and throws leaves when the hero or a bullet touches it. The
 * constructor starts a looping 8-frame animation at a random frame and sets the origin and rest
 * angle from the texture name. Each Update moves the angle 1 degree per frame toward a target. On
 * the first frame of contact it spawns up to four BushLeaf sprites, limited by a static count that
 * BushLeaf decrements. It also tilts the bush 7 degrees to one side or the other, depending on
 * which side the hero is on. When contact ends, the target goes back to the rest angle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.Movements
{
    public class BushMovement : SpriteAnimator
    {
        /// <summary>
        /// Rest angle: 90 degrees for textures whose name contains "01", otherwise left at 0.
        /// </summary>
        private readonly float TargetAngle;
        public const int MaxNumberOfLeaves = 40;
        /// <summary>
        /// Shared by all bushes and lowered by BushLeaf when a leaf is destroyed; no new leaves
        /// spawn once it reaches MaxNumberOfLeaves.
        /// </summary>
        public static int NumberOfLeavesOnScreen = 0;

        private TextureSpriteAnimator _anims;
        /// <summary>
        /// Makes the burst happen once per contact instead of on every frame of contact.
        /// </summary>
        private bool hasCollided;
        /// <summary>
        /// The angle the sway moves toward: the tilted angle during contact, TargetAngle after.
        /// </summary>
        private float targetAngle;
        /// <summary>
        /// -1 means no bullet direction is known, so leaves scatter randomly; otherwise it holds
        /// the angle of the last bullet that hit.
        /// </summary>
        private float aimedAngle = -1f;

        public BushMovement(SpriteHandler spriteHandler, TextureSprite self)
            : base(spriteHandler, self)
        {
            _anims = new TextureSpriteAnimator(spriteHandler, 1);
            _anims.setAnimationDetails(0, 8, -1, 0, 0.12f, -1,"",0,null);
            _anims.active = true;
            _anims.CurrentFrame = GamedevUtility.Utility.Randomize(_anims.CurrentMaxFrame);
            self.zOrder = -self.Y;

            TextureSpriteRenderer spr = (TextureSpriteRenderer)self.SpriteRenderer;
            string textureName = spr.textureName[0];

            // The texture name picks the setup. Only "01" turns the bush 90 degrees, and only "03"
            // and "06" move the origin X, to 24 and 14.
            if (textureName.Contains("01"))
            {
                self.origin = new Vector2(self.origin.X, self.origin.Y);
                TargetAngle = Geometry.Rad(90);
                self.angle = Geometry.Rad(90);
            }
            else if (textureName.Contains("02"))
            {
                self.origin = new Vector2(self.origin.X, self.origin.Y);
            }
            else if (textureName.Contains("03"))
            {
                self.origin = new Vector2(24, self.origin.Y);
            }
            else if (textureName.Contains("04"))
            {
                self.origin = new Vector2(self.origin.X, self.origin.Y);
            }
            else if (textureName.Contains("05"))
            {
                self.origin = new Vector2(self.origin.X, self.origin.Y);
            }
            else if (textureName.Contains("06"))
            {
                self.origin = new Vector2(14, self.origin.Y);
            }

            self.AddAnimator(_anims);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                TextureSprite heroSprite = level.hero;
                // The angle steps 1 degree per frame and snaps to the target rather than
                // overshooting it, so a 7-degree tilt takes 7 frames to return to rest.
                if (self.angle > targetAngle)
                {
                    self.angle -= Microsoft.Xna.Framework.MathHelper.ToRadians(1);
                    if (self.angle <= targetAngle)
                    {
                        self.angle = targetAngle;
                    }
                }
                if (self.angle < targetAngle)
                {
                    self.angle += Microsoft.Xna.Framework.MathHelper.ToRadians(1);
                    if (self.angle >= targetAngle)
                    {
                        self.angle = targetAngle;
                    }
                }

		        bool bulletCollided = false;
                // Only the first bullet that overlaps the bush counts; the angle of its
                // BulletMovement, if it has one, aims the leaves.
                foreach (Sprite s in level.bulletList.Values)
                {
                    if(s.collisionRect.Intersects(self.collisionRect))
                    {
                        foreach (SpriteAnimator anim in s.SpriteAnimators)
                        {
                            if (anim is BulletMovements.BulletMovement)
                            {
                                aimedAngle = ((BulletMovements.BulletMovement)anim).Angle;
                            }
                        }
					    bulletCollided = true;
                        break;
                    }
                }
                

                if (self.collisionRect.Intersects(heroSprite.collisionRect) || bulletCollided)
				{
                    if (!hasCollided)
                    {
                        hasCollided = true;

                        // At most four leaves per contact, and fewer near the cap of 40. For
                        // example, with 38 leaves on screen only two are made.
                        for (int i = 0; i < 4 && NumberOfLeavesOnScreen < MaxNumberOfLeaves; i++)
                        {
                            TextureSprite leaf = new TextureSprite(_spriteHandler, 9, 4, new[] { @"Levels\Vellie\spr_bushleaf_9x4_strip12" });
                            leaf.SpriteRenderer.loadTexture();
                            leaf.setOriginMiddle();
                            // Leaves start between 7 pixels left and 8 pixels right of the bush,
                            // and 8 to 15 pixels above it.
                            leaf.X = self.X + 8 - GameInfo.random.Next(16);
                            leaf.Y = self.Y - (8 + GameInfo.random.Next(8));

                            NumberOfLeavesOnScreen++;

                            Vector2 vel = Vector2.Zero;
                            // Without a bullet angle, X is the strength plus the cosine, so it
                            // ranges from 0 to 3 and never goes negative. With a bullet angle,
                            // leaves spread about 30 degrees either side of it, with strength 1 to
                            // 2.5.
                            if (aimedAngle == -1f)
                            {
                                float randomLeafAngle = Microsoft.Xna.Framework.MathHelper.ToRadians(GameInfo.random.Next(360));
                                float randomLeafstrength = 1f + ((float)GameInfo.random.NextDouble());
                                vel = new Vector2(randomLeafstrength + (1f * (float)Math.Cos(randomLeafAngle)), randomLeafstrength * (float)Math.Sin(randomLeafAngle));
                            }
                            else
                            {
                                float randomLeafAngle = aimedAngle + Microsoft.Xna.Framework.MathHelper.ToRadians(30 - GameInfo.random.Next(60));
                                float randomLeafstrength = 1f + ((float)GameInfo.random.NextDouble() * 1.5f);
                                vel = new Vector2(randomLeafstrength * (float)Math.Cos(randomLeafAngle), randomLeafstrength * (float)Math.Sin(randomLeafAngle));
                            }
                            leaf.AddAnimator(new BushLeaf(_spriteHandler, leaf, vel));
                            level.spriteLayer.AddSprite(leaf);
                        }
                        // Reset so the next contact without a bullet scatters leaves randomly
                        // again.
                        aimedAngle = -1f;

                        // The tilt is applied at once and kept as the target, so the bush stays
                        // tilted for as long as contact lasts.
                        if (self.X < heroSprite.X)
                        {
                            self.angle = TargetAngle - Microsoft.Xna.Framework.MathHelper.ToRadians(7);
                            targetAngle = self.angle;
                        }
                        else
                        {
                            self.angle = TargetAngle + Microsoft.Xna.Framework.MathHelper.ToRadians(7);
                            targetAngle = self.angle;
                        }
                    }
                }
                else
                {
                    // Ending contact re-arms the burst and lets the angle move back to rest.
                    hasCollided = false;
                    targetAngle = TargetAngle;
                }
            }

        }
    }
}
