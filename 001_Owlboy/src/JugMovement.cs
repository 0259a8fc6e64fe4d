/*
 * Runs a throwable jug that can be filled with water, thrown, spun by the hero's attack, and
 * broken. Submerge fills it, and Update records its first resting spot, shows carry tooltips, sets
 * animations and releases queued water particles. CollisionEffect decides on each impact whether
 * the jug bounces or breaks. BreakJug scatters pieces, pours out any water, and either resets the
 * jug to its resting spot to fade back in or destroys it. Water goes through the shared
 * JugWaterParticleController, either as a burst or queued 20 particles over ten ticks. Subclasses
 * set isDreamJug and eventOnLand to switch on the dream-lesson branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace ItemMovements
        {
            public class JugMovement : PickUpItem, ISubmergable, IInteractive, IShootable
            {
                /// <summary>
                /// Particle controller that spawns the four shards on a break.
                /// </summary>
                private readonly BulletParticles pieces;
                private readonly AnimatedParticleController dust;
                private JugWaterParticleController waterParticles;
                TextureSpriteAnimator anims;

                /// <summary>
                /// Level NPCs whose spriteID starts with "Plant", gathered once in the constructor;
                /// a thrown jug that touches one breaks on it and triggers its plant sequence.
                /// </summary>
                private List<Sprite> plants;

                public bool IsFilled { get; private set; }

                /// <summary>
                /// Resting spot the jug returns to when it respawns; (0, 0) means Update has not
                /// recorded one yet.
                /// </summary>
                int originalX;
                int originalY;
                protected bool isDreamJug;

                /// <summary>
                /// Counts dream-jug landings that did not break it, so the land event can fire only
                /// on even counts.
                /// </summary>
                int timesLanded;
                protected string eventOnLand = null;

                bool willBreakOnFloor;
                bool isSpinable;

                /// <summary>
                /// Water particles still to be released by Update, two per tick, after a pour
                /// started with allAtOnce false.
                /// </summary>
                int waterParticlesToCreate = 0;

                ShakerMovement shakeMove;

                /// <summary>
                /// Passes the fixed pickup settings to PickUpItem. The jug carries no damage to the
                /// hero or enemies and cannot be picked up by enemies. On the "dreamScene2" level
                /// it swaps in a different texture and collision box, and then rebuilds the gravity
                /// detectors so they match the new box.
                /// </summary>
                public JugMovement(Level level, TextureSprite self, Gravity gravity, BulletParticles pieces, AnimatedParticleController dust, JugWaterParticleController waterParticles, TextureSpriteAnimator anims) : base (level, self, gravity, -4, -20, 0, false, 0)
                {
                    CarryOffsetX = 3;
                    aboveHeroOnPickup = true;
                    AdjustAngleOnGrab = true;
                    ResizeCollisions = true;
                    IsThrowable = true;
                    CanEnemyPickUp = false;
                    SpeedMax = 7f;
                    HeroDamage = 0;
                    EnemyDamage = 0;
                    ignorePlayerMustBeAbove = true;
                    heroCollisionSoundEffect = "strike2";

                    if (level.fileName == "dreamScene2")
                    {
                        self.SetNewTexture(self.Width, self.Height, new string[1] { "Levels\\Dream\\jug_48x48" });
                        self.SetCollisionDefinition(-18, -26, 36, 40);
                        gravity.RecalculateDetectors(self, 0);
                    }

                    this.anims = anims;

                    // Only NPCs already in the level's list when the jug is built are found here.
                    SortedList<string, Sprite> npcList = level.npcList;
                    plants = new List<Sprite>();
                    for (int i = 0; i < npcList.Count; i++)
                    {
                        if (npcList.Values[i].spriteID.StartsWith("Plant")) 
                        {
                            plants.Add(npcList.Values[i]);
                        }
                    }

                    originalX = 0; originalY = 0;
                    this.pieces = pieces;
                    this.waterParticles = waterParticles;
                    this.dust = dust;
                    active = true;
                    Respawn = true;

                    // The fade-in animator and the shaker are added to the sprite as animators;
                    // shakeMove is kept so impacts and hits can trigger it.
                    self.AddAnimator(new FadeInSprite(_spriteHandler, 0.1f, self));

                    shakeMove = new ShakerMovement(level, self);
                    self.AddAnimator(shakeMove);

                    level.Interactors.AddToInteractiveList(this);

                    // Gives an unnamed jug a unique id before it goes into the enemy list.
                    if (Utility.IsNull(self.spriteID)) 
                    {
                        self.spriteID = "Jug" + GameInfo.UniqueSpriteId;
                    }
                    level.AddToEnemyList(self);

                    // Spinning by the hero's attack is turned off on "dreamScene2".
                    isSpinable = level.fileName != "dreamScene2";
                }

                public bool Respawn { get; set; }

                /// <summary>
                /// Does nothing if the jug is already full. Otherwise it places five glow particles
                /// within 12 pixels of a point just above the jug, and plays the fill sound only
                /// when the jug is in view. It also sets ForceAimArc for as long as the jug holds
                /// water.
                /// </summary>
                public void Fill()
                {
                    if (!IsFilled)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            int x = self.X + 12 - Utility.Randomize(24);
                            int y = (self.Y - 8) + 12 - Utility.Randomize(24);
                            level.CoinMaker.glowParticles.PlaceParticle(x, y, level.spriteLayer);
                        }

                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySound("JugFill", "waterStep");
                        }

                        ForceAimArc = true;
                        IsFilled = true;
                    }
                }

                public void SetBreakOnFloor(bool willBreak)
                {
                    willBreakOnFloor = willBreak;
                }

                /// <summary>
                /// Direction 3 is the case gated by willBreakOnFloor. With that flag off, or for a
                /// dream jug that missed the tile, the jug only shakes, plays a hit sound, squares
                /// its angle and, if not carried, shows the full or empty resting frame. Other
                /// directions break a normal jug but only bump a dream jug. The base collision
                /// effect runs in every case.
                /// </summary>
                protected override void CollisionEffect(int direction)
                {
                    if (direction == 3)
                    {
                        if (willBreakOnFloor)
                        {
                            if (isDreamJug)
                            {
                                // The level must hold an NPC keyed "JugTileDream", because the
                                // SortedList indexer throws KeyNotFoundException on a missing key.
                                TextureSprite jugTile = level.npcList["JugTileDream"] as TextureSprite;
                                // The jug breaks only if it lands on the visible tile outside a
                                // cutscene. It then sets the tile's animation to 2, starts the
                                // failure event and breaks with a spread splash.
                                if (jugTile.Alpha > 0 && self.CollidesWith(jugTile) && !level.CutsceneIsPlaying)
                                {
                                    jugTile.Animator.setAnimation(2);
                                    StartEvent("Dream\\asioLessonPickupsFailed");
                                    BreakJug(true);
                                }
                                else
                                {
                                    if (Utility.IsNotNull(eventOnLand))
                                    {
                                        timesLanded++;
                                        // Example: the first landing makes timesLanded 1 and no
                                        // event fires; the second makes it 2 and starts
                                        // eventOnLand.
                                        if (timesLanded % 2 == 0)
                                        {
                                            StartEvent(eventOnLand);
                                        }
                                    }
                                    shakeMove.SetShakeAmount(0, 2, true);
                                    AudioManager.PlaySound("JugCollide", "sndHit");
                                    self.angle = 0;
                                    if (!IsPickedUp)
                                    {
                                        if (IsFilled)
                                        {
                                            // A full jug settles on frame 0 of animation 5 with
                                            // the animator stopped, so the frame does not loop.
                                            anims.setAnimation(5, true);
                                            anims.active = false;
                                        }
                                        else
                                        {
                                            anims.setAnimation(0, true);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                BreakJug(true);
                            }
                        }
                        else
                        {
                            shakeMove.SetShakeAmount(0, 2, true);
                            AudioManager.PlaySound("JugCollide", "sndHit");
                            self.angle = 0;
                            if (!IsPickedUp)
                            {
                                if (IsFilled)
                                {
                                    anims.setAnimation(5, true);
                                    anims.active = false;
                                }
                                else
                                {
                                    anims.setAnimation(0, true);
                                }
                            }
                        }
                    }
                    else if (isDreamJug)
                    {
                        shakeMove.SetShakeAmount(0, 2, true);
                        AudioManager.PlaySound("JugCollide", "sndHit");
                        self.angle = 0;
                    }
                    else
                    {
                        BreakJug();
                    }

                    base.CollisionEffect(direction);
                }

                /// <summary>
                /// The base update runs first, and the jug does nothing more while inactive.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    base.Update(parent);

                    if (!active) { return; }

                    // Records the first spot where the jug stands on the ground, and BreakJug
                    // returns it there.
                    if (originalY == 0 && originalX == 0 && grav.collision[Gravity.DOWN])
                    {
                        originalX = parent.X; originalY = parent.Y;
                    }

                    // After BreakJug sets alpha to 0, a respawning jug fades back in at 0.01 per
                    // tick, about 100 ticks.
                    if (Respawn && parent.Alpha < 1)
                    {
                        parent.Alpha += 0.01f;
                    }

                    // While a full jug is carried, it shows the throw, aim or drop prompts for the
                    // dream jug outside cutscenes, or the water and throw prompts when pouring is
                    // allowed. Either way it plays animation 5.
                    if (isPickedUp)
                    {
                        if (IsFilled)
                        {
                            if (isDreamJug)
                            {
                                if (!level.CutsceneIsPlaying)
                                {
                                    if (Input.mouseControl)
                                    {
                                        level.guiUpdater.SetTooltipLeft("throw", "mouseLeft");
                                    }
                                    else
                                    {
                                        level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick");
                                        level.guiUpdater.SetTooltipRight("throw", "RT");
                                        level.guiUpdater.SetTooltipLeft("drop", "LT");
                                    }
                                }
                            }
                            else if (canThrowWater)
                            {
                                if (Input.mouseControl)
                                {
                                    level.guiUpdater.SetTooltipLeft("water", "mouseLeft");
                                    level.guiUpdater.SetTooltipRight("throw", "mouseRight");
                                }
                                else
                                {
                                    level.guiUpdater.SetTooltipLeft("throw", "LT");
                                    level.guiUpdater.SetTooltipRight("water", "RT");
                                }
                            }

                            anims.setAnimation(5);
                            anims.active = true;
                        }
                        else
                        {
                            anims.setAnimation(0);
                        }
                    }

                    // A jug in flight holds frame 3 of animation 5 if full, or shows the empty
                    // animation. It checks plants every tick, so any plant it passes through
                    // breaks it.
                    if (EnemyThrown || PlayerThrown)
                    {
                        if (IsFilled)
                        {
                            anims.setAnimation(5);
                            anims.CurrentFrame = 3;
                            anims.active = false;
                        }
                        else
                        {
                            anims.setAnimation(0);
                        }

                        CheckForPlants();
                    }

                    // The velocity is worked out from the current aim on each tick, so particles
                    // queued by a pour follow the aim while they are released. Example: 20 queued
                    // particles leave two per tick over ten ticks, each within 6 pixels
                    // horizontally and 3 vertically of a point 8 pixels above the jug.
                    if (waterParticlesToCreate > 0)
                    {
                        Vector2 vel = Geometry.ToVector(SpeedMax * throwStrength, AimAngle);
                        for (int i = 0; i < 2; i++)
                        {
                            if (waterParticlesToCreate > 0)
                            {
                                waterParticlesToCreate--;
                                Vector2 pos = new Vector2(self.X, self.Y - 8) + new Vector2(6 - Utility.Randomize(12), 3 - Utility.Randomize(6));
                                waterParticles.CreateNewParticle(pos, false, vel);
                            }
                        }
                    }

                    // When the hero's attack animation overlaps the jug, it is marked as thrown by
                    // the player and launched at 1.25 strength. The angle is 315 degrees, or 225
                    // degrees when the hero is to the right of the jug. A steam puff, shake and
                    // sound are added.
                    if (isSpinable && self.collisionRect.Intersects(hero.collisionRect) && level.heroMove.attackAnimationActive)
                    {
                        PlayerThrown = true;
                        self.Y--;
                        float angle = Geometry.Rad(315);
                        if (hero.X > self.X) 
                        {
                            angle = Geometry.Rad(225);
                        }
                        Launch(angle, 1.25f);

                        level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer);
                        shakeMove.SetShakeAmount(3, 0, true);
                        AudioManager.PlaySound("JugSpun", "sndHit");
                    }
                }

                bool canThrowWater = true;

                public void SetCanThrowWater(bool canThrow)
                {
                    canThrowWater = canThrow;
                }

                /// <summary>
                /// A dream jug returns true without doing anything. Otherwise, a full jug that may
                /// pour sends its water along the current aim, empties, and puts the hero back into
                /// the carry animation; this path returns false.
                /// </summary>
                public override bool SpecialAction()
                {
                    if (isDreamJug)
                    {
                        return true;
                    }

                    if (IsFilled && canThrowWater)
                    {
                        Vector2 vel = Geometry.ToVector(SpeedMax * throwStrength, AimAngle);
                        ThrowWater(false, vel, false);
                        IsFilled = false;
                        ForceAimArc = false;
                        anims.setAnimation(0);
                        level.heroMove.animator.setAnimation("startFlyCarry");
                    }
                    return false;
                }

                /// <summary>
                /// Each plant the jug overlaps starts the PlantMovement sequences on that plant's
                /// sprite. The jug is emptied before BreakJug, so BreakJug does not pour water
                /// again on top of the plant trigger.
                /// </summary>
                private void CheckForPlants()
                {
                    if (plants != null)
                    {
                        foreach (Sprite s in plants)
                        {
                            if (self.collisionRect.Intersects(s.collisionRect))
                            {
                                IEnumerable<PlantMovement> filteredMovement = s.SpriteAnimators.OfType<PlantMovement>();
                                foreach (PlantMovement pm in filteredMovement)
                                {
                                    pm.StartPlantSequence();
                                }
                                AudioManager.PlaySound("JugHitPlant", "splash");
                                IsFilled = false;
                                ForceAimArc = false;
                                BreakJug();
                            }
                        }
                    }
                }

                /// <summary>
                /// Four shards leave at 0, 90, 180 and 270 degrees. A full jug empties all its
                /// water at once, and spread picks the random fan over the fixed arc. A respawning
                /// jug turns transparent and jumps back to its recorded spot, with posX kept in
                /// step, to fade in again in Update; otherwise the sprite is destroyed. Dust is
                /// spawned at the jug's final position.
                /// </summary>
                public void BreakJug(bool spread = false)
                {
                    AudioManager.PlaySound("JugBreakJug", "sndRockSmash");
                    for (int i = 0; i < 4; i++)
                    {
                        pieces.CreateNewParticle(self.X, self.Y, i * MathHelper.TwoPi / 4, 1f, 0.15f, i + 1);
                    }
                    if (IsFilled)
                    {
                        ThrowWater(true, Vector2.Zero, spread);
                        IsFilled = false;
                        ForceAimArc = false;
                    }

                    if (Respawn)
                    {
                        self.Alpha = 0;
                        self.X = originalX; self.Y = originalY;
                        posX = self.X;
                    }
                    else
                    {
                        self.destroy();
                    }
                    Bounced = false;
                    dust.CreateNewParticle(self.X, self.Y, 0f);
                }

                /// <summary>
                /// Every enemy contact counts as a special interaction, and DoSpecialInteraction
                /// answers each one by breaking the jug with a spread splash.
                /// </summary>
                protected override bool HasSpecialInteraction(BaseEnemyMovement enem)
                {
                    return true;
                }

                protected override void DoSpecialInteraction(BaseEnemyMovement enem)
                {
                    BreakJug(true);
                }

                /// <summary>
                /// The spray effect is always made, but the sound, water particles and plant
                /// regrowth happen only when the jug is in camera view. allAtOnce makes ten slots,
                /// i from -5 to 4, and only slots 1 to 4 are flipped. With spread, each slot sends
                /// two particles at 315 degrees less a random amount up to 90. Without spread,
                /// particles sit along a cosine arc, 2 pixels apart, all with waterVelocity.
                /// Otherwise 20 particles are queued for Update.
                /// </summary>
                private void ThrowWater(bool allAtOnce, Vector2 waterVelocity, bool spread = false)
                {
                    level.effects.CreateWaterParticleSpray(self.CenterX, self.CenterY, 20, 0, 360, 16, 2f, 3, 0.2f, 0.025f, 0.05f);

                    if (level.cam.IsInCurrentView(self.X, self.Y))
                    {
                        AudioManager.PlaySound("JugThrowWater", "splash");
                        if (allAtOnce)
                        {
                            for (int i = -5; i < 5; i++)
                            {
                                bool isFlipped = i > 0;
                                if (spread)
                                {
                                    float vecAngle1 = Geometry.Rad(315 - Utility.Randomize(90));
                                    float length1 = 1f + Utility.Randomize(2f);
                                    Vector2 vel1 = Geometry.ToVector(length1, vecAngle1);
                                    waterParticles.CreateNewParticle(self.CenterPos, isFlipped, vel1);
                                    float vecAngle2 = Geometry.Rad(315 - Utility.Randomize(90));
                                    float length2 = 1f + Utility.Randomize(2f);
                                    Vector2 vel2 = Geometry.ToVector(length2, vecAngle2);
                                    waterParticles.CreateNewParticle(self.CenterPos, isFlipped, vel2);
                                }
                                else
                                {
                                    // Example: i = 0 gives cos(0)*8 = 8, so the particle sits 8
                                    // pixels below the jug. i = -5 gives cos(-π)*8 = -8, 8 pixels
                                    // above it.
                                    int yoffset = (int)(Math.Cos(i / 5f * MathHelper.Pi) * 8);

                                    Vector2 pos = new Vector2(self.X + (i * 2), self.Y + yoffset);
                                    waterParticles.CreateNewParticle(pos, isFlipped, waterVelocity);
                                }
                            }
                        }
                        else
                        {
                            waterParticlesToCreate = 20;
                        }

                        // Any SporePlantMovement2 whose collision box overlaps the jug at pour
                        // time is regrown.
                        foreach (SpriteAnimator anim in level.interactiveObjectList)
                        {
                            SporePlantMovement2 plant = anim as SporePlantMovement2;
                            if (plant != null && plant.self.collisionRect.Intersects(self.collisionRect))
                            {
                                plant.Regrow();
                            }
                        }
                    }
                }

                public bool IsSubmerged { get; set; }

                /// <summary>
                /// Only an empty jug that is not being deleted fills in water. It returns true only
                /// when this call filled it, so later dips do nothing.
                /// </summary>
                public bool Submerge()
                {
                    if (!IsFilled && !self.ShouldDelete())
                    {
                        Fill();

                        level.effects.CreateWaterParticleSpray(self.CenterX, self.CenterY, 10, Geometry.Rad(270), 12, 4, 1f, 3, 0.2f, 0.025f, 0.05f);
                        AudioManager.PlaySound("JugSubmerge", "sndPickupItem", 6f);
                        return true;
                    }
                    return false;
                }

                public bool Emerge()
                {
                    return false;
                }

                public bool TouchWater()
                {
                    return false;
                }

                public bool IgnoreAim
                {
                    get { return false; }
                }

                public BulletCollisionType bulletCollision
                {
                    get;
                    private set;
                }

                /// <summary>
                /// Only gives feedback: any bullet type other than AlphonseLighter makes steam, a
                /// sideways shake and a hit sound. The jug is never damaged.
                /// </summary>
                public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
                {
                    if (bullet.bulletType != BulletMovements.BulletType.AlphonseLighter)
                    {
                        level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer);
                        shakeMove.SetShakeAmount(3, 0, true);
                        AudioManager.PlaySound("JugShot", "sndHit");
                    }
                }

                /// <summary>
                /// The jug never takes damage from enemy hits and always reports false.
                /// </summary>
                public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
                {
                    return false;
                }
            }
        }
    }
}
