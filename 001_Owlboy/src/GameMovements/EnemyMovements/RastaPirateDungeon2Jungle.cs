/*
 * Moves the Rasta pirate through a jungle cutscene. Run sets a direction and two trigger points,
 * and each Update eases the horizontal speed toward ±8 and keeps a float position so fractions
 * aren't lost. The pirate leaps with knives on passing jumpX, then hides and deactivates on
 * passing targetX. While the push tween from RelicForcePush runs, it takes over the position, and
 * the float position is resynced from the sprite until it ends. ThrowKnifeCutscene sends a dagger
 * toward a fixed point over ten updates and then reports the hit to the level's miniboss; the
 * dagger moves even while the pirate is inactive.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RastaPirateDungeon2Jungle : RastaPirateBase
    {
        /// <summary>
        /// In targetX and jumpX, -1 means no trigger is set; each is put back to -1 after it fires.
        /// </summary>
        private int targetX;
        private int jumpX;
        private float velocityX;
        /// <summary>
        /// Exact horizontal position; self.X gets its truncated value, so speeds with fractions
        /// still add up over time.
        /// </summary>
        private float posX;
        private float targetVelocityX;
        /// <summary>
        /// Frame seen on the last active update, used to spot a frame change for footsteps.
        /// </summary>
        private int oldFrame;

        private TextureSprite sprDagger;
        private float daggerTweenFactor;
        private Vector2 daggerPosOrig;
        private Vector2 daggerPosEnd;

        private TweenToPositionEaseOut pushTween;

        public RastaPirateDungeon2Jungle(Level level, TextureSprite self)
            : base(level, self)
        {
            self.UpdateOffscreen = true;
            this.targetX = -1;
            this.jumpX = -1;
            this.anims.setAnimation("idle");

            posX = self.X;
        }

        public override void Update(Sprite parent)
        {
            // If active
            if (this.active)
            {
                string animName = this.anims.AnimationPlaying;
                if (animName == "run")
                {
                    // If frame changed
                    if (this.oldFrame != this.anims.CurrentFrame)
                    {
                        AudioManager.PlaySound("RastaPirateDungeon2JungleStep", "stepGrass1");

                        // Make small dust
                        TextureSprite sprDust = TextureSprite.CreateSprite(level,
                            "Effects\\feetDust_16x9_strip5", 16, 9, self.X, self.collisionRect.Bottom,
                            self.Layer, true);
                        sprDust.IsFlipped = this.self.IsFlipped;
                        sprDust.AddAnimator(new LightweightAnimator(level, sprDust, 5, 0.08f, true, true));
                    }

                    // Update velocity
                    this.velocityX = Utility.StepTowards(this.velocityX, 0.5f, this.targetVelocityX);
                    this.anims.setAnimationSpeed(7, 0.3f - Math.Abs(this.velocityX) / 50f);

                    // If jumpping
                    if (this.jumpX != -1)
                    {
                        // If jumppable
                        if (this.velocityX < 0.0f && this.posX < this.jumpX
                            || this.velocityX > 0.0f && this.posX > this.jumpX)
                        {
                            this.jumpX = -1;
                            AudioManager.PlaySound("RastaPirateDungeon2JungleJumpHard", "jumpHard");
                            // Leaving the run animation ends this block on later updates, so speed
                            // is snapped to its target here and then stays constant through the
                            // jump.
                            this.anims.setAnimation("jumpKnives");
                            gravity.force = -4.5f;
                            this.velocityX = this.targetVelocityX;

                            TextureSprite sprImpact = TextureSprite.CreateSprite(level,
                                "sprLandingDust_79x50_strip8", 79, 50,
                                self.X, self.Y, level.spriteLayer, true);
                            sprImpact.setOriginBottom();
                            sprImpact.angle = 0;
                            sprImpact.AddAnimator(new LightweightAnimator(level, sprImpact, 8, 0.12f, true, false));
                            sprImpact.AddAnimator(new FadeOutAndDestroy(level, sprImpact, 0.015f, 0));
                        }
                    }
                }

                // Move or finish tween
                if ((pushTween != null && pushTween.IsFinished) || pushTween == null)
                {
                    this.posX += this.velocityX;
                    self.X = (int)this.posX;
                }
                else
                {
                    posX = self.X;
                }

                // If targeting
                if (this.targetX != -1)
                {
                    // If targetable
                    if (this.velocityX < 0.0f && this.posX < this.targetX
                        || this.velocityX > 0.0f && this.posX > this.targetX)
                    {
                        this.targetX = -1;
                        this.self.Visible = false;
                        this.active = false;
                    }
                }

                this.oldFrame = this.anims.CurrentFrame;
            }

            // If dagger is being thrown
            if (sprDagger != null)
            {
                daggerTweenFactor = Utility.StepTowards(daggerTweenFactor, 0.1f, 1f);
                Vector2 position = Tween.ByFunction(daggerPosOrig, daggerPosEnd, daggerTweenFactor, Tween.LinearTween);
                sprDagger.SetPosition(position);

                // If tween finished
                if (daggerTweenFactor >= 1.0f)
                {
                    MiniBossDungeon2 miniboss = level.enemyList["Miniboss"].GetAnimator<MiniBossDungeon2>();
                    miniboss.HitByDagger(this.self);
                    sprDagger.destroy();
                    sprDagger = null;
                }
            }

            base.Update(parent);
        }

        public void SetPos(int x, int y)
        {
            // posX is set along with the sprite; otherwise the next active update would write the
            // old posX back into self.X.
            this.posX = x;
            this.self.X = x;
            this.self.Y = y;
        }

        public void Run(int newJumpX, int newTargetX)
        {
            // Direction comes from which side of the current X the target lies on, and a target
            // equal to X counts as rightward. Example: at X 500 with target 200, speed heads for
            // -8 and the sprite is flipped.
            if (newTargetX < self.X)
            {
                this.targetVelocityX = -8f;
                this.self.IsFlipped = true;
            }
            else
            {
                this.self.IsFlipped = false;
                this.targetVelocityX = 8f;
            }
            // posX is taken from the sprite so the run starts where the sprite is now.
            this.posX = self.X;
            this.targetX = newTargetX;

            this.anims.setAnimation("run");
            this.jumpX = newJumpX;
            this.active = true;
        }

        public void ThrowKnifeCutscene()
        {
            this.self.IsFlipped = false;

            AudioManager.PlaySound("RastaPirateDungeon2JungleThrowKnifeCutscene", "throw");

            sprDagger = TextureSprite.CreateSprite(level, "Characters\\RastaPirate\\sprThrowingDagger_45x22", 45, 22, self.X, self.CenterY, level.spriteLayer, true);
            sprDagger.setOriginMiddle();
            sprDagger.flipped = SpriteEffects.FlipHorizontally;
            // The start is the sprite's current spot and the end is a fixed level point; the angle
            // points the blade along that line, and Update moves it from there.
            daggerPosOrig = sprDagger.Position.AsVector2();
            daggerPosEnd = new Vector2(1578, 3300);
            sprDagger.angle = Geometry.PointDirection(daggerPosOrig, daggerPosEnd);
        }

        public void Flash()
        {
            AudioManager.PlaySound("RastaPirateDungeon2JungleFlash", "flash");
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.005f);
        }

        public void RelicForcePush()
        {
            AudioManager.PlaySound("RastaPirateDungeon2JungleRelicForcePush", "flash");
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.0075f);

            // Twig get pushed
            TextureSprite twig = level.storedSprites["Twig"] as TextureSprite;
            twig.AddAnimator(new TweenToPositionEaseOut(level, twig, new Vector2(twig.X - 32, twig.Y), .05f));
            TextureSpriteAnimator twigAnim = twig.GetAnimator<TextureSpriteAnimator>();
            twigAnim.setAnimation("cower");

            // Rasta gets pushed
            this.pushTween = new TweenToPositionEaseOut(level, this.self,
                new Vector2(this.self.X + 32, this.self.Y), .05f);
            this.self.AddAnimator(pushTween);
        }

        public void PushTwigAside()
        {
            AudioManager.PlaySound("RastaPirateDungeon2JunglePushTwigAside", "crush");
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.5f);

            TextureSprite twig = level.storedSprites["Twig"] as TextureSprite;
            // Twig is tweened 16 px to the left; unlike RelicForcePush, the pirate is not moved.
            twig.AddAnimator(new TweenToPositionEaseOut(level, twig, new Vector2(twig.X - 16, twig.Y), .05f));
        }
    }
}
