/*
 * Runs waves of yellow lava monkeys that drop from the bottom edge of the sprite's first defined
 * rectangle once Activate has been called. Update counts down a cooldown and spawns one monkey
 * each time it expires until the wave's quota is met. It also watches monkeyList for monkeys whose
 * sprites are marked for deletion. When the last monkey of a full wave is gone, it either starts
 * the next, larger wave and calls GetAngry on the KaboonKing animator, or, once waveLimit is
 * reached, starts the registered event and calls Defeat. LoadAdditionalContent must run before the
 * first active Update, because it is what fetches KaboonKing.
 */
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using GamedevUtility;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.Movements
{
    public class MonkeySpawnerWaveMovement : SpriteAnimator
    {
        /// <summary>
        /// Quota for the current wave; it starts at one and grows by one per finished wave, so wave
        /// n (counting from 0) has n+1 monkeys.
        /// </summary>
        private int monkeysToSpawnThisWave = 1;
        /// <summary>
        /// The wave only advances while currentWave is below waveLimit; with waveLimit 2, waves 0,
        /// 1 and 2 run, for 1+2+3 = 6 monkeys in all.
        /// </summary>
        private int currentWave = 0;
        private int monkeysSpawnedThisWave = 0;
        private int waveLimit = -1;
        /// <summary>
        /// Frames left until the next spawn; the constructor replaces this with 90 for the first
        /// monkey.
        /// </summary>
        private int spawnCooldown = 30;
        private List<LavaMonkeyYellow> monkeyList;
        /// <summary>
        /// Running total across all waves, used only to give each spawned sprite a distinct ID.
        /// </summary>
        private int monkeysSpawned = 0;
        /// <summary>
        /// Cleared to an empty string after the event starts, so the final-wave branch fires it at
        /// most once.
        /// </summary>
        private string eventName = null;
        private KaboonKing kaboonKing;

        /// <summary>
        /// The spawner starts inactive and updates even off camera, so waves keep running while the
        /// hero looks away; the event is registered with the level only for a non-empty name.
        /// </summary>
        public MonkeySpawnerWaveMovement(Level level, TextureSprite self, int waveLimit, string eventName) : base(level, self)
        {
            this.spawnCooldown = 90;
            this.monkeyList = new List<LavaMonkeyYellow>();
            this.active = false;
            self.UpdateOffscreen = true;
            this.waveLimit = waveLimit;
            if (!string.IsNullOrEmpty(eventName))
            {
                LevelCreator.AddEvent(level, eventName);
                this.eventName = eventName;
            }
        }

        public override void LoadAdditionalContent()
        {
            // The level's npcList must hold a "KaboonKing" entry; the dictionary indexer throws
            // KeyNotFoundException otherwise.
            this.kaboonKing = level.npcList["KaboonKing"].MustGetAnimator<KaboonKing>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                // After the last monkey of a wave the cooldown is left at zero, so spawning stays
                // stopped until the next wave resets it to 280.
                if (this.monkeysSpawnedThisWave< this.monkeysToSpawnThisWave && this.spawnCooldown > 0)
                {
                    this.spawnCooldown--;
                    if (this.spawnCooldown <= 0)
                    {
                        var r = this.self.definedRectangles[0];
                        int y = r.Bottom;
                        // The spawn point is the bottom edge of the rectangle at a random x across
                        // its width; SpawnMonkey then places the sprite 120 px lower.
                        int x = r.Left+Utility.Randomize(r.Width);
                        this.monkeysSpawnedThisWave++;
                        this.SpawnMonkey(x, y, 0);
                        // Between monkeys of the same wave the cooldown is reseeded to 30 plus a
                        // random Randomize(30) amount.
                        if (this.monkeysSpawnedThisWave<this.monkeysToSpawnThisWave)
                        {
                            this.spawnCooldown = 30 + Utility.Randomize(30);
                        }
                    }
                }
                foreach(var mon in this.monkeyList)
                {
                    if(mon.self.ShouldDelete())
                    {
                        // Removing from monkeyList inside the foreach changes the collection, so
                        // the break below must end the loop right after; at most one dead monkey
                        // is removed per frame.
                        this.monkeyList.Remove(mon);
                        //kabloon king wake up!
                        if ((this.monkeyList.Count == 0) && (this.monkeysSpawnedThisWave >= this.monkeysToSpawnThisWave))
                        {
                            if (this.currentWave >= this.waveLimit)
                            {
                                // Without an event name, Defeat is never called, and the spawner
                                // simply stops after the last wave.
                                if (!string.IsNullOrEmpty(eventName))
                                {
                                    this.StartEvent(eventName);
                                    this.eventName = "";
                                    this.kaboonKing.Defeat();
                                }
                            }
                            else
                            {
                                this.currentWave++;
                                this.monkeysToSpawnThisWave++;
                                this.monkeysSpawnedThisWave = 0;
                                // Gives a 280-frame pause before the first monkey of the next
                                // wave.
                                this.spawnCooldown = 280;
                                this.kaboonKing.GetAngry();
                            }
                        }
                        break;
                    }
                }

            }
            base.Update(parent);
        }

        /// <summary>
        /// Creates a 120×120 sprite 120 px below (x, y), gives it a copy of the chosen defined
        /// rectangle (a struct) as its only rectangle, attaches a LavaMonkeyYellow, tracks it and
        /// registers the sprite as an enemy; spawnRectIndex must be a valid index into
        /// self.definedRectangles.
        /// </summary>
        public LavaMonkeyYellow SpawnMonkey(int x, int y, int spawnRectIndex)
        {
            AudioManager.PlaySound("MonkeySpawnierWaveSpawnMonkey", "sndLavaMonkeyJumpDown");
            var sp = TextureSprite.CreateSprite(this.level, @"Enemies\Kaboon\Yellow\climbCeiling_strip8", 120, 120, x, y + 120, level.spriteLayer, true);
            sp.definedRectangles = new List<XnaRectangle>();
            sp.definedRectangles.Add(self.definedRectangles[spawnRectIndex]);
            var mon = new LavaMonkeyYellow(this.level, sp);
            sp.AddAnimator(mon);
            this.monkeyList.Add(mon);
            this.monkeysSpawned++;
            // For example, a spawner with ID "Spawner" gives its third monkey the ID
            // "SpawnerMonkey3".
            sp.spriteID = this.self.spriteID + "Monkey" + this.monkeysSpawned.ToString();
            this.level.AddToEnemyList(sp);
            return mon;

        }

        public void Activate()
        {
            this.active = true;
        }
        public void Deactivate()
        {
            this.active = false;
        }
        /// <summary>
        /// Destroys the sprite of every tracked monkey, then drops the list reference.
        /// </summary>
        public void KillMonkeys()
        {
            foreach(var mon in this.monkeyList)
            {
                mon.self.destroy();
            }
            this.monkeyList = null;
        }
    }
}
