/*
 * Defines level-placed sprite behaviours. Trigger areas start a named game event when the hero
 * overlaps the sprite's defined rectangles, and quest-gated variants check and advance a progress
 * flag. Other classes force flight and deal with gunners, register obstacles and platforms, drive
 * the screen fade, show map names, make NPCs wander at random and set up NPC animations. Most
 * trigger classes call AddEvent with their event name in the constructor and later call StartEvent
 * from Update, often clearing active so they fire only once. Kid and SleepyLady work together: the
 * lady adds herself to the level interactors, and Kid looks her up in LoadAdditionalContent.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Starts eventName while the hero's collision rectangle intersects any of the sprite's defined
    /// rectangles, optionally only when the fourth gravity collision flag is set. A game flag
    /// stored under the event name turns the checker off for good.
    /// </summary>
    public class PlayerInRectangleChecker : SpriteAnimator
    {
        /// <summary>
        /// When true, overlap alone is not enough: heroMove.gravity.collision[3] must also be set
        /// on that frame. When false, any overlap starts the event.
        /// </summary>
        protected readonly bool mustStand;
        /// <summary>
        /// Only affects the foreground path in StartEvent; the background path always deactivates
        /// after starting.
        /// </summary>
        protected readonly bool deactivateOnTouch;

        public string eventName { get; private set; }

        /// <summary>
        /// Positional arguments are: 0 mustStand, 1 event name, 2 optional deactivateOnTouch, 3
        /// optional updateOffscreen. The optional ones are counted on UnnamedArgs. The sprite must
        /// have defined rectangles, or an ArgumentException naming the spriteID is thrown before
        /// any event is registered.
        /// </summary>
        public PlayerInRectangleChecker(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            
            // The named "parallel" option picks the background path in StartEvent; when it is
            // absent, the path defaults to foreground.
            Option<bool> parallel = args.GetMaybe<bool>("parallel");
            BackgroundEvent = parallel.OrElse(false);

            string[] npcArgs = args.UnnamedArgs;
            bool updateOffscreen = false;
            if (self.definedRectangles != null)
            {
                mustStand = Parse.AsBool(args[0].ToLowerInvariant());
                eventName = args[1];
                if (npcArgs.Length > 2)
                    deactivateOnTouch = Parse.AsBool(args[2]);
                if (npcArgs.Length > 3)
                    updateOffscreen = args[3] == "true";
            }
            else
                throw new ArgumentException("Add defined rectangle for " + self.spriteID);
            // Assigned even when no fourth argument was given, so the sprite's UpdateOffscreen
            // ends up false in that case.
            self.UpdateOffscreen = updateOffscreen; 
            AddEvent(eventName);
        }

        public bool BackgroundEvent { get; set; }

        /// <summary>
        /// Steps run in order: stop if inactive, deactivate if the event's game flag is already 1,
        /// test overlap, then test the standing rule. Because nothing here clears active on
        /// success, a checker without deactivateOnTouch calls StartEvent on every frame the hero
        /// stays inside.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (!active) return;

            // gameFlags is keyed by the event name itself. A value of 1 means the event has
            // already been recorded, so the checker switches off without testing the area.
            if (level.CurrentPlayerInfo.gameFlags[eventName] == 1)
            {
                active = false;
                return;
            }


            bool playerInside = false;
            // Stops at the first intersecting rectangle; the number or order of rectangles does
            // not change the result.
            foreach (var rect in self.definedRectangles)
            {
                if (level.hero.collisionRect.Intersects(rect))
                {
                    playerInside = true;
                    break;
                }
            }

            if (playerInside)
            {
                if (level.heroMove.gravity.collision[3] || !mustStand)
                    StartEvent();
            }
        }

        /// <summary>
        /// Background events start without checking gameEvents and always deactivate. Foreground
        /// events start only when gameEvents.isNotBlocked() is true. If it is blocked, nothing
        /// happens and the next Update retries while the hero is still inside.
        /// </summary>
        protected virtual void StartEvent()
        {
            if (BackgroundEvent)
            {
                StartBackgroundEvent(eventName);
                active = false;
            }
            else if (level.gameEvents.isNotBlocked())
            {
                StartEvent(eventName);
                if (deactivateOnTouch)
                    active = false;
            }
        }
    }

    /// <summary>
    /// Same area and standing rules as its base, but instead of starting the event it hands itself
    /// to the event's entry in level.availableEvents through AddNextEvent. Because it never clears
    /// active, each overlapping frame repeats that call, and BackgroundEvent and deactivateOnTouch
    /// have no effect here.
    /// </summary>
    public class ParallelEventStarter : PlayerInRectangleChecker, IParallelEventStarter
    {
        public ParallelEventStarter(Level level, TextureSprite self, Arguments args) : base(level, self, args) { }

        protected override void StartEvent() => level.availableEvents[eventName].AddNextEvent(this, null);
    }

    /// <summary>
    /// Fires eventName once when the quest flag equals progressId, the event queue is empty and the
    /// hero overlaps a rectangle. It then advances the flag by one. Example with progressId 2: flag
    /// 1 waits, flag 2 fires and sets 3, and flag 3 or more deactivates it.
    /// </summary>
    public class QuestChecker : SpriteAnimator
    {
        private readonly int progressId;
        private readonly string questFlag;
        private readonly string eventName;

        private readonly bool mustStand;

        /// <summary>
        /// Arguments are: 0 event name, 1 quest flag name, 2 progress id, 3 optional mustStand,
        /// which is set only by the exact string "true".
        /// </summary>
        public QuestChecker(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            eventName = args[0];
            AddEvent(eventName);
            questFlag = args[1];
            progressId = Parse.AsInt(args[2]);

            if (args.Length > 3)
                mustStand = args[3] == "true";
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;

            // A flag already past this stage means the step was completed elsewhere, so the
            // checker stops permanently.
            if (level.Flags[questFlag] > progressId)
            {
                active = false;
                return;
            }

            // A flag of -1 counts as stage 0, so a checker with progressId 0 also fires when the
            // flag holds -1.
            bool progressChecker = level.Flags[questFlag] == progressId ||
                          (progressId == 0 && level.Flags[questFlag] == -1);

            // Requires gameEvents.isEmpty(), which is stricter than the isNotBlocked() test in
            // PlayerInRectangleChecker. The checker waits until no event is queued at all.
            if (level.gameEvents.isEmpty() && progressChecker)
            {
                if (level.heroMove.Gravity.collision[3] || !mustStand)
                    CheckRectangles();
            }
        }

        /// <summary>
        /// Starts the event, then writes progressId + 1, then deactivates. Writing the flag makes
        /// the next-frame test in Update (flag &gt; progressId) hold as well.
        /// </summary>
        private void CheckRectangles()
        {
            foreach (var rect in self.definedRectangles)
            {
                if (level.hero.collisionRect.Intersects(rect))
                {
                    StartEvent(eventName);
                    level.Flags[questFlag] = progressId + 1;
                    active = false;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Like QuestChecker, but it never deactivates, has no standing rule and does not look at
    /// active. An isInside latch makes sure it fires at most once per entry into the area.
    /// </summary>
    public class QuestCheckerLooped : SpriteAnimator
    {
        private readonly int progressId;
        private readonly string questFlag;
        private readonly string eventName;
        /// <summary>
        /// True from the firing frame until the hero leaves all rectangles, so staying inside
        /// cannot refire the event.
        /// </summary>
        private bool isInside;

        public QuestCheckerLooped(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            eventName = args[0];
            AddEvent(eventName);
            questFlag = args[1];
            progressId = Parse.AsInt(args[2]);
        }

        public override void Update(Sprite parent)
        {
            if (!isInside)
            {
                foreach (var rect in self.definedRectangles)
                {
                    if (level.hero.collisionRect.Intersects(rect))
                    {
                        // Checked only for an overlapping rectangle. A flag mismatch keeps
                        // isInside false, so the trigger can still fire later while the hero stays
                        // inside if the flag changes to match.
                        bool progressChecker = level.Flags[questFlag] == progressId ||
                                               (progressId == 0 && level.Flags[questFlag] == -1);

                        if (level.gameEvents.isEmpty() && progressChecker)
                        {
                            isInside = true;
                            // The flag is advanced before the event starts, the reverse of the
                            // order in QuestChecker.CheckRectangles.
                            level.Flags[questFlag] = progressId + 1;
                            StartEvent(eventName);
                            
                            return;
                        }
                    }
                }
            }
            else
            {
                // Once the hero overlaps none of the areas, isInside goes back to false, so a
                // later entry can retrigger if the flag matches again.
                foreach (var rect in self.definedRectangles)
                {
                    if (level.hero.collisionRect.Intersects(rect))
                        return;
                }
                isInside = false;
            }
        }
    }

    /// <summary>
    /// Inside its rectangles the hero is pulled out of a recoverable stun or made to fly, and the
    /// Spiderguy grapple is released. Any gunner inside that the hero is not carrying is either
    /// marked lost with an event, when the teleporter is locked, or teleported away.
    /// </summary>
    public class ForceFlightArea : SpriteAnimator
    {
        /// <summary>
        /// A copy of the defined rectangles taken at construction; later changes to
        /// self.definedRectangles are not seen here.
        /// </summary>
        private readonly Rectangle[] insiderects;
        /// <summary>
        /// Named argument "gunnerLost": the event to start when a gunner enters while the
        /// teleporter is locked. When it is absent, such gunners are left alone.
        /// </summary>
        private readonly Option<string> gunnerLostEvent;
        /// <summary>
        /// Named argument "teleportAway", which defaults to true. It applies only once the
        /// teleporter is unlocked.
        /// </summary>
        private bool teleportAwayGunnerOnEnter;

        public ForceFlightArea(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            gunnerLostEvent = args.GetMaybe<string>("gunnerLost");
            teleportAwayGunnerOnEnter = args.GetMaybe<bool>("teleportAway").OrElse(true);
            insiderects = self.definedRectangles.ToArray();
            // Registers the lost-gunner event only when one was given.
            gunnerLostEvent.Try(AddEvent);
        }

        public override void Update(Sprite parent)
        {
            // base.Update runs before the active check, so it still runs when this area is
            // inactive.
            base.Update(parent);
            if (!active) return;

            if (IsInArea(level.hero))
            {
                var hsm = level.heroMove.StunMove;
                // A recoverable stun takes priority, and flight is forced only when no such
                // recovery happens on this frame.
                if (hsm.active && hsm.CanRecover())
                    level.heroMove.StunMove.PerformRecover(Input.State);
                else if (level.heroMove.CanFly)
                {
                    // When the hero's animator is on animation index 26, a full StartFlight is
                    // used. Otherwise IsFlying is set directly and the gravity force is kept at
                    // zero or above.
                    if (level.heroMove.animator.CurrentAnimation == 26)
                        level.heroMove.StartFlight();
                    else
                    {
                        level.heroMove.IsFlying = true;
                        level.heroMove.gravity.force = Utility.Max(level.heroMove.gravity.force, 0f);
                    }
                }

                var spiderGrappler = level.TryGetAnimator<GunnerSpiderguyMovement>("Spiderguy");
                if (spiderGrappler.HasValue)
                    spiderGrappler.Value.StopGrapple();
            }

            foreach (var gunner in level.gunnerList)
            {
                // The gunner the hero is carrying is skipped by reference, so carrying a gunner
                // through the area is allowed.
                if (IsInArea(gunner) && ReferenceEquals(level.heroMove.CarryingSprite, gunner) == false)
                {
                    if (level.Unlocks.TeleporterEnabled == false)
                    {
                        if (gunnerLostEvent.HasValue)
                        {
                            // The flag is written and the event started on every frame the gunner
                            // stays inside; there is no latch.
                            string lostFlag = GetLostGunnerFlag(gunner.spriteID);
                            level.Flags[lostFlag] = 1;
                            StartEvent(gunnerLostEvent.Value);
                        }
                    }
                    else if (teleportAwayGunnerOnEnter)
                        level.callGunners.TeleportAway(gunner);
                }
            }
        }

        /// <summary>
        /// Maps a gunner sprite ID to the flag that records it as dropped. An ID not listed falls
        /// through to "DroppedSomething".
        /// </summary>
        private string GetLostGunnerFlag(string gunnerSpriteID)
        {
            switch (gunnerSpriteID)
            {
                case "Mechanic":
                    return "DroppedGeddy";
                case "Alphonse":
                    return "DroppedAlphonse";
                case "Spiderguy":
                    return "DroppedSpiderguy";
                case "Kernelle":
                    return "DroppedKernelle";
                default:
                    return "DroppedSomething";
            }
        }

        /// <summary>
        /// Uses Sprite.CollidesWith for both the hero and the gunners, rather than the
        /// collisionRect intersection used by the trigger classes above.
        /// </summary>
        private bool IsInArea(Sprite spr)
        {
            foreach (var rect in insiderects)
            {
                if (spr.CollidesWith(rect))
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Turns the defined rectangles into collision boxes relative to the sprite position by
    /// offsetting them with the negated Pos. It then enables obstacle collision and adds the sprite
    /// to the level's obstacle list.
    /// </summary>
    public class Obstacle : SpriteAnimator
    {
        public Obstacle(Level level, TextureSprite self) : base(level, self)
        {
            self.ObstacleCollisionList = self.definedRectangles.Select(r => r.WithOffset(-self.Pos)).ToArray();
            self.ObstacleEnabled = true;
            level.AddToObstacleList(self);
        }
    }
    
    /// <summary>
    /// Registers as an obstacle through the base constructor first, and only then marks the sprite
    /// as a platform.
    /// </summary>
    public class Platform : Obstacle
    {
        public Platform(Level level, TextureSprite self) : base(level, self)
        {
            self.IsPlatform = true;
        }
    }
    
    /// <summary>
    /// Runs the base area check only while the PirateAttack flags match: second prisoner freed,
    /// first prisoner not freed and Anne not blocked. Otherwise it is frozen and keeps its active
    /// state.
    /// </summary>
    public class AnneChecker : PlayerInRectangleChecker
    {
        public AnneChecker(Level level, TextureSprite self, string[] args) : base(level, self, args)
        { }

        public override void Update(Sprite parent)
        {
            if (IsCarryingAnne())
                base.Update(parent);
        }

        /// <summary>
        /// True only when freeSecondPrisoner is 1 and both freeFirstPrisoner and blockAnne are not
        /// 1. For example, flags 1, 0, 0 give true, and 1, 1, 0 gives false.
        /// </summary>
        private bool IsCarryingAnne()
        {
            bool prisonerOutdated = level.FlagIs("PirateAttack/freeFirstPrisoner", 1);
            bool dungeonFree = level.FlagIs("PirateAttack/freeSecondPrisoner", 1);
            bool blocked = level.FlagIs("PirateAttack/blockAnne", 1);

            if (dungeonFree && prisonerOutdated == false && blocked == false)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Runs the base area check only while the hero is carrying the exact sprite stored as
    /// "SecondPrisoner".
    /// </summary>
    public class SecondPrisonerChecker : PlayerInRectangleChecker
    {
        private Option<Sprite> maybePrisoner;

        public SecondPrisonerChecker(Level level, TextureSprite self, string[] args) : base(level, self, args) { }

        /// <summary>
        /// The lookup happens at content load. If no sprite was stored under that name,
        /// IsCarryingPrisoner returns false for the whole life of the checker.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            maybePrisoner = level.storedSprites.GetMaybe("SecondPrisoner");
        }

        public override void Update(Sprite parent)
        {
            if (IsCarryingPrisoner())
                base.Update(parent);
        }

        private bool IsCarryingPrisoner()
        {
            if (maybePrisoner.HasValue)
            {
                Sprite prisoner = maybePrisoner.Value;
                bool hero_is_carrying = level.heroMove.isCarrying;
                // Compared by reference, so carrying some other sprite does not count even while
                // isCarrying is true.
                bool heroIsCarryingThisPrisoner = ReferenceEquals(level.heroMove.CarryingSprite, prisoner);

                return hero_is_carrying && heroIsCarryingThisPrisoner;
            }

            return false;
        }
    }

    /// <summary>
    /// Eases level.MainGameFrame.ScreenFade from currentFade toward targetFade once per update.
    /// Callers choose the target and the step through Start and the FadeTo methods.
    /// </summary>
    public class HeroWakeSequence : SpriteAnimator
    {
        private Option<float> fadeSpeed;
        private float currentFade;
        private float targetFade;
        private bool slow;

        public HeroWakeSequence(Level level, TextureSprite self) : base(level, self) { }

        /// <summary>
        /// Sets both values to 255 so the fade starts from, and holds at, 255 until a new target is
        /// set.
        /// </summary>
        public void Start()
        {
            targetFade = 255;
            currentFade = 255;
        }

        public void SetTargetFade(float target) => targetFade = target;

        /// <summary>
        /// Sets a flag that stays on, so all later fades without an explicit speed use the step
        /// argument 1 instead of 0.5.
        /// </summary>
        public void FadeToSlowly(float target)
        {
            targetFade = target;
            slow = true;
        }

        /// <summary>
        /// Once a speed is given it takes precedence over slow for all later updates, and nothing
        /// in this class clears it.
        /// </summary>
        public void FadeToWithSpeed(float target, float speed)
        {
            targetFade = target;
            fadeSpeed = speed;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // Nothing is written to ScreenFade while level.ticks is 1 or less.
            if (level.ticks > 1)
            {
                if (!fadeSpeed.HasValue)
                {
                    currentFade = slow ? Utility.StepTowards(currentFade, 1, targetFade) : Utility.StepTowards(currentFade, 0.5f, targetFade);

                    // The cast truncates the value, so a currentFade of 127.5 is written as 127.
                    level.MainGameFrame.ScreenFade = (int)currentFade;
                }
                else
                {
                    float speed = fadeSpeed.Value;
                    currentFade = Utility.StepTowards(currentFade, speed, targetFade);
                    level.MainGameFrame.ScreenFade = (int)currentFade;
                }
            }
        }
    }

	/// <summary>
	/// While the hero collides with any of its rectangles, shows its name in the map-name GUI text
	/// and stores it as the player's mapCommonName on every such frame. There is no active check.
	/// </summary>
	public class MapNameArea : SpriteAnimator
	{
		private readonly Rectangle[] rectangles;
		private readonly string name;

		public MapNameArea(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// The "name" argument is read with Get, not GetMaybe, so this area is built on the
			// assumption that a name is always given.
			name = args.Get<string>("name");
            rectangles = self.definedRectangles.ToArray();
			// Updates offscreen so the name still changes when the area's sprite is outside the
			// view.
			self.UpdateOffscreen = true;
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);

			bool overlap = Overlaps();

			if (overlap)
			{
				MapNameText mapNameText = level.guiUpdater.mapNameText;
				mapNameText.SetText(name);
				level.CurrentPlayerInfo.mapCommonName = name;
            }
        }

		private bool Overlaps()
		{
			foreach (Rectangle area in rectangles)
			{
				if (level.hero.CollidesWith(area))
					return true;
			}

			return false;
		}
	}

    /// <summary>
    /// Starts its event once, the first time the sprite is inside the camera view. This is skipped
    /// entirely while the debug camera setting is FollowOtus.
    /// </summary>
    public class CameraCheckerEvent : SpriteAnimator
    {
        private string eventName;
        public CameraCheckerEvent(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            eventName = args[0];
            AddEvent(eventName);
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;
            if (DebugInfo.CamSetting == DebugInfo.CameraSetting.FollowOtus) return;
            if (self.IsInsideView(level))
            {
                active = false;
                StartEvent(eventName);
            }

            // Reached only when active and not in FollowOtus mode, so base.Update stops for good
            // once the event has fired.
            base.Update(parent);
        }
    }

    /// <summary>
    /// Starts its event on every update in which the hero's attack animation is active. It never
    /// deactivates, so one attack can call StartEvent on several frames.
    /// </summary>
    public class SpinCheckerEvent : SpriteAnimator
    {
        private string eventName;

        public SpinCheckerEvent(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            eventName = args[0];
            AddEvent(eventName);
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;
            if(DebugInfo.CamSetting == DebugInfo.CameraSetting.FollowOtus) return;
            if (level.heroMove.attackAnimationActive)
            {
                StartEvent(eventName);
            }

            base.Update(parent);
        }
    }

    /// <summary>
    /// Adds fixed animations to the base controller's behaviour: walking plays index 1 and
    /// restoring plays index 0 on the given animator, each after the base call.
    /// </summary>
    public class ProfessorAnimationController : AnimationController
    {
        private TextureSpriteAnimator anims;

        public ProfessorAnimationController(SpriteHandler spriteHandler, TextureSpriteAnimator anims) : base(spriteHandler)
        {
            this.anims = anims;
            active = true;
        }

        public override void PlayWalkingAnimation()
        {
            base.PlayWalkingAnimation();
            anims.setAnimation(1, false, 0);
        }

        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            anims.setAnimation(0, false, 0);
        }
    }

    /// <summary>
    /// Moves its sprite one pixel per update in the facing direction and turns back when blocked.
    /// It also flips direction and toggles between walking and stopped at random, with
    /// probabilities taken from the two chance values.
    /// </summary>
    public class RandomWalkingMovement : SpriteAnimator
    {
        private readonly Gravity gravity;

        /// <summary>
        /// Compared against RandomGenerator.Next(300) while walking and Next(100) while stopped, so
        /// the same value toggles three times as often from stopped. For example, 3 compares as 3
        /// of 300 while walking and 3 of 100 while stopped.
        /// </summary>
        private readonly int stopStartChance;

        /// <summary>
        /// Compared against RandomGenerator.Next(200) on each walking update. If this is 200 or
        /// more, every walking update turns the sprite.
        /// </summary>
        private readonly int changeDirectionChance;
        private bool stopped;

        private IAnimationController animationController;
        private SpriteEffects left;
        private SpriteEffects right;
        private readonly bool spriteFlipped;

        /// <summary>
        /// Builds on MovementCreator.buildingSprites and assigns self after the chained constructor
        /// has run.
        /// </summary>
        public RandomWalkingMovement(Level level, TextureSprite self, IAnimationController animations, Gravity gravity, int stopStartChance, int changeDirection) : this(MovementCreator.buildingSprites, animations, gravity, stopStartChance, changeDirection)
        {
            this.self = self;
        }

        public RandomWalkingMovement(SpriteHandler sprites, IAnimationController animations, Gravity gravity, int stopStartChance, int changeDirectionChance) : base(sprites)
        {
            this.gravity = gravity;
            animationController = animations;
            this.stopStartChance = stopStartChance;
            this.changeDirectionChance = changeDirectionChance;
            stopped = false;
            active = true;
            movementType = "RandomWalking";
            // spriteFlipped is still false when this runs, even in the six-argument chain, because
            // that constructor assigns it only afterwards. So this branch always sets the default
            // mapping, and the other constructor then swaps it.
            if (!spriteFlipped)
            {
                left = SpriteEffects.FlipHorizontally;
                right = SpriteEffects.None;
            }
        }
        
        public RandomWalkingMovement(SpriteHandler sprites, IAnimationController animations, Gravity gravity, int stopStartChance, int changeDirectionChance, bool spriteFlipped)
            : this(sprites, animations, gravity, stopStartChance, changeDirectionChance)
        {
            this.spriteFlipped = spriteFlipped;
            if (spriteFlipped)
            {
                left = SpriteEffects.None;
                right = SpriteEffects.FlipHorizontally;
            }
        }

        /// <summary>
        /// Per update: walk or flip when blocked, maybe turn at random, or restore the idle
        /// animation when stopped. Then the stopped state may toggle.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (!stopped)
                {
                    int step = 1;
                    // step is -1 when facing left and +1 otherwise. It only picks which side
                    // tryWalk checks.
                    if (parent.flipped == left) step *= -1;

                    var tried = tryWalk(step, parent);

                    if (tried == true)
                        animationController.PlayWalkingAnimation();
                    else
                    {
                        // With the default mapping (left = FlipHorizontally), a blocked sprite
                        // facing None turns left and one facing left turns to None.
                        if (parent.flipped == SpriteEffects.None)
                            parent.flipped = left;
                        else
                            parent.flipped = right;
                    }

                    if (_spriteHandler.RandomGenerator.Next(200) < changeDirectionChance)
                    {
                        if (parent.flipped == right)
                            parent.flipped = left;
                        else
                            parent.flipped = right;
                    }
                }
                else
                    animationController.RestoreAnimation();

                int changer = 0;
                if (stopped) changer = 200;
                if (_spriteHandler.RandomGenerator.Next(300 - changer) < stopStartChance)
                    stopped = !stopped;
            }
        }

        /// <summary>
        /// Refreshes both side checks on gravity, then moves one pixel only if there is no wall
        /// flag on that side (collision[2] left, collision[0] right) and the side tile check
        /// reports non-empty. A step of 0 never moves.
        /// </summary>
        private bool tryWalk(int steps, Sprite parent)
        {
            level.col.CheckLeft(parent, gravity);
            level.col.CheckRight(parent, gravity);
            if (steps < 0)
            {
                if (!gravity.collision[2] && level.col.IsLeftTileNotEmpty(parent, gravity))
                {
                    parent.flipped = left;
                    parent.X--;
                    return true;
                }
            }
            else if (steps > 0)
            {
                if (!gravity.collision[0] && level.col.IsRightTileNotEmpty(parent, gravity))
                {
                    parent.flipped = right;
                    parent.X++;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs exactly one update regardless of active and leaves the walker inactive, so its own
        /// Update does nothing until the next Tick.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
    }

    /// <summary>
    /// A timer-based walker. It moves one pixel every MovementDelay updates, turns when turnTimer
    /// runs out and toggles stopped when startStopTimer runs out. Each timer is reset to Min +
    /// Utility.Randomize(Max - Min).
    /// </summary>
    public class BetterRandomWalkingMovement : SpriteAnimator
    {
        /// <summary>
        /// Starts at 0, so the first update toggles stopped to true after that update's walking
        /// step.
        /// </summary>
        private int startStopTimer;
        /// <summary>
        /// Starts at 0, so the first walking step turns the sprite and arms the timer. The timer
        /// counts down every update, walking or not.
        /// </summary>
        private int turnTimer;
        private bool stopped = false;

        private IAnimationController animationController;
        private readonly Gravity gravity;
        private SpriteEffects left;
        private SpriteEffects right;
        /// <summary>
        /// Only counts down. C# keeps the sign of the left operand in %, so with MovementDelay 3
        /// the values 0, -3, -6 walk and the others skip.
        /// </summary>
        private int walkTimer;

        public BetterRandomWalkingMovement(Level level, TextureSprite self, IAnimationController animations, Gravity gravity,
            int minStartStopDelay, int maxStartStopDelay, int minTurnDelay, int maxTurnDelay) : base(level, self)
        {
            animationController = animations;
            this.gravity = gravity;
            MinStartStopDelay = minStartStopDelay;
            MaxStartStopDelay = maxStartStopDelay;
            MinTurnDelay = minTurnDelay;
            MaxTurnDelay = maxTurnDelay;
            left = SpriteEffects.FlipHorizontally;
            right = SpriteEffects.None;
        }

        public int MinStartStopDelay { get; set; }
        public int MaxStartStopDelay { get; set; }

        public int MinTurnDelay { get; set; }
        public int MaxTurnDelay { get; set; }

        /// <summary>
        /// Must be non-zero before the first walking update, because walkTimer % 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int MovementDelay { get; set; }

        public bool Stopped { get => stopped; set => stopped = value; }

        /// <summary>
        /// Only swaps which SpriteEffects value counts as left and right; it does not change the
        /// sprite's current facing. There is no getter.
        /// </summary>
        public bool Flipped
        {
            set
            {
                if (value)
                {
                    left = SpriteEffects.None;
                    right = SpriteEffects.FlipHorizontally;
                }
                else
                {
                    left = SpriteEffects.FlipHorizontally;
                    right = SpriteEffects.None;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            if (!stopped)
            {
                int step = 1;
                if (parent.flipped == left)
                    step *= -1;

                // Both the blocked-flip and the turn check sit inside this gate, so turns also
                // happen only on movement frames.
                if (walkTimer % MovementDelay == 0)
                {
                    var tried = TryWalk(step, parent);

                    if (tried)
                        animationController.PlayWalkingAnimation();
                    else
                    {
                        if (parent.flipped == SpriteEffects.None)
                            parent.flipped = left;
                        else
                            parent.flipped = right;
                    }

                    if (turnTimer <= 0)
                    {
                        turnTimer = MinTurnDelay + Utility.Randomize(MaxTurnDelay - MinTurnDelay);
                        if (parent.flipped == right)
                            parent.flipped = left;
                        else
                            parent.flipped = right;
                    }
                }
            }
            else
                animationController.RestoreAnimation();


            // The toggle happens after the walk block, so a sprite that becomes stopped still
            // finished this update's step.
            if (startStopTimer <= 0)
            {
                startStopTimer = MinStartStopDelay + Utility.Randomize(MaxStartStopDelay - MinStartStopDelay);
                stopped = !stopped;
            }

            startStopTimer--;
            turnTimer--;
            walkTimer--;
        }

        private bool TryWalk(int steps, Sprite parent)
        {
            level.col.CheckLeft(parent, gravity);
            level.col.CheckRight(parent, gravity);
            if (steps < 0)
            {
                if (!gravity.collision[2] && level.col.IsLeftTileNotEmpty(parent, gravity))
                {
                    parent.flipped = left;
                    parent.X--;
                    return true;
                }
            }
            else if (steps > 0)
            {
                if (!gravity.collision[0] && level.col.IsRightTileNotEmpty(parent, gravity))
                {
                    parent.flipped = right;
                    parent.X++;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forces one update and leaves the walker inactive, as in RandomWalkingMovement.Tick.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
    }

    /// <summary>
    /// Plays a drink/laugh loop: the first drink comes after 120 updates, a drink holds 600
    /// updates, then a laugh holds 300. Mourning keeps it drinking every 600 updates, and Scared
    /// pauses the countdown.
    /// </summary>
    public class Saunaman : SpriteAnimator
    {
        private int animCooldown;
        private Status status;
        public TextureSpriteAnimator anim;

        public Saunaman(Level level, TextureSprite ts, TextureSpriteAnimator anim) : base(level, ts)
        {
            this.anim = anim;
            animCooldown = 120;
            status = Status.Drinking;
            movementType = "Saunaman";
            self.SetCollisionDefinition(-20, -50, 40, 40);
            self.AddAnimator(new Shadow(level, self));
        }

        public bool Scared { get; set; }

        public bool Mourning { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            // While Scared, animCooldown is not decremented, so the loop resumes from the same
            // count when Scared is cleared.
            if (!Scared)
            {
                animCooldown--;
                if (animCooldown <= 0)
                {
                    switch (status)
                    {
                        case Status.Drinking:
                            anim.setAnimation("drink", false, 0);
                            animCooldown = 600;
                            
                            // When Mourning, the status stays Drinking, so the next switch plays
                            // "drink" again.
                            if (Mourning)
                                status = Status.Drinking;
                            else
                                status = Status.Laughing;
                            break;
                        case Status.Laughing:
                            anim.setAnimation("laugh", false, 0);
                            animCooldown = 300;
                            status = Status.Drinking;
                            break;
                    }
                }
            }
        }

        private enum Status
        {
            Drinking,
            Laughing,
            Scared
        }
    }

    /// <summary>
    /// Thanks the player once when Kid asks and its sprite lies in the first defined rectangle. It
    /// adds itself to the level interactors so Kid can find it at content load.
    /// </summary>
    public class SleepyLady : SpriteAnimator
    {
        private const string ThanksEvent = @"Vellie\thanksForBringingKidBack";

        private readonly Rectangle kidReturnArea;
        private bool kidReturned;

        public SleepyLady(Level level, TextureSprite self) : base(level, self)
        {
            // With no defined rectangles the area is Rectangle.Empty.
            kidReturnArea = self.definedRectangles.GetMaybe(0).OrElse(Rectangle.Empty);
            
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(11, "idle");
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "wake");
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "sleepAgain");
            self.DefineAnimation(11, "talk");
            self.SetCollisionDefinition(-20, -40, 20, 40);

            AddEvent(ThanksEvent);

            level.AddToInteractors(this);
        }

        /// <summary>
        /// Returns false for good once SayThanks has run, so the thanks event can start only once.
        /// </summary>
        public bool IsKidHome(Kid kid)
        {
            return !kidReturned && kid.self.CollidesWith(kidReturnArea);
        }

        /// <summary>
        /// Sets the latch before starting the event, so a check on the same update cannot start it
        /// twice.
        /// </summary>
        public void SayThanks()
        {
            kidReturned = true;
            StartEvent(ThanksEvent);
        }
    }

    public class BirdGuy : SpriteAnimator
    {
        public BirdGuy(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, true);
            self.DefineAnimation(8, "idle");
            self.DefineAnimation(7, "talk");
            self.SetCollisionDefinition(-20, -40, 20, 40);
        }
    }

    public class PropellerHead : SpriteAnimator
    {
        public PropellerHead(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 6, true);
            self.DefineAnimation(2, "writing");
            self.DefineAnimation(2, "writingDown");
            self.DefineAnimation(10, "talk");
            self.DefineAnimation(4, 1, 2, 0.12f, -1, "scratchHead");
            self.Animator.AddNamedFreezeFrame("idle", 0, 0);
            self.SetCollisionDefinition(-20, -40, 20, 40);
        }
    }

    public class ChairGuy : SpriteAnimator
    {
        public ChairGuy(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 3, true);
            self.DefineAnimation(9, "talk");
            self.DefineAnimation(10, "throw");
            self.Animator.AddNamedFreezeFrame("idle", 0, 0);
            self.SetCollisionDefinition(-20, -40, 20, 40);
        }
    }

    public class FarmerGuy : SpriteAnimator
    {
        public FarmerGuy(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 3, true);
            self.DefineAnimation(12, "talk");
            self.DefineAnimation(9, 0, 0, 0.12f, -1, "stance");
            self.Animator.AddNamedFreezeFrame("idle", 0, 0);
            self.Animator.setAnimation("idle", false, 0);
        }
    }

    /// <summary>
    /// A pick-up item that lowers its head while carried. Once it is on the ground with no events
    /// queued, it asks the SleepyLady found at load time whether it is home.
    /// </summary>
    public class Kid : PickUpItem
    {
        private SleepyLady lady;

        public Kid(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(-10, -30, 20, 30);
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(11, "talk");
            self.DefineAnimation(5, -1, 3, 0.12f, -1, "lowerHead");
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "raiseHead");
            self.DefineAnimation(3, "nod", -1, 0, 0.07f);
            self.Animator.AddNamedFreezeFrame("idle", 0, 0);
            self.Animator.PlayAnimation("idle", false, 0);
            grav.RecalculateDetectors(self, 2);
            grav.active = true;
            throwable = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Found among level.Interactors, which SleepyLady's constructor fills, so the lady
            // must be built before this runs.
            lady = level.Interactors.Is<SleepyLady>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;
            if (!IsPickedUp)
            {
                // Both the idle reset and the home check wait until the kid rests on the ground
                // and gameEvents is empty, so a thrown kid is not counted mid-air.
                if (grav.CheckBottom() && level.gameEvents.isEmpty())
                {
                    if (self.Animator.AnimationPlaying != "talk")
                        self.Animator.PlayAnimName("idle");

                    if (lady.IsKidHome(this))
                        lady.SayThanks();
                }
            }
            else
            {
                // Faces opposite to the hero's IsFlipped value while carried.
                self.IsFlipped = !level.hero.IsFlipped;
                if (self.Animator.AnimationPlaying != "lowerHead")
                    self.Animator.PlayAnimation("lowerHead", false, 0);
                self.Animator.active = true;
                // Holds the lowering animation on frame 2 once it reaches it, so the carried pose
                // stays head-down.
                if (self.Animator.CurrentFrame >= 2)
                    self.Animator.FreezeFrame = 2;
            }
        }

        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = new bool?())
        {
            bool wasPickedUp = base.PickUpByHero(origCollisions, origIsCarrying);
            if (wasPickedUp)
                self.Animator.PlayAnimation("lowerHead", false, 0);
            return wasPickedUp;
        }

        /// <summary>
        /// Replaces the given throw strength with 4 before the base drop, then sets the velocity to
        /// 4 along the angle and the maximum fall speed to 7. Every throw therefore has the same
        /// strength.
        /// </summary>
        public override void Drop(float angle, bool correctPlayerTop, float throwStrength = 1f, bool ignoreHero = false)
        {
            throwStrength = 4f;
            SpeedMax = 4f;
            PlayerThrown = true;
            base.Drop(angle, correctPlayerTop, throwStrength);
            SetVelocity(4f, angle);
            grav.active = true;
            grav.MaxFallSpeed = 7f;
        }
    }

    internal class Soldier : SpriteAnimator
    {
        public Soldier(Level level, TextureSprite self) : base(level, self)
        {
            // The created animator is both assigned as the sprite's Animator and added as an
            // update animator, so "idle" can be played on it directly.
            var anims = AnimationCreator.CreateCityDefenderAnims(level.sprites, self);
            self.Animator = anims;
            self.AddAnimator(anims);
            self.SetCollisionDefinition(-12, -60, 24, 40);
            anims.PlayAnimation("idle");
        }
    }

    /// <summary>
    /// Stores the hero and an overlap rectangle; it declares no Update or other behaviour beyond
    /// its SpriteAnimator base.
    /// </summary>
    public class SignPostMovement : SpriteAnimator
    {
        private Sprite hero;
        private Rectangle overlap;

        public SignPostMovement(SpriteHandler sprites, Sprite hero, Rectangle overlap) : base(sprites)
        {
            this.hero = hero;
            this.overlap = overlap;
        }
    }
}
