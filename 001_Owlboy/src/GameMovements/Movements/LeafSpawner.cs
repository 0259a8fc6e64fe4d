/*
 * Spawns wind-blown leaves from a pool at random points over the spawner sprite, one every 120
 * plus a random number of updates. LoadAdditionalContent must run before Update: it resolves the
 * target layer, the LeafWindManager and a 30-sprite leaf pool recoloured to the spawner's palette.
 * Update hands that wind manager to each placed leaf.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using static GamedevUtility.Geometry;
using static GamedevUtility.Utility;
using Pool = Owlboy.ScreenManagement.Pool;

namespace Owlboy.GameMovements.Movements
{
    public class LeafSpawner : SpriteAnimator
    {
        private int spawnTimer;
        private LeafWindManager windManager;
        private Pool<ReuseSprite> leafPool;
        private SpriteList layer;
        private readonly string layerName;

        public LeafSpawner(Level level, TextureSprite self) : base(level, self)
        {
            // Leaves go to the spawner's own layer. A spawner whose spriteID is not null is also
            // added to the NPC list.
            layerName = self.Layer.layerName;
            if (self.spriteID.IsNotNull())
            {
                level.AddToNpcList(self);
            }
        }

        public LeafSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // In this constructor the layer name comes from the first argument.
            layerName = args[0];
        }

        public override void LoadAdditionalContent()
        {
            layer = level.layerDictionary[layerName];
            // A stored sprite named LeafWindManager carrying a LeafWindManager animator must
            // exist.
            windManager = level.storedSprites["LeafWindManager"].MustGetAnimator<LeafWindManager>();
            // The pool key ends with self.ColorSwap, so spawners with different palette values ask
            // for different pools.
            leafPool = Pool.SharedSprites<LeafMovement>("windLeaves with palette number"+self.ColorSwap, level, 30,
                "Levels\\Vellie\\spr_bushleaf_9x4_strip12", 9, 4);
            foreach (var spr in leafPool)
            {
                var c = spr.MustGetAnimator<LeafMovement>();
                // A ColorSwap of -1 removes any recolouring from each pooled leaf. Any other value
                // applies the level's ColorSwaps entry at that index.
                if (self.ColorSwap == -1)
                {
                    c.self.RemoveRecolor();
                    continue;
                }

                Owlboy.ScreenManagement.ColorSwap color = level.ColorSwaps[self.ColorSwap];
                c.self.Recolor(color);
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // spawnTimer starts at 0, so the first active update spawns a leaf at once and
                // then waits 120 plus a random number of updates.
                spawnTimer--;
                if (spawnTimer <= 0)
                {
                    spawnTimer = 120 + Utility.Randomize(120);
                    int spawnX = self.X + Utility.Randomize(self.Width);
                    int spawnY = self.Y + Utility.Randomize(self.Height);
                    // A flipped spawner spreads leaves to the left of X instead of to the right.
                    if (self.IsFlipped)
                    {
                        spawnX = self.X - Utility.Randomize(self.Width);
                    }

                    var option = leafPool.PlaceParticle(spawnX, spawnY, layer);
                    // PlaceParticle can return no sprite, and then nothing spawns this time.
                    if (option.HasValue)
                    {
                        var movement = option.Value.MustGetAnimator<LeafMovement>();
                        movement.SetWindManager(windManager);
                    }
                }
            }

            base.Update(parent);
        }
    }
}
