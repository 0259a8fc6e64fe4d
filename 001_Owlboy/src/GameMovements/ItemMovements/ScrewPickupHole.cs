/*
 * Sprite animators for a screw-hole puzzle and some room props: screw holes, a screen monitor,
 * pulsing back lights, a gear, a dream-shade spawner and a floating item display. ScrewPickupHole
 * and ScrewHoleTech each scan level.pickUpObjectList every active frame for a player-thrown
 * ScrewPickup overlapping their collision rect. When they find one, they destroy it and spawn a
 * sprite carrying a ScrewButton, then stay locked until that sprite is flagged for deletion.
 * ScrewRoomMonitor looks up a ScrewHoleTech by id in LoadAdditionalContent and maps that hole's
 * screw factor to one of five animations each frame. ShadeCreator builds three hidden shades in
 * its constructor and binds and darkens the matching NPCs in LoadAdditionalContent; SpawnShade
 * depends on both steps having run. ItemGainedMovement stays hidden until Show, then follows and
 * bobs above a target sprite with a pulsing white overlay.
 */
#region Using Statements
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
#endregion

namespace Owlboy.GameMovements.ItemMovements
{
    /// <summary>
    /// Movement that lets us put a screw into a pickup hole
    /// </summary>
    public class ScrewPickupHole : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// Argument array handed to every ScrewButton this hole creates, built once from
        /// constructor args 0, 1, a fixed "-1" and args 4.
        /// </summary>
        private string[] screwArgs;
        /// <summary>
        /// Key into level.layerDictionary that is only looked up when a screw is placed, so a bad
        /// key fails at that moment rather than at construction.
        /// </summary>
        private string screwLayer;

        /// <summary>
        /// True while a placed screw sprite exists; while set, overlapping pickups are left alone.
        /// </summary>
        private bool locked;

        /// <summary>
        /// Assigned in the same step that sets locked, and only read in the locked branch, so it
        /// has been set whenever it is read.
        /// </summary>
        private TextureSprite sprScrew;

        #endregion


        #region Constructors

        /// <summary>
        /// Screw pickup hole that unlocks a door when you try to pick it up.
        /// Args: [0] = pickup hole id, [1] = screw value id, [2] = screw layer, [3] = top overlay layer, [4] = event on complete
        /// </summary>
        public ScrewPickupHole(Level level, TextureSprite self, string[] args) : base (level, self)
        {
            // Set self collision
            self.SetCollisionDefinition(-16, -32, 32, 32);

            // Create screw args
            string[] screwArgs = new string[4] { args[0], args[1], "-1", args[4] };
            this.screwArgs = screwArgs;

            // Create top overlay
            TextureSprite sprOverlay = TextureSprite.CreateSprite("Misc\\ScrewHole\\holeOverlay_36x10", 36, 10, self.X, self.Y, args[2], level);
            // The overlay is not stored in a field, so after construction this animator never
            // touches it again; it lives on the layer named by args[2] at the hole's position.
            sprOverlay.setOriginBottom();

            // Save remaining
            screwLayer = args[3];
        }

        #endregion


        #region Methods

