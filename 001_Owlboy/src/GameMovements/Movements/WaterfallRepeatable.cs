/*
 * A repeating waterfall of a given height that scrolls its texture and acts on the hero while the
 * hero overlaps its first defined rectangle. Entering takes away flight, unless a carried
 * Spiderguy is grappling, and extinguishes the hero's ignite effect. Every update inside sprays
 * two splash particles from a 60-sprite pool, and a flying hero in a falling pose is knocked down
 * with a wing splash and a sound. Leaving gives flight back. It registers itself as an interactor
 * so that Overlaps and Contains can be used by other code.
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
    public class WaterfallRepeatable : SpriteAnimatorInteractive
    {
        public WaterfallRepeatable(Level level, SpriteHandler sprites, TextureSprite self, int height) : base(
            sprites.level, self)
        {
            wingSplashes = new Pool<ReuseSprite>(5, level.effects.PremakeWingSplash);
            splashes = new Pool<ReuseSprite>(60, level.effects.PremakeFallingWater);
            self.TexRenderer.Repeat = true;
            // height overrides the sprite, source and destination heights so the repeating texture
            // fills the full length.
            self.Height = height;
            self.TexRenderer.SetSourceRectHeight(height);
            self.SetDestinationRectHeight(height);
            // The WaterfallWhole2 sprite is drawn at alpha 0.9; other instances keep their alpha.
            if (self.spriteID == "WaterfallWhole2")
            {
                self.Alpha = 0.9f;
            }

            active = true;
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
            base.Update(parent);
            var textureSprite = parent as TextureSprite;
            if (active)
            {
                self.TexRenderer.SetSourceRectY(offsetY);
                // Scrolls 4 pixels per update and resets at -256, a 64-update cycle; each value is
                // applied on the following update.
                offsetY -= 4;
                if (offsetY <= -256)
                {
                    offsetY = 0;
                }

                // Hero effects need a TextureSprite parent, but the overlap test uses
                // parent.definedRectangles[0].
                if (active && textureSprite != null)
                {
                    var hero = level.hero;
                    var platformMovement = level.heroMove;
                    if (hero.collisionRect.Intersects(parent.definedRectangles[0]))
                    {
                        // isGrappling is true when the carried Spiderguy is grappling. In that case
                        // the hero keeps flying and is not grounded.
                        var isGrappling = false;
                        var carryingSprite = level.heroMove.CarryingSprite;
                        if (carryingSprite != null && carryingSprite.spriteID == "Spiderguy")
                        {
                            var spiderguyMovement =
                                carryingSprite.MustGetAnimator<GunnerSpiderguyMovement>();
                            isGrappling = spiderguyMovement.IsGrappling;
                        }

                        // Entry effects run once per visit; heroIsInside is cleared on leaving.
                        if (!heroIsInside)
                        {
                            heroIsInside = true;
                            if (!isGrappling)
                            {
                                platformMovement.CanFly = false;
                            }

                            platformMovement.self.GetAnimator<HeroIgniteMovement>()?.Extinguish();
                        }

                        // The splash point leads the hero by four times its recent movement:
                        // EarlierY 50 and EarliestY 48 add 8 to splashY.
                        var centerX = hero.collisionRect.Center.X + (hero.EarlierX - hero.EarliestX) * 4;
                        var splashY = hero.collisionRect.Y - 3 + (hero.EarlierY - hero.EarliestY) * 4;
                        // Unlike WaterfallArea there is no tick check, so two splashes spawn on
                        // every update. splashesCreated alternates, so the first splash of each
                        // pair has its offset negated.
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
                            // When the pool hands back no sprite, that splash is simply skipped.
                            if (maybeSprite.HasValue)
                            {
                                var value = maybeSprite.Value;
                                value.IsFlipped = Utility.Randomize(1f) < 0.5f;
                                value.Animator.PlayAnimation(Utility.Randomize(2));
                            }
                        }

                        var currentAnimation = platformMovement.animator.CurrentAnimation;
                        // fallAnims is 31, 3, 7 and 70; frame 3 or later of any animation also
                        // counts.
                        var shouldSplash = Array.IndexOf(fallAnims, currentAnimation) >= 0 ||
                                    platformMovement.animator.CurrentFrame >= 3;
                        if (platformMovement != null && platformMovement.IsFlying && shouldSplash)
                        {
                            if (!isGrappling)
                            {
                                // A knock-down drops the carried item, stops flight, sets force 2
                                // and a gravity adjustment of 0.06, and spawns a wing splash at
                                // the hero's centre. The sound plays only if the camera sees the
                                // waterfall.
                                platformMovement.PlayerGravity.force = 2f;
                                platformMovement.DropItem();
                                platformMovement.IsFlying = false;
                                if (level.cam.IsInCurrentView(parent.X, parent.Y))
                                {
                                    AudioManager.PlaySound("WaterfallRepeatableSplash", "splash");
                                }

                                var heroCenter = hero.collisionRect.Center;
                                wingSplashes.PlaceParticle(heroCenter, level.spriteLayer);
                                platformMovement.gravity.GravityAdjustment = 0.06f;
                                return;
                            }
                        }
                    }
                    else if (heroIsInside)
                    {
                        heroIsInside = false;
                        // Flight is restored on leaving, even when entry left it on for grappling.
                        platformMovement.CanFly = true;
                    }
                }
            }
        }

        private static int[] fallAnims = {31, 3, 7, 70};

        private readonly Pool<ReuseSprite> splashes;

        private readonly Pool<ReuseSprite> wingSplashes;

        private int offsetY;

        private int splashesCreated;

        private bool heroIsInside;
    }
}
