/*
 * Spawns bats at its own position, either one at a time on a countdown or as a batch in the next
 * update. Each bat gets the room span and a back-reference to this spawner, and every spawned bat
 * is kept in Bats. Each bat removes itself from that list when it dies, so AllBatsAreDead tells
 * callers when the wave is cleared. The constructor reads the room bounds from args and widens the
 * collision box of two named doors. Callers start spawning with SetSpawningTime or SpawnInstant,
 * and Update acts on either in the next frame.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    ///     Invisible Spawner that spawns Spite's bats in a room and in intervals.
    ///     Expands the doors of the room to prevent leaving it.
    /// </summary>
    public class BatSpawner : SpriteAnimator
    {
        /// <summary>
        /// Static counter shared by all spawners and used only to make bat sprite ids unique.
        /// Nothing here resets it.
        /// </summary>
        public static int BatsSpawned;
        /// <summary>
        /// Frames between timed spawns. It is also reused as the 30 px Y offset of the first bat in
        /// an instant batch.
        /// </summary>
        private const int SpawnDelay = 30;

        private int roomLeft;
        private int roomRight;
        private int timer;
        /// <summary>
        /// Number of bats still to spawn in the next update. It is cleared once the batch is made.
        /// </summary>
        private int spawnsInstant;
        public BatSpawner(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // args[0] and args[1] are the left and right X bounds passed on to every bat. Fewer
            // than two args throws.
            roomLeft = GamedevUtility.Parse.AsInt(args[0]);
            roomRight = GamedevUtility.Parse.AsInt(args[1]);

            //Expand doors at the rooms to prevent premature exit
            var doorLeft = level.npcList["DoorAirlockBatRoom1"];
            var doorRight = level.npcList["DoorAirlockBatRoom2"];
            // This replaces each door's first obstacle rectangle. The left box spans X -110..10
            // and the right box spans -10..110 relative to its door.
            doorLeft.ObstacleCollisionList[0] = new Rectangle(-110, -160, 120, 180);
            doorRight.ObstacleCollisionList[0] = new Rectangle(-10, -160, 120, 180);

            // careful!
            // changing the bats area alters the expanded door collision above!
            Bats = new List<Bat>();
        }
        public List<Bat> Bats { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // Spawn one bat at each interval
            if (timer > 0 && timer % SpawnDelay == 0)
            {
                SpawnBat();
            }

            // Spawn bats instantly at the beginning of the fight
            if (spawnsInstant > 0)
            {
                for (int i = 0; i < spawnsInstant; i++)
                {
                    SpawnBat(i, true);
                }
                spawnsInstant = 0;
            }

            if (timer > 0)
            {
                timer--;
            }
        }

        /// <summary>
        /// Also true before any bat has spawned.
        /// </summary>
        public bool AllBatsAreDead()
        {
            return Bats.Count == 0;
        }

        public void SpawnInstant(int amount)
        {
            spawnsInstant = amount;
        }

        public void SetSpawningTime(int time)
        {
            timer = time;
        }

        /// <summary>
        /// When startFlying is set, i picks one of three fixed offsets from the spawner: i=0 gives
        /// (0, +30), i=1 gives (-50, +60) and i=2 gives (+70, +80). Any higher i stays at the
        /// spawner's position. Timed spawns use the spawner's position and begin by falling.
        /// </summary>
        private void SpawnBat(int i = 0, bool startFlying = false)
        {
            const string SpritePath = "Levels\\Dungeon3\\sprSpiteBat";
            const int SpriteWidth = 84;
            const int SpriteHeight = 84;

            var batSprite = new TextureSprite(_spriteHandler, SpritePath, SpriteWidth, SpriteHeight);
            batSprite.SpriteRenderer.loadTexture();
            // The Bat constructor below calls setOriginMiddle on the same sprite, so the middle
            // origin is the one that remains.
            batSprite.setOriginBottom();
            //Spawn bat at a fixed point
            batSprite.X = self.X;
            batSprite.Y = self.Y;
            if (startFlying)
            {
                if (i == 0)
                {
                    batSprite.X = self.X;
                    batSprite.Y = self.Y + SpawnDelay;
                }
                else if (i == 1)
                {
                    batSprite.X = self.X - 50;
                    batSprite.Y = self.Y + 60;
                }
                else if (i == 2)
                {
                    batSprite.X = self.X + 70;
                    batSprite.Y = self.Y + 80;
                }
            }
            // Appending the static counter keeps ids distinct even when several spawners share one
            // spriteID.
            batSprite.spriteID = self.spriteID + BatsSpawned.ToString();
            var batMovement = new Bat(level, batSprite, roomLeft, roomRight, startFlying)
            {
                Spawner = this
            };
            batSprite.AddToLayer(level.spriteLayer);
            batSprite.AddAnimator(batMovement);

            // This is the list the bat removes itself from on death.
            Bats.Add(batMovement);
            level.AddToEnemyList(batSprite);
            batSprite.addListSubscription(level.enemyList);
            BatsSpawned++;
        }
    }
}
