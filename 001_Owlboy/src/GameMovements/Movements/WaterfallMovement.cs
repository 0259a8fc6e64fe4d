/*
 * Animates a scrolling waterfall sprite and applies its effect to the hero through the parent's
 * collision rectangle. Each update shifts the texture source by 4 pixels within a 602-pixel loop.
 * On the first update the hero overlaps the waterfall, it takes away flight and, if the hero is
 * flying in a falling pose, knocks the hero down with a hand-built splash sprite. Later updates
 * inside spray splash particles from the level's shared splash systems until the hero leaves,
 * which restores flight.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class WaterfallMovement : SpriteAnimator
    {
        public WaterfallMovement(Level level, Sprite hero, SpriteList currentLayer) : base(level)
        {
            active = true;
            animPos = 0;
            this.hero = hero;
            heroAnims = level.heroMove.animator;
            this.currentLayer = currentLayer;
            // The splash texture is registered and the level's splash particle systems are created
            // here, before any Update uses them.
            _spriteHandler.AddCustomTexture("raincloud-splash");
            splashCounter = 0;
            splashesCreated = 0;
            level.CreateSplashParticles();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var textureSprite = parent as TextureSprite;
            // Works only with a TextureSprite parent, because the scroll needs its TexRenderer.
            if (!active || textureSprite == null)
            {
                return;
            }

            // The source offset is applied before it moves, so each frame shows the value from the
            // previous update.
            textureSprite.TexRenderer.SetSourceRectY(animPos);
            animPos -= 4;
            // Wraps into 0 to 601: at animPos 2 the step gives -2, and 602 + -2 makes 600.
            if (animPos < 0)
            {
                animPos = 602 + animPos;
            }

            if (heroInside)
            {
                var splashX = hero.collisionRect.Center.X + (hero.EarlierX - hero.EarliestX) * 4;
                var splashY = hero.collisionRect.Y - 3 + (hero.EarlierY - hero.EarliestY) * 4;
                // Unlike WaterfallArea, splashes come on every update, two at a time, each with
                // speed 4 plus up to 0.5, and the sign of the random x offset alternates.
                for (var i = 0; i < 2; i++)
                {
                    var speedJitter = (float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f;
                    var splashOffsetX = _spriteHandler.RandomGenerator.Next(12);
                    if (splashesCreated % 2 == 0)
                    {
                        splashOffsetX *= -1;
                    }

                    splashesCreated = (splashesCreated + 1) % 2;
                    var spriteEffects = SpriteEffects.None;
                    if (_spriteHandler.RandomGenerator.Next(2) == 0)
                    {
                        spriteEffects = SpriteEffects.FlipHorizontally;
                    }

                    level.SplashParticles.CreateNewParticle(splashX + 2 + splashOffsetX,
                        splashY - _spriteHandler.RandomGenerator.Next(3), MathHelper.PiOver2, 4f + speedJitter,
                        0.065f, _spriteHandler.RandomGenerator.Next(2), 30, spriteEffects);
                }

                // One overlay splash every 10 updates: creating it sets the counter to 10, the
                // decrement right after leaves 9, and nine more updates bring it back to 0.
                if (splashCounter == 0)
                {
                    level.SplashOverlayParticles.CreateNewParticle(splashX, splashY, MathHelper.PiOver2, 4f, 0.065f, 0, 30,
                        SpriteEffects.None);
                    splashCounter = 10;
                }

                if (splashCounter > 0)
                {
                    splashCounter--;
                }

                // Leaving restores flight; if there is no heroMove, heroInside is still cleared.
                if (!hero.collisionRect.Intersects(parent.collisionRect))
                {
                    heroInside = false;
                    var platformMovement = level.heroMove;
                    if (platformMovement != null)
                    {
                        platformMovement.CanFly = true;
                        return;
                    }
                }
            }
            else if (hero.collisionRect.Intersects(parent.collisionRect))
            {
                // The knock-down check runs only on this entry update, not while the hero stays
                // inside.
                heroInside = true;
                var platformMovement2 = level.heroMove;
                if (platformMovement2 != null)
                {
                    platformMovement2.CanFly = false;
                    var currentAnimation = heroAnims.CurrentAnimation;

                    if (platformMovement2.IsFlying)
                    {
                        // fallAnims lists 31, 3, 7 and 70; frame 3 or later of any animation also
                        // counts.
                        if (Array.IndexOf(fallAnims, currentAnimation) >= 0 || heroAnims.CurrentFrame >= 3)
                        {
                            platformMovement2.PlayerGravity.force = 2f;
                            platformMovement2.DropItem();
                            platformMovement2.IsFlying = false;
                            if (level.cam.IsInCurrentView(parent.X, parent.Y))
                            {
                                AudioManager.PlaySound("WaterfallSplash", "splash");
                            }

                            // The splash is built by hand as an 84 by 37 sprite with its origin at
                            // the bottom, paired with a DestroyAfterAnimation on the same animator
                            // and placed at the hero's centre.
                            var splashSprite = new TextureSprite(_spriteHandler, "raincloud-splash", 84, 37);
                            splashSprite.setOriginBottom();
                            splashSprite.SpriteRenderer.loadTexture();
                            var textureSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
                            textureSpriteAnimator.active = true;
                            textureSpriteAnimator.setAnimationDetails(0, 3, 0, 0, 0.08f, -1, "");
                            splashSprite.AddAnimator(textureSpriteAnimator);
                            var destroyAfterAnimation =
                                new DestroyAfterAnimation(_spriteHandler, textureSpriteAnimator);
                            splashSprite.AddAnimator(destroyAfterAnimation);
                            currentLayer.AddSprite(splashSprite);
                            splashSprite.X = hero.collisionRect.Center.X;
                            splashSprite.Y = hero.collisionRect.Center.Y;
                            level.heroMove.gravity.GravityAdjustment = 0.06f;
                        }
                    }
                }
            }
        }

        private static int[] fallAnims = {31, 3, 7, 70};

        private int animPos;

        private Sprite hero;

        private TextureSpriteAnimator heroAnims;

        private SpriteList currentLayer;

        private int splashCounter;

        private int splashesCreated;

        private bool heroInside;
    }
}
