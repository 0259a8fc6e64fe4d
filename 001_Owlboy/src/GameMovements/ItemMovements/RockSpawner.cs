/*
 * Runs a rock dispenser that keeps at most one live rock out at a time. Update works as a small
 * state machine on the sprite's "idle" and "spawn" animations, sharing spawnTimer between both
 * states. The idle countdown starts the spawn animation. Once that animation ends, a second
 * countdown calls CreateRock, which builds a thrown, impact-destroyed rock pickup and keeps it in
 * currentRock. A new cycle starts only after that rock's sprite reports it should be deleted. On
 * one specific spawner in one level, the first hero pickup of a rock also starts a tutorial event,
 * only once.
 */
using System.Globalization;
using GamedevUtility;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    public class RockSpawner : SpriteAnimator
    {
        /// <summary>
        /// Frame countdown reused by both animation states; 0 while idle means a rock is out and
        /// the spawner is waiting for it to go away.
        /// </summary>
        int spawnTimer;
        /// <summary>
        /// The last rock created; it decides when the next cycle may begin, which keeps only one
        /// rock alive per spawner.
        /// </summary>
        ThrowableRockMovement currentRock;
        int rocksSpawned;

        public float rockSpawnAngle;

        bool isTutorial;

        public RockSpawner(Level level, TextureSprite self) : base(level, self)
        {
            spawnTimer = 60;
            _spriteHandler.AddCustomTexture("Rock");
            _spriteHandler.AddCustomTexture("dust");
            movementType = "RockCreator";
            self.AddTextures(level, "", new[]
            {
                self.TexRenderer.Texture[0] + "Spawn_strip5"
            });
            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle", null);
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "spawn", null);

            var list = level.npcList;

            // Guarded because the same sprite ID may already be registered, and Add would throw on
            // a duplicate key.
            if (!list.ContainsKey(self.spriteID))
                list.Add(self.spriteID, self);

            // Only this exact level and sprite ID get the aim tutorial; the event is queued here
            // and started later from Update.
            if (self.spriteID.IsNotNull() && GameInfo.levelName == "DungeonVellie" && self.spriteID == "RockSpawner1")
            {
                isTutorial = true;

                AddEvent("DungeonVellie\\AimTutorial");
            }
        }

        void StartSpawn(int spawnTimer)
        {
            this.spawnTimer = spawnTimer;
            currentRock     = null;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                switch (self.Animator.AnimationPlaying)
                {
                    case "idle":
                        // From the constructor value of 60, the first rock comes after 60 idle
                        // frames, then the spawn animation, then 60 more frames.
                        if (spawnTimer > 0)
                        {
                            spawnTimer--;

                            if (spawnTimer <= 0)
                            {
                                spawnTimer = 60;
                                self.Animator.setAnimation("spawn", false, 0);

                                if (self.IsInsideView(level))
                                {
                                    AudioManager.PlaySound("RockSpawnerSpawn", "jumpHard");
                                }
                            }
                        }
                        else if (currentRock == null)
                        {
                            // Reached with spawnTimer at 0, right after a rock was made; a new
                            // 60-frame countdown starts only when no rock exists or the current
                            // one is being deleted.
                            StartSpawn(60);
                        }
                        else if (currentRock.self.ShouldDelete())
                        {
                            StartSpawn(60);
                        }

                        break;
                    case "spawn":
                        // The post-animation countdown runs only after the last spawn frame, so
                        // the rock appears 60 frames after the animation ends.
                        if (!self.Animator.AnimationFinished)
                            break;

                        spawnTimer--;

                        if (spawnTimer <= 0)
                        {
                            CreateRock();
                            self.Animator.setAnimation("idle", false, 0);
                        }

                        break;
                }
            }

            // isTutorial is cleared first, so the event starts at most once, on the first hero
            // pickup of any rock from this spawner.
            if (currentRock != null && isTutorial && currentRock.pickup.heroPickedUp)
            {
                isTutorial = false;

                StartEvent("DungeonVellie\\AimTutorial");
            }
        }

        public void CreateRock()
        {
            rocksSpawned++;
            var newRock = TextureSprite.CreateSprite(level, "Rock", 23, 21, self.X, self.Y + 64, level.spriteLayer);

            // The counter makes IDs unique per spawner, e.g. "RockSpawner1" plus the third rock
            // gives "RockSpawner13".
            newRock.spriteID = self.spriteID + rocksSpawned.ToString(CultureInfo.InvariantCulture);
            newRock.setOriginMiddle();
            newRock.SetCollisionDefinition(-10, -10, 20, 23);

            currentRock = MovementCreator.CreateRockMovement2(newRock, false, null, level);

            currentRock.pickup.SpeedMax = 12;
            currentRock.pickup.thrown   = true;
            // 215 and 325 degrees lie 55 degrees to either side of 270, so flipping the spawner
            // mirrors the launch direction.
            currentRock.pickup.SetVelocity(1.5f, Geometry.Rad(215));

            if (self.IsFlipped)
            {
                currentRock.pickup.SetVelocity(1.5f, Geometry.Rad(325));
            }

            currentRock.pickup.destroyOnImpact = true;
            currentRock.pickup.destroyEffect   = DestroyEffectType.Rock;
            level.effects.CreateSmokeEffect(self.X, self.Y + 64, 3, 8, level.spriteLayer);

            if (newRock.IsInsideView(level))
                AudioManager.PlaySound("RockSpawnerCreateRock", "sndCrack");

            level.AddToPickupList(newRock);
        }
    }
}
