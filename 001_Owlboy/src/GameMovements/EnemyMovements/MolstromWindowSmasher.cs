/*
 * Smashes the cabin window. Crash sprays glass shards and wood debris on the sprite's layer and on
 * the layer at the next index. It then switches the cabin sprite named "Room" to its destroyed
 * animation. Shards use three particle textures and scatter from random points near the sprite;
 * wood pieces start in random rectangles taken from the sprite's defined rectangles.
 * SlowdownController registers itself with the level, and the debris and shards look it up there
 * to scale gravity, drag, spin and movement by its SpeedMultiplier. LoadAdditionalContent must run
 * before Crash, which uses cabin.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class MolstromWindowSmasher : SpriteAnimator
    {
        static readonly SpriteCreateInfo particle1 = new SpriteCreateInfo("Effects\\sprParticle1_2x2_strip13", 2, 2);
        static readonly SpriteCreateInfo particle2 = new SpriteCreateInfo("Effects\\sprParticle2_2x2_strip33", 2, 2);
        static readonly SpriteCreateInfo particle3 = new SpriteCreateInfo("Effects\\sprParticle4_2x2_strip10", 2, 2);
        readonly SpriteCreateInfo[] particles = { particle1, particle2, particle3 };

        readonly Pool<WindowShard> shards;
        readonly Pool<WoodDebris> debris;
        readonly Rectangle[] woodRectangles;
                
        DestructibleMolstromCabin cabin;

        public MolstromWindowSmasher(Level level, TextureSprite self)
            : base(level, self)
        {
            shards = Pool.CreateAnims<WindowShard>(level, 100, particles);
            debris = Pool.CreateAnims<WoodDebris>(level, 100, Sprites.WoodDebris);
            // Kept as an array so PlaceWoodDebrisAtLayer can pick a random rectangle for each
            // piece.
            woodRectangles = self.definedRectangles.ToArray();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            shards.LoadAdditionalContent();
            debris.LoadAdditionalContent();

            cabin = level.GetAnimator<DestructibleMolstromCabin>("Room");
        }

        public void Crash()
        {
            var layerIndex = level.sprites.GetLayerIndex(self.Layer);
            var backLayer = level.sprites.GetLayer(layerIndex + 1);
            PlaceShardsAtLayer(50, self.Layer, Color.White);
            PlaceShardsAtLayer(50, backLayer, Color.White);
            // Front wood pieces are tinted gray and back ones white; all shards stay white.
            PlaceWoodDebrisAtLayer(50, self.Layer, Color.Gray);
            PlaceWoodDebrisAtLayer(50, backLayer, Color.White);
            cabin.DestroyDeskAndThrone();
        }

        private void PlaceShardsAtLayer(int amount, SpriteList layer, Color tint)
        {
            for (var i = 0; i < amount; ++i)
            {
                // Shards start within Utility.Randomize(50) of the sprite in a random direction.
                // They leave at angles between 135 and 225 degrees with a speed from
                // Utility.Randomize(4).
                var randomPos = self.Pos + Geometry.ToVector(Utility.Randomize(50.0f), Rad.Random);
                var maybeShard = shards.PlaceParticle(randomPos, layer);
                // An empty Option from PlaceParticle skips that piece.
                if (maybeShard.HasValue)
                {
                    var randomSpeed = Utility.Randomize(4f);
                    var randomAngle = Rad.Between(Rad.FromDeg(135), Rad.FromDeg(225));
                    var shard = maybeShard.Value;
                    shard.SetVelocity(randomSpeed, randomAngle);
                    shard.self.Tint = tint;
                }
            }
        }

        private void PlaceWoodDebrisAtLayer(int amount, SpriteList layer, Color tint)
        {
            for (var i = 0; i < amount; ++i)
            {
                var randomWood = woodRectangles.GetRandomItem();
                var maybeShard = debris.PlaceParticle(randomWood, layer);
                if (maybeShard.HasValue)
                {
                    var randomSpeed = Utility.Randomize(4f);
                    var randomAngle = Rad.Between(Rad.FromDeg(135), Rad.FromDeg(225));
                    var pieces = maybeShard.Value;
                    pieces.SetVelocity(randomSpeed, randomAngle);
                    pieces.self.Tint = tint;
                }
            }
        }

        class WoodDebris : Particle
        {
            readonly Pool<WoodDebris> pool;
            SlowdownController slowdownController;
            float rotateSpeed;

            public WoodDebris(Level level, TextureSprite self, Pool<WoodDebris> pool)
                : base(level, self)
            {
                this.pool = pool;
            }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
                slowdownController = level.Interactors.Is<SlowdownController>();
            }

            public override void Reset()
            {
                base.Reset();
                // From Alpha 4, fading at 0.04 per update takes 100 updates to reach zero.
                self.Alpha = 4;
                rotateSpeed = (float)Rad.Between(-.02f, .02f);
                self.angle = (float)Rad.Random;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                var multiplier = slowdownController.SpeedMultiplier;

                // On a floor tile the piece bounces. Vertical speed reverses at 60%, horizontal
                // speed loses 10%, and spin is scaled by -0.6 plus a random part from
                // Utility.Randomize(1.2). The piece is then raised one pixel at a time until it is
                // out of the floor.
                if (level.col.IsFloorTile(pos))
                {
                    velocity.X *= .9f;
                    velocity.Y *= (-.6f);
                    rotateSpeed *= (-.6f + Utility.Randomize(1.2f));

                    while (level.col.IsFloorTile(pos))
                    {
                        --pos.Y;
                    }
                }
                else
                {
                    // At a multiplier of 1 the piece gains 0.16 per update and keeps 99% of its
                    // velocity; at 0.1 it gains 0.016 and keeps 99.9%.
                    velocity.Y += .16f * multiplier;
                }

                velocity *= (1 - .01f * multiplier);

                self.angle += (rotateSpeed * multiplier);
                // Pieces move only while their squared speed is above 5, that is a speed above
                // about 2.24. Slower pieces keep their position and fade, though gravity can raise
                // their speed past the threshold again.
                if (velocity.LengthSquared() > 5)
                {
                    pos += velocity * multiplier;
                    self.SetPosition(pos);
                }
                else
                {
                    self.Alpha -= 0.04f;
                    if (self.Alpha <= 0)
                    {
                        self.destroy();
                    }
                }
            }

            public override void Requeue() => pool.Requeue(this);
        }
    }

    class SlowdownController : SpriteAnimator
    {
        /// <summary>
        /// SpeedMultiplier starts at 1 and TargetSpeedMultiplier at 0. Each update,
        /// Utility.EaseTowards with 0.1 moves the first toward the second, so without a new target
        /// the multiplier drifts down from 1.
        /// </summary>
        public float SpeedMultiplier;
        public float TargetSpeedMultiplier;

        public SlowdownController(Level level, TextureSprite self)
            : base(level, self)
        {
            SpeedMultiplier = 1f;
            // Registering with the level's interactors lets
            // level.Interactors.Is<SlowdownController>() find this instance elsewhere.
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            SpeedMultiplier = Utility.EaseTowards(SpeedMultiplier, .1f, TargetSpeedMultiplier);
        }
    }
}