        /// <summary>
        /// Called once per frame
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Continue if active
            if (active)
            {
                // Handle unlocked
                if (!locked)
                {
                    // Get all pickups
                    foreach (Sprite sprPickup in level.pickUpObjectList.Values)
                    {
                        // Check for intersection with self collision
                        if (sprPickup.collisionRect.Intersects(self.collisionRect))
                        {
                            // Check for screw pickup
                            ScrewPickup hole = sprPickup.GetAnimator<ScrewPickup>();
                            // Overlapping pickups with no ScrewPickup animator give null and are
                            // skipped; a screw that overlaps but was not thrown by the player is
                            // also ignored, so setting a screw down does not lock the hole. In the
                            // locked branch below, the hole unlocks once the spawned screw sprite
                            // reports ShouldDelete, and the next thrown screw can then be taken.
                            if (hole != null)
                            {
                                // Continue if thrown by player
                                if (hole.PlayerThrown)
                                {
                                    // Lock
                                    locked = true;

                                    // Get layer
                                    SpriteList lScrew = level.layerDictionary[screwLayer];

                                    // Create screw
                                    sprScrew = TextureSprite.CreateSprite(level, "Misc\\spr_ScrewButton_33x42_strip6", 33, 42, self.X, self.Y, lScrew, true);
                                    // The new screw replaces the thrown pickup at exactly the
                                    // hole's X and Y, on the layer named by screwLayer.
                                    sprScrew.setOriginBottom();
                                    // Collision box 32 wide and 42 tall, starting 16 left and 36
                                    // above the origin, so it reaches 6 below the origin.
                                    sprScrew.SetCollisionDefinition(-16, -36, 32, 42);
                                    // The ScrewButton receives the shared screwArgs array together
                                    // with a true flag.
                                    sprScrew.AddAnimator(new ScrewButton(level, sprScrew, screwArgs, true));
                                    sprScrew.spriteID = "screwButton" + GameInfo.UniqueSpriteId;
                                    // Registers the screw as an obstacle in the level.
                                    sprScrew.AddToObstacleList(level);

                                    // Play sound
                                    AudioManager.PlaySound("ScrewPickupHoleLockScrew", "crush");

                                    // Flash
                                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.01f);

                                    // Shake screen
                                    level.cam.SetShakeAmount(3, 0.5f);

                                    // Destroy pickup
                                    sprPickup.destroy();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Check for delete
                    if (sprScrew.ShouldDelete())
                    {
                        // Unlock
                        locked = false;
                    }
                }
            }

            // Base
            base.Update(parent);
        }

        #endregion
    }



    /// <summary>
    /// Sprite that locks on a screw with when it encounters a free screw
    /// </summary>
    public class ScrewHoleTech : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// ScrewButton arguments built from constructor args 0 (target Y), 2, a fixed "-1" and 3.
        /// </summary>
        private readonly string[] screwArgs;
        private readonly string screwLayer;
        /// <summary>
        /// Y value at which the screw sprite counts as at its target; it is also the end of the
        /// screwFactor range.
        /// </summary>
        private readonly int screwY;

        private TextureSprite sprScrew;
        /// <summary>
        /// Progress of the screw from its spawn Y toward screwY, recomputed every locked frame;
        /// after unlocking it keeps its last value.
        /// </summary>
        private float screwFactor;

        /// <summary>
        /// ScrewButton of the current screw, kept so IsScrewedIn can ask it directly.
        /// </summary>
        private ScrewButton lockedScrew;
        /// <summary>
        /// True from the frame a thrown screw is consumed until the spawned screw sprite reports
        /// ShouldDelete.
        /// </summary>
        private bool locked;

        #endregion


        #region Constructors

        /// <summary>
        /// Screw hole where you can place a screw with a screw pickup.
        /// Args: [0] = screw target Y, [1] = screw target layer, [2] = screw event id ("see above screw id, if set"), [3] = screw event on complete
        /// </summary>
        public ScrewHoleTech(Level level, TextureSprite self, string[] args) : base (level, self)
        {
            // Set self collision
            self.SetCollisionDefinition(-16, -32, 32, 32);

            // Create screw args
            screwY = Parse.AsInt(args[0]);
            // Slot 0 carries the target Y string, the same value that was parsed into screwY.
            screwArgs = new string[4] { args[0], args[2], "-1", args[3] };

            // Add events
            AddEvent(screwArgs[1]);
            // Registers both event ids from the args (screwArgs[1] is args[2], screwArgs[3] is
            // args[3]) with this animator.
            AddEvent(screwArgs[3]);

            // Save remaining
            screwLayer = args[1];

            // Create animations
            self.CreateAnimations(level, 3);
            // Definition order fixes the indices: 0 is "glow", 1 is "lock" and 2 is "unlock".
            // Update refers to them both by index and by name, so reordering these lines breaks
            // the state checks below.
            self.DefineAnimation(9, -1, 0, 0.12f, -1, "glow");
            self.DefineAnimation(6, 0, 0, 0.1f, -1, "lock");
            self.DefineAnimation(5, 0, 0, 0.1f, -1, "unlock");
        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns true if the screw is placed
        /// </summary>
        public bool IsScrewedIn()
        {
            // The && short-circuits, so lockedScrew is never dereferenced before the first screw
            // has been placed.
            return locked && lockedScrew.IsScrewedIn();
        }


        /// <summary>
        /// Called once per frame
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Continue if active
            if (active)
            {
                // Handle unlocked
                if (!locked)
                {
                    // Hero close to it?
                    if (level.heroMove.CarryingSprite != null)
                    {
                        // Only horizontal distance counts; the hero's height relative to the hole
                        // is ignored.
                        int deltaX = Utility.Abs(self.X - level.hero.X);

                        // Check distance
                        if (deltaX < 300)
                        {
                            // Check for screw carry
                            if (level.heroMove.CarryingSprite.TryGetAnimator<ScrewPickup>().HasValue)
                            {
                                // Idle
                                if (self.Animator.CurrentAnimation != 0 || !self.Animator.active)
                                {
                                    // Restarting only when glow is not already current and playing
                                    // keeps it from being reset to frame 0 on every frame.
                                    self.Animator.active = true;
                                    self.Animator.setAnimation(0, true, 0);
                                }

                                // Get factor
                                float factor = (300 - deltaX) / 300f;
                                // deltaX is an int, so 300 - deltaX is an integer and the division
                                // by 300f makes it a fraction. At deltaX 0 the factor is 1 and the
                                // speed is 0; at deltaX 150 the factor is 0.5 and the speed is
                                // 0.1; at deltaX 299 the speed is about 0.1993.
                                float newSpeed = 0.2f - (0.2f * factor);

                                // Set speed
                                self.Animator.setAnimationSpeed(0, newSpeed);
                            }
                        }
                    }

                    // Not close to it?
                    if (self.Animator.active && level.heroMove.CarryingSprite == null)
                    {
                        // Stop
                        self.Animator.active = false;
                        // Glow stops only when the hero carries nothing. If the hero carries a
                        // non-screw object, or a screw beyond 300 units, the animator keeps its
                        // last state and speed.
                        self.Animator.setAnimation("glow", true, 0);
                    }

                    // Get all pickups
                    foreach (Sprite sprPickup in level.pickUpObjectList.Values)
                    {
                        // Check for intersection with self collision
                        if (sprPickup.collisionRect.Intersects(self.collisionRect))
                        {
                            // Check for screw pickup
                            Option<ScrewPickup> hole = sprPickup.TryGetAnimator<ScrewPickup>();
                            // TryGetAnimator gives an empty Option for pickups that are not
                            // screws, so those are skipped.
                            if (hole.HasValue)
                            {
                                // Continue if thrown by player
                                if (hole.Value.PlayerThrown)
                                {
                                    // Set animation
                                    self.Animator.active = false;
                                    // Glow is paused before the screw appears; the lock and unlock
                                    // animations take over in the locked branch.
                                    self.Animator.setAnimation("glow", true, 0);

                                    // Get layer
                                    SpriteList lScrew = level.layerDictionary[screwLayer];

                                    // Create screw
                                    sprScrew = TextureSprite.CreateSprite(level, "Misc\\spr_ScrewButton_33x42_strip6", 33, 42, self.X - 1, self.Y - 28, lScrew, true);
                                    sprScrew.setOriginBottom();
                                    sprScrew.SetCollisionDefinition(-16, -36, 32, 42);

                                    // Kept in a local so the same instance can be attached here
                                    // and stored in lockedScrew.
                                    ScrewButton screwButton = new ScrewButton(level, sprScrew, screwArgs, true);
                                    sprScrew.AddAnimator(screwButton);

                                    sprScrew.spriteID = "screwButton" + GameInfo.UniqueSpriteId;
                                    // Registers the screw as an obstacle in the level.
                                    sprScrew.AddToObstacleList(level);

                                    // Lock
                                    locked = true;
                                    // The sound, flash and shake that follow run only once
                                    // level.ticks is above 60, so a screw consumed in the level's
                                    // first 60 ticks locks silently; the pickup is destroyed
                                    // either way.
                                    lockedScrew = screwButton;

                                    // Play sound
                                    if (level.ticks > 60)
                                    {
                                        // Play sound
                                        AudioManager.PlaySound("ScrewHoleTechLockScrew", "crush");

                                        // Flash
                                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.01f);

                                        // Shake screen
                                        level.cam.SetShakeAmount(3, 0.5f);
                                    }

                                    // Destroy pickup
                                    sprPickup.destroy();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Set screw factor
                    float screwYS = (screwY - (self.Y - 28));
                    // Worked example: with self.Y 500 the spawn Y is 472. With screwY 552, screwYS
                    // is 80; a screw at Y 512 gives screwYO 40 and a factor of 0.5. The factor is
                    // 0 at spawn, 1 at the target and is not clamped here.
                    float screwYO = (sprScrew.Y - (self.Y - 28));

                    // ScrewRoomMonitor reads this value through GetScrewFactor.
                    screwFactor = screwYO / screwYS;

                    // At target?
                    if (sprScrew.Y == screwY)
                    {
                        // Lock animation
                        if (self.Animator.CurrentAnimation != 1)
                        {
                            // Lock plays when the screw's Y equals screwY exactly; the guard keeps
                            // it from restarting every frame while the screw stays there.
                            self.Animator.setAnimation(1);
                            self.Animator.active = true;
                        }
                    }
                    else
                    {
                        // Unlock animation
                        if (self.Animator.CurrentAnimation == 1)
                        {
                            // Unlock plays only when lock was the current animation, so leaving
                            // the target after lock has started reverses the visual. Otherwise
                            // nothing changes.
                            self.Animator.setAnimation(2);
                            self.Animator.active = true;
                        }
                    }

                    // Check for unlock finished
                    if (self.Animator.CheckAnimationFinished("unlock"))
                    {
                        // Stop
                        self.Animator.setAnimation("glow", false, 0);
                        // Once unlock finishes, glow is set at frame 0 and paused, which is the
                        // same resting state the unlocked branch expects.
                        self.Animator.active = false;
                    }

                    // Check for delete
                    if (sprScrew.ShouldDelete())
                    {
                        // Remove
                        self.Animator.active = false;
                        // The hole accepts the next thrown screw from the following frame on.
                        // lockedScrew stays assigned, but IsScrewedIn ignores it because locked is
                        // false.
                        locked = false;
                    }
                }
            }

            // Base
            base.Update(parent);
        }


        /// <summary>
        /// Returns screw factor 0-1
        /// </summary>
        public float GetScrewFactor()
        {
            // Returns the last value computed in the locked branch; outside 0-1 when the screw is
            // above its spawn point or past screwY.
            return screwFactor;
        }

        #endregion
    }



    /// <summary>
    /// Simple monitor screw factor visualization
    /// </summary>
    public class ScrewRoomMonitor : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// Key into level.npcList for the sprite that carries the watched ScrewHoleTech.
        /// </summary>
        private string holeId;

        /// <summary>
        /// Set in LoadAdditionalContent; Update dereferences it, so that method must run before the
        /// first active Update.
        /// </summary>
        private ScrewHoleTech screwHole;

        #endregion


        #region Constructors

        /// <summary>
        /// Visualizes a screw hole factor
        /// Args: [0] = screw hole id
        /// </summary>
        public ScrewRoomMonitor(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // Save
            holeId = args[0];

            // Create animations
            self.CreateAnimations(level, 5, true);
            // Five identical definitions give animation indices 0 to 4, which matches the clamped
            // range in Update.
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "");
        }

        #endregion


        #region Methods

        /// <summary>
        /// Loads additional content
        /// </summary>
        public override void LoadAdditionalContent()
        {
            // Get screw hole
            this.screwHole = level.npcList[holeId].MustGetAnimator<ScrewHoleTech>();

            // Base
            base.LoadAdditionalContent();
        }


        /// <summary>
        /// Called once per frame
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Continue if active
            if (active)
            {
                // Calculate animation factor
                int newAnim = (int)(4 * screwHole.GetScrewFactor());
                // The int cast truncates toward zero. Factor 0.5 gives 2, 0.99 gives 3 and 1.0
                // gives 4; -0.3 gives -1, clamped to 0; 1.3 gives 5, clamped to 4.
                newAnim = Utility.Clamp(newAnim, 0, 4);

                // The animation index is applied on every active frame, so the monitor follows the
                // hole's factor without extra state.
                self.Animator.setAnimation(newAnim);
            }

            // Base
            base.Update(parent);
        }

        #endregion
    }



