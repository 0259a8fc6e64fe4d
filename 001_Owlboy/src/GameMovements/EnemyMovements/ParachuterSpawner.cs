/*
 * Spawns pirate minions, either on a timer or when the camera view reaches a defined area. Without
 * an area, it counts spawnDelay down each frame, puts a running pirate on the ground below itself,
 * and rearms the timer. With an area, it spawns pirates above the camera while the area overlaps
 * the view and reaches more than 50 pixels above it. It spaces them by how far the previous pirate
 * has dropped. Both paths and both public helpers build pirates through SpawnPirate.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ParachuterSpawner : SpriteAnimator
    {
        private bool left;
        private bool stableDescent;
        private Rectangle? checkRect;
        private  string[] scriptArgs;
        private int spawnDelay;
        private int spawnCooldown;
        private TextureSprite lastParachuter;

        /// <summary>
        /// args[0] is searched for the substrings "left" and "stableDescent". args[1], if present,
        /// is the spawn interval in frames; without it spawnDelay stays 0 and the timer never
        /// spawns. Everything from args[2] on is passed to each pirate's script.
        /// </summary>
        public ParachuterSpawner(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            this.left = args[0].Contains("left");
            this.stableDescent = args[0].Contains("stableDescent");
            if (args.Length > 1)
            {
                this.spawnDelay = Parse.AsInt(args[1]);
                spawnCooldown = spawnDelay;
            }
            scriptArgs = args.Skip(2).ToArray();
            // Only the first defined rectangle is used as the trigger area.
            if (self.definedRectangles != null)
            {
                this.checkRect = this.self.definedRectangles[0];
            }

            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (checkRect == null)
            {
                // The active flag is checked only on the timer path. For example, with spawnDelay
                // 120 a pirate appears after 120 frames and every 120 after that, since
                // spawnCooldown keeps the start value.
                if (!active)
                {
                    return;
                }
                if (spawnDelay > 0)
                {
                    this.spawnDelay--;
                    if (spawnDelay == 0)
                    {
                        lastParachuter = SpawnPirate(left, false);
                        this.spawnDelay = spawnCooldown;
                    }
                }                
            }
            else
            {
                var rect = this.checkRect.Value;
                var camRect = this.level.cam.ViewRect;
                if (rect.Top < camRect.Top - 50 && rect.Intersects(camRect))
                {
                    //If there's no parachuter at all, or the last one is quite low (y at which he can open)
                    bool mayCreateParachuter = lastParachuter == null || 
                        lastParachuter.Y - camRect.Top + 50 > 200;

                    // Spawning also waits until level.gameEvents is empty. For example, a last
                    // pirate at Y 160 with the view top at 0 gives 160 + 50 = 210 > 200, so
                    // another may spawn.
                    if (mayCreateParachuter && level.gameEvents.isEmpty())
                    {
                        lastParachuter = SpawnPirate(left, true);
                    }
                }
            }
        }

        /// <summary>
        /// Puts a pirate straight into Jumping on "aboveAboveLayer" with collisions ignored, so it
        /// falls through terrain. Its parachute moves to the same layer, which is flagged to be
        /// sorted.
        /// </summary>
        public void SpawnPirateAtPosition(int x, int y)
        {
            var layer = level.layerDictionary["aboveAboveLayer"];
            var pirate = SpawnPirate(false, false);
            pirate.X = x;
            pirate.Y = y;
            pirate.Layer = layer;
            var pirateController = pirate.GetAnimator<InvasionPirate>();
            pirateController.CurrentState = InvasionPirate.State.Jumping;
            var gravity = pirate.GetAnimator<Gravity>();
            gravity.IgnoreCollisions = true;
            pirateController.paraMove.self.Layer = layer;
            pirateController.OpenParachuteTimer = 180;
            layer.sortList = true;
        }

        /// <summary>
        /// left defaults to the spawner's own direction. Forcing Running after SpawnPirate replaces
        /// any parachute drop set up there, because the setter hides the parachute.
        /// </summary>
        public void SpawnPirateAt(int x, int y, bool fallInstantly = true, bool? left = null)
        {
            if (!left.HasValue)
            {
                left = this.left;
            }
            var pirate = SpawnPirate(left.Value, fallInstantly);
            var pirateController = pirate.MustGetAnimator<InvasionPirate>();
            pirateController.CurrentState = InvasionPirate.State.Running;
            pirate.X = x;
            pirate.Y = y;
            pirate.Layer = self.Layer;
        }

        /// <summary>
        /// There are two placements. With a trigger area and fallInstantly, the pirate starts 200
        /// pixels above the camera top at the area's X and drops through terrain via FallInstantly.
        /// Otherwise it starts 185 above the spawner, enters Running, and is lowered one pixel at a
        /// time until its gravity finds ground.
        /// </summary>
        private TextureSprite SpawnPirate(bool left, bool fallInstantly = true)
        {
            var textureNames = new[] { "Levels//DungeonPirate//sprPirateMinion_100x100", "Levels\\DungeonPirate\\sprPirateMinionJumpUp_100x100_strip2",
                "Levels\\DungeonPirate\\sprPirateMinionJumpDown_100x100_strip3" };
            var sprite = new TextureSprite(_spriteHandler, 100, 100, textureNames);
            sprite.SpriteRenderer.loadTexture();
            sprite.setOriginMiddle();
            sprite.IsFlipped = !left;
            sprite.Layer = self.Layer;
            sprite.SetCollisionDefinition(new Rectangle(-16, -25, 32, 50));
            // A unique suffix keeps each pirate's ID distinct; the parachute's ID is this ID plus
            // "Parachute".
            sprite.spriteID = self.spriteID + "Parachuter" + GameInfo.UniqueSpriteId;
            bool fallInstantlyToGround = false;

            var invasionPirate = new InvasionPirate(level, sprite, scriptArgs, left);
            invasionPirate.StableDescent = stableDescent;
            sprite.AddAnimator(invasionPirate);
            sprite.UpdateOffscreen = true;
            if (checkRect != null && fallInstantly)
            {
                var spawnRect = checkRect.Value;
                int x = spawnRect.X;
                int y = level.cam.Top() - 200;
                sprite.SetPosition(x, y);
                fallInstantlyToGround = true;
            }
            else
            {
                sprite.X = this.self.X;
                sprite.Y = this.self.Y - 185;
                invasionPirate.CurrentState = InvasionPirate.State.Running;
                invasionPirate.RecalculateDetectors(true);
                var grav = sprite.GetAnimator<Gravity>();
                while (!grav.CheckBottom())
                {
                    sprite.Y++;
                }
            }

            if (fallInstantlyToGround)
            {
                sprite.GetAnimator<Gravity>().IgnoreCollisions = true;
                invasionPirate.FallInstantly();
            }

            var renderer = sprite.TexRenderer;
            // Each pirate gets its own white FullColorShader, loaded before the sprite is added to
            // the NPC list.
            renderer.shader =
                new FullColorShader(_spriteHandler, "solidColor", Color.White);
            renderer.shader.LoadEffect();
            level.AddToNpcList(sprite);
            return sprite;
        }
    }
}
