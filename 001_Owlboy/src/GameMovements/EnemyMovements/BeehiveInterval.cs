/*
 * Runs a beehive enemy that spawns a fixed number of bee followers at the centre of its first
 * defined rectangle and coordinates them. Until the chase starts, Update uses the hero's distance
 * to set the pitch and volume of a buzz loop and each bee's SetPissOffFactor. Closer than 150 it
 * starts the chase, which fades out the level music and calls StartSwarmChase on every bee. Bees
 * call CheckBeeAttack, which uses a rotating queue and a shared delay so they attack one at a
 * time. When the last bee is gone the hive breaks and spawns falling debris. It can then advance a
 * level flag and start an event, or restore the earlier music after a delay.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BeehiveInterval : BaseEnemyMovement
    {
        /// <summary>
        /// Live bees. An entry is removed during Update once its sprite reports ShouldDelete.
        /// </summary>
        public List<EnemyBeeFollower> beeList;
        /// <summary>
        /// Turn order for attacks; only the bee at index 0 may attack, and it moves to the back
        /// after it does.
        /// </summary>
        List<EnemyBeeFollower> attackQueueList;
        bool startedChase;
        int maxBees;
        Vector2 midPos;
        GameCue cueBuzz;
        /// <summary>
        /// Countdown before the next bee may attack, starting at 180. Update only decrements it on
        /// frames that skip the proximity check, that is after the chase has started or once no
        /// bees remain.
        /// </summary>
        int beeAttackDelay;
        string flagToCheck;
        string flagEvent;
        int flagValue;
        /// <summary>
        /// args[0] is the bee count. args[1] to args[3] are the flag name, its target value and the
        /// event name, and they are read only when more than three args are given.
        /// </summary>
        public BeehiveInterval(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            movementType = "BeehiveMovement";
            self.AddTextures(level, "Enemies\\Beehive\\", "buzzing_strip7", "broken", "webBreak_strip5");
            self.CreateAnimations(level, 4, true, null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle", null);
            self.DefineAnimation(7, -1, 0, 0.06f, -1, "buzz", null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "broken", null);
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "webBreak", null);
            beeList = new List<EnemyBeeFollower>();
            attackQueueList = new List<EnemyBeeFollower>();
            // Bees spawn at, and proximity is measured from, the centre of the first defined
            // rectangle, so the sprite needs at least one.
            midPos = new Vector2(self.definedRectangles[0].Center.X, self.definedRectangles[0].Center.Y);
            maxBees = int.Parse(args[0]);
            for (int i = 0; i < maxBees; i++)
            {
                SpawnBee();
            }
            if (args.Length > 3)
            {
                flagToCheck = args[1];
                flagValue = args[2].AsInt();
                flagEvent = args[3];
                // Resets the flag to 0 when the hive is built, so the count starts again each time
                // the level is created.
                level.Flags[flagToCheck] = 0;
                AddEvent(flagEvent);
            }                  
            bulletCollision = BulletCollisionType.Nothing;
            cueBuzz = new GameCue("beeBuzzLoop");
            beeAttackDelay = 180;
            self.UpdateOffscreen = true;
        }
        /// <summary>
        /// Grants an attack only when the delay has run out and the asking bee is at the head of
        /// the queue. The bee is rotated to the back and the delay is set to (2 +
        /// Utility.Randomize(1f)) * 60; for example, a random value of 0.5 gives 150.
        /// </summary>
        public bool CheckBeeAttack(EnemyBeeFollower beeMove)
        {
            if (beeAttackDelay <= 0 && beeMove == attackQueueList[0])
            {
                attackQueueList.Remove(beeMove);
                attackQueueList.Add(beeMove);
                beeAttackDelay = (int)((2f + Utility.Randomize(1f)) * 60f);
                return true;
            }
            return false;
        }
        public override void Update(Sprite parent)
        {
            // The base update runs first; a hive made inactive by DestroyHive then stops here.
            base.Update(parent);
            if (!active)
            {
                return;
            }
            if (beeList.Count > 0)
            {
                foreach (var bee in beeList)
                {
                    // The loop breaks right after a removal, since changing beeList inside foreach
                    // would throw on the next step. As a result at most one bee is removed per
                    // frame.
                    if (bee.self.ShouldDelete())
                    {
                        beeList.Remove(bee);
                        attackQueueList.Remove(bee);
                        if (beeList.Count <= 0)
                        {
                            AudioManager.stopSound("musicDramaticLoop");
                            // Reads the current ground and flying music before StopAllSounds so
                            // RestartMusic can bring them back.
                            string origGroundMusic = AudioManager.CurrentMusicGround();
                            string origFlyingMusic = AudioManager.CurrentMusicFlying();
                            AudioManager.StopAllSounds();
                            AudioManager.PlaySound("beehiveIntervalFall", "sndExplosionSmall");
                            // Hides the hive sprite when its angle is larger than 1 in absolute
                            // value.
                            if (Utility.Abs(self.angle) > 1f)
                            {
                                self.Visible = false;
                            }
                            for (int i = 0; i < 5; i++)
                            {
                                level.effects.CreateExplosionEffect(self.X + (32 - Utility.Random(64)), self.Y + (32 - Utility.Random(64)), level.spriteLayer);
                            }
                            level.effects.CreateDustEffect(self.X, self.Y, 10, 32, level.spriteLayer);
                            TextureSprite sprDebris = TextureSprite.CreateSprite(level, "Enemies\\Beehive\\Debris\\sprDebris_68x71_strip2",
                                68, 71, self.X, self.Y, level.spriteLayer, true);
                            sprDebris.AddAnimator(new BeeHiveIntervalFalling(level, sprDebris));
                            self.Animator.setAnimation("webBreak", false, 0);
                            if (Utility.IsNotNull(flagToCheck))
                            {
                                // A value of -1 is treated as 0 before counting. For example, with
                                // flagValue 3 the third broken hive starts the event and the
                                // camera follows its debris, while the first two only restore the
                                // music.
                                if (level.Flags[flagToCheck] == -1)
                                {
                                    level.Flags[flagToCheck] = 0;
                                }
                                level.Flags[flagToCheck]++;
                                if (level.Flags[flagToCheck] == flagValue)
                                {
                                    LevelCreator.StartEvent(level, flagEvent, self);
                                    level.cam.setTarget(sprDebris);
                                }
                                else
                                {
                                    Delay(20, () => RestartMusic(origGroundMusic, origFlyingMusic));
                                }
                            }
                            else
                            {
                                Delay(20, () => RestartMusic(origGroundMusic, origFlyingMusic));
                            }                     
                        }                     
                        break;
                    }
                }
            }
            if (!startedChase && beeList.Count > 0)
            {
                // Three distance bands from the hive centre: under 150 starts the chase, 150 to
                // 400 drives the buzz, and 400 or more stops it.
                float heroDistanceMid = Geometry.PointDistance(level.hero.Pos, midPos);
                if (heroDistanceMid < 400)
                {
                    if (heroDistanceMid > 150)
                    {
                        // Maps distance to a 0..1 factor. Distance 150 gives 1 (pitch 1/3, volume
                        // 6), 400 gives 0 (pitch 0, volume -6), and 275 gives 0.5 (pitch about
                        // 0.167, volume 0).
                        float factor = 1f - (heroDistanceMid - 150f) / 250f;
                        if (!cueBuzz.IsPlaying())
                        {
                            cueBuzz.Play();
                        }
                        cueBuzz.SetPitch(factor / 3f);
                        float volume = -6 + 12f * factor;
                        cueBuzz.SetVolume(volume);
                        foreach (var item in beeList)
                        {
                            item.SetPissOffFactor(factor);
                        }
                    }
                    else
                    {
                        StartHiveChase();
                        if (cueBuzz.IsPlaying())
                        {
                            cueBuzz.Stop();
                        }
                    }
                }
                else
                {
                    if (cueBuzz.IsPlaying())
                    {
                        cueBuzz.Stop();
                    }
                }
            }
            else if (beeAttackDelay > 0)
            {
                beeAttackDelay--;
            }
            // flashDelay counts down, and the render effect is switched off on the frame it
            // reaches 0.
            if (flashDelay > 0)
            {
                flashDelay--;
                parent.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }
        }

        /// <summary>
        /// Fades each captured track from -96 up to AudioManager.MaxVolume; a null track name is
        /// skipped, so only music that was playing comes back.
        /// </summary>
        private void RestartMusic(string origGroundMusic, string origFlyingMusic)
        {
            const float targetMuteVolume = -96f;
            float maxVolume = AudioManager.MaxVolume;
            if (origGroundMusic != null)
            {
                AudioManager.PlayMusicGround(origGroundMusic, targetMuteVolume, maxVolume, .5f, .5f, false, true);
            }
            if (origFlyingMusic != null)
            {
                AudioManager.PlayMusicFlying(origFlyingMusic, targetMuteVolume, maxVolume, .5f, .5f);
            }
        }

        /// <summary>
        /// Guarded by startedChase, so calling it again has no effect. The dramatic loop is started
        /// only if it is not already playing, and both music tracks fade to -96 over 2.
        /// </summary>
        public void StartHiveChase()
        {
            if (!startedChase)
            {
                startedChase = true;
                if (!AudioManager.isSoundPlaying("musicDramaticLoop"))
                {
                    AudioManager.PlaySound("beehiveIntervalStartChase", "musicDramaticLoop");
                }
                AudioManager.SetTargetVolumeGround(-96f, 2f);
                AudioManager.SetTargetVolumeFlying(-96f, 2f);
                foreach (var item in beeList)
                {
                    item.StartSwarmChase();
                }
            }
        }
        /// <summary>
        /// Gives each bee an id built from the hive's id, a marker and a unique number. The bee is
        /// linked to this hive through SetSwarm and added to the level enemy list and to both local
        /// lists.
        /// </summary>
        void SpawnBee()
        {
            TextureSprite sprBee = TextureSprite.CreateSprite(level, "Enemies\\Bee\\sprBee_62x59", 62, 59, midPos, level.spriteLayer);
            sprBee.spriteID = self.spriteID + "Bee" + GameInfo.UniqueSpriteId;
            var beeMovement = new EnemyBeeFollower(level, sprBee);
            beeMovement.SetSwarm(this);
            sprBee.AddAnimator(beeMovement);
            beeList.Add(beeMovement);
            level.AddToEnemyList(sprBee);
            attackQueueList.Add(beeMovement);
        }
        /// <summary>
        /// Clears active so Update returns early from now on, destroys every bee's sprite and plays
        /// the web-break animation once.
        /// </summary>
        public void DestroyHive()
        {
            active = false;
            foreach (var bee in beeList)
            {
                bee.self.destroy();
            }
            self.Animator.setAnimation("webBreak", false, 0);
        }
    }
}