    /// <summary>
    /// Back lights
    /// </summary>
    public class ScrewRoomBackLights : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// Runs from 0 up to 2 and wraps. At 0.025 per active frame, a full fade in and out takes
        /// 80 frames.
        /// </summary>
        private float fadeFactor;
        private float blinkFactor;

        #endregion


        #region Constructors

        /// <summary>
        /// Back lights
        /// Args: None
        /// </summary>
        public ScrewRoomBackLights(Level level, TextureSprite self) : base(level, self)
        {
        }

        #endregion


        #region Methods

        /// <summary>
        /// Called once per frame
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Continue if active
            if (active)
            {
                // Handle fade factor
                fadeFactor += 0.025f;

                // Reaching 2 wraps to 0, so the cycle restarts at full transparency.
                if (fadeFactor >= 2f)
                {
                    fadeFactor = 0;
                }

                float alpha;

                // Set alpha
                if (fadeFactor > 1)
                {
                    // In the second half, 2 - fadeFactor runs from 1 back to 0, so alpha falls
                    // with EaseInSine; fadeFactor 1.5 gives progress 0.5.
                    alpha = Tween.ByFunction (0f, 1f, 2 - fadeFactor, Tween.EaseInSine);
                }
                else
                {
                    // In the first half, fadeFactor itself is the progress, so alpha rises from 0
                    // to 1 with EaseOutSine.
                    alpha = Tween.ByFunction (0f, 1f, fadeFactor, Tween.EaseOutSine);
                }

                self.Alpha = alpha;
            }

