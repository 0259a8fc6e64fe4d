/*
 * Drives rising aura particles around a cutscene relic. On the first update it scatters 50 parts
 * over room 4 of the camera's room list. After that, every 20 ticks it adds one part just below
 * the camera's bottom edge, at a random x within the view. Each part's texture index also decides
 * its layer and its upward speed, and the part destroys itself once it has risen fully above the
 * camera.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
    public class RelicForFlashbackCutscene : SpriteAnimator {
        static readonly SpriteCreateInfo Flame1 = "Levels\\Cutscene\\flame1_6x7";
        static readonly SpriteCreateInfo Flame2 = "Levels\\Cutscene\\flame2_7x7";
        static readonly SpriteCreateInfo Flame3 = "Levels\\Cutscene\\flame3_10x7";
        static readonly SpriteCreateInfo Flame4 = "Levels\\Cutscene\\flame4_5x5";
        static readonly SpriteCreateInfo Flame5 = "Levels\\Cutscene\\flame5_12x8";
        static readonly SpriteCreateInfo Flame6 = "Levels\\Cutscene\\flame6_8x11";
        static readonly SpriteCreateInfo Flame7 = "Levels\\Cutscene\\flame7_12x8";
        static readonly SpriteCreateInfo Flame8 = "Levels\\Cutscene\\flame8_21x27";
        static readonly SpriteCreateInfo Flame9 = "Levels\\Cutscene\\flame9_21x16";
        /// <summary>
        /// Order matters: SpawnIndex puts indices 0 to 3 on layer "03" with the slowest speeds, 4
        /// to 6 on "layer1" with medium speeds, and 7 onward on "layer1" with the fastest.
        /// </summary>
        static readonly SpriteCreateInfo[] AuraTextures = {
            Flame1, Flame2, Flame3, Flame4, Flame5, Flame6, Flame7, Flame8, Flame9
        };

        /// <summary>
        /// Ticks left before the next spawn. It starts at 0, so the first update spawns at once,
        /// and it is reset to 20 after each spawn.
        /// </summary>
        int spawnAuraDelay;
        bool started;

        public RelicForFlashbackCutscene(Level level, TextureSprite self) : base(level, self) {}

        public override void Update(Sprite parent) {
            base.Update(parent);

            spawnAuraDelay--;
            if (spawnAuraDelay <= 0) {
                spawnAuraDelay = 20;
                if (!started) {
                    started = true;
                    SpawnLotsOfAura(); //Initial spawn so not so many are needed offscreen
                } else {
                    int minX = level.cam.Left();
                    int width = level.cam.Right() - minX;
                    int x = minX + Utility.Randomize(width);
                    int y = level.cam.Bottom() + 20; //Spawn just offscreen
                    SpawnRandomAuraPart(x, y);
                }
            }
        }


        public void SpawnLotsOfAura() {
            // The room is taken by fixed index 4 from the camera's room list, so the level needs
            // at least five rooms.
            Room room = level.cam.roomList[4];
            for (int i = 0; i < 50; ++i) {
                int x = room.minX + Utility.Randomize(room.maxX - room.minX);
                int y = room.minY + Utility.Randomize(room.maxY - room.minY);
                SpawnRandomAuraPart(x, y);
            }
        }

        /// <summary>
        /// Here the caller chooses the texture index, while the point is picked at random inside
        /// the same room.
        /// </summary>
        public void SpawnOnScreenSomewhere(int index) {
            Room room = level.cam.roomList[4];
            int x = room.minX + Utility.Randomize(room.maxX - room.minX);
            int y = room.minY + Utility.Randomize(room.maxY - room.minY);
            SpawnIndex(index, x, y);
        }

        public void SpawnIndex(int index, int x, int y) {
            SpriteCreateInfo createInfo = AuraTextures[index];
            SpriteList list;
            float speed;
            switch (index) {
                case 0:
                case 1:
                case 2:
                case 3:
                    list = level.layerDictionary["03"];
                    speed = -0.2f - Utility.Randomize(0.2f);
                    break;
                case 4:
                case 5:
                case 6:
                    list = level.layerDictionary["layer1"];
                    speed = -0.4f - Utility.Randomize(0.4f);
                    break;
                default:
                    list = level.layerDictionary["layer1"];
                    speed = -1f - Utility.Randomize(1f);
                    break;
            }
            // A negative y speed moves the part up the screen. Halving keeps each group's relative
            // speed, e.g. a roll of -0.3 becomes -0.15.
            speed *= 0.5f;
            TextureSprite spr = TextureSprite.CreateSprite(createInfo, level, x, y, list);
            RelicAuraPart particle = new RelicAuraPart(level, spr);
            particle.Velocity = new Vector2(0, speed);
            particle.AddTo(spr);
        }

        void SpawnRandomAuraPart(int x, int y) {
            const int Max = 7;
            float diceRoll = Tween.ByFunction(0, 1, Utility.Randomize(1f), Tween.LinearTween);
            // The roll is scaled by 7 and truncated: 0.5 gives 3.5 and index 3 (layer "03"), and
            // 0.9 gives 6.3 and index 6. The Min caps the result at the last array index.
            int index = (int) System.Math.Min(Max * diceRoll, AuraTextures.Length - 1);

            SpawnIndex(index, x, y);
        }

        /// <summary>
        /// Particle that moves by its Velocity each tick. UpdateOffscreen lets parts spawned below
        /// the camera keep moving, and the part removes itself once its destination rectangle's
        /// bottom is above the camera's top.
        /// </summary>
        class RelicAuraPart : Particle {
            public RelicAuraPart(Level level, TextureSprite self) : base(level, self) {
                self.UpdateOffscreen = true;
                pos = self.Pos;
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                UpdatePos();
                if (self.RealDestRect.Bottom < level.cam.Top()) {
                    self.destroy();
                }
            }

            public override void Requeue() {
                // This particle is not requeued.
            }
        }
    }
}
