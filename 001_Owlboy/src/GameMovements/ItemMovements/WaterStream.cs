/*
 * Turns the first defined rectangle into a water zone. Each update it calls Submerge on every
 * submergable interactor that newly overlaps the zone and spawns splash particles around a
 * randomly chosen submerged one. It drops at most one tracked item per update, calling Emerge when
 * that item has left the zone. Splash sprites come from two shared pools and hand themselves back
 * when destroyed.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.ItemMovements
{
    public class WaterStream : SpriteAnimator
    {
        /// <summary>
        /// Static, so every stream places splashes through the same pools; each constructor
        /// replaces them with new pools of 10 overlay splashes and 60 small splashes.
        /// </summary>
        private static Pool<SplashParticle> overlaySplashes;
        private static Pool<SplashParticle> splashes;

        /// <summary>
        /// Items currently submerged; membership stops Submerge being called twice for the same
        /// item.
        /// </summary>
        private List<ISubmergable> submergableList;

        public WaterStream(Level level, TextureSprite self) : base(level, self)
        {
            if (self.definedRectangles == null)
            {
                throw new ArgumentException("Add defined rect to water stream");
            }
            submergableList = new List<ISubmergable>();
            splashes = new Pool<SplashParticle>(60, CreateSplashParticle);
            overlaySplashes = new Pool<SplashParticle>(10, CreateOverlaySplash);
        }

        public override void Update(Sprite parent)
        {
            var submergableSprites = level.Interactors.Are<ISubmergable>();
            foreach (var submergable in submergableSprites)
            {
                if (!submergableList.Contains(submergable)
                    && submergable.self.collisionRect.Intersects(self.definedRectangles[0])
                    && !submergable.self.ShouldDelete())
                {
                    submergable.Submerge();
                    submergableList.Add(submergable);
                }
            }
            var xAmount = submergableList.Count;
            if (xAmount > 0)
            {
                var submergedSprite = submergableList[Utility.Randomize(xAmount)];
                var submerged = submergedSprite.self;
                // Splash height is the top of the collision rect minus 3, shifted by four times
                // EarlierY minus EarliestY; a top of 100 with a difference of 2 gives 105.
                var splashYOffset = submerged.collisionRect.Y - 3
                                    + ((submerged.EarlierY - submerged.EarliestY) * 4);
                var splashX = submerged.collisionRect.Center.X
                                             + ((submerged.EarlierX - submerged.EarliestX) * 4);
                for (int i = 0; i < 2; i++)
                {
                    // The two small splashes are mirrored: the second uses the negated random
                    // offset, so they land up to 12 pixels either side of splashX plus 2, each
                    // with 0 to 2 subtracted from Y.
                    var rand = Utility.Randomize(12);
                    if (i == 1)
                        rand *= -1;
                    var splashRandomX = splashX + 2 + rand;
                    var splashY = splashYOffset - _spriteHandler.RandomGenerator.Next(3);
                    // Small splashes spawn only on ticks divisible by 3, and the overlay only on
                    // ticks divisible by 10, which limits the rate.
                    if (level.ticks % 3 == 0)
                    {
                        splashes.PlaceParticle(splashRandomX, splashY, self.Layer);
                    }
                }
                if (level.ticks % 10 == 0)
                {
                    overlaySplashes.PlaceParticle(splashX, splashYOffset, self.Layer);
                }
                foreach (var submergable in submergableList)
                {
                    if (!submergable.self.collisionRect.Intersects(self.definedRectangles[0]))
                    {
                        submergable.Emerge();
                        submergableList.Remove(submergable);
                        // The break is needed because removing from the list during foreach would
                        // break the enumeration; the remaining items are checked on later updates.
                        // An item marked for deletion is dropped without Emerge.
                        break;
                    }
                    if (submergable.self.ShouldDelete())
                    {
                        submergableList.Remove(submergable);
                        break;
                    }
                }
            }
            base.Update(parent);
        }

        /// <summary>
        /// Builds one pooled splash: a sprite with a single animation, a FadeOutAndDestroy mover
        /// that ends it, and a SplashParticle tied to the given pool so that destruction returns it
        /// there.
        /// </summary>
        private SplashParticle Splash(string tex, int w, int h, float alpha, int frames, int repeat, float fade,
            Pool<SplashParticle> pool)
        {
            var sprSplash = new TextureSprite(_spriteHandler, tex, w, h);
            sprSplash.setOriginMiddle();
            sprSplash.Alpha = alpha;
            sprSplash.UpdateOffscreen = true;
            sprSplash.SendToFront = true;
            sprSplash.LoadTexture();
            var anim = new TextureSpriteAnimator(level, sprSplash, 1);
            for (var i = 0; i < 1; i++)
            {
                anim.setAnimationDetails(i, frames, repeat, 0, 0.065f);
            }
            sprSplash.AddAnimator(anim);
            var movement = new FadeOutAndDestroy(level.sprites, fade, sprSplash);
            movement.active = true;
            sprSplash.SpriteAnimators.Add(movement);
            sprSplash.spriteID = "splashParticle" + GameInfo.UniqueSpriteId;
            var splashParticle = new SplashParticle(level, sprSplash, pool);
            sprSplash.AddAnimator(splashParticle);

            return splashParticle;
        }

        private SplashParticle CreateOverlaySplash(Pool<SplashParticle> pool)
        {
            return Splash("Levels\\Level2\\water-splash-overlay", 47, 29, 0.5f, 2, -1, 0.15f, pool);
        }

        private SplashParticle CreateSplashParticle(Pool<SplashParticle> pool)
        {
            return Splash("Levels\\Level2\\water-splash", 19, 19, 0.8f, 9, 0, 0.01f, pool);
        }
    }

    /// <summary>
    /// Hands its splash sprite back to the pool when destroyed; Place revives the sprite, resets
    /// its fade and restarts animation 0 for reuse.
    /// </summary>
    public class SplashParticle : SpriteAnimator, IRecycler
    {
        private readonly Pool<SplashParticle> pool;

        public SplashParticle(Level level, TextureSprite self, Pool<SplashParticle> pool) : base(level, self)
        {
            this.pool = pool;
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }

        public void Requeue()
        {
            pool.Requeue(this);
        }

        public void Place()
        {
            self.Recover();
            self.MustGetAnimator<FadeOutAndDestroy>().Reset();
            self.MustGetAnimator<TextureSpriteAnimator>().PlayAnimation(0, true);
        }
    }
}