            // Base
            base.Update(parent);
        }

        #endregion
    }



    /// <summary>
    /// Gear for monitoring
    /// </summary>
    public class MonitorRoomGear : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// Frames left to keep the gear paused after the start animation reaches frame 3; 0 means
        /// no pause is pending.
        /// </summary>
        private int animDelay;

        #endregion


        #region Constructors

        /// <summary>
        /// Gear for monitoring
        /// Args: None
        /// </summary>
        public MonitorRoomGear(Level level, TextureSprite self) : base(level, self)
        {
            // Setup animations
            self.CreateAnimations(level, 2);
            // Index 0 is "start" and index 1 is "loop"; Update checks CurrentAnim against 0.
            self.DefineAnimation(5, 0, 0, 0.12f, 1, "start");
            self.DefineAnimation(4, -1, 0, 0.10f, -1, "loop");
        }

        #endregion


        #region Methods

        /// <summary>
        /// Called once per frame
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Continue if active
            if (active)
            {
                // Start delay before playing the normal animation if current
                if (self.Animator.active && self.CurrentAnim == 0)
                {
                    // When start changes to frame 3, the animator is paused for 30 active frames.
                    // The check runs only while the animator is active, so it does not retrigger
                    // during the pause.
                    if (self.Animator.ChangedFrameTo(3))
                    {
                        animDelay = 30;
                        self.Animator.active = false;
                    }
                }

                // Handle delay
                if (animDelay > 0)
                {
                    // Counts down one per active frame; the value 30 resumes the animator on the
                    // 30th update after the pause began.
                    animDelay--;

                    if (animDelay <= 0)
                    {
                        self.Animator.active = true;
                    }
                }
            }

            // Base
            base.Update(parent);
        }

        #endregion


        /// <summary>
        /// The gear stays idle until Activate is called, which restarts start from frame 0 and so
        /// also re-arms the frame-3 pause.
        /// </summary>
        public void Activate()
        {
            self.Animator.active = true;
            self.Animator.setAnimation("start", false, 0);
        }
    }



    /// <summary>
    /// Owns three shade sprites keyed by name, together with the matching NPC sprites. SpawnShade
    /// swaps a named NPC for its shade with a burst of dark dust particles.
    /// </summary>
    public class ShadeCreator : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// Keys are "Mandolyn", "Bomboman" and "Professor", the same keys used in npcs, so
        /// SpawnShade can look up both with one name.
        /// </summary>
        private Dictionary<string, DreamShadeMovement> shadeMoves;
        /// <summary>
        /// Filled in LoadAdditionalContent, not the constructor, so it is empty until that method
        /// runs.
        /// </summary>
        private Dictionary<string, TextureSprite> npcs;

        /// <summary>
        /// Particle pool used by SpawnShade, sized to the 75 particles each spawn emits.
        /// </summary>
        private Pool<ReuseSprite> darkDustPool;

        #endregion

        #region Properties

        /// <summary>
        /// Incremented on every SpawnShade call, including a repeated name.
        /// </summary>
        int shadesShown;

        /// <summary>
        /// Uses equality, so it is true only while the count is exactly 3.
        /// </summary>
        public bool AllShadesShown {get {return shadesShown == 3;}}

        #endregion

        #region Constructors
        public ShadeCreator(Level level, TextureSprite self) : base(level, self)
        {
            shadeMoves = new Dictionary<string,  DreamShadeMovement>();
            npcs = new Dictionary<string, TextureSprite>();

            //Create shades
            TextureSprite shadeMandolyn = new TextureSprite(this._spriteHandler, "Levels\\Dream\\sprMandolynShade_48x122_strip2", 48, 122);
            shadeMandolyn.UpdateOffscreen = true;
            shadeMandolyn.SpriteRenderer.loadTexture();
            shadeMandolyn.X = 280;
            shadeMandolyn.Y = 220;
            shadeMandolyn.Alpha = 0.25f;
            shadeMandolyn.setOriginMiddle();
            shadeMandolyn.spriteID = "MandolynShade";
            // Each shade gets its own numeric parameters for its DreamShadeMovement; all three are
            // otherwise set up the same way.
            DreamShadeMovement movementMandolyn = new DreamShadeMovement(level, shadeMandolyn, 0, 0, 0.02);
            movementMandolyn.ShowShades = true;
            movementMandolyn.Width = 100;
            movementMandolyn.MoveTowardsOtus = true;
            shadeMandolyn.AddAnimator(movementMandolyn);
            shadeMoves.Add ("Mandolyn", movementMandolyn);
            TextureSpriteAnimator animatorMandolyn = new TextureSpriteAnimator(level.sprites, 1);
            animatorMandolyn.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "");
            animatorMandolyn.Loop = true;
            animatorMandolyn.active = true;
            shadeMandolyn.AddAnimator(animatorMandolyn);
            // Added to the main sprite layer here; SpawnShade later moves it to the "above" layer.
            level.spriteLayer.AddSprite(shadeMandolyn);

            TextureSprite shadeBombo = new TextureSprite(this._spriteHandler, "Levels\\Dream\\sprBomboShade_60x97_strip2", 60, 97);
            shadeBombo.UpdateOffscreen = true;
            shadeBombo.X = 320;
            shadeBombo.Y = 260;
            shadeBombo.Alpha = 0.25f;
            shadeBombo.setOriginMiddle();
            shadeBombo.spriteID = "BomboShade";
            DreamShadeMovement movementBombo = new DreamShadeMovement(level, shadeBombo, 1.57, 1.57, 0.014);
            movementBombo.ShowShades = true;
            movementBombo.Width = 100;
            movementBombo.MoveTowardsOtus = true;
            shadeBombo.AddAnimator(movementBombo);
            shadeMoves.Add ("Bomboman", movementBombo);
            TextureSpriteAnimator animatorBombo = new TextureSpriteAnimator(level.sprites, 1);
            animatorBombo.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "");
            animatorBombo.Loop = true;
            animatorBombo.active = true;
            shadeBombo.AddAnimator(animatorBombo);
            level.spriteLayer.AddSprite(shadeBombo);

            TextureSprite shadeProfessor = new TextureSprite(this._spriteHandler, "Levels\\Dream\\sprProfessorShade_43x70_strip2", 43, 70);
            shadeProfessor.UpdateOffscreen = true;
            shadeProfessor.X = 540;
            shadeProfessor.Y = 230;
            shadeProfessor.Alpha = 0.25f;
            shadeProfessor.setOriginMiddle();
            shadeProfessor.spriteID = "ProfessorShade";
            DreamShadeMovement movementProfessor = new DreamShadeMovement(level, shadeProfessor, 3.14, 3.14, 0.025);
            movementProfessor.ShowShades = true;
            movementProfessor.Width = 100;
            movementProfessor.MoveTowardsOtus = true;
            shadeProfessor.AddAnimator(movementProfessor);
            shadeMoves.Add ("Professor", movementProfessor);
            TextureSpriteAnimator animatorProfessor = new TextureSpriteAnimator(level.sprites, 1);
            animatorProfessor.setAnimationDetails(0, 2, -1, 0, 0.12f, -1, "");
            animatorProfessor.Loop = true;
            animatorProfessor.active = true;
            shadeProfessor.AddAnimator(animatorProfessor);
            level.spriteLayer.AddSprite(shadeProfessor);

            // Particle pool shared under the key "darkdust", holding 75 one-by-one "whitePixel"
            // sprites.
            darkDustPool = Pool.SharedSprites<DarkParticleEffect>("darkdust", level, 75, "whitePixel", 1, 1);

            // All shades start inactive and fully transparent, which overrides the 0.25 alpha set
            // above; SpawnShade restores 0.25 and reactivates the movement.
            foreach (DreamShadeMovement dsm in shadeMoves.Values)
            {
                dsm.active = false;
                dsm.self.Alpha = 0;
            }

            // Keeps this creator updating while it is off screen.
            self.UpdateOffscreen = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs after construction. It fills npcs, restyles those NPCs, adds afterimages to mentor
        /// sprites and quiets the shades.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            // Base
            base.LoadAdditionalContent();

            // LINQ First throws InvalidOperationException when no TextureSprite in npcList has
            // that exact spriteID.
            npcs.Add("Mandolyn", level.npcList.Values.OfType<TextureSprite>().First(ts => ts.spriteID == "Mandolyn"));
            npcs.Add("Bomboman", level.npcList.Values.OfType<TextureSprite>().First(ts => ts.spriteID == "Bomboman"));
            npcs.Add("Professor", level.npcList.Values.OfType<TextureSprite>().First(ts => ts.spriteID == "Professor"));

            foreach (TextureSprite npc in npcs.Values)
            {
                // Every animator except frame animation is switched off, so the NPCs keep
                // animating but their other behaviour stops.
                foreach (SpriteAnimator sa in npc.SpriteAnimators.Where(sa => !(sa is TextureSpriteAnimator)))
                {
                    sa.active = false;
                }

                // Dark tint, partial transparency and the lowest zOrder.
                npc.Tint = new Color(40, 40, 40);
                npc.Alpha = 0.7f;
                npc.zOrder = int.MinValue;

                // Unlike the shade shader in SpawnShade, this one has Darken set.
                WaveShader shader = new WaveShader(this._spriteHandler, npc, 0.01f);
                shader.Darken = true;
                npc.TexRenderer.shader = shader;
                npc.TexRenderer.shader.LoadEffect();
                npc.TexRenderer.SetUseEffect(true);

                // The collision definition comes from this creator's own sprite, not from the NPC.
                Rectangle collisionDef = self.collisionDefinition;
                // Each NPC becomes an obstacle for the hero's gravity under its spriteID. Its
                // single collision rect is 1 wide and 100 tall, spanning Y -100 to 0 at X equal to
                // this sprite's collision X plus 2; for example, a collision X of -16 gives -14.
                level.heroMove.PlayerGravity.ObstacleList.Add(npc.spriteID,  npc);
                npc.ObstacleCollisionList = new Rectangle[1];
                npc.ObstacleEnabled = true;
                npc.ObstacleCollisionList[0] = new Rectangle(collisionDef.X + 2, -100, 1, 100);
            }

            foreach (Sprite sprite in level.npcList.Values)
            {
                // Every npcList entry whose TextureSprite spriteID contains "Mentor" gets a white
                // sprite of the same size, driven by an Afterimage. Non-TextureSprite entries fail
                // the null check and are skipped.
                if ((sprite as TextureSprite) != null && (sprite as TextureSprite).spriteID.Contains("Mentor"))
                {
                    TextureSprite after = TextureSprite.CreateSprite(level, "white", (sprite as TextureSprite).Width, (sprite as TextureSprite).Height, 0, 0, level.spriteLayer, true);
                    after.UpdateOffscreen = true;
                    Afterimage afterimage = new Afterimage(level, after, sprite as TextureSprite);
                    sprite.AddAnimator(afterimage);
                    // The new animator's load step is called directly right after it is attached.
                    afterimage.LoadAdditionalContent();
                }
            }

            foreach (DreamShadeMovement dsm in shadeMoves.Values)
            {
                // Each shade's frame animator stays paused until the shade is shown.
                dsm.AlphaOffset = 0.6f;
                dsm.self.GetAnimator<TextureSpriteAnimator>().active = false;
            }
        }

        /// <summary>
        /// The npc argument must be one of the three keys; the dictionary indexers throw
        /// KeyNotFoundException otherwise. npcs is only filled by LoadAdditionalContent, so that
        /// must have run first.
        /// </summary>
        public void SpawnShade(string npc)
        {
            Owlboy.ScreenManagement.AudioManager.PlaySound("ShadeCreatorSpawnShade", "deathBell");

            TextureSprite oldMentor = npcs[npc];
            DreamShadeMovement shadeMoveMandolyn = shadeMoves[npc];

            shadesShown++;

            // The shade moves to the "above" layer at the NPC's position, with alpha 0.25. Its
            // base point is set 40 above that position before CenterOffsets is called.
            shadeMoveMandolyn.self.Layer = level.layerDictionary["above"];
            shadeMoveMandolyn.self.SetPosition(oldMentor.Position);
            shadeMoveMandolyn.self.Alpha = 0.25f;
            shadeMoveMandolyn.active = true;
            shadeMoveMandolyn.BaseX = oldMentor.Position.X;
            shadeMoveMandolyn.BaseY = oldMentor.Position.Y - 40;
            shadeMoveMandolyn.CenterOffsets();

            // A fresh non-darkened wave shader is created and loaded for the shade on each spawn.
            WaveShader shader = new WaveShader(this._spriteHandler, shadeMoveMandolyn.self, 0.01f);
            shader.Darken = false;
            shader.LoadEffect();
            shadeMoveMandolyn.self.TexRenderer.shader = shader;
            shadeMoveMandolyn.self.TexRenderer.SetUseEffect(true);

            // The NPC is not removed at once; FadeOutAndDestroy fades it at 0.05 and then destroys
            // it.
            oldMentor.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.05f, oldMentor));

            // Emits 75 dust particles around the NPC.
            for (int y = 0; y < 75; y++)
            {
                float ang = 180 + Geometry.Rad(Utility.Randomize(180f));

                // Each particle is placed 16 units from the NPC's center along its angle, and the
                // same angle is handed to its effect. When the pool has no free particle, the
                // Option is empty and that particle is skipped.
                Vector2 partPos = oldMentor.CenterPos + Geometry.ToVector(16, ang);
                Option<ReuseSprite> particle = this.darkDustPool.PlaceParticle(partPos, (NonNull<SpriteList>)oldMentor.Layer);
                if (particle.HasValue)
                {
                    DarkParticleEffect Effect = particle.Value.MustGetAnimator<DarkParticleEffect>();
                    Effect.SetAngle(ang);
                }
            }

            level.heroMove.Animator.PlayAnimation(44);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
        #endregion
    }

    /// <summary>
    /// Item icon that stays hidden until Show, then each frame tracks a target sprite, bobs a few
    /// pixels and pulses a white overlay over itself.
    /// </summary>
    public class ItemGainedMovement : SpriteAnimator
    {
        #region Members

        /// <summary>
        /// Resting Y, recomputed every visible frame as target Y plus offsetY minus 78.
        /// </summary>
        private int orgY;
        /// <summary>
        /// Bob offset from -2 to 2, picked from currentFrame by the switch in Update.
        /// </summary>
        private int drawY;

        /// <summary>
        /// Frames to wait with the overlay fully transparent before the next fade in starts.
        /// </summary>
        private int glowCooldown;
        private bool glowing;

        /// <summary>
        /// Advances 0.2 per visible frame, so each whole step of the bob table lasts about 5
        /// frames.
        /// </summary>
        private float currentFrame;

        /// <summary>
        /// White overlay that copies this sprite's position, capped at this sprite's alpha.
        /// </summary>
        public TextureSprite sprTop;

        private TextureSprite sprTarget;

        /// <summary>
        /// Both constructors set offsetX to 8; offsetY stays 0 until SetOffsetY.
        /// </summary>
        private int offsetX, offsetY;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates its own 32 by 32 white overlay matching this sprite's origin and source rect,
        /// hidden with alpha 0 until Show.
        /// </summary>
        public ItemGainedMovement(Level level, TextureSprite self, TextureSprite sprTarget) : base(level, self)
        {
            this.sprTarget = sprTarget;
            self.Visible = false;
            this.orgY = self.Y;
            this.glowCooldown = 60;

            this.sprTop = TextureSprite.CreateSprite(level, "sprItemPickupsWhite", 32, 32, self.X, self.Y, self.Layer, true);
            this.sprTop.SetOrigin(self.origin);
            this.sprTop.SetSourceRect(self.TexRenderer.SourceRect);
            this.sprTop.Alpha = 0;
            this.sprTop.Visible = false;
            this.offsetX = 8;
        }
        
        /// <summary>
        /// Uses the caller's overlay as given; unlike the other constructor, it does not hide it or
        /// zero its alpha here.
        /// </summary>
        public ItemGainedMovement(Level level, TextureSprite self, TextureSprite sprTarget, TextureSprite sprTop) : base(level, self)
        {
            this.offsetX = 8;
            
            this.sprTarget = sprTarget;
            self.Visible = false;
            this.orgY = self.Y;
            this.glowCooldown = 60;

            this.sprTop = sprTop;
        }
        #endregion

        #region Methods

        public bool IsHiding()
        {
            return !this.self.Visible;
        }

        public void SetOffsetX(int oX)
        {
            this.offsetX = oX;
        }

        public void SetOffsetY(int oY)
        {
            this.offsetY = oY;
        }

        /// <summary>
        /// X is placed now, but Y is only set on the next Update, from orgY.
        /// </summary>
        public void Show()
        {
            this.orgY = this.sprTarget.Y + this.offsetY - 78;
            // Mirrored placement: with target X 100 and offsetX 8, the icon sits at 108 unflipped
            // and at 92 when the target is flipped.
            if (!this.sprTarget.IsFlipped)
            {
                this.self.X = this.sprTarget.X + this.offsetX;
            }
            else
            {
                this.self.X = this.sprTarget.X - this.offsetX;
            }
            this.self.Visible = true;
            this.sprTop.Visible = true;

            Owlboy.ScreenManagement.AudioManager.PlaySound("ItemGainedShow", "sndPickupItem3");
            level.effects.CreateItemPickupEffect(this.self.X, this.self.Y, null);
        }

        /// <summary>
        /// Destroys the overlay and the icon together.
        /// </summary>
        public void Destroy()
        {
            this.sprTop.destroy();
            this.self.destroy();
        }

        public override void Update(Sprite parent)
        {
            // Base
            base.Update(parent);
            
            // Base update still runs while hidden, but positioning, glow and bob are skipped.
            if (!this.self.Visible) { return; }

            // The value is 1000 below int.MaxValue, so the overlay's zOrder of one more cannot
            // overflow.
            this.self.zOrder = 2147482647;
            if (this.sprTop != null)
            {
                this.sprTop.zOrder = self.zOrder + 1;
            }

            this.currentFrame += 0.2f;

            this.orgY = this.sprTarget.Y + this.offsetY - 78;
            if (!this.sprTarget.IsFlipped)
            {
                // The position is written to the parent passed to Update, not to self.
                parent.X = this.sprTarget.X + this.offsetX;
            }
            else
            {
                parent.X = this.sprTarget.X - this.offsetX;
            }

            if (this.sprTop != null)
            {
                this.sprTop.X = parent.X;
                this.sprTop.Y = parent.Y;

                // Handle overlay glow
                if (!this.glowing)
                {
                    // Glow cycle: fade out at 0.05 per frame (20 frames from 1 to 0), wait 60
                    // frames, then fade in over 20 frames and repeat. Starting from alpha 0 and a
                    // cooldown of 60, the first fade in begins after 60 visible frames.
                    if (this.sprTop.Alpha > 0)
                    {
                        this.sprTop.Alpha -= 0.05f;
                        if (this.sprTop.Alpha <= 0)
                        {
                            this.sprTop.Alpha = 0;
                            this.glowCooldown = 60;
                        }
                    }
                    else
                    {
                        this.glowCooldown--;
                        if (this.glowCooldown <= 0)
                        {
                            this.glowing = true;
                        }
                    }
                }
                else
                {
                    // Once alpha reaches 1, glowing is cleared, so the next frame starts the fade
                    // out.
                    if (this.sprTop.Alpha < 1)
                    {
                        this.sprTop.Alpha += 0.05f;
                        if (this.sprTop.Alpha >= 1)
                        {
                            this.sprTop.Alpha = 1;
                            this.glowing = false;
                        }
                    }
                }

                // The overlay is never more opaque than the icon, so fading the icon also fades
                // its glow.
                if (this.sprTop.Alpha > this.self.Alpha)
                {
                    this.sprTop.Alpha = this.self.Alpha;
                }
                this.sprTop.Visible = this.self.Visible;
            }

            // The floor of currentFrame selects the bob offset: 1, 2, 2, 1, 0, -1, -2, -2, -1, 0,
            // then 1 at step 10, which also resets currentFrame to 0.1. That makes one wave about
            // 50 frames.
            switch ((int)Math.Floor(this.currentFrame))
            {
                case 0:
                    this.drawY = 1;
                    break;
                case 1:
                case 2:
                    this.drawY = 2;
                    break;
                case 3:
                    this.drawY = 1;
                    break;
                case 4:
                    this.drawY = 0;
                    break;
                case 5:
                    this.drawY = -1;
                    break;
                case 6:
                case 7:
                    this.drawY = -2;
                    break;
                case 8:
                    this.drawY = -1;
                    break;
                case 9:
                    this.drawY = 0;
                    break;
                case 10:
                    this.drawY = 1;
                    this.currentFrame = 0.1f;
                    break;
            }
            // Example: target Y 300 with offsetY 0 gives orgY 222, so the icon's Y moves between
            // 220 and 224.
            parent.Y = this.orgY + this.drawY;
            
        }

        #endregion

    }
}
