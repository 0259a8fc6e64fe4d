/*
 * Builds and hands out pooled, short-lived visual effects for a level: dust, smoke, flares,
 * explosions, debris and pixel sprays. The constructor creates one pool per effect kind. Each pool
 * gets a Premake method that builds a sprite once, with its animators already attached. The public
 * Create methods take a sprite from a pool with PlaceParticle and reset only per-use values such
 * as speed, scale, tint, angle and fade rate, mostly through SetMovementBeforeUse and
 * SetPhysicalParticleMovementBeforeUse. Those helpers find the animators the Premake step added,
 * so each Premake and the Create method that uses its pool have to agree on which animators exist.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements
{
    /// <summary>
    /// One instance serves one Level, held in the readonly level field. Every Premake method builds
    /// its sprites against that level and its sprite lists, and pool capacities are fixed by the
    /// constructor calls below.
    /// </summary>
    public class EffectCreator
    {
        readonly Level level;
        /// <summary>
        /// Pools below are filled by the Premake method of the same theme. The Create methods look
        /// up animators on their sprites by type, so a pool's builder and its users must stay in
        /// step.
        /// </summary>
        private readonly Pool<ReuseSprite> randomizedFlares;
        private readonly Pool<ReuseSprite> flares;
        private readonly Pool<ReuseSprite> hitlines;
        private readonly Pool<ReuseSprite> landingDusts;
        private readonly Pool<ReuseSprite> pickupEffects;
        private readonly Pool<ReuseSprite> itemParticleEffects;
        private readonly Pool<ReuseSprite> smallItemParticleEffects;
        private readonly Pool<ReuseSprite> hitSteams;
        private readonly Pool<ReuseSprite> bulletRichochets;
        private readonly Pool<ReuseSprite> bigExplosions;
        private readonly Pool<ReuseSprite> explosionDust;
        private readonly Pool<ReuseSprite> explodeSequences;
        private readonly Pool<ReuseSprite> lavaSplashes;
        private readonly Pool<ReuseSprite> explosionClouds;
        private readonly Pool<ReuseSprite> smokes;
        private readonly Pool<ReuseSprite> centeredExplosions;
        private readonly Pool<ReuseSprite> smallColorfulExplosions;
        /// <summary>
        /// Not readonly because PrepareSmallExplosions and PrepareSmallSmokes are public and assign
        /// these two fields. Both fields point at pools held in level.sharedPools rather than in
        /// the pools dictionary.
        /// </summary>
        Pool<ReuseSprite> starExplosions;
        Pool<ReuseSprite> smallSmokes;
        private readonly Pool<ReuseSprite> woodDebris;
        private readonly Pool<ReuseSprite> pixels;
        private readonly Pool<ReuseSprite> convergeParticles;
        private readonly Pool<ReuseSprite> zoomoutPixels;
        private readonly Pool<ReuseSprite> whiteCircles;
        /// <summary>
        /// Public so code outside this class can place dust and bubble sprites directly. Dusts is
        /// also registered as "dusts" in the pools dictionary, but Bubbles is not.
        /// </summary>
        public readonly Pool<ReuseSprite> Dusts;
        public readonly Pool<ReuseSprite> Bubbles;
        /// <summary>
        /// Lazy pools are registered like the others, but RequestPool calls Prepare on them by
        /// name.
        /// </summary>
        LazyPool<ReuseSprite> fireExplosions;
        public readonly LazyPool<ReuseSprite> OwlTempleDebris;
        /// <summary>
        /// Maps names to pools for RequestPool. Only pools made through MakePool or MakeLazyPool
        /// are entered here. Bubbles and the shared small-explosion and small-smoke pools are
        /// absent.
        /// </summary>
        Dictionary<string, Pool<ReuseSprite>> pools;

        /// <summary>
        /// Creates a standalone, unpooled animated sprite whose width, height and frame count come
        /// from the info parsed out of sprName, so the name has to carry all three. The sprite is
        /// added to the layer on creation, because the last argument to CreateSprite is true.
        /// </summary>
        public static TextureSprite CreateSpriteAnimationEffect(Level level, string sprName, int x, int y, float frameDelay, NonNull<SpriteList> layer, float angle = 0, bool flipped = false, float fadeOut = 0f, bool destroyAtEnd = true, bool loop = false)
        {
            var info = sprName.AsSpriteInfo();
            int width = info.Width.Value;
            int height = info.Height.Value;
            int numFrames = info.Frames.Value;
            TextureSprite sprite = TextureSprite.CreateSprite(level, sprName, width, height, x, y, layer, true);
            sprite.angle = angle;
            sprite.IsFlipped = flipped;
            // The repeat count handed to the animator is -1 when looping and 0 when playing once.
            var totalLoop = loop ? -1 : 0;
            var animator = new TextureSpriteAnimator(level.sprites, 1);
            animator.setAnimationDetails(0, numFrames, totalLoop, 0, frameDelay);
            animator.active = true;
            // DestroyAfterAnimation is given the same animator that is attached at the end, so the
            // sprite is removed when that playback finishes. With loop true, the destroy step is
            // tied to an animation that repeats.
            if (destroyAtEnd)
            {
                var animDelete = new DestroyAfterAnimation(level.sprites, animator);
                sprite.AddAnimator(animDelete);
            }
            // A zero or negative fadeOut adds no fade. Any positive value adds a
            // FadeOutAndDestroy, which can run alongside the end-of-animation removal.
            if (fadeOut > 0)
            {
                FadeOutAndDestroy fadeDeleteAnim = new FadeOutAndDestroy(level.sprites, fadeOut, sprite);
                sprite.AddAnimator(fadeDeleteAnim);
            }
            sprite.AddAnimator(animator);
            return sprite;
        }

        /// <summary>
        /// Pools are created with fixed capacities. For example, pixels, convergeParticles and
        /// zoomoutPixels get 100 each, while dusts and woodDebris get 50. The name strings passed
        /// to MakePool are the keys RequestPool accepts.
        /// </summary>
        public EffectCreator(Level level)
        {
            this.level = level;
            this.pools = new Dictionary<string, Pool<ReuseSprite>>();
            // Built directly instead of through MakePool, so "bubbles" is not a key in pools, and
            // RequestPool cannot reach it.
            this.Bubbles = new Pool<ReuseSprite>(10, PremakeBubble);

           randomizedFlares = MakePool("randomizedFlares", 20, PremakeRandomizedFlare);
           flares = MakePool("flares", 10, PremakeFlares);
            Dusts = MakePool("dusts", 50, InternalPremakeDust);
            hitlines = MakePool("hitlines", 10, PremakeHitlines);
            landingDusts = MakePool("landingDusts", 10, PremakeLandingDust);
            pickupEffects = MakePool("pickupEffects", 5, PremakePickupEffect);
            itemParticleEffects = MakePool("itemParticleEffects", 10, PremakeItemParticleEffect);
            smallItemParticleEffects = MakePool("smallItemParticleEffects", 30, PremakeSmallItemParticleEffect);
            hitSteams = MakePool("hitSteams", 25, PremakeHitSteam);
           bulletRichochets = MakePool("bulletRichochets", 10, PremakeBulletRicochet);
            bigExplosions = MakePool("bigExplosions", 10, PremakeBigExplosion);
            explosionDust = MakePool("explosionDust", 25, PremakeExplosionDust);
            explodeSequences = MakePool("explodeSequences", 2, PremakeExplodeSequence);
            lavaSplashes = MakePool("lavaSplashes", 10, PremakeLavaSplash);
           explosionClouds = MakePool("explosionClouds", 10, PremakeExplosionCloud);
            smokes = MakePool("smokes", 30, PremakeSmoke);
            centeredExplosions = MakePool("centeredExplosions", 30, PremakeCenteredExplosion);
            smallColorfulExplosions = MakePool("smallColorfulExplosions", 10, PremakeSmallColorfulExplosion);
           woodDebris = MakePool("woodDebris", 50, PremakeWoodDebris);
            pixels = MakePool("pixels", 100, PremakePixels);
            convergeParticles = MakePool("convergeParticles", 100, PremakeConvergeParticles);
            zoomoutPixels = MakePool("zoomoutPixels", 100, PremakeZoomoutPixels);
            whiteCircles = MakePool("whiteCircles", 10, PremakeWhiteCircle);
            // These calls go through level.sharedPools under fixed names and also store the result
            // in starExplosions and smallSmokes. CreateSmallExplosion and CreateSmallSmoke read
            // those fields, so they rely on the constructor having run these lines.
            PrepareSmallExplosions(30);
            PrepareSmallSmokes(25);
            // The lazy pools are registered after the eager ones. Registration order does not
            // matter, because names are unique.
            fireExplosions = MakeLazyPool("fireExplosions", 10, PremakeFireExplosions);
            OwlTempleDebris = MakeLazyPool("owlTempleDebris", 10, PremakeOwlTempleDebris);
        }

        /// <summary>
        /// Stores the pool under poolName, replacing any earlier pool with the same key, and
        /// returns it so the caller can also keep a typed field.
        /// </summary>
        Pool<ReuseSprite> MakePool(string poolName, int amount, Func<Pool<ReuseSprite>, ReuseSprite> creationFunction)
        {
            var pool = new Pool<ReuseSprite>(amount, creationFunction);
            pools[poolName] = pool;
            return pool;
        }

        /// <summary>
        /// Same as MakePool for a LazyPool. The dictionary holds it as a Pool, and RequestPool
        /// tells it apart again with a type test.
        /// </summary>
        LazyPool<ReuseSprite> MakeLazyPool(string poolName, int amount, Func<Pool<ReuseSprite>, ReuseSprite> creationFunction)
        {
            var pool = new LazyPool<ReuseSprite>(amount, creationFunction);
            pools[poolName] = pool;
            return pool;
        }

        /// <summary>
        /// Calls Prepare when the named pool is a LazyPool; for example, "fireExplosions" or
        /// "owlTempleDebris". Names of eager pools are accepted and do nothing. A name never
        /// registered, such as "bubbles", makes the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void RequestPool(string poolName)
        {
            if (pools[poolName] is LazyPool<ReuseSprite> lazyPool)
                lazyPool.Prepare();
        }

        #region Premake
        /// <summary>
        /// Each Bubbles sprite has an 11x11 frame, a centred origin and a PoisonBubble animator. No
        /// fade or movement is added here.
        /// </summary>
        private ReuseSprite PremakeBubble(Pool<ReuseSprite> pool)
        {
            var bubble = new ReuseSprite(level, pool, "Effects\\popBubble_11x11_strip9", 11, 11);
            bubble.setOriginMiddle();
            bubble.AddAnimator(new PoisonBubble(level, bubble));
            return bubble;
        }

        /// <summary>
        /// zOrder int.MaxValue puts pixels above every other depth. The movement starts at friction
        /// 0.05 on x, 0 on y and gravity 0.005. When a caller passes gravity -1 to
        /// SetMovementBeforeUse, the 0.005 gravity is kept while friction is overwritten. The fade
        /// is built with a rate of 0, and SetMovementBeforeUse replaces that rate on each use.
        /// </summary>
        private ReuseSprite PremakePixels(Pool<ReuseSprite> pool)
        {
            var pixel = new ReuseSprite(level, pool, "whitePixel", 1, 1);
            pixel.setOriginMiddle();
            pixel.zOrder = int.MaxValue;
            CreateParticle(pixel, 0.05f, 0, 0.005f);
            pixel.AddAnimators(new DeleteOffScreen(level, pixel), new FadeOutAndDestroy(level, pixel, 0));
            return pixel;
        }

        /// <summary>
        /// AcceleratedMovement starts with all zeros. CreatePixelConvergeEffect writes its angle,
        /// accel and maxSpeed on every use, so the sprite only moves once that call has run.
        /// </summary>
        private ReuseSprite PremakeConvergeParticles(Pool<ReuseSprite> pool)
        {
            var particle = new ReuseSprite(level, pool, "spr_whitePixel_2x2", 2, 2);
            particle.setOriginMiddle();
            particle.AddAnimator(new AcceleratedMovement(level, particle, 0, 0, 0, 0));
            particle.AddAnimator(new FadeOutAndDestroy(level.sprites, 0, particle, false));
            particle.AddAnimator(new FadeIn(level, particle, 0.1f));
            particle.AddAnimator(new DeleteOffScreen(level, particle));
            particle.zOrder = 200001;
            return particle;
        }

        /// <summary>
        /// The random scale of 1 to 2 set here applies only until the first use.
        /// CreatePixelZoomoutEffect sets the scale again, and also the zoom delay and speed, each
        /// time.
        /// </summary>
        private ReuseSprite PremakeZoomoutPixels(Pool<ReuseSprite> pool)
        {
            var pixel = new ReuseSprite(level, pool, "spr_whitePixel_2x2", 2, 2);
            pixel.setOriginMiddle();
            pixel.SetScale(1 + Utility.Random(1));
            pixel.zOrder = 200001;
            CreateParticle(pixel, 0, 0, 0.05f);
            var animator = new OldZoomOutAndDestroy(level, pixel, 0)
            {
                ZoomOutDelay = 0
            };
            var animDelete = new DeleteOffScreen(level, pixel);
            pixel.AddAnimators(animDelete, animator);
            return pixel;
        }

        /// <summary>
        /// A 64x64 circle centred on its position, drawn at zOrder 200000 with a fade rate of 0.05.
        /// The only per-use setting is the scale passed to CreateWhiteCircleEffect.
        /// </summary>
        private ReuseSprite PremakeWhiteCircle(Pool<ReuseSprite> pool)
        {
            var circle = new ReuseSprite(level, pool, "sprWhiteCircle_64x64", 64, 64);
            circle.setOriginMiddle();
            circle.zOrder = 200000;
            FadeOutAndDestroy fadeDeleteAnim = new FadeOutAndDestroy(level.sprites, .05f, circle, false);
            circle.AddAnimator(fadeDeleteAnim);
            return circle;
        }

        /// <summary>
        /// Rounding a random value up to 1 gives 0 or 1, so each pooled sprite gets one of the two
        /// line textures and a pool holds a mix of both lengths.
        /// </summary>
        private ReuseSprite PremakeHitlines(Pool<ReuseSprite> pool)
        {
            var randValue = Utility.Round(Utility.Randomize(1f));
            ReuseSprite reuseSprite;
            if (randValue == 0)
            {
                reuseSprite = new ReuseSprite(level, pool, "Effects\\deathLine_4x250", 4, 250);
                // The origin sits at x 2 on the bottom row of the 4x250 frame. The line therefore
                // turns around its base when CreateHitLines sets the angle.
                reuseSprite.origin = new Vector2(2, 250);
            }
            else
            {
                reuseSprite = new ReuseSprite(level, pool, "Effects\\deathLine_5x142", 5, 142);
                reuseSprite.origin = new Vector2(2, 142);
            }
            // Only a DestroyAfterTicks with 2 is attached. There is no movement or frame
            // animation, so the line stays where it is placed until removed.
            reuseSprite.AddAnimator(new DestroyAfterTicks(level, 2));
            return reuseSprite;
        }

        /// <summary>
        /// The flip, chosen about half the time by Randomize(2) == 0, and the frame delay of 0.1 to
        /// 0.12 are picked once when the sprite is built. CreateItemPickupEffect does not reset
        /// them, so a reused sprite keeps them.
        /// </summary>
        private ReuseSprite PremakePickupEffect(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "sprItemEffect_80x84", 80, 84);
            reuseSprite.setOriginMiddle();
            reuseSprite.zOrder = 10000000;
            reuseSprite.IsFlipped = Utility.Randomize(2) == 0;
            reuseSprite.AddAnimator(new LightweightAnimator(level, reuseSprite, 13, 0.1f + Utility.Randomize(.02f)));
            return reuseSprite;
        }

        private ReuseSprite PremakeItemParticleEffect(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "Effects\\glowParticles_28x65_strip10", 28, 65);
            // In the 28x65 frame, origin (14, 52) is horizontally centred and near the bottom. The
            // placement point therefore marks the glow's lower part rather than its middle.
            reuseSprite.SetOrigin(14, 52);
            reuseSprite.zOrder = 10000000;
            reuseSprite.IsFlipped = Utility.Randomize(2) == 0;
            reuseSprite.AddAnimator(new LightweightAnimator(level, reuseSprite, 10, 0.06f + Utility.Randomize(.04f)));
            return reuseSprite;
        }

        private ReuseSprite PremakeSmallItemParticleEffect(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "Effects\\sprPickupGlow_9x13_strip7", 9, 13);
            // In a 9x13 frame, origin (4, 12) is the bottom centre. Frame delay is 0.06 to 0.1 and
            // is chosen once per pooled sprite.
            reuseSprite.SetOrigin(4, 12);
            reuseSprite.zOrder = 10000000;
            reuseSprite.IsFlipped = Utility.Randomize(2) == 0;
            reuseSprite.AddAnimator(new LightweightAnimator(level, reuseSprite, 7, 0.06f + Utility.Randomize(.04f)));
            return reuseSprite;
        }

        /// <summary>
        /// An 8-frame animation at 0.05 with a SendFront animator. No movement is attached, so the
        /// sprite stays where CreateBulletRicochet places it.
        /// </summary>
        private ReuseSprite PremakeBulletRicochet(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "sprReflect_16x16_strip8", 16, 16);
            reuseSprite.setOriginMiddle();
            var animEffect = new LightweightAnimator(level, reuseSprite, 8, 0.05f);
            var sendFront = new SendFront(level.sprites, reuseSprite);
            reuseSprite.AddAnimators(animEffect, sendFront);
            return reuseSprite;
        }

        /// <summary>
        /// With a bottom origin, the placement point is the flame's base. The flip (Randomize(100)
        /// &lt; 50), scale (0.75 to 1.0) and frame delay (0.08 to 0.12) are fixed for the sprite's
        /// time in the pool.
        /// </summary>
        private ReuseSprite PremakeFireExplosions(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "Effects\\Explosions\\flameExplode_39x77_strip15", 39, 77);
            reuseSprite.setOriginBottom();
            reuseSprite.IsFlipped = Utility.Randomize(100) < 50;
            reuseSprite.SetScale(0.75f + Utility.Randomize(0.25f));
            var animEffect = new LightweightAnimator(level, reuseSprite, 15, 0.08f + Utility.Randomize(0.04f));
            var sendFront = new SendFront(level.sprites, reuseSprite);
            reuseSprite.AddAnimators(animEffect, sendFront);
            return reuseSprite;
        }

        /// <summary>
        /// The carrier sprite is hidden, so anything visible from an explode sequence comes from
        /// its ExplodeSequenceMovement animator. The pool for these is created with 2.
        /// </summary>
        private ReuseSprite PremakeExplodeSequence(Pool<ReuseSprite> pool)
        {
            var dummy = new ReuseSprite(level, pool, "sprite", 32, 32)
            {
                Visible = false
            };
            dummy.AddAnimator(new ExplodeSequenceMovement(level, dummy));
            return dummy;
        }

        private ReuseSprite PremakeExplosionDust(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "Effects\\explosionDust_85x85_strip7", 85, 85);
            reuseSprite.setOriginMiddle();
            reuseSprite.AddAnimator(new LightweightAnimator(level, reuseSprite, 7, 0.08f));
            reuseSprite.zOrder = 999999;
            // Randomize(360) is taken as degrees and converted, so each pooled dust sprite keeps
            // one random rotation between 0 and 360 degrees.
            reuseSprite.angle = Utility.ToRadians(Utility.Randomize(360));
            return reuseSprite;
        }

        private ReuseSprite PremakeBigExplosion(Pool<ReuseSprite> pool)
        {
            // Active is set to true on the sprite when it is built. The ExplosionBigMovement
            // animator takes level.sprites rather than the level.
            var reuseSprite = new ReuseSprite(level, pool, "explosion_big", 85, 85);
            reuseSprite.setOriginMiddle();
            reuseSprite.AddAnimator(new ExplosionBigMovement(level.sprites, reuseSprite));
            reuseSprite.Active = true;
            reuseSprite.zOrder = 999999;
            return reuseSprite;
        }

        private ReuseSprite PremakeLandingDust(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "sprLandingDust_79x50_strip8", 79, 50);
            // UpdateOffscreen lets the animation and the 0.015 fade keep running while the sprite
            // is outside the view.
            reuseSprite.UpdateOffscreen = true;
            reuseSprite.setOriginBottom();
            reuseSprite.AddAnimator(new LightweightAnimator(level, reuseSprite, 8, 0.12f));
            reuseSprite.AddAnimator(new FadeOutAndDestroy(level, reuseSprite, 0.015f, 0));
            return reuseSprite;
        }

        /// <summary>
        /// Built with a ParticleMovement, which CreateFlairEffect reads by type to set gravity 0 on
        /// each use. DeleteOffScreen removes flares that leave the view.
        /// </summary>
        private ReuseSprite PremakeFlares(Pool<ReuseSprite> pool)
        {
            var flare = new ReuseSprite(level, pool, "Effects\\flair_35x37_strip13", 35, 37);
            flare.setOriginMiddle();
            var animator = new LightweightAnimator(level, flare, 13, 0.06f + Utility.Randomize(0.04f), false, false);
            flare.AddAnimator(animator);
            var fadeDeleteAnim = new FadeOutAndDestroy(level, flare, 0.05f, 30, false);
            flare.AddAnimator(fadeDeleteAnim);
            flare.zOrder = 300001;
            var moveAnim = new ParticleMovement(level.sprites, flare);
            flare.AddAnimator(moveAnim);
            flare.AddAnimator(new DeleteOffScreen(level, flare));
            return flare;
        }

        /// <summary>
        /// Randomize(6) is used with the integer cases 0 to 5, so every draw sets one of the six
        /// frame sizes. For example, case 3 gives width 23, height 11 and 12 frames.
        /// </summary>
        private ReuseSprite PremakeRandomizedFlare(Pool<ReuseSprite> pool)
        {
            int frameWidth = 0, frameHeight = 0, frameTotal = 0;
            var randOption = Utility.Randomize(6);
            switch (randOption)
            {
                case 0:
                    frameWidth = 12;
                    frameHeight = 14;
                    frameTotal = 12;
                    break;

                case 1:
                    frameWidth = 14;
                    frameHeight = 11;
                    frameTotal = 7;
                    break;

                case 2:
                    frameWidth = 15;
                    frameHeight = 11;
                    frameTotal = 11;
                    break;

                case 3:
                    frameWidth = 23;
                    frameHeight = 11;
                    frameTotal = 12;
                    break;

                case 4:
                    frameWidth = 7;
                    frameHeight = 4;
                    frameTotal = 6;
                    break;

                case 5:
                    frameWidth = 7;
                    frameHeight = 7;
                    frameTotal = 9;
                    break;
            }
            // The path is built from the chosen numbers. Case 3, for example, gives
            // "Effects\\Flairs\\23x11_strip12", so texture files must follow this name pattern.
            var flareTexture = "Effects\\Flairs\\" + frameWidth + "x" + frameHeight + "_strip" + frameTotal;
            var flare = new ReuseSprite(level, pool, flareTexture, frameWidth, frameHeight);
            flare.setOriginMiddle();
            // Randomize(4) gives an integer, so the flare is turned by 0, 90, 180 or 270 degrees.
            // This gives one texture four orientations.
            flare.angle = Geometry.Rad(Utility.Randomize(4) * 90);
            var delay = 0.04f + Utility.Randomize(0.02f);
            flare.AddAnimator(new LightweightAnimator(level, flare, frameTotal, delay));
            return flare;
        }

        /// <summary>
        /// Both explosion pools use the same 110x125 texture. The only difference is the Small flag
        /// on ExplosionCentered in the smallColorful version.
        /// </summary>
        private ReuseSprite PremakeCenteredExplosion(Pool<ReuseSprite> pool)
        {
            var explo = new ReuseSprite(level, pool, "Effects\\explosionPart1_110x125_strip10", 110, 125);
            explo.AddAnimator(new ExplosionCentered(level, explo));
            return explo;
        }

        private ReuseSprite PremakeSmallColorfulExplosion(Pool<ReuseSprite> pool)
        {
            var explo = new ReuseSprite(level, pool, "Effects\\explosionPart1_110x125_strip10", 110, 125);
            explo.AddAnimator(new ExplosionCentered(level, explo) { Small = true });
            return explo;
        }

        /// <summary>
        /// Asks level.sharedPools for the pool named "smallExplosions", with PremakeStarExplosion
        /// as builder. The result is stored in starExplosions, which CreateSmallExplosion reads.
        /// </summary>
        public Pool<ReuseSprite> PrepareSmallExplosions(int capacity)
        {
            starExplosions = level.sharedPools.Get("smallExplosions", capacity, PremakeStarExplosion);
            return starExplosions;
        }

        /// <summary>
        /// Nothing is cached here. CreateMetalDebris and CreateMetalDebrisCircle fetch
        /// "metalDebris" by name, and in the shown code only this method registers it, so it has to
        /// run before them. The builder is taken from level.effects, not from this instance.
        /// </summary>
        public Pool<ReuseSprite> PrepareMetalDebris(int capacity)
        {
            return level.sharedPools.Get("metalDebris", capacity, level.effects.PremakeMetalDebris);
        }

        private ReuseSprite PremakeStarExplosion(Pool<ReuseSprite> pool)
        {
            var explo = new ReuseSprite(level, pool, "Effects\\Explosions\\explodeStar_128x128_strip2", 128, 128);
            explo.setOriginBottom();
            // The ExplosionSmall animator starts with angle 0 and -1. CreateSmallExplosion
            // overwrites dustAngle and hue on each use.
            explo.AddAnimator(new ExplosionSmall(level, explo, new Rad(0), -1));
            return explo;
        }

        public Pool<ReuseSprite> PrepareSmallSmokes(int capacity)
        {
            // Same pattern as PrepareSmallExplosions, for the shared "smallSmokes" pool that
            // CreateSmallSmoke reads through this field.
            smallSmokes = level.sharedPools.Get("smallSmokes", capacity, PremakeSmallSmoke);
            return smallSmokes;
        }

        private ReuseSprite PremakeSmallSmoke(Pool<ReuseSprite> pool)
        {
            var smoke = new ReuseSprite(level, pool, "Effects\\smallSmoke_11x10", 11, 10);
            smoke.setOriginMiddle();
            smoke.AddAnimator(new SmokeSmall(level, smoke));
            return smoke;
        }

        public void CreateSmallSmoke(Vector2 pos, SpriteList layer)
        {
            // No per-use settings are applied. The smoke's behaviour rests entirely on the
            // SmokeSmall animator attached in PremakeSmallSmoke.
            smallSmokes.PlaceParticle(pos, layer);
        }
        /// <summary>
        /// Public so PrepareMetalDebris can reach it through level.effects. Randomize(4) + 1 picks
        /// one of four numbered textures; for example, 3 gives "Destructables\\Debris\\Metal\\3".
        /// </summary>
        public ReuseSprite PremakeMetalDebris(Pool<ReuseSprite> pool)
        {
            var listpos = Utility.Randomize(4) + 1;
            var path = "Destructables\\Debris\\Metal\\" + listpos;
            var reuseSprite = new ReuseSprite(level, pool, path, 13, 17);
            // The 8x8 collision box is set before PremakePhysicalParticle, so RecalculateDetectors
            // in that method sees the final box.
            reuseSprite.SetCollisionDefinition(-4, -4, 8, 8);
            PremakePhysicalParticle(reuseSprite);
            reuseSprite.AddAnimator(new FadeOutAndDestroy(level, reuseSprite, 0.02f, 60, false));
            return reuseSprite;
        }

        private ReuseSprite PremakeOwlTempleDebris(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "Levels\\Level2\\sprRockRubble_36x33_strip3", 36, 33);
            // Randomize(3) gives 0, 1 or 2, so the source rectangle starts at x 0, 36 or 72. This
            // shows one of the three 36-pixel-wide rubble frames for the sprite's whole life.
            reuseSprite.SetSourceRectX(36 * Utility.Randomize(3));
            reuseSprite.SetCollisionDefinition(-10, -10, 20, 20);
            PremakePhysicalParticle(reuseSprite);
            reuseSprite.AddAnimator(new FadeOutAndDestroy(level, reuseSprite, 0.02f, 60, false));
            return reuseSprite;
        }

        private ReuseSprite PremakeWoodDebris(Pool<ReuseSprite> pool)
        {
            // The texture is a random entry from Sprites.WoodDebris, so a pool of 50 holds a mix.
            // Size comes from that entry rather than from numbers here.
            var debris = Sprites.WoodDebris.GetRandomItem();
            var reuseSprite = new ReuseSprite(level, pool, debris);
            reuseSprite.SetCollisionDefinition(-4, -4, 8, 8);
            // Built with zero speed. CreateWoodDebris sets the real launch speed and spin through
            // SetPhysicalParticleMovementBeforeUse on every use.
            var particleMovement = ParticleMovement.BouncerWithSpeed(level, reuseSprite, new Vector2());
            var fadeDeleteAnim = new FadeOutAndDestroy(level, reuseSprite, 0.02f, 120, false);
            reuseSprite.SetCollisionDefinition(-4, -4, 8, 8);
            reuseSprite.AddAnimators(particleMovement, fadeDeleteAnim);
            return reuseSprite;
        }

        private ReuseSprite PremakeSmoke(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(level, pool, "sprSmoke_37x25", 37, 25);
            reuseSprite.setOriginBottom();
            CreateParticle(reuseSprite, 0.05f, 0, 0.005f);
            var animLightweight = new LightweightAnimator(level, reuseSprite, 7, 0.12f, true, true);
            var fadeDeleteAnim = new FadeOutAndDestroy(level, reuseSprite, 0.01f + Utility.Randomize(0.02f));
            reuseSprite.AddAnimators(animLightweight, fadeDeleteAnim);
            // Runs after the animator is added so each pooled smoke starts on a random frame
            // instead of all moving in step. The fade rate of 0.01 to 0.03 is also chosen here,
            // once.
            animLightweight.SetRandomFrame();
            return reuseSprite;
        }

        private ReuseSprite PremakeLavaSplash(Pool<ReuseSprite> pool)
        {
            // CreateAnimated adds only a frame animator, so lava splashes have no movement or
            // fade. The frame delay is 0.08 to 0.1, chosen once.
            var splash = CreateAnimated(pool, "Effects\\lavaSplash_92x31_strip11", 92, 31, 11, 0.08f + Utility.Randomize(0.02f));
            splash.setOriginBottom();
            splash.zOrder = 10000000;
            return splash;
        }

        private ReuseSprite PremakeExplosionCloud(Pool<ReuseSprite> pool)
        {
            var explo = CreateAnimated(pool, "Effects\\explosionCloud_104x128_strip18", 104, 128, 19, 0.06f + Utility.Randomize(0.02f));
            // x 52 is the horizontal middle of the 104-wide frame. The cloud's y anchor is 78, not
            // the frame's centre.
            explo.origin = new Vector2(52, 78);
            explo.zOrder = 10000000;
            return explo;
        }

        /// <summary>
        /// Dust uses the smoke texture with a ParticleMovement and a looping animation from
        /// PremakeMovements. The fade with rate 0 added here is the one SetMovementBeforeUse later
        /// finds and adjusts, so it never adds a second fade.
        /// </summary>
        private ReuseSprite InternalPremakeDust(Pool<ReuseSprite> pool)
        {
            var dust = new ReuseSprite(level, pool, "sprSmoke_37x25", 37, 25);
            PremakeMovements(dust);
            dust.AddAnimator(new FadeOutAndDestroy(level, dust, 0));
            return dust;
        }

        /// <summary>
        /// Shared by the lava-splash and explosion-cloud builders: a sprite plus a
        /// LightweightAnimator for the given frame count and delay, with nothing else attached.
        /// </summary>
        private ReuseSprite CreateAnimated(Pool<ReuseSprite> pool, string texture, int width, int height, int frames, float animSpeed)
        {
            var ts = new ReuseSprite(level, pool, texture, width, height);
            ts.AddAnimator(new LightweightAnimator(level, ts, frames, animSpeed));
            return ts;
        }

        /// <summary>
        /// Dust movement starts with friction 0.05 on x, 0 on y and gravity 0.005, plus a 7-frame
        /// loop at 0.12 that starts on a random frame.
        /// </summary>
        private void PremakeMovements(ReuseSprite dust)
        {
            CreateParticle(dust, 0.05f, 0, 0.005f);
            PremakeAnims(dust, 7, 0.12f);
        }
        #endregion Premake

        /// <summary>
        /// Every pooled builder that needs plain drifting motion goes through here. The
        /// ParticleMovement it adds is what MustGetAnimator&lt;ParticleMovement&gt; finds later.
        /// </summary>
        private void CreateParticle(TextureSprite ts, float frictionX, float frictionY, float gravity = 0.05f)
        {
            ParticleMovement moveAnim = new ParticleMovement(level.sprites, ts);
            moveAnim.frictionX = frictionX;
            moveAnim.frictionY = frictionY;
            moveAnim.gravity = gravity;
            ts.AddAnimator(moveAnim);
        }

        /// <summary>
        /// The ParticleMovement is built with true and zero speeds, and its grav part handles
        /// falling and bouncing. grav.force is copied from vspeed, which is 0 at this point.
        /// SetPhysicalParticleMovementBeforeUse later sets it to the launch's vertical speed.
        /// </summary>
        private void PremakePhysicalParticle(TextureSprite ts)
        {
            ParticleMovement moveAnim = new ParticleMovement(level, ts, true, 0, 0);
            moveAnim.bounceFromGround = true;
            moveAnim.grav.active = true;
            // PullDelay and MaxPull are both set to 0.16 in one chained assignment.
            moveAnim.grav.PullDelay = moveAnim.grav.MaxPull = 0.16f;
            moveAnim.grav.force = moveAnim.vspeed;
            moveAnim.grav.FloatingPointPrecision = true;
            moveAnim.grav.Bounce = true;
            moveAnim.grav.RecalculateDetectors(ts);
            moveAnim.frictionX = 0.02f;
            // soundOnCollision is cleared so these debris sprites have no collision sound
            // attached.
            moveAnim.soundOnCollision = null;
            ts.AddAnimator(moveAnim);
        }

        /// <summary>
        /// Picks a random point in a square of side 2 * radius centred on (x, y). For example, x
        /// 50, y 80 and radius 10 give the rectangle (40, 70, 20, 20). It then sets a bottom origin
        /// and the movement.
        /// </summary>
        private void SetDustPropertiesBeforeUse(ReuseSprite rs, int x, int y, int radius, float minScale, float maxScale,
            float hspeed, float vspeed)
        {
            var sourceRect = new Rectangle(x - radius, y - radius, radius * 2, radius * 2);
            rs.SetPosition(Utility.RandomPosition(sourceRect));
            rs.setOriginBottom();
            SetMovementBeforeUse(rs, hspeed, vspeed, minScale, maxScale);
        }

        /// <summary>
        /// Requires a ParticleMovement on the sprite, because MustGetAnimator is used. Speeds and
        /// both frictions are always overwritten, and gravity is left alone when the argument is
        /// -1. For example, CreatePixelParticle passes -1 and keeps the 0.005 set by PremakePixels.
        /// </summary>
        private static void SetMovementBeforeUse(ReuseSprite dust, float hspeed = 0, float vspeed = 0,
            float minScale = 1, float maxScale = 1, float baseFade = 0.01f, float randFade = 0.02f,
            float frictionX = 0.05f, float frictionY = 0, float gravity = -1)
        {
            var moveAnim = dust.MustGetAnimator<ParticleMovement>();
            moveAnim.hspeed = hspeed;
            moveAnim.vspeed = vspeed;
            moveAnim.frictionX = frictionX;
            moveAnim.frictionY = frictionY;
            if (gravity != -1)
                moveAnim.gravity = gravity;
            // The scale is redrawn from minScale to maxScale. Callers that set a scale just before
            // this and pass 1 and 1 get the scale this line produces.
            dust.SetRandomScale(minScale, maxScale);

            // The fade rate is baseFade plus a random part up to randFade; with the defaults 0.01
            // and 0.02, it lands between 0.01 and 0.03.
            var fade = baseFade + Utility.Randomize(randFade);
            // An existing FadeOutAndDestroy is only given the new rate, and a new one is added
            // only when none exists. Reusing a sprite many times therefore never stacks fade
            // animators.
            var fadeDeleteAnim = dust.TryGetAnimator<FadeOutAndDestroy>();
            if (!fadeDeleteAnim.HasValue)
            {
                FadeOutAndDestroy animFade = new FadeOutAndDestroy(moveAnim.level, dust, fade);
                dust.AddAnimator(animFade);
            }
            else
                fadeDeleteAnim.Value.SetFadePerStep(fade);
        }

        /// <summary>
        /// The speed is baseSpeed plus a random extra up to speedOffset. For example, 3 and 2 give
        /// 3 to 5, which is turned into a vector along angle.
        /// </summary>
        private void SetPhysicalParticleMovementBeforeUse(TextureSprite ts, float baseSpeed, Rad angle, Rad rotateSpeed, float speedOffset = 0)
        {
            var particleMovement = ts.MustGetAnimator<ParticleMovement>();
            var speedVector = Geometry.ToVector(baseSpeed + Utility.Randomize(speedOffset), angle);
            particleMovement.hspeed = speedVector.X;
            particleMovement.vspeed = speedVector.Y;
            particleMovement.rotateSpeed = (float)rotateSpeed;
            // Copying the vertical speed into grav.force starts the gravity component at the
            // launch speed. The null check lets this run on sprites whose movement has no grav
            // part.
            if (particleMovement.grav != null)
                particleMovement.grav.force = speedVector.Y;
        }

        /// <summary>
        /// Gives baseAngle plus angleOffset, minus a random amount up to twice angleOffset. The
        /// result is therefore between baseAngle - offset and baseAngle + offset. For example, base
        /// 0 and offset 30 degrees give about -0.52 to 0.52 radians.
        /// </summary>
        private static Rad OffsetAngle(Rad baseAngle, Deg angleOffset)
        {
            return new Rad((float)(baseAngle + angleOffset.Rad - (angleOffset.Rad * 2).Randomize()));
        }

        /// <summary>
        /// Draws from the lazy fireExplosions pool. It returns null instead of an Option when no
        /// sprite is placed, so callers must check for null.
        /// </summary>
        public TextureSprite CreateFireExplosion(Vector2 pos, NonNull<SpriteList> layer)
        {
            var fire = fireExplosions.PlaceParticle(pos, layer);
            return fire.HasValue ? fire.Value : null;
        }

        /// <summary>
        /// Each flare is placed on a ring of radius offset around pos at a random angle. For
        /// example, offset 10 puts every flare 10 pixels from pos.
        /// </summary>
        public void CreateGreenFlairParticles(Vector2 pos, int amount, int offset, NonNull<SpriteList> layer, float hue = -1)
        {
            for (var i = 0; i < amount; i++)
            {
                Vector2 flarePos = pos + Geometry.ToVector(offset, Utility.ToRadians(Utility.Randomize(360)));
                var flare = randomizedFlares.PlaceParticle(flarePos, layer);
                // The loop stops at the first failed placement instead of trying the remaining
                // flares.
                if (!flare.HasValue)
                    break;
                var sprite = flare.Value;
                // Any hue above -1 only switches UseEffect on. The hue value itself is not passed
                // to the sprite here.
                if (hue > -1)
                    sprite.UseEffect = true;
            }
        }

        /// <summary>
        /// Scatters amount dust sprites over a square of side 2 * maxRadius around (x, y). For
        /// example, x 100 and maxRadius 10 give x positions from 90 up to 110.
        /// </summary>
        public void CreateDustEffect(int x, int y, int amount, int maxRadius, NonNull<SpriteList> explosionLayer)
        {
            for (var i = 0; i < amount; i++)
            {
                Vector2 dustPos = new Vector2(x - maxRadius + Utility.Randomize(maxRadius * 2), y - maxRadius + Utility.Randomize(maxRadius * 2));
                var dust = Dusts.PlaceParticle(dustPos, explosionLayer);
                if (dust.HasValue)
                {
                    var sprite = dust.Value;
                    sprite.setOriginBottom();
                    sprite.SetScale(1 + Utility.Randomize(1f));
                    // vspeed is negative, from -1 to -2, and hspeed runs from 2 down to -2. The
                    // movement call then applies gravity 0.001 and friction 0.05 on x.
                    var vspeed = -(1 + Utility.Randomize(1f));
                    var hspeed = 2 - Utility.Randomize(4f);
                    SetMovementBeforeUse(sprite, hspeed, vspeed, 1f, 1f, 0.01f, 0.02f, 0.05f, 0, 0.001f);
                }
            }
        }

        /// <summary>
        /// Places one dust at (x, y). The radius argument does not move the spawn point. Speeds are
        /// drawn between each min and max; with the defaults, vspeed goes from -1 toward -3 and
        /// hspeed from -2 toward 2. Returns null when no sprite is placed.
        /// </summary>
        public TextureSprite CreateDustEffect(int x, int y, int radius, NonNull<SpriteList> layer, float gravity = 0.005f, float minVSpeed = -1f, float maxVSpeed = -3f, float minHSpeed = -2, float maxHSpeed = 2, float minScale = 1f, float maxScale = 1f)
        {
            var dust = Dusts.PlaceParticle(x, y, layer);
            if (dust.HasValue)
            {
                var ts = dust.Value;
                var hspeed = minHSpeed + Utility.Randomize(maxHSpeed - minHSpeed);
                var vspeed = minVSpeed + Utility.Randomize(maxVSpeed - minVSpeed);
                ts.SetRandomScale(minScale, maxScale);
                ts.setOriginBottom();
                SetMovementBeforeUse(ts, hspeed, vspeed, minScale, maxScale, gravity: gravity);
                return ts;
            }
            return null;
        }

        /// <summary>
        /// A null layer means level.spriteLayer. Offsets are drawn up to x2 - x and y2 - y, so dust
        /// lands in the box from (x, y) toward (x2, y2). Each dust is placed by the single-dust
        /// overload with radius 20.
        /// </summary>
        public void CreateAreaExplosion(int amount, int x, int y, int x2, int y2, SpriteList layer = null)
        {
            if (layer == null)
                layer = level.spriteLayer;
            for (var i = 0; i < amount; i++)
            {
                var offsetX = Utility.Randomize(x2 - x);
                var offsetY = Utility.Randomize(y2 - y);
                CreateDustEffect(x + offsetX, y + offsetY, 20, layer);
            }
        }

        /// <summary>
        /// Spreads amount lines evenly around a random start angle. The step uses integer division,
        /// 360 / amount, so 4 gives 90 degrees and 7 gives 51, leaving a small gap. amount must not
        /// be zero, because the division runs before the loop.
        /// </summary>
        public void CreateHitLines(float x, float y, int amount)
        {
            var xAngle = Utility.ToRadians(Utility.Randomize(360));
            var diff = Geometry.Rad(360 / amount);
            for (var i = 0; i < amount; i++)
            {
                var flare = hitlines.PlaceParticle(x, y, level.spriteLayer);
                if (flare.HasValue)
                {
                    var sprite = flare.Value;
                    // Each line points opposite to the current angle. It is then moved 12 pixels
                    // at a right angle to it, so the lines ring the point instead of meeting at
                    // it.
                    sprite.angle = (xAngle - (float)Rad.Pi) - Geometry.Rad(0);
                    sprite.spriteID = xAngle.ToString();
                    Vector2 pos = new Vector2(sprite.X, sprite.Y);
                    Geometry.MoveInDirection(ref pos, 12, xAngle + (float)Rad.PiOverTwo);
                    sprite.SetPosition(pos);
                    // The angle only advances when a sprite was placed, so a failed placement
                    // leaves the next line on the same angle.
                    xAngle += diff;
                }
            }
        }

        public TextureSprite CreateFlairEffect(int x, int y, NonNull<SpriteList> layer)
        {
            var flare = flares.PlaceParticle(x, y, layer);
            if (flare.HasValue)
            {
                var sprite = flare.Value;
                // The angle is drawn from 80 to 100 degrees. Gravity is cleared on each use, which
                // overrides whatever the movement had from PremakeFlares.
                sprite.angle = Utility.ToRadians(80 + Utility.Randomize(20));

                var move = sprite.MustGetAnimator<ParticleMovement>();
                move.gravity = 0;

                return sprite;
            }
            return null;
        }

        public ReuseSprite CreateLandingDust(int x, int y, SpriteList layer = null)
        {
            // A null layer falls back to level.spriteLayer. The origin and angle are reset on each
            // reuse, and OrElse(null) makes the result null when no sprite was placed.
            SpriteList tryGetLayer = layer ?? level.spriteLayer;
            var reuseSpriteOption = landingDusts.PlaceParticle(x, y, tryGetLayer);
            var reuseSprite = reuseSpriteOption.OrElse(null);
            if (reuseSprite != null)
            {
                reuseSprite.setOriginBottom();
                reuseSprite.angle = 0;
            }
            return reuseSprite;
        }

        /// <summary>
        /// Returns null rather than an Option when the pool gives nothing. No per-use settings are
        /// applied, so the flip and speed come from the build step.
        /// </summary>
        public ReuseSprite CreateItemPickupEffect(int x, int y, SpriteList layer = null)
        {
            if (layer == null)
                layer = level.spriteLayer;
            var reuseSpriteOption = pickupEffects.PlaceParticle(x, y, layer);
            var reuseSprite = reuseSpriteOption.OrElse(null);
            return reuseSprite;
        }

        public ReuseSprite CreateItemParticleEffect(int x, int y)
        {
            var reuseSpriteOption = itemParticleEffects.PlaceParticle(x, y, level.spriteLayer);
            var reuseSprite = reuseSpriteOption.OrElse(null);
            return reuseSprite;
        }

        public ReuseSprite CreateSmallItemParticleEffect(int x, int y)
        {
            var reuseSpriteOption = smallItemParticleEffects.PlaceParticle(x, y, level.spriteLayer);
            var reuseSprite = reuseSpriteOption.OrElse(null);
            return reuseSprite;
        }

        /// <summary>
        /// The layer is chosen per iteration and falls back to level.spriteLayer. The angle is in
        /// radians, and angleOffset in degrees spreads it both ways through OffsetAngle.
        /// </summary>
        public void CreateHitSteamEffect(int x, int y, float angle, float angleOffset = 0, int amount = 1, int offsetX = 0,
            SpriteList layer = null, int zOrder = 99999, float animSpeed = -1)
        {
            for (var i = 0; i < amount; i++)
            {
                var tryGetLayer = layer ?? level.spriteLayer;
                var steamOption = hitSteams.PlaceParticle(x, y, tryGetLayer);
                if (steamOption.HasValue)
                {
                    var angleR = OffsetAngle(new Rad(angle), new Deg(angleOffset));
                    var reuseSprite = steamOption.Value;
                    // The origin is re-applied by sprite width, shifted along x by offsetX. For
                    // example, offsetX 5 on the 37-wide steam gives (42, 6). The 20-wide steam
                    // gets y 13 here, not the 6 set in PremakeHitSteam.
                    switch (reuseSprite.Width)
                    {
                        case 20:
                            reuseSprite.origin = new Vector2(20 + offsetX, 13);
                            break;
                        case 37:
                            reuseSprite.origin = new Vector2(37 + offsetX, 6);
                            break;
                        default:
                            reuseSprite.origin = new Vector2(39 + offsetX, 6);
                            break;
                    }
                    reuseSprite.angle = (float)angleR;
                    reuseSprite.zOrder = zOrder;
                    var anim = reuseSprite.MustGetAnimator<LightweightAnimator>();
                    // An animSpeed of -1 leaves the animator's speed as built. Any other value
                    // replaces it on the reused sprite.
                    if (animSpeed != -1)
                        anim.Speed = animSpeed;
                }
            }
        }

        public TextureSprite CreateBulletRicochet(int x, int y, float angle)
        {
            // The sound plays before the placement attempt, so it plays even when the pool yields
            // no sprite and null is returned.
            AudioManager.PlaySound("EffectCreatorBulletRicochet", "ricochet");
            var steamOption = bulletRichochets.PlaceParticle(x, y, level.spriteLayer);
            return steamOption.OrElse(null);
        }

        /// <summary>
        /// All work goes to CreateExplosionsWithCreator on level.spriteLayer with the given area
        /// and amount.
        /// </summary>
        public void CreateExplosions(string textureName, int texWidth, int texHeight, float x, float y, float width, float height, int amount)
        {
            CreateExplosionsWithCreator(x, y, width, height, amount, level.spriteLayer);
        }

        public void CreateExplosionsWithCreator(float x, float y, float width, float height, int amount, SpriteList layer = null)
        {
            for (var i = 0; i < amount; i++)
            {
                var tryGetLayer = layer ?? level.spriteLayer;
                // The sprite is first placed at (x, y), then moved to x plus the floor of a random
                // part of width, and likewise for y. For example, x 100 and width 40 give X from
                // 100 to 139.
                var bigExploOption = bigExplosions.PlaceParticle(x, y, tryGetLayer);
                if (bigExploOption.HasValue)
                {
                    var reuseSprite = bigExploOption.Value;
                    reuseSprite.X = (int)x + Utility.Floor(Utility.Randomize(width));
                    reuseSprite.Y = (int)y + Utility.Floor(Utility.Randomize(height));
                }
            }
        }

        /// <summary>
        /// Looks up layerName in level.layerDictionary. Each cloud is placed by PlaceParticle
        /// inside the given rectangle, then centred and put at zOrder 999999.
        /// </summary>
        public void CreateExplosionEffects(int x, int y, int width, int height, string layerName, int amount)
        {
            var areaRect = new Rectangle(x, y, width, height);
            var layer = level.layerDictionary[layerName];
            for (var i = 0; i < amount; i++)
            {
                var explosionOption = explosionClouds.PlaceParticle(areaRect, layer);
                if (explosionOption.HasValue)
                {
                    var sprite = explosionOption.Value;
                    sprite.setOriginMiddle();
                    sprite.zOrder = 999999;
                }
            }
        }

        /// <summary>
        /// Re-centres the origin and sets zOrder 999999 on every use, even though
        /// PremakeBigExplosion already did so. Returns null when no sprite is placed.
        /// </summary>
        public TextureSprite CreateExplosionEffect(float x, float y, NonNull<SpriteList> layer)
        {
            var loadedOption = bigExplosions.PlaceParticle(x, y, layer);
            if (loadedOption.HasValue)
            {
                var loaded = loadedOption.Value;
                loaded.setOriginMiddle();
                loaded.zOrder = 999999;
                return loaded;
            }
            return null;
        }

        public TextureSprite CreateExplosionEffect(Vector2 pos, NonNull<SpriteList> layer)
        {
            return CreateExplosionEffect(pos.X, pos.Y, layer);
        }

        public TextureSprite CreateExplosionDustEffect(float x, float y, NonNull<SpriteList> layer)
        {
            return explosionDust.PlaceParticle(x, y, layer).OrElse(null);
        }

        public TextureSprite CreateExplosionDustEffect(Vector2 pos, NonNull<SpriteList> layer)
        {
            return CreateExplosionDustEffect(pos.X, pos.Y, layer);
        }

        /// <summary>
        /// The result of PlaceParticle is dropped, so callers cannot tell whether a sequence
        /// started. The Vector2 overload truncates coordinates to int before delegating.
        /// </summary>
        public void CreateExplodeSequence(int x, int y, NonNull<SpriteList> layer)
        {
            explodeSequences.PlaceParticle(x, y, layer);
        }

        public void CreateExplodeSequence(Vector2 pos, NonNull<SpriteList> layer)
        {
            CreateExplodeSequence((int)pos.X, (int)pos.Y, layer);
        }

        public void CreateLavaSplash(Vector2 pos, NonNull<SpriteList> layer)
        {
            lavaSplashes.PlaceParticle(pos, layer);
        }

        public Option<ReuseSprite> CreateExplosionCloud(Vector2 pos, NonNull<SpriteList> layer)
        {
            return explosionClouds.PlaceParticle(pos, layer);
        }

        /// <summary>
        /// Uses the smokes pool, not Dusts, and places each sprite inside the given rectangle on
        /// level.spriteLayer. One scale is drawn from minScale to maxScale and passed as both
        /// bounds, so SetMovementBeforeUse keeps it. vspeed runs from 2 down to -2.
        /// </summary>
        public void CreateDustEffect(int x, int y, int width, int height, float minScale, float maxScale, int amount = 1)
        {
            for (var i = 0; i < amount; ++i)
            {
                var smokeOption = smokes.PlaceParticle(new Rectangle(x, y, width, height), level.spriteLayer);
                if (smokeOption.HasValue)
                {
                    var sprite = smokeOption.Value;
                    var scale = minScale + Utility.Randomize(maxScale - minScale);
                    sprite.SetScale(scale);
                    sprite.setOriginBottom();
                    var hspeed = -1f + Utility.Randomize(2f);
                    var vspeed = 2 - Utility.Randomize(4f);
                    SetMovementBeforeUse(sprite, hspeed, vspeed, scale, scale, 0.01f, 0.02f, 0.05f, gravity: 0.005f);
                }
            }
        }

        /// <summary>
        /// Plays the sound only when a sprite was placed and makeSound is true. A null tint becomes
        /// DefinedColors.ExplosionBlue. The tint and the sprite to destroy are handed to the
        /// ExplosionCentered animator that PremakeCenteredExplosion attached.
        /// </summary>
        public TextureSprite CreateExplosionCentered(Vector2 pos, NonNull<SpriteList> layer, Color? tint = null, TextureSprite sprToDestroy = null, bool makeSound = true)
        {
            var explosionOption = centeredExplosions.PlaceParticle(pos, layer);
            if (explosionOption.HasValue)
            {
                var sprite = explosionOption.Value;
                if (makeSound)
                    AudioManager.PlaySound("EffectCreatorCreateCenteredExplosion", "deathExplosion", 2f);
                if (tint == null)
                    tint = DefinedColors.ExplosionBlue;
                var explosionCenter = sprite.MustGetAnimator<ExplosionCentered>();
                explosionCenter.Tint = (Color)tint;
                explosionCenter.SprToDestroy = sprToDestroy;
                return sprite;
            }
            return null;
        }

        /// <summary>
        /// Relies on starExplosions set by PrepareSmallExplosions. dustAngle is converted with
        /// Parse.AsRad, and when the ExplosionSmall animator is missing the sprite is returned
        /// without those settings.
        /// </summary>
        public TextureSprite CreateSmallExplosion(Vector2 pos, NonNull<SpriteList> layer, float dustAngle = 0, float hue = -1)
        {
            var explosionOption = starExplosions.PlaceParticle(pos, layer);
            if (explosionOption.HasValue)
            {
                var explosion = explosionOption.Value.TryGetAnimator<ExplosionSmall>();
                if (explosion.HasValue)
                {
                    explosion.Value.dustAngle = Parse.AsRad(dustAngle);
                    explosion.Value.hue = hue;
                }
                return explosionOption.Value;
            }
            return null;
        }

        public void CreateSmallColorfulExplosion(Vector2 pos, NonNull<SpriteList> layer)
        {
            smallColorfulExplosions.PlaceParticle(pos, layer);
        }

        /// <summary>
        /// Needs the "metalDebris" pool from PrepareMetalDebris. angle and angleOffset are used as
        /// radians, and only for the spawn point, which lies radius away at angle ± angleOffset /
        /// 2. The launch direction is a separate random angle over the full circle, with speed
        /// baseSpeed to baseSpeed + speedOffset.
        /// </summary>
        public void CreateMetalDebris(int x, int y, SpriteList layer, float angleOffset, int amount = 1, float radius = 0, float angle = 0, float baseSpeed = 3, float speedOffset = 2, bool ignoreObstacles = false)
        {
            var pool = level.sharedPools.GetNamedPool("metalDebris");
            for (var i = 0; i < amount; i++)
            {
                var angleDebris = new Rad(angle - (angleOffset / 2) + Utility.Randomize(angleOffset));
                var debrisPos = new Vector2(x, y) + Geometry.ToVector(radius, angleDebris);
                var debrisOption = pool.PlaceParticle(debrisPos, layer);
                if (debrisOption.HasValue)
                {
                    var debris = debrisOption.Value;
                    // The spin is 10 minus a random value up to 20, so it ranges from about -10 to
                    // 10 and can turn either way.
                    SetPhysicalParticleMovementBeforeUse(debris, baseSpeed, new Rad(Utility.Randomize(MathHelper.TwoPi)), new Rad(10 - Utility.Randomize(20)), speedOffset);
                    // ignoreObstacles clears the gravity's obstacle list and turns off collision
                    // on both the gravity and the sprite. The debris then falls through scenery,
                    // while pooled sprites keep this change on later reuse unless something resets
                    // it.
                    if (ignoreObstacles)
                    {
                        var grav = debris.MustGetAnimator<Gravity>();
                        grav.ObstacleList = null;
                        grav.IgnoreCollisions = true;
                        debris.ObstacleEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Like CreateMetalDebris, but one random angle serves as both spawn direction and launch
        /// direction, so each piece flies outward from (x, y).
        /// </summary>
        public void CreateMetalDebrisCircle(int x, int y, NonNull<SpriteList> layer, int amount = 1, float radius = 0,
           float baseSpeed = 3, float speedOffset = 2)
        {
            var pool = level.sharedPools.GetNamedPool("metalDebris");
            for (var i = 0; i < amount; i++)
            {
                var angleDebris = new Rad(Utility.Randomize(360));
                var debrisPos = new Vector2(x, y) + Geometry.ToVector(radius, angleDebris);
                var debrisOption = pool.PlaceParticle(debrisPos, layer);
                if (debrisOption.HasValue)
                {
                    var debris = debrisOption.Value;
                    SetPhysicalParticleMovementBeforeUse(debris, baseSpeed, angleDebris, new Rad(10 - Utility.Randomize(20)), speedOffset);
                }
            }
        }

        /// <summary>
        /// Here angle and angleOffset are degrees, converted by Rad.FromDeg. Both spawn point and
        /// launch use the same direction, spread angleOffset / 2 either side of angle. For example,
        /// 90 and 40 give 70 to 110 degrees.
        /// </summary>
        public void CreateWoodDebris(int x, int y, SpriteList layer, float angleOffset = 0, int amount = 1,
            float radius = 0, float angle = 0, float baseSpeed = 3, float speedOffset = 2)
        {
            for (var i = 0; i < amount; i++)
            {
                var angleDebris = angle + (angleOffset / 2) - Utility.Randomize(angleOffset);
                var angleR = Rad.FromDeg(angleDebris);
                Vector2 woodPos = new Vector2(x, y) + Geometry.ToVector(radius, angleR);
                var woodOption = woodDebris.PlaceParticle(woodPos, layer);
                if (woodOption.HasValue)
                {
                    var wood = woodOption.Value;
                    SetPhysicalParticleMovementBeforeUse(wood, baseSpeed, angleR, new Rad(10 - Utility.Randomize(20)), speedOffset);
                }
            }
        }

        /// <summary>
        /// The dust starts length pixels from (x, y) along angle and moves along the same angle at
        /// speed. Friction and gravity are written after SetMovementBeforeUse, because that call
        /// resets frictionX to 0.05 and would undo the caller's values.
        /// </summary>
        public TextureSprite CreateDustEffectInDirection(int x, int y, float angle, float length, float speed, NonNull<SpriteList> layer,
            float gravity = 0.005f, float minScale = 1f, float maxScale = 1f, float frictionX = 0.05f, float frictionY = 0f)
        {
            var realPos = new Vector2(x, y) + Geometry.ToVector(length, angle);
            var dust = Dusts.PlaceParticle(realPos, layer);
            if (dust.HasValue)
            {
                var ts = dust.Value;
                var movement = Geometry.ToVector(speed, angle);
                SetMovementBeforeUse(ts, movement.X, movement.Y, minScale, maxScale);
                var moveAnim = ts.MustGetAnimator<ParticleMovement>();
                moveAnim.frictionX = frictionX;
                moveAnim.frictionY = frictionY;
                moveAnim.gravity = gravity;
                return ts;
            }
            return null;
        }

        /// <summary>
        /// Places at (x, y) exactly; radius is not used for position. hspeed runs from 1.5 down to
        /// -1.5 and vspeed from -0.5 to -1. Both scale bounds go through SetMovementBeforeUse.
        /// </summary>
        public ReuseSprite CreateDustEffect(int x, int y, int radius, NonNull<SpriteList> layer, float minScale, float maxScale)
        {
            var dust = Dusts.PlaceParticle(x, y, layer);
            if (dust.HasValue)
            {
                var reuseSprite = dust.Value;
                var hspeed = 1.5f - Utility.Randomize(3f);
                var vspeed = -(.5f + Utility.Randomize(.5f));
                SetMovementBeforeUse(reuseSprite, hspeed, vspeed, minScale, maxScale);
                return reuseSprite;
            }
            return null;
        }

        /// <summary>
        /// Placed at a random point in the square of side 2 * radius. maxVSpeed acts as the width
        /// of the range added to minVSpeed, so -3 and 2 give about -3 to -1. hspeed spans
        /// -maxHSpeed to maxHSpeed.
        /// </summary>
        public TextureSprite CreateDustEffect(int x, int y, int radius, NonNull<SpriteList> layer, float maxScale,
             float maxHSpeed, float minVSpeed, float maxVSpeed)
        {
            var sourceRect = new Rectangle(x - radius, y - radius, radius * 2, radius * 2);
            var dust = Dusts.PlaceParticle(sourceRect, layer);
            if (dust.HasValue)
            {
                var ts = dust.Value;
                var hspeed = -maxHSpeed + Utility.Randomize(maxHSpeed * 2);
                var vspeed = minVSpeed + Utility.Randomize(maxVSpeed);
                SetMovementBeforeUse(ts, hspeed, vspeed, maxScale: maxScale);
                return ts;
            }
            return null;
        }

        /// <summary>
        /// Each dust comes from the single-dust overload with scale 1 to 2. Its speeds are then
        /// overwritten with hspeed 2 to -2 and vspeed -1 to -2, so the speeds chosen inside that
        /// overload are discarded.
        /// </summary>
        public void CreateDustCloud(int x, int y, int amount, int maxRadius)
        {
            for (var i = 0; i < amount; i++)
            {
                var dust = CreateDustEffect(x, y, maxRadius, level.spriteLayer, 1f, 2f);
                if (dust != null)
                {
                    var move = dust.MustGetAnimator<ParticleMovement>();
                    move.hspeed = 2 - Utility.Randomize(4f);
                    move.vspeed = -(1 + Utility.Randomize(1f));
                }
            }
        }

        /// <summary>
        /// The spawn area is a square of side 2 * maxRadius around (x, y). vspeed is 0 to -2, so
        /// smoke drifts up or stays level. Gravity 0.005 is set on each use.
        /// </summary>
        public void CreateSmokeEffect(int x, int y, int amount, int maxRadius, SpriteList layer = null)
        {
            for (var i = 0; i < amount; i++)
            {
                SpriteList tryGetLayer = layer ?? level.spriteLayer;
                var area = new Rectangle(x - maxRadius, y - maxRadius, maxRadius * 2, maxRadius * 2);
                var dust = Dusts.PlaceParticle(area, tryGetLayer);
                if (dust.HasValue)
                {
                    var ts = dust.Value;
                    var vspeed = -Utility.Randomize(2f);
                    var hspeed = 2 - Utility.Randomize(4f);
                    SetMovementBeforeUse(ts, hspeed, vspeed, 1, 1, 0.01f, 0.02f, 0.05f, gravity: 0.005f);
                }
            }
        }

        /// <summary>
        /// A null layerName means level.spriteLayer. Any other name is looked up in
        /// level.layerDictionary before delegating to the SpriteList overload.
        /// </summary>
        public void CreateSmokeEffect(int x, int y, int amount, int maxRadius, string layerName = null)
        {
            var layer = layerName == null ? level.spriteLayer : level.layerDictionary[layerName];
            CreateSmokeEffect(x, y, amount, maxRadius, layer);
        }

        /// <summary>
        /// Applies no per-use settings. A dust sprite reused this way keeps the speed, scale and
        /// fade from its previous use.
        /// </summary>
        public Option<ReuseSprite> CreateSmokeEffectSingle(Vector2 pos, SpriteList layer)
        {
            var dust = Dusts.PlaceParticle(pos, layer);
            if (dust.HasValue)
            {
                return dust;
            }
            return (ReuseSprite)null;
        }

        /// <summary>
        /// Places each sprite with the single-dust overload, then centres it and calls
        /// SetMovementBeforeUse again. That call replaces the speed with 3 plus up to 4 in a random
        /// direction, redraws the scale from minScale to maxScale and sets fade 0.02 to 0.05.
        /// </summary>
        public void CreateSteamSpreadingEffect(int x, int y, NonNull<SpriteList> layer, float minScale, float maxScale, int amount)
        {
            for (var i = 0; i < amount; i++)
            {
                var dust = CreateDustEffect(x, y, 0, layer, 1f, 2f);
                if (dust != null)
                {
                    dust.setOriginMiddle();
                    var speed = 3 + Utility.Randomize(4);
                    var randomAngle = Rad.Random;
                    var randomSpeed = Geometry.ToVector(speed, randomAngle);
                    SetMovementBeforeUse(dust, randomSpeed.X, randomSpeed.Y, minScale, maxScale, 0.02f, 0.03f);
                }
            }
        }

        /// <summary>
        /// Like the spreading version, but speed is at most 0.5 and alpha starts at 0.8. Gravity
        /// -0.04 passes the sentinel test, because only exactly -1 is skipped, so the steam slowly
        /// rises.
        /// </summary>
        public void CreateSlowSteamEffect(int x, int y, NonNull<SpriteList> layer, float minScale, float maxScale, int amount)
        {
            for (var i = 0; i < amount; ++i)
            {
                var dust = CreateDustEffect(x, y, 0, layer, 1f, 2f);
                if (dust != null)
                {
                    dust.setOriginMiddle();
                    dust.Alpha = 0.8f;
                    var speed = Utility.Randomize(0.5f);
                    var randomAngle = Rad.Random;
                    var speedVector = Geometry.ToVector(speed, randomAngle);
                    SetMovementBeforeUse(dust, speedVector.X, speedVector.Y, minScale, maxScale, 0.02f, 0.03f, 0.05f, gravity: -0.04f);
                }
            }
        }
        /// <summary>
        /// The three public pixel-spray methods differ only in the colours passed on: a list, a
        /// single colour wrapped in a list, or level.colorListWater. The colour overload fixes
        /// maxScale at 1 and spriteAngle at 0.
        /// </summary>
        public void CreatePixelParticleEffect(float x, float y, int amount, float angle, float angleOffset, int offsetCoord, List<Color> colorList, float minSpeed, float maxSpeed, float friction, float fadeOut = 0.025f, float gravityForce = 0.05f, int frictionDelay = 0, float maxScale = 2, float spriteAngle = 0)
        {
            InternalPixelParticleEffectCreate(x, y, amount, new Rad(angle), new Deg(angleOffset), offsetCoord, colorList, minSpeed, maxSpeed, friction, fadeOut, gravityForce, frictionDelay, maxScale, spriteAngle);
        }

        public void CreatePixelParticleEffect(float x, float y, int amount, float angle, float angleOffset, int offsetCoord, Color color, float minSpeed, float maxSpeed, float friction, float fadeOut = 0.025f, float gravityForce = 0.05f, int frictionDelay = 0)
        {
            InternalPixelParticleEffectCreate(x, y, amount, new Rad(angle), new Deg(angleOffset), offsetCoord, new List<Color> { color }, minSpeed, maxSpeed, friction, fadeOut, gravityForce, frictionDelay, 1, 0);
        }

        public void CreateWaterParticleSpray(float x, float y, int amount, float angle, float angleOffset, int offsetCoord, float minSpeed, float maxSpeed, float friction, float fadeOut = 0.025f, float gravityForce = 0.05f, int frictionDelay = 0, float maxScale = 2, float spriteAngle = 0)
        {
            InternalPixelParticleEffectCreate(x, y, amount, new Rad(angle), new Deg(angleOffset), offsetCoord, level.colorListWater, minSpeed, maxSpeed, friction, fadeOut, gravityForce, frictionDelay, maxScale, spriteAngle);
        }

        /// <summary>
        /// Every pixel goes to level.spriteLayer. The spawn point lies offsetCoord pixels out along
        /// a direction spread by angleOffset degrees, and each pixel moves along that same
        /// direction.
        /// </summary>
        private void InternalPixelParticleEffectCreate(float x, float y, int amount, Rad angle, Deg angleOffset, int offsetCoord, List<Color> colorList, float minSpeed, float maxSpeed, float friction, float fadeOut, float gravityForce, int frictionDelay, float maxScale, float spriteAngle)
        {
            for (var i = 0; i < amount; i++)
            {
                var angleR = OffsetAngle(angle, angleOffset);
                Vector2 pixelPos = new Vector2(x, y) + Geometry.ToVector(offsetCoord, angleR);
                var pixelOption = pixels.PlaceParticle(pixelPos, level.spriteLayer);
                if (pixelOption.HasValue)
                {
                    var pixel = pixelOption.Value;
                    var speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
                    var myMovement = Geometry.ToVector(speed, angleR);
                    var _hspeed = myMovement.X;
                    var _vspeed = myMovement.Y;
                    // randFade 0 makes the fade exactly fadeOut. friction applies to both axes,
                    // and gravityForce replaces the premade gravity unless it is -1.
                    SetMovementBeforeUse(pixel, _hspeed, _vspeed, 1, 1, fadeOut, 0, friction, friction, gravityForce);
                    var moveAnim = pixel.MustGetAnimator<ParticleMovement>();
                    moveAnim.frictionDelay = frictionDelay;
                    pixel.setOriginMiddle();
                    // The sprite's own rotation is a random 0 to spriteAngle degrees, separate
                    // from its travel direction. The default of 0 gives no rotation.
                    pixel.angle = Utility.ToRadians(Utility.Randomize(spriteAngle));
                    pixel.Tint = colorList.GetRandomItem();
                    // The final scale is random from 1 to maxScale. It replaces the fixed 1 to 1
                    // scale applied inside SetMovementBeforeUse just above.
                    pixel.SetRandomScale(1f, maxScale);
                }
            }
        }

        /// <summary>
        /// Flies in a random direction; angle only rotates the sprite and is taken in degrees.
        /// Passing gravity -1 keeps the pool's gravity of 0.005, while friction becomes 0.2 on x
        /// and 0 on y.
        /// </summary>
        public void CreatePixelParticle(float x, float y, float angle, Color color, float fadeOut = 0.025f,
            float additionalScale = 1)
        {
            var pixelOption = pixels.PlaceParticle(x, y, level.spriteLayer);
            if (pixelOption.HasValue)
            {
                var pixel = pixelOption.Value;
                var randAngle = Rad.Random;
                var speed = 1 + Utility.Randomize(2);
                var randSpeed = Geometry.ToVector(speed, randAngle);
                SetMovementBeforeUse(pixel, randSpeed.X, randSpeed.Y, 1f, 1f, fadeOut, 0f, 0.2f, gravity: -1f);
                pixel.setOriginMiddle();
                pixel.angle = Utility.ToRadians(angle);
                pixel.Tint = color;
                pixel.SetScale(1 + Utility.Randomize(additionalScale));
                pixel.zOrder = 200001;
            }
        }

        /// <summary>
        /// Each particle spawns offsetCoord pixels out from (x, y) along angle ± angleOffset
        /// degrees. It is then aimed back at (x, y) using PointDirection. For example, offsetCoord
        /// 40 and angle 0 spawn near (x + 40, y), heading toward (x, y).
        /// </summary>
        public void CreatePixelConvergeEffect(int x, int y, int amount, float angle, float angleOffset, int offsetCoord,
            List<Color> colorList, float minSpeed, float maxSpeed, float accel, float fadeOut = 0.025f, float minScale = 1f, float maxScale = 1f)
        {
            for (var i = 0; i < amount; ++i)
            {
                var angleD = new Deg(angle);
                var angleR = OffsetAngle(angleD.Rad, new Deg(angleOffset));
                Vector2 pixelPos = new Vector2(x, y) + Geometry.ToVector(offsetCoord, angleR);
                var pixelOption = convergeParticles.PlaceParticle(pixelPos, level.spriteLayer);
                if (pixelOption.HasValue)
                {
                    var pixel = pixelOption.Value;
                    pixel.SetScale(minScale + Utility.Randomize(maxScale - minScale));
                    pixel.Tint = colorList.GetRandomItem();
                    var angleToThis = Geometry.PointDirection(pixel.X, pixel.Y, x, y);
                    var move = pixel.MustGetAnimator<AcceleratedMovement>();
                    move.angle = angleToThis;
                    move.accel = accel;
                    move.maxSpeed = maxSpeed;
                }
            }
        }

        /// <summary>
        /// Spawns along angle (radians) ± angleOffset (degrees) on the given layer or
        /// level.spriteLayer, and moves the same way. The movement is written field by field
        /// instead of through SetMovementBeforeUse, so no fade is set; the zoom animator's delay
        /// and speed are set instead.
        /// </summary>
        public void CreatePixelZoomoutEffect(int x, int y, int amount, float angle, float angleOffset, int offsetCoord,
            List<Color> colorList, float minSpeed, float maxSpeed, float friction, float zoomOut = 0.025f,
            float gravityForce = 0.05f, int zoomOutDelay = 0, float frictionDelay = 0, float initialScale = 1,
            SpriteList spriteList = null)
        {
            for (var i = 0; i < amount; ++i)
            {
                var angleR = new Rad((float)OffsetAngle(new Rad(angle), new Deg(angleOffset)));
                Vector2 pixelPos = new Vector2(x, y) + Geometry.ToVector(offsetCoord, angleR);
                var pixelOption = zoomoutPixels.PlaceParticle(pixelPos, spriteList ?? level.spriteLayer);
                if (pixelOption.HasValue)
                {
                    var pixel = pixelOption.Value;
                    pixel.setOriginMiddle();
                    pixel.SetScale(1 + Utility.Random(1));
                    // Any initialScale other than 1 replaces the random 1 to 2 scale drawn just
                    // before.
                    if (initialScale != 1)
                        pixel.SetScale(initialScale);
                    pixel.Tint = colorList.GetRandomItem();
                    pixel.zOrder = 200001;
                    var speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
                    var myMovement = Geometry.ToVector(speed, angleR);
                    var _hspeed = myMovement.X;
                    var _vspeed = myMovement.Y;
                    var move = pixel.MustGetAnimator<ParticleMovement>();
                    move.hspeed = _hspeed;
                    move.vspeed = _vspeed;
                    move.frictionX = friction;
                    move.frictionY = friction;
                    move.gravity = gravityForce;
                    var animator = pixel.MustGetAnimator<OldZoomOutAndDestroy>();
                    animator.ZoomOutDelay = zoomOutDelay;
                    animator.ZoomSpeed = zoomOut;
                }
            }
        }

        /// <summary>
        /// An empty or null layerName keeps level.spriteLayer. Each pixel gets its own direction
        /// from angle ± angleOffset degrees. Scale runs from 1 to 1 + additionalScale, and gravity
        /// -1 keeps the pool's 0.005.
        /// </summary>
        public void CreatePixelParticleEffectRectangle(Rectangle spawnRect, int amount, Deg angle, float angleOffset,
            List<Color> colorList, float minSpeed, float maxSpeed, float friction, float fadeOut = 0.025f,
            float gravityForce = 0.05f, float additionalScale = 1, string layerName = "")
        {
            var layer = level.spriteLayer;
            if (!string.IsNullOrEmpty(layerName))
                layer = level.layerDictionary[layerName];
            for (var i = 0; i < amount; i++)
            {
                var pixelOption = pixels.PlaceParticle(spawnRect, layer);
                if (pixelOption.HasValue)
                {
                    var pixel = pixelOption.Value;
                    pixel.setOriginMiddle();
                    pixel.Tint = colorList.GetRandomItem();
                    pixel.zOrder = 200001;
                    var myAngle = OffsetAngle(angle.Rad, new Deg(angleOffset));
                    var speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
                    var speedVector = Geometry.ToVector(speed, myAngle);
                    SetMovementBeforeUse(pixel, speedVector.X, speedVector.Y, 1f, 1f + additionalScale, gravity: -1,
                        frictionX: friction, frictionY: friction);
                }
            }
        }

        /// <summary>
        /// Only the scale is set per use. The fade rate and depth come from PremakeWhiteCircle.
        /// </summary>
        public void CreateWhiteCircleEffect(int x, int y, float scale = 1)
        {
            var circleOption = whiteCircles.PlaceParticle(x, y, level.spriteLayer);
            if (circleOption.HasValue)
            {
                var sprite = circleOption.Value;
                sprite.SetScale(scale);
            }
        }

        /// <summary>
        /// A public builder not tied to any pool in this class. Its Pool parameter lets it serve as
        /// a pool's creation function, like the builders below it.
        /// </summary>
        public ReuseSprite PremakeSnowFlake(Pool<ReuseSprite> pool)
        {
            var flake = new ReuseSprite(level, pool, "sprSnowFlake_2x2", 2, 2);
            flake.setOriginBottom();
            flake.AddAnimator(new LightweightAnimator(level, flake, 5, 0.2f - Utility.Randomize(0.05f), false, true));
            flake.AddAnimator(new SnowFlakeResettable(level, flake));
            return flake;
        }

        public ReuseSprite PremakeGlowParticle(Pool<ReuseSprite> pool)
        {
            var particle = new ReuseSprite(level, pool, "Effects\\sprPickupGlow_9x13_strip7", 9, 13);
            particle.AddAnimator(new GlowParticle(level, particle));
            return particle;
        }

        public ReuseSprite PremakeCloudParticle(Pool<ReuseSprite> pool)
        {
            var cloud = new ReuseSprite(level, pool, "Levels\\Level2\\wind-clouds", 32, 32);
            cloud.AddAnimator(new CloudParticle(level, cloud));
            cloud.setOriginMiddle();
            return cloud;
        }

        public ReuseSprite PremakeFernLeaf(Pool<ReuseSprite> pool)
        {
            var leaf = new ReuseSprite(level, pool, "effects\\fernLeaf_20x19_strip8", 20, 19);
            leaf.AddAnimator(new FernLeaf(level, leaf));
            return leaf;
        }

        public ReuseSprite PremakeGreenLeaf(Pool<ReuseSprite> pool)
        {
            var leaf = new ReuseSprite(level, pool, "effects\\greenLeaf_20x19_strip8", 20, 19);
            leaf.AddAnimator(new FernLeaf(level, leaf));
            return leaf;
        }

        public ReuseSprite PremakeBushLeaf(Pool<ReuseSprite> pool)
        {
            var leaf = new ReuseSprite(level, pool, "Effects\\bushLeaf_9x4_strip12", 9, 4);
            var movement = new BirdyFeather(level, leaf);
            leaf.AddAnimator(movement);
            return leaf;
        }

        public ReuseSprite PremakeWaterdrop(Pool<ReuseSprite> pool)
        {
            var splash = new ReuseSprite(level, pool, "Levels\\Level2\\water-splash", 19, 19);
            splash.AddAnimator(new WaterDropRaincloud(level, splash));
            return splash;
        }

        public ReuseSprite PremakeWingSplash(Pool<ReuseSprite> pool)
        {
            var splash = new ReuseSprite(level, pool, "raincloud-splash", 84, 37);
            splash.setOriginBottom();
            var anim = new LightweightAnimator(level, splash, 1, 0.08f);
            splash.AddAnimator(anim);
            return splash;
        }

        public ReuseSprite PremakeFallingWater(Pool<ReuseSprite> pool)
        {
            var water = new ReuseSprite(level, pool, "Levels\\Level2\\water-splash", 19, 19);
            water.setOriginBottom();
            // Two animation slots are created on the sprite and both get the same 9-frame
            // definition at 0.065.
            var anim = water.CreateAnimations(level, 2, true, null);
            water.DefineAnimation(9, -1, 0, 0.065f);
            water.DefineAnimation(9, -1, 0, 0.065f);
            // The falling settings are fixed per sprite here: accel 0.1, maximum speed 4 ± 0.5,
            // starting alpha 0.8 and fade 0.025 per step.
            var fallingWater = new FallingWater(level, water);
            fallingWater.FallAccel = 0.1f;
            fallingWater.BaseMaxSpeed = 4f;
            fallingWater.MaxSpeedVariance = 0.5f;
            fallingWater.SpawnAlpha = 0.8f;
            fallingWater.FadeOutSpeed = 0.025f;
            water.AddAnimators(anim, fallingWater);
            return water;
        }

        public ReuseSprite PremakeWaterOverlay(Pool<ReuseSprite> pool)
        {
            var waterOverlay = new ReuseSprite(level, pool, "Levels\\Level2\\water-splash-overlay", 47, 29);
            waterOverlay.setOriginBottom();
            var anim = new LightweightAnimator(level, waterOverlay, 1, 0.065f, false, true);
            // The overlay falls at half the acceleration of PremakeFallingWater (0.05) and starts
            // fainter at alpha 0.3. Its other falling settings match.
            var fallingWater = new FallingWater(level, waterOverlay);
            fallingWater.FallAccel = 0.05f;
            fallingWater.BaseMaxSpeed = 4f;
            fallingWater.MaxSpeedVariance = 0.5f;
            fallingWater.SpawnAlpha = 0.3f;
            fallingWater.FadeOutSpeed = 0.025f;
            waterOverlay.AddAnimators(anim, fallingWater);
            return waterOverlay;
        }

        public ReuseSprite PremakeAirDust(Pool<ReuseSprite> pool)
        {
            var dust = new ReuseSprite(level, pool, "Effects\\sprParticle1_2x2_strip13", 2, 2);
            dust.AddAnimator(new FloatingDustParticle(level, dust));
            return dust;
        }

        public ReuseSprite PremakePoisonSmoke(Pool<ReuseSprite> pool)
        {
            var smoke = new ReuseSprite(level, pool, "whiteWispySmoke_52x58_strip10", 52, 58);
            smoke.AddAnimator(new PoisonSmoke(level, smoke));
            return smoke;
        }

        public ReuseSprite PremakeFireballs(Pool<ReuseSprite> pool)
        {
            var smoke = new ReuseSprite(level, pool, "Bullets\\fireball_33x36_strip6", 33, 36);
            smoke.AddAnimator(new FireballParticleMovement(level, smoke));
            return smoke;
        }

        public ReuseSprite PremakeMetalDebrisLite(Pool<ReuseSprite> pool)
        {
            var smoke = new ReuseSprite(level, pool, "Effects\\metal_9x13_strip3", 9, 13);
            smoke.AddAnimator(new MetalDebrisLite(level, smoke));
            return smoke;
        }

        /// <summary>
        /// Randomize(3) picks one of three textures. The origin sits on the right edge at y 6, so
        /// the steam extends from the hit point. CreateHitSteamEffect tells the variants apart by
        /// width (37, 20 or 39) when it re-applies the origin.
        /// </summary>
        public ReuseSprite PremakeHitSteam(Pool<ReuseSprite> pool)
        {
            var rand = Utility.Randomize(3);
            ReuseSprite steam;
            int frames;
            switch (rand)
            {
                case 0:
                    steam = new ReuseSprite(level, pool, "sprHitSteam_37x12_strip8", 37, 12);
                    steam.SetOrigin(37, 6);
                    frames = 8;
                    break;

                case 1:
                    steam = new ReuseSprite(level, pool, "sprHitSteam_20x26_strip14", 20, 26);
                    steam.SetOrigin(20, 6);
                    frames = 14;
                    break;

                default:
                    steam = new ReuseSprite(level, pool, "sprHitSteam_39x12_strip12", 39, 12);
                    steam.SetOrigin(39, 6);
                    frames = 12;
                    break;
            }
            // The frame count matches the chosen strip. The delay of 0.06 to 0.1 is drawn once per
            // pooled sprite.
            var anim = new LightweightAnimator(level, steam, frames, 0.06f + Utility.Randomize(0.04f));
            steam.AddAnimator(anim);
            return steam;
        }

        public ReuseSprite PremakeFlameBurst(Pool<ReuseSprite> pool)
        {
            // This constructor call gives no width or height, unlike the other builders.
            var burst = new ReuseSprite(level, pool, "Effects\\flameBurst_22x28_strip10");
            burst.AddAnimator(new FlameBurstParticle(level, burst));
            return burst;
        }

        [Obsolete]
        public static TextureSprite CreateSpriteRandomlyAtOffset(Level level, string sprName, int width, int height, int x,
            int y, float offset, Rad angleOffset, NonNull<SpriteList> layer, bool addToLayer = true)
        {
            // The offset vector of length offset along angleOffset is turned into a point and
            // added to (x, y) to get the sprite's position.
            var vectorOffset = Geometry.ToVector(offset, angleOffset).AsPoint();
            var myX = x + vectorOffset.X;
            var myY = y + vectorOffset.Y;
            return TextureSprite.CreateSprite(level, sprName, width, height, myX, myY, layer, addToLayer);
        }

        [Obsolete]
        public static ParticleMovement CreatePhysicalParticle(Level level, TextureSprite ts, float baseSpeed, Rad angle,
            Rad rotateSpeed, float speedOffset = 0)
        {
            // The same physics setup as PremakePhysicalParticle, but the launch speed is set at
            // creation and passed into the ParticleMovement, so grav.force picks up the real
            // vertical speed.
            var speedVector = Geometry.ToVector(baseSpeed + Utility.Randomize(speedOffset), angle);
            var moveAnim = new ParticleMovement(level, ts, true, speedVector.X, speedVector.Y, (float)rotateSpeed);
            moveAnim.bounceFromGround = true;
            moveAnim.grav.active = true;
            moveAnim.grav.PullDelay = moveAnim.grav.MaxPull = 0.16f;
            moveAnim.grav.force = moveAnim.vspeed;
            moveAnim.grav.FloatingPointPrecision = true;
            moveAnim.grav.Bounce = true;
            moveAnim.grav.RecalculateDetectors(ts);
            moveAnim.frictionX = 0.02f;
            ts.AddAnimator(moveAnim);
            return moveAnim;
        }

        [Obsolete]
        private static float Rand(float cap)
        {
            // Random.NextDouble is in [0, 1), so the result runs from 0 up to, but not including,
            // cap.
            return (float)GameInfo.random.NextDouble() * cap;
        }

        private void PremakeAnims(TextureSprite ts, int numFrames, float delay = 0.12f)
        {
            // A random start frame from Randomize(numFrames) keeps pooled dust sprites from
            // animating in step.
            var anim = new LightweightAnimator(level, ts, numFrames, delay, false, true);
            anim.CurrentFrame = Utility.Randomize(numFrames);
            ts.AddAnimator(anim);
        }

        [Obsolete]
        public static void CreateSpriteSprayEffect(Level level, string sprName, int x, int y, int amount, float fadePerStep,
            float angle, float angleOffset, float coordOffset, float minSpeed, float maxSpeed, float friction,
            NonNull<SpriteList> layer, float gravity = 0)
        {
            // Each sprite is newly created rather than pooled. Width and height come from
            // TryAsSpriteInfo through .Value, so the name has to carry them. The frame animation
            // is added only when the frame count is present.
            for (var i = 0; i < amount; ++i)
            {
                var myInfo = sprName.TryAsSpriteInfo();
                var width = myInfo.Width.Value;
                var height = myInfo.Height.Value;
                var myMoveAngle = OffsetAngle(new Rad(angle), new Deg(angleOffset));
                var part = CreateSpriteRandomlyAtOffset(level, sprName, width, height, x, y, coordOffset, myMoveAngle, layer);
                myInfo.Frames.Try(frames => { CreateAnims(level, part, frames, 0); });
                // Speed is drawn from minSpeed to maxSpeed along the chosen direction, with equal
                // friction on both axes and gravity 0.05.
                CreateParticle(level, part, minSpeed, maxSpeed, new Rad((float)myMoveAngle), friction, gravity: 0.05f);
                var fadeDeleteAnim = new FadeOutAndDestroy(level.sprites, fadePerStep, part);
                part.AddAnimator(fadeDeleteAnim);
            }
        }

        [Obsolete]
        private static TextureSpriteAnimator CreateAnims(Level level, TextureSprite ts, int numFrames, float delay = 0.12f)
        {
            // The animation loops forever (repeat count -1) and starts at Random.Next(numFrames),
            // which is 0 to numFrames - 1.
            TextureSpriteAnimator animation = new TextureSpriteAnimator(level, ts, 1);
            animation.setAnimationDetails(0, numFrames, -1, 0, delay);
            animation.active = true;
            animation.setAnimation(0, true);
            animation.CurrentFrame = GameInfo.random.Next(numFrames);
            ts.AddAnimator(animation);
            return animation;
        }

        [Obsolete]
        private static void CreateParticle(Level level, TextureSprite ts, float minSpeed, float maxSpeed, Rad angle,
            float friction, float gravity = 0.05f)
        {
            // Draws a speed from minSpeed to maxSpeed and splits it into horizontal and vertical
            // parts along angle. The same friction is passed for x and y.
            var speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
            var speedVector = Geometry.ToVector(speed, angle);
            CreateParticle(level, ts, speedVector.X, speedVector.Y, friction, friction, gravity);
        }

        [Obsolete]
        public static ParticleMovement CreateParticle(Level level, TextureSprite ts, float hspeed, float vspeed,
            float frictionX, float frictionY, float gravity = 0.05f)
        {
            // Adds a new ParticleMovement every time it is called, so calling it twice on one
            // sprite gives two movement animators.
            ParticleMovement moveAnim = new ParticleMovement(level.sprites, ts);
            moveAnim.hspeed = hspeed;
            moveAnim.vspeed = vspeed;
            moveAnim.frictionX = frictionX;
            moveAnim.frictionY = frictionY;
            moveAnim.gravity = gravity;
            ts.AddAnimator(moveAnim);
            return moveAnim;
        }
    }
}
