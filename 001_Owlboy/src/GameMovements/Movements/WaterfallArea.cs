/*
 * Makes a waterfall region affect the hero while the hero's collision box overlaps the region's
 * first defined rectangle. On entry it takes away flight, unless a carried Spiderguy is grappling,
 * and extinguishes the hero's ignite effect. While the hero is inside, it blocks dodging in the
 * air, sprays splash particles from two pools and knocks a flying hero down with a splash. Leaving
 * the region gives flight back. The constructor registers the region as an interactor, and
 * Overlaps and Contains let other code test the same rectangle.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WaterfallArea : SpriteAnimator
    {
        public WaterfallArea(Level level, TextureSprite self) : base(level, self)
        {
            // Fixed pools: 5 wing splashes for knock-downs and 60 falling-water splashes for the
            // constant spray.
            wingSplashes = new Pool<ReuseSprite>(5, level.effects.PremakeWingSplash);
            splashes = new Pool<ReuseSprite>(60, level.effects.PremakeFallingWater);
            level.AddToInteractors(this);
        }

        public bool Overlaps(Rectangle rect)
        {
            return self.definedRectangles[0].Intersects(rect);
        }

        public bool Contains(float x, float y)
        {
            return self.definedRectangles[0].Contains((int)x, (int)y);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                var hero = level.hero;
                var platformMovement = level.heroMove;
                if (hero.collisionRect.Intersects(parent.definedRectangles[0]))
                {
                    var isGrappling = false;
                    var carryingSprite = level.heroMove.CarryingSprite;
                    if (carryingSprite != null && carryingSprite.spriteID == "Spiderguy")
                    {
                        var spiderguyMovement = carryingSprite.MustGetAnimator<GunnerSpiderguyMovement>();
                        isGrappling = spiderguyMovement.IsGrappling;
                    }

                    // Applied again on every update the hero is airborne inside, not only on
                    // entry.
                    if (!platformMovement.gravity.BottomCollision)
                    {
                        platformMovement.SetDodgeCooldown(5);
                    }

                    // Entry effects run once per visit; heroIsInside is cleared when the hero
                    // leaves.
                    if (!heroIsInside)
                    {
                        heroIsInside = true;
                        if (!isGrappling)
                        {
                            platformMovement.CanFly = false;
                        }

                        var igniteMovement = platformMovement.self.TryGetAnimator<HeroIgniteMovement>();
                        if (igniteMovement.HasValue)
                        {
                            igniteMovement.Value.Extinguish();
                        }
                    }

                    // The splash point is pushed ahead along the hero's recent motion: if EarlierX
                    // is 102 and EarliestX is 100, centerX moves by 8.
                    var centerX = hero.collisionRect.Center.X + (hero.EarlierX - hero.EarliestX) * 4;
                    var splashY = hero.collisionRect.Y - 3 + (hero.EarlierY - hero.EarliestY) * 4;
                    // Splashes spawn on even ticks only, two at a time. splashesCreated flips
                    // between 0 and 1, so the first splash of a pair has its random offset negated
                    // and the second keeps it.
                    if (level.ticks % 2U == 0U)
                    {
                        for (var i = 0; i < 2; i++)
                        {
                            var splashOffsetX = Utility.Randomize(12);
                            if (splashesCreated % 2 == 0)
                            {
                                splashOffsetX *= -1;
                            }

                            splashesCreated = (splashesCreated + 1) % 2;
                            var maybeSprite = splashes.PlaceParticle(centerX + 2 + splashOffsetX,
                                splashY - Utility.Randomize(3), level.spriteLayer);
                            // PlaceParticle can return no sprite, in which case that splash is
                            // skipped.
                            if (maybeSprite.HasValue)
                            {
                                var value = maybeSprite.Value;
                                value.IsFlipped = Utility.Randomize(1f) < 0.5f;
                                value.Animator.PlayAnimation(Utility.Randomize(2));
                            }
                        }
                    }

                    var currentAnimation = platformMovement.animator.CurrentAnimation;
                    // A flying hero is knocked down in animation 31, 3 or 7, or at frame 3 or
                    // later of any animation.
                    var shouldSplash = currentAnimation == 31
                                       || currentAnimation == 3
                                       || currentAnimation == 7
                                       || platformMovement.animator.CurrentFrame >= 3;
                    if (platformMovement != null && platformMovement.IsFlying && shouldSplash)
                    {
                        // A grappling Spiderguy keeps the hero flying. Otherwise the hero drops
                        // any carried item, stops flying, and falls with force 2 and a gravity
                        // adjustment of 0.06. The splash sound plays only if the camera sees the
                        // waterfall.
                        if (!isGrappling)
                        {
                            platformMovement.PlayerGravity.force = 2f;
                            platformMovement.DropItem();
                            platformMovement.IsFlying = false;
                            if (level.cam.IsInCurrentView(parent.X, parent.Y))
                            {
                                AudioManager.PlaySound("WaterfallAreaSplash", "splash");
                            }

                            var heroCenter = hero.collisionRect.Center;
                            wingSplashes.PlaceParticle(heroCenter, level.spriteLayer);
                            platformMovement.gravity.GravityAdjustment = 0.06f;
                        }
                    }
                }
                else if (heroIsInside)
                {
                    heroIsInside = false;
                    platformMovement.CanFly = true;
                }

                if (splashCounter > 0)
                {
                    splashCounter--;
                }
            }

            base.Update(parent);
        }

        private readonly Pool<ReuseSprite> splashes;

        private readonly Pool<ReuseSprite> wingSplashes;

        private bool heroIsInside;

        private int splashCounter;

        private int splashesCreated;
    }
}
