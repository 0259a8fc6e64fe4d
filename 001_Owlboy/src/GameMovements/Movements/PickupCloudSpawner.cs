/*
 * Spawns rain cloud pickups from a spout and holds any plug placed in its first defined rectangle.
 * While no plug is held and there is no live cloud, a 120-frame timer creates a new
 * RainCloudPickup. The cloud then moves in phases: phase 0 slides from 64 px out along angle+90°
 * to 24 px on that side, phase 1 shakes, waits 60 frames, bursts cloud particles and moves out to
 * 70 px along angle-90°, and phase 2 leaves the active cloud in place. A held plug blocks spawning
 * and is pinned to the spawner until it is picked up. With two or more arguments, the cloud named
 * by args[0] is taken over at load and the event in args[1] fires once when that first cloud is
 * gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class PickupCloudSpawner : SpriteAnimator
    {
        private RainCloudPickup currentCloud;
        private ShakerMovement cloudShaker;
        private string eventOnFirstCloudDestroy;
        /// <summary>
        /// spawnTimerPhase1 counts down to a new cloud; spawnTimerPhase2 is the pause inside phase
        /// 1 before the cloud moves out.
        /// </summary>
        private int spawnTimerPhase1, spawnTimerPhase2;
        private Vector2 origPos, targetPos;
        /// <summary>
        /// Tween progress from 0 to 1 along the current origPos to targetPos leg.
        /// </summary>
        private float spawnFactor;
        /// <summary>
        /// 0 means the cloud is sliding in, 1 means it is pausing or sliding out, and 2 means it is
        /// settled.
        /// </summary>
        private int spawnPhase;
        private string[] args;

        private PickupPlug currentPlug;
        private List<Sprite> plugList;

        private readonly Pool<ReuseSprite> cloudParticles;

        public PickupCloudSpawner(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            this.args = args;
            if (self.definedRectangles.Count < 1)
            {
                throw new ArgumentException("Define a rect to check for plugs");
            }
            // Without event arguments, the first cloud appears 120 frames after activation; with
            // them, the timer stays 0 and the pre-placed cloud is used.
            if(args==null || args.Length<2)
            {
                this.spawnTimerPhase1 = 120;
            }
            else
            {
                LevelCreator.AddEvent(level, args[1]);
                this.eventOnFirstCloudDestroy = args[1];
            }
            // Uses the level's shared pool under "cloudParticles", sized 75, filled by
            // level.effects.PremakeCloudParticle.
            cloudParticles = level.sharedPools.Get("cloudParticles", 75, level.effects.PremakeCloudParticle);
        }

        public PickupCloudSpawner(Level level, TextureSprite self) : this (level, self, null)
        {

        }

        public override void LoadAdditionalContent()
        {
            // A taken-over cloud goes straight to phase 2, so it is not moved by the spawn tween.
            if (this.args != null && args.Length > 1)
            {
                this.currentCloud = this.level.npcList[this.args[0]].GetAnimator<RainCloudPickup>();
                this.cloudShaker = this.currentCloud.self.GetAnimator<ShakerMovement>();
                this.spawnFactor = 0;
                this.spawnPhase = 2;
            }
            this.plugList = new List<Sprite>();
            var list = this.level.pickUpObjectList;
            foreach(var item in list.Values)
            {
                var spr = item as TextureSprite;
                // Plugs are recognised by exact texture path; only the two listed textures are
                // tracked.
                if (spr.Texture == @"levels\level2\plug_40x30_strip6" || spr.Texture == @"levels\level2\plugbrick_40x30")
                {
                    this.plugList.Add(spr);
                }
            }
            // Checking plugs at load means a plug already in place blocks spawning from the first
            // frame.
            this.UpdatePlugs(self);
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                #region Spawn Phase
                if (this.currentPlug == null)
                {
                    // When the current cloud is gone and no timer is running, the timer restarts
                    // at 120; the event starts only on the first such pass and is then nulled.
                    if (this.currentCloud == null || (this.currentCloud.self.ShouldDelete()))
                    {
                        if (spawnTimerPhase1 <= 0)
                        {
                            if (Utility.IsNotNull(this.eventOnFirstCloudDestroy))
                            {
                                this.StartEvent(eventOnFirstCloudDestroy);
                                this.eventOnFirstCloudDestroy = null;
                            }
                            spawnTimerPhase1 = 120;
                        }
                    }

                    // Counting down to zero creates the next cloud, inactive and at the spawner's
                    // position until the tween moves it.
                    if (spawnTimerPhase1 > 0)
                    {
                        spawnTimerPhase1--;
                        if (spawnTimerPhase1 <= 0)
                        {
                            TextureSprite sprite = TextureSprite.CreateSprite(level, "raincloud", 95, 54, self.X, self.Y, level.spriteLayer, true);
                            sprite.spriteID = "raincloudpickup" + GameInfo.UniqueSpriteId;
                            this.currentCloud = new RainCloudPickup(level, sprite);
                            currentCloud.active = false;
                            this.cloudShaker = this.currentCloud.self.GetAnimator<ShakerMovement>();
                            // The new cloud's content is loaded right after creation, before its
                            // sprite joins the NPC and obstacle lists.
                            this.currentCloud.LoadAdditionalContent();
                            level.AddToNpcList(sprite);
                            level.AddToObstacleList(sprite);
                            sprite.ObstacleEnabled = true;
                            sprite.AddAnimator(this.currentCloud);

                            this.spawnFactor = 0;
                            this.spawnPhase = 0;
                            this.spawnTimerPhase2 = 400;
                            // Both points lie along the spawner's perpendicular: the start is 64
                            // px out along angle+90°, and the end is -24 px along angle-90°.
                            this.origPos = this.self.Pos + Geometry.ToVector(64, this.self.angle + Utility.ToRadians(90));
                            this.targetPos = this.self.Pos + Geometry.ToVector(-24, this.self.angle - Utility.ToRadians(90));
                        }
                    }
                }
                #endregion
                if (this.currentCloud != null)
                {
                    if (spawnPhase == 0 && this.spawnFactor < 1)
                    {
                        // Progress grows by 0.05 per frame, so the slide in takes 20 frames.
                        this.spawnFactor += 0.05f;
                        var spawnPos = Tween.ByFunction(this.origPos, this.targetPos, this.spawnFactor, Tween.EaseOutSine);
                        currentCloud.self.SetPosition(spawnPos);
                        if (this.spawnFactor >= 1)
                        {
                            // Snapping to targetPos removes any float leftover from summing 0.05f
                            // twenty times.
                            currentCloud.self.SetPosition(targetPos);
                            //phase 1 complete, cloud has come in! move it out!
                            cloudShaker.SetShakeAmount(2, 0, true);
                            spawnPhase = 1;
                            // Starts a 60-frame pause; while it runs, spawnFactor is still at
                            // least 1, so the tween below does not move the cloud.
                            spawnTimerPhase2 = 60;
                            AudioManager.PlaySound("PickupCloudSpawnerSpawnPhase1", "gawkFlap");
                        }
                    }
                    if (spawnPhase == 1)
                    {
                        if (this.spawnTimerPhase2 > 0)
                        {
                            spawnTimerPhase2--;
                            if (spawnTimerPhase2 <= 0)
                            {
                                AudioManager.PlaySound("PickupCloudSpawnerSpawnPhase2", "sndCork03");
                                for (int i = 0; i < 10; i++)
                                {
                                    var part = this.cloudParticles.PlaceParticle(self.Pos, self.Layer);
                                    if(part.HasValue)
                                    {
                                        var ap = part.Value.MustGetAnimator<CloudParticle>();
                                        float angle = 0;
                                        // Each of the 10 particles gets a direction about 90° from
                                        // the spawner's angle, shifted by up to 25° toward one
                                        // side for angles up to π and toward the other side beyond
                                        // π.
                                        if (self.angle <= Math.PI)
                                        {
                                            angle = self.angle - Utility.ToRadians(90) - Geometry.Rad(25 - Utility.Randomize(25));
                                        }
                                        else
                                        {
                                            angle = self.angle - Geometry.Rad(90) + Geometry.Rad(25 - Utility.Randomize(25));
                                        }
                                        // Particle speed is 1 plus a random Randomize(4f) amount;
                                        // each particle is first moved 24 px along angle-90° and
                                        // then by its own velocity vector.
                                        var vec = Geometry.ToVector(1 + Utility.Randomize(4f), angle);
                                        var mov = Geometry.ToVector(24, self.angle - Geometry.Rad(90));
                                        ap.Move(mov + vec);
                                        ap.SetFriction(0.1f, 0.1f);
                                        ap.SetVelocity(vec, 0.01f);
                                    }
                                }
                                // The second leg starts where the cloud now sits and ends 70 px
                                // along angle-90°; at 0.02 per frame it takes 50 frames.
                                this.origPos = this.targetPos;
                                this.targetPos = this.self.Pos + Geometry.ToVector(70, this.self.angle - Utility.ToRadians(90));
                                this.spawnFactor = 0;
                            }
                        }
                        if (this.spawnFactor < 1)
                        {
                            this.spawnFactor += 0.02f;
                            var spawnPos = Tween.ByFunction(this.origPos, this.targetPos, this.spawnFactor, Tween.EaseOutSine);
                            currentCloud.self.SetPosition(spawnPos);
                            if (this.spawnFactor >= 1)
                            {
                                currentCloud.self.SetPosition(targetPos);
                                // The cloud only becomes active, and usable as a pickup, after it
                                // reaches its final spot.
                                this.currentCloud.active = true; //cloud is now in its spot!
                                this.spawnFactor = 0;
                                spawnPhase = 2;
                            }
                        }
                    }
                }
                // Plugs are checked on every active frame after the cloud logic.
                this.UpdatePlugs(self);
            }
            base.Update(parent);
        }

        private void UpdatePlugs(TextureSprite parent)
        {
            if (this.currentPlug != null)
            {
                // A held plug is pinned to the spawner's position and angle each frame.
                this.currentPlug.self.X = this.self.X;
                this.currentPlug.self.Y = this.self.Y;
                this.currentPlug.self.angle = this.self.angle;
                // Picking the plug up releases it with SetPlug(false), which clears currentPlug
                // and lets spawning resume.
                if (this.currentPlug.IsPickedUp)
                {
                    this.currentPlug.SetPlug(false);
                    this.currentPlug = null;
                }
            }
            else
            {
                //here we go, check all
                foreach (var other in this.plugList)
                {
                    // The first plug in the list that touches the rectangle decides: if it is
                    // being carried, the loop stops without checking any other plug.
                    if (self.definedRectangles[0].Intersects(other.collisionRect))
                    {
                        var anim = other.TryGetAnimator<PickupPlug>();
                        if (anim.HasValue)
                        {
                            if (anim.Value.IsPickedUp)
                            {
                                break;
                            }
                            else
                            {
                                this.currentPlug = anim.Value;
                                this.currentPlug.SetPlug(true);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
