/*
 * Handles moving air in caves and a few small level props. EscapingAirHole draws pooled particles
 * from a spawn area toward an outlet rectangle until a plug closes it; once closed, its inner
 * rectangles become a large area that can be flown in and that gives an updraft. CaveWindManager
 * runs a cycle of calm, gust and fade while the hero stands in one of its rectangles, and
 * publishes WindSpeed, WindDirection and one parallax camera rectangle per named layer.
 * CaveWindParticle, WindyBackdrop and WindyBackdropFullStop read those values every update, and
 * the manager also drives the wind sound, camera shake and an optional RumbleManager.
 * DebugTeleport and FanPirateShip are separate triggers and props.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A hole that air escapes through. It can be closed by a plug.
    /// </summary>
    public class EscapingAirHole : SpriteAnimator, IDenseAirArea
    {
        //-----------------------------------------------------------

        private List<Rectangle> insideRects;
        /// <summary>
        /// spawnRect is where new particles appear. outRect is the outlet the particles fly
        /// through, and PlugPoint is measured from it.
        /// </summary>
        private Rectangle spawnRect, outRect;
        /// <summary>
        /// Deferred LINQ query: each enumeration in CloseHole filters interactiveObjectList again,
        /// and it stays null until LoadAdditionalContent runs.
        /// </summary>
        private IEnumerable<FlyVent> vents;
        /// <summary>
        /// Pool of idle particles: filled with 40 at construction, drained by PlaceParticle and
        /// refilled by Requeue when a particle destroys itself.
        /// </summary>
        private Queue<IRecycler> particles;
        /// <summary>
        /// Set by CloseHole, read by FocusOnPlug; has no value until the hole is plugged.
        /// </summary>
        private Option<TextureSprite> plug;

        /// <summary>
        /// Number of frames to wait after this AirHole is told to close
        /// before it actually changes its state to Closed.
        /// </summary>
        private int closeDelay;
        /// <summary>
        /// Set by CloseHole and never cleared. While closeDelay holds Closed false, this flag alone
        /// makes the particles stop steering and fade out.
        /// </summary>
        private bool hideParticles;

        /// <summary>
        /// Requires at least two defined rectangles on the sprite. An escapeDirection other than
        /// the four lowercase words throws from ParseDirection.
        /// </summary>
        public EscapingAirHole(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            var escapeDir = args.GetMaybe < string>("escapeDirection");
            var dirStr = escapeDir.OrElse("right");

            // The same onClose value is registered now with AddEvent and started later by
            // CloseHole.
            onClose = args.GetMaybe<string>("onClose");
            closeDelay = args.GetMaybe<int>("closeDelay").OrElse(0);
            onClose.Try(AddEvent);

            Direction = ParseDirection(dirStr);

            // Rectangle order is fixed: index 0 is the outlet, index 1 the spawn area, and index 2
            // onward the inside area.
            spawnRect = self.definedRectangles[1];
            outRect = self.definedRectangles[0];

            // With exactly two rectangles this list is empty, so IsInsideRects, CanFlyWithin and
            // Updraft all return false.
            insideRects = self.definedRectangles
                .Skip(2).ToList();

            // CreateParticle is a lazy iterator; the Queue constructor enumerates it, so all 40
            // particles are built here, each holding a copy of outRect.
            particles = new Queue<IRecycler>(
                CreateParticle(40));

            // The first particle spawns after 10 updates; Update then resets the counter to 20.
            spawnCounter = 10;
            level.interactiveObjectList.Add(this);
        }

        public override void LoadAdditionalContent()
        {
            // Keeps only FlyVents whose sprite position lies inside one of the inside rectangles.
            // CloseHole deactivates these.
            vents = level.interactiveObjectList
                .OfType<FlyVent>()
                .Where(area => IsInsideRects(area.self));

            // CloseHole stores the plug id in DataStrings under this key, so an entry here means
            // the hole was plugged in an earlier session.
            var qualifiedSelf = self.GetMapQualifiedName();

            var maybeSelfId = Option.GetMaybe(
                level.DataStrings, qualifiedSelf);

            if (maybeSelfId.HasValue)
            {
                var selfId = maybeSelfId.Value;
                // Looks for the pushable whose sprite id matches the stored plug id and rebuilds
                // the plugged state from it.
                var pushList = level.Interactors.Are<PushableObject>();

                foreach (var push in pushList)
                {
                    if (push.self.spriteID == selfId)
                    {
                        //Found it! Re-plug.
                        var plugged = push.GetPluggedSprite(this, PlugDirection);
                        // The rebuilt plug gets this hole's sprite id plus
                        // GameInfo.UniqueSpriteId, and that new id is passed to CloseHole. With
                        // startEvents false, CloseHole neither rewrites DataStrings nor fires
                        // onClose.
                        selfId = plugged.self.spriteID = self.spriteID + GameInfo.UniqueSpriteId;

                        CloseHole(plugged.self, selfId, false);

                        push.Plug(this);
                    }
                }

                // Forces the closed state at once, even when closeDelay would delay it or no
                // pushable matched the stored id.
                Closed = true;

                return;
            }

            // No stored plug, so the hole starts open and emits particles.
            Closed = false;
        }

        /// <summary>
        /// Tests only the sprite's Position point, not its collision rectangle.
        /// </summary>
        public bool IsInsideRects(Sprite spr)
        {
            return insideRects.Any(r => r.Contains(spr.Position));
        }

        //-----------------------------------------------------------

        //
        // Logic regarding largeness and direction.
        // --------------------------------------------------------------------

        public enum EscapeDirection { Up, Down, Left, Right };

        /// <summary>
        /// Parsed once in the constructor. It picks the plug angle, the plug point and how
        /// particles choose their target and end edge.
        /// </summary>
        EscapeDirection Direction { get; set; }

        /// <summary>
        /// Right maps to 0 degrees, Down to 90, Left to 180 and Up to -90. LoadAdditionalContent
        /// passes the result to GetPluggedSprite.
        /// </summary>
        public Rad PlugDirection
        {
            get
            {
                switch (Direction)
                {
                    case EscapeDirection.Up: return Rad.FromDeg(-90);
                    case EscapeDirection.Left: return Rad.FromDeg(180);
                    case EscapeDirection.Right: return Rad.FromDeg(0);
                    case EscapeDirection.Down: return Rad.FromDeg(90);
                    // Reached only if Direction holds a value outside the four named members.
                    default: throw new Exception(
                        "Directions are: up, left, down, right.");
                }
            }
        }

        /// <summary>
        /// Matching is exact and case sensitive, so "Up" or " up" throws.
        /// </summary>
        private EscapeDirection ParseDirection(string str)
        {
            switch (str)
            {
                case "up": return EscapeDirection.Up;
                case "left": return EscapeDirection.Left;
                case "right": return EscapeDirection.Right;
                case "down": return EscapeDirection.Down;
                default: throw new ArgumentException(
                    "Directions are: up, left, down, right.");
            }
        }

        /// <summary>
        /// Returns a point 30 pixels outside outRect on the side opposite the escape direction,
        /// centred on the other axis. For example, Right with outRect (100, 50, 20, 40) gives (70,
        /// 70).
        /// </summary>
        public Point PlugPoint
        {
            get
            {
                switch (Direction)
                {
                    case EscapeDirection.Up:
                        return new Point(outRect.X + outRect.Width / 2,
                            outRect.Bottom + 30);

                    case EscapeDirection.Left:
                        return new Point(outRect.Right + 30,
                            outRect.Y + outRect.Height / 2);

                    case EscapeDirection.Right:
                        return new Point(outRect.Left - 30,
                            outRect.Y + outRect.Height / 2);

                    case EscapeDirection.Down:
                        return new Point(outRect.X + outRect.Width / 2,
                            outRect.Top - 30);

                    default: throw new ArgumentException(
                        "Undefined direction.");
                }
            }
        }

        // --------------------------------------------------------------------

        public bool CanFlyWithin(Sprite spr)
        {
            // Only a closed hole counts as a flyable area; an open one returns false for every
            // sprite.
            if (Closed)
            {
                foreach (var r in insideRects)
                {
                    if (r.Intersects(spr.collisionRect))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Besides overlapping an inside rectangle, the sprite's top must be more than 30 pixels
        /// below that rectangle's top. With r.Y = 200, a collision rect at Y = 231 passes and one
        /// at Y = 230 does not.
        /// </summary>
        public bool Updraft(Sprite spr)
        {
            if (Closed)
            {
                foreach (var r in insideRects)
                {
                    var sprRect = spr.collisionRect;

                    if (r.Intersects(sprRect) &&
                      sprRect.Y - r.Y > 30)
                        return true;
                }
            }

            return false;
        }

        public bool IsLargeArea
        {
            get { return true; }
        }

        // --------------------------------------------------------------

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            // The && decrements only a positive timer, so Closed becomes true on the update where
            // the timer reaches 0. With closeDelay 3, that is the third update after CloseHole.
            if (closeTimer > 0 && --closeTimer == 0)
                Closed = true;

            // Spawning stops as soon as the hole is closed. During a close delay particles still
            // spawn, but hideParticles makes them fade instead of steer.
            if (!Closed && spawnCounter > 0)
            {
                if (--spawnCounter == 0)
                {
                    // Does nothing when the pool is empty. With a particle every 20 updates, 40
                    // particles give a long margin before the pool runs dry.
                    PlaceParticle();
                    spawnCounter = 20;
                }
            }
        }

        //-------------------------------

        #region Closing

        public bool Closed { get; set; }

        /// <param name="startEvents">
        /// If true, the stuff in "onClose" from the map properties
        /// will be started. If level was loaded as a result of a restore,
        /// it's false.
        /// </param>
        public void CloseHole(TextureSprite plug, string plugId, bool startEvents = true)
        {
            this.plug = plug;

            // A delay of 0 closes at once; otherwise Update counts closeTimer down and sets
            // Closed.
            if (closeDelay == 0)
                Closed = true;
            else
                closeTimer = closeDelay;

            hideParticles = true;

            // Depends on LoadAdditionalContent having already built the vents query.
            foreach (var v in vents)
                v.Deactivated = true;

            if (startEvents)
            {
                // Records the plug id so LoadAdditionalContent can rebuild the plug the next time
                // the level loads.
                level.DataStrings[self.GetMapQualifiedName()] = plugId;

                onClose.Try(StartEvent);
            }
        }

        public void FocusOnPlug()
        {
            // Does nothing until CloseHole has stored a plug.
            if (plug.HasValue)
                level.cam.setTarget(plug.Value);
        }

        #endregion

        //-----------------------------------------------------------

        //Particle escaping (sucking air out of this hole).
        //Particles recycled by using these two things:
        //Requeue and IRecycler.

        #region Particle stuff

        /// <summary>
        /// Lends the particle so it can be reused, as it
        /// has finished its cycle. Called by the particle itself.
        /// </summary>
        public void Requeue(IRecycler particle)
        {
            // Reached through EscapingAirParticle.OnDestroy, so a particle returns to the pool
            // only after it destroys itself.
            particles.Enqueue(particle);
        }
        /// <summary>
        /// Counts down to the next spawn; reset to 20 after each spawn.
        /// </summary>
        private int spawnCounter;
        private Option<string> onClose;
        /// <summary>
        /// Nonzero only between a delayed CloseHole and the moment the hole actually closes.
        /// </summary>
        private int closeTimer;

        private void PlaceParticle()
        {
            // Asks the pool for an idle particle; with none available, this spawn cycle is
            // skipped.
            var maybeParticle = Option.GetMaybe(particles);

            if (maybeParticle.HasValue)
            {
                var p = maybeParticle.Value;
                // SetPosition must come before Place, because Place copies the sprite's current
                // position into the particle's own pos.
                var pos = Utility.RandomPosition(spawnRect);
                p.self.SetPosition(pos);
                p.self.Recover();
                p.Place();
            }
        }

        /// <summary>
        /// Each particle is a 2x2 "white" sprite with a centred origin. Its animator is attached to
        /// its own sprite and targets outRect.
        /// </summary>
        IEnumerable<EscapingAirParticle> CreateParticle(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var sprite = new TextureSprite(
                    _spriteHandler, "white", 2, 2);

                sprite.LoadTexture();
                sprite.setOriginMiddle();

                var p = new EscapingAirParticle(level, sprite, this, outRect);
                sprite.AddAnimator(p);

                yield return p;
            }
        }

        /// <summary>
        /// Steers toward outRect each update, fades in toward 0.6 alpha and stretches along its
        /// velocity. Once past the outlet's far edge it fades out and destroys itself, which
        /// returns it to the pool.
        /// </summary>
        class EscapingAirParticle : SpriteAnimator, IRecycler
        {
            readonly EscapingAirHole creator;

            Rectangle target;
            Vector2 velocity, pos;

            private int origWidth;
            private float angle;

            public EscapingAirParticle(Level level, TextureSprite self,
                EscapingAirHole creator, Rectangle target)
                : base(level, self)
            {
                this.creator = creator;
                this.target = target;

                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Friction is taken from the velocity before this update's force is added, so the
                // net step is v + force - 0.1v.
                var friction = -velocity * 0.1f;

                // closing makes "reached" mean smaller than levelLimit (Left, Up); hideFactor
                // makes the test use X instead of Y (Left, Right).
                var closing = false;
                var hideFactor = false;

                int tX = 0, tY = 0;

                var levelLimit = 0;
                var levelMin = 0;

                switch (creator.Direction)
                {
                    // Aims at the outlet's near edge until within 10 pixels of it, then at the far
                    // edge. With target X = 100 and width 20, pos.X = 85 aims at 100, pos.X = 95
                    // aims at 120, and pos.X > 120 counts as reached.
                    case EscapeDirection.Right:
                        tX = target.X;
                        if (pos.X > target.X - 10)
                            tX = target.Right;
                        tY = target.Y + target.Height / 2;
                        hideFactor = true;
                        levelLimit = target.Right;
                        levelMin = target.X;
                        break;

                    // Mirror of Right: enters through the right edge and is done once left of the
                    // left edge.
                    case EscapeDirection.Left:
                        tX = target.Right;
                        if (pos.X < target.Right + 10)
                            tX = target.Left;
                        tY = target.Y + target.Height / 2;
                        hideFactor = true;
                        levelLimit = target.Left;
                        levelMin = target.Right;
                        closing = true;
                        break;

                    // Same scheme on the Y axis: enters through the bottom and is done above the
                    // top.
                    case EscapeDirection.Up:
                        tY = target.Bottom;
                        if (pos.Y < target.Bottom + 10)
                            tY = target.Top;
                        tX = target.X + target.Width / 2;
                        levelLimit = target.Top;
                        levelMin = target.Bottom;
                        closing = true;
                        break;

                    case EscapeDirection.Down:
                        tY = target.Top;
                        if (pos.Y > target.Top - 10)
                            tY = target.Bottom;
                        tX = target.X + target.Width / 2;
                        levelLimit = target.Bottom;
                        levelMin = target.Top;
                        break;

                    // Unreachable with the four enum values; everything would stay 0.
                    default: break;
                }

                var progress = hideFactor ? pos.X : pos.Y;

                var reached = (closing && progress < levelLimit) ||
                    (!closing && progress > levelLimit);

                if (reached)
                {
                    // Loses 0.05 alpha per update, so a particle at the steering maximum of 0.6
                    // disappears in 12 updates. destroy leads to OnDestroy and the particle is
                    // requeued.
                    self.Alpha -= 0.05f;

                    if (self.Alpha <= 0)
                        self.destroy();
                }
                else if (!creator.Closed && !creator.hideParticles)
                {
                    // Fades in by 0.05 per update up to 0.6.
                    self.Alpha = Utility.StepTowards(self.Alpha, 0.05f, 0.6f);

                    var targetPoint = new Point(tX, tY);

                    angle = Geometry.PointDirectionFast(
                        self.Position, targetPoint);

                    // factor is the distance from the particle to the centre of the outlet's entry
                    // edge, limited with 1.0 through Utility.Min; force then divides 10 by it.
                    float factor;
                    if (hideFactor)
                        factor = Utility.Min(
                            Geometry.PointDistance(
                                pos.X, pos.Y, levelMin, tY), 1.0f);
                    else
                        factor = Utility.Min(
                            Geometry.PointDistance(
                                pos.X, pos.Y, tX, levelMin), 1.0f);

                    var force = Utility.Max(10.0f / factor, 2f);
                    
                    // Each case compares against the outlet's X or Y, which is its left or top
                    // edge. Crossing it in the escape direction fixes the force at 2. Unlike the
                    // first switch, an unknown direction throws here.
                    switch (creator.Direction)
                    {
                        case EscapeDirection.Left:
                            if (pos.X <= target.X) force = 2f;
                            break;

                        case EscapeDirection.Right:
                            if (pos.X >= target.X) force = 2f;
                            break;

                        case EscapeDirection.Up:
                            if (pos.Y <= target.Y) force = 2f;
                            break;

                        case EscapeDirection.Down:
                            if (pos.Y >= target.Y) force = 2f;
                            break;

                        default:
                            throw new ArgumentException(
                                "Undefined direction.");
                    }

                    var velocityVal = Geometry.ToVector(force, angle);

                    velocity += velocityVal;
                }
                else
                {
                    //Go back to normal
                    self.angle = 0;
                    // Hole closed or particles hidden: the particle stops being pulled and fades
                    // by 0.08 per update, but it is not destroyed on this path.
                    self.SetDestinationRectBounds(origWidth, origWidth);

                    self.Alpha = Utility.StepTowards(self.Alpha, 0.08f, 0);
                }

                velocity += friction;
                // Simple Euler step: pos moves by the velocity after force and friction.
                pos += velocity;

                self.SetPosition(pos);

                var vm = velocity.Length();
                // The length is stretched with speed. Math.Max(origWidth, vm * 2) with origWidth 3
                // and speed 5 gives 10, which Utility.Max then combines with origWidth * 4.
                var width = (int)Utility.Max(
                    Math.Max(origWidth, vm * 2),
                    origWidth * 4);
                // width / origWidth is integer division before the float divide: width 10 and
                // origWidth 3 give 3 / 1.5 = 2. A zero origWidth would throw here, so Place must
                // have run first.
                var divFactor = width / origWidth / 1.5f;
                var height = (int)Utility.Min(origWidth / divFactor, 1);

                self.angle = angle;
                self.SetDestinationRectBounds(width, height);
            }

            public void Requeue()
            {
                //Just recycle the particle.
                creator.Requeue(this);
            }

            /// <summary>
            /// Called by the creator when the particle is placed.
            /// </summary>
            public void Place()
            {
                // Copies the spawn position set by PlaceParticle. The random scale is applied
                // before origWidth is read, so sizing works from the scaled width.
                pos = self.Pos;
                creator.self.Layer.Add(self);
                self.SetRandomScale(0.8f, 2.0f);
                origWidth = self.DestinationRect.Width;
                // Starts invisible and at rest, so each reuse begins with the fade-in.
                self.Alpha = 0f;
                velocity = Vector2.Zero;
            }

            public override void OnDestroy(Sprite parent)
            {
                base.OnDestroy(parent);
                Requeue();
            }
        }
        #endregion
    }

    /// <summary>
    /// Wind state machine: a countdown starts a gust toward speed 5, a plateau timer follows, then
    /// the wind decays back to 0.5 and a new countdown begins. This cycle runs only while the hero
    /// is in one of the sprite's defined rectangles; outside them the wind decays and the sound
    /// fades.
    /// </summary>
    public class CaveWindManager : SpriteAnimator
    {
        public float WindSpeed { get; private set; }
        /// <summary>
        /// In radians; a gust picks 15 minus Utility.Randomize(30) degrees.
        /// </summary>
        public float WindDirection { get; private set; }
        int windTimer, fadeTimer;
        bool fadeWind;

        /// <summary>
        /// Starts at 0 and is set to 5 whenever a gust begins.
        /// </summary>
        float windSpeedTarget;

        /// <summary>
        /// One rectangle per layer name: the camera view offset by that layer's scrolling
        /// coefficient. CaveWindParticle reads the entry matching its camIndex.
        /// </summary>
        public Rectangle[] ParaCams;
        private Vector2[] paraFactors;

        private string[] layerNames;

        private Sound windSound;

        public bool HeroInside { get; private set; }

        /// <summary>
        /// The defined rectangle the hero was last found in, or Empty. Update rescans only after
        /// the hero leaves it.
        /// </summary>
        private Rectangle insideRect;

        public CaveWindManager(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            fadeWind = false;
            windTimer = 30;
            fadeTimer = 120;

            self.UpdateOffscreen = true;
            // The arguments are layer names; the order sets each layer's ParaCams index.
            layerNames = args;
            ParaCams = new Rectangle[args.Length];
            paraFactors = new Vector2[args.Length];
            windSound = AudioManager.GetCue("windCave1");

            WindSpeed = 0.5f;
            WindDirection = Utility.ToRadians(15 - Utility.Randomize(30));
        }


        public override void LoadAdditionalContent()
        {
            var cam = level.cam.GetViewRect();

            for (int i = 0; i < layerNames.Length; i++)
            {
                var l = level.layerDictionary[layerNames[i]];
                // Sets the initial parallax rectangle so particles can be scattered inside it
                // before the first Update.
                ParaCams[i] = new Rectangle((int)(cam.X * l.scrollingCoeff.X), (int)(cam.Y * l.scrollingCoeff.Y), cam.Width, cam.Height);
                paraFactors[i] = l.scrollingCoeff;

                var c = ParaCams[i];

                // Spawns five drifting particles per layer at random points in that layer's
                // parallax view.
                for (int j = 0; j < 5; j++)
                {
                    //Random position per layer + zoom-factor.
                    var randX = c.X + Utility.Randomize(c.Width); ;
                    var randY = c.Y + Utility.Randomize(c.Height);
                    var randStrip = Utility.Randomize(2);
                    var parStrip = TextureSprite.CreateSprite(level,
                        randStrip == 1 ? "Effects\\sprParticle1_2x2_strip13" : "Effects\\sprParticle4_2x2_strip10",2,2, randX, randY, l, true);

                    // The frame counts 13 and 10 match the two strips chosen above. The animator
                    // is attached to the manager's sprite and also handed to the particle, which
                    // watches its frame to detect a loop.
                    var anim = new LightweightAnimator(level, parStrip,
                        randStrip == 1 ? 13 : 10, 0.2f + Utility.Randomize(0.1f), false, true);
                    // A random start frame keeps particles from repositioning in unison.
                    anim.CurrentFrame = Utility.Randomize(anim.MaxFrame);
                    self.AddAnimator(anim);
                    parStrip.AddAnimator(new CaveWindParticle(level, parStrip, this, i, anim));
                    parStrip.Tint = new Microsoft.Xna.Framework.Color(140, 221 - Utility.Randomize(20), 125);
                }
            }

            // RumbleManager is optional; every later use checks for null.
            if(level.npcList.ContainsKey("RumbleManager"))
            {
                rumbleManager = level.npcList["RumbleManager"].GetAnimator<RumbleManager>();
            }

            base.LoadAdditionalContent();
        }

        public override void UnloadContent()
        {
            // Stops the wind cue at once so it does not keep playing after the level unloads.
            if (windSound.IsPlaying)
                windSound.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            active = false;
            base.UnloadContent();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                var h = level.hero;
                var hBounds = h.collisionRect;

                // The default insideRect is empty and intersects nothing, so the first update
                // always scans.
                if (!hBounds.Intersects(insideRect))
                {
                    //Check whether h is INSIDE.
                    insideRect = Rectangle.Empty;
                    HeroInside = false;

                    //Enable rumble manager. Reset below if conditions met.
                    if (rumbleManager != null)
                    {
                        // Rumble is on by default and switched off while the hero is inside a wind
                        // rectangle, so the two never run together.
                        rumbleManager.active = true;
                    }
                    

                    foreach(var r in this.self.definedRectangles)
                    {
                        if(r.Intersects(hBounds))
                        {
                            HeroInside = true;
                            insideRect = r;

                            if (rumbleManager != null)
                            {
                                rumbleManager.active = false;
                            }
                            break;
                        }
                    }
                }

                if (!insideRect.IsEmpty)
                {
                    //h is in fact inside.

                    if (windTimer > 0)
                    {
                        // When the countdown ends, a gust starts with a new random direction and a
                        // target speed of 5.
                        if (--windTimer <= 0)
                        {
                            WindDirection = Utility.ToRadians(15 - Utility.Randomize(30));
                            windSpeedTarget = 5;
                        }
                    }
                    else if (fadeWind)
                    {
                        // The <= lets fadeTimer keep falling after the plateau ends, so every
                        // later update steps the wind down by 0.012. From 5 to below 0.5 takes
                        // about 375 updates.
                        if (--fadeTimer <= 0)
                        {
                            WindSpeed = Utility.StepTowards(WindSpeed, 0.012f, 0);

                            if (Utility.Abs(WindSpeed) < 0.5f)
                            {
                                WindSpeed = 0.5f;
                                fadeWind = false;
                                // Back to calm: the next gust comes after 140 plus
                                // Utility.Randomize(120) updates.
                                windTimer = 140 + Utility.Randomize(120);
                            }
                        }
                    }
                    else
                    {
                        // Ramp phase. At 0.012 per step, going from 0.5 to 5 takes 375 updates;
                        // the random extra shortens this.
                        WindSpeed = Utility.StepTowards(WindSpeed,
                            0.012f + Utility.Randomize(0.01f),
                            windSpeedTarget);

                        // Within 0.1 of the target, the plateau begins, lasting 60 plus
                        // Utility.Randomize(60) updates.
                        if (Utility.Abs(windSpeedTarget - WindSpeed) < 0.1f)
                        {
                            fadeWind = true;
                            fadeTimer = 60 + Utility.Randomize(60);
                        }
                    }

                    //SOUND

                    if (WindSpeed > 2)
                    {
                        float volumeMin = -64, volumeRange = 64;
                        var max = 3;
                        // Maps speed 2..5 onto 0..1. Speed 5 gives volume 0 and pitch 0.15; speed
                        // 3.5 gives volume -32 and pitch 0.075.
                        var factor = (WindSpeed - 2) / max;
                        var volume = volumeMin + volumeRange * factor;
                        volume = Utility.Clamp(volume, -96f, 6f);

                        float pitchMin = 0, pitchMax = 0.15f;
                        var pitchFactor = pitchMin + pitchMax * factor;

                        if (!windSound.IsPlaying)
                        {
                            // A fresh cue is fetched from AudioManager before each start rather
                            // than replaying the old one.
                            windSound = AudioManager.GetCue("windCave1");
                            windSound.Play();
                            windSound.SetVariable("Volume", volume);

                            windSound.SetVariable("DopplerPitchScalar",
                               pitchFactor);
                        }
                        else
                        {
                            windSound.SetVariable("Volume", volume);
                            windSound.SetVariable("DopplerPitchScalar",
                               pitchFactor);
                        }

                        //SCREENSHAKE
                        if (WindSpeed > 4 && rumbleManager != null)
                        {
                            // Shake strength is the speed above 4, so 1 at the gust target of 5.
                            var diff = WindSpeed - 4;
                            var shakeMance = diff * 1;

                            // Every multiple of 8 is also a multiple of 4, so the second
                            // assignment wins there: ticks 0, 8, 16 give +shake and ticks 4, 12,
                            // 20 give -shake.
                            if (level.ticks % 4 == 0)
                                level.cam.offsetY = -shakeMance;
                            if (level.ticks % 8 == 0)
                                level.cam.offsetY = shakeMance;

                            var rumbleInsideRect = rumbleManager.InsideRect;

                            if (!rumbleInsideRect.IsEmpty)
                            { 
                                // Above speed 4.25, one pixel particle is dropped every 5 ticks
                                // from a random point in the top 8 pixels of the rumble area.
                                if (shakeMance > 0.25f && level.ticks % 5 == 0)
                                {
                                    var p = new Owlboy.GameMovements.EffectCreators.PixelParticleEffect(level,
                                     rumbleInsideRect.Left + Utility.Randomize(rumbleInsideRect.Width),
                                     rumbleInsideRect.Top + Utility.Randomize(8),
                                     Utility.ToRadians(Utility.Randomize(360)))
                                    {
                                        Amount = 1,
                                        GravityForce = 0.01f,
                                        Colors = rumbleManager.ColorList,
                                        Friction = 0,
                                        MinSpeed = 0,
                                        MaxSpeed = 0,
                                        FadeOut = 0.01f,
                                        Layer = level.spriteLayer
                                    };
                                    p.Create();
                                }
                            }

                            // Plays the rumble sound once per shake episode; the flag is cleared
                            // when the speed drops to 4 or below while still above 2.
                            if(!rumbleSoundPlayed)
                            {
                                rumbleSoundPlayed = true;
                                AudioManager.PlayRandomSound("rumble1",new[] { "rumble2", "rumble3", "rumble4" });
                            }
                        }
                        else
                        {
                            rumbleSoundPlayed = false;
                        }
                    }
                }
                else
                {
                    //Fade out wind sound.
                    if (windSound.IsPlaying)
                    {
                        var vol = windSound.GetVariable("Volume");
                        // Lowers the volume by 0.1 per update and stops the cue at -32. Starting
                        // from 0, this takes 320 updates.
                        if (vol > -32)
                        {
                            vol -= 0.1f;

                            if (vol <= -32)
                                windSound.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                            else
                                windSound.SetVariable("Volume", vol);
                        }
                    }

                    // Outside, the wind decays by 0.012 per update. Below 0.025 it resets to 0.25
                    // blowing at 90 degrees, so it cycles about every 19 updates.
                    WindSpeed = Utility.StepTowards(WindSpeed, 0.012f, 0);

                    if (Utility.Abs(WindSpeed) < 0.025f)
                    {
                        WindSpeed = 0.25f;
                        WindDirection = Utility.ToRadians(90);
                    }
                }

                var cam = level.cam.GetViewRect();

                // Refreshed every active update so particles wrap around the current view of each
                // layer.
                for (int i = 0; i < ParaCams.Length; i++)
                {
                    var l = paraFactors[i];
                    ParaCams[i] = new Rectangle((int)(cam.X * l.X), (int)(cam.Y * l.Y), cam.Width, cam.Height);
                }
            }
        }

        private bool rumbleSoundPlayed = false;
        /// <summary>
        /// Stays null when the level has no "RumbleManager" NPC.
        /// </summary>
        private RumbleManager rumbleManager = null;
    }

    /// <summary>
    /// Drifts with the manager's wind vector and wraps around its layer's parallax view. It also
    /// jumps to a random spot in that view each time its animation loops back to frame 0.
    /// </summary>
    public class CaveWindParticle : SpriteAnimator
    {
        private Vector2 pos;
        private CaveWindManager manager;
        private LightweightAnimator anim;
        /// <summary>
        /// lastFrame holds the previous update's frame, so a drop to 0 marks a completed loop.
        /// </summary>
        private int camIndex, lastFrame;

        private Rectangle camRect;

        public CaveWindParticle(Level level, TextureSprite self, CaveWindManager manager, int camIndex, LightweightAnimator anim) : base(level, self)
        {
            pos = self.Pos;
            self.setOriginMiddle();
            self.UpdateOffscreen = true;
            this.manager = manager;
            this.camIndex = camIndex;
            this.anim = anim;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Fades in by 0.01 per update, reaching full alpha after 100 updates from 0.
                if (self.Alpha < 1)
                    self.Alpha += 0.01f;

                pos += Geometry.ToVector(manager.WindSpeed, manager.WindDirection);
                self.SetPosition(pos);

                camRect = manager.ParaCams[camIndex];

                if (anim.CurrentFrame == 0 && lastFrame != 0)
                {
                    //Ok, reposition.
                    Reposition();
                }

                // Leaving one side re-enters from the opposite side at a random point along that
                // edge. pos is resynced each time so the next wind step starts from there.
                if (self.X - self.Width / 2 > camRect.Right)
                {
                    self.SetPosition(camRect.Left - self.Width / 2, camRect.Top + Utility.Randomize(camRect.Height));
                    pos = self.Pos;
                }

                if (self.X + self.Width / 2 < camRect.Left)
                {
                    self.SetPosition(camRect.Right + self.Width / 2, camRect.Top + Utility.Randomize(camRect.Height));
                    pos = self.Pos;
                }

                if (self.Y - self.Height / 2 > camRect.Bottom)
                {
                    self.SetPosition(camRect.Left + Utility.Randomize(camRect.Width), camRect.Top - self.Height / 2);
                    pos = self.Pos;
                }

                if (self.Y + self.Height / 2 < camRect.Top)
                {
                    self.SetPosition(camRect.Left + Utility.Randomize(camRect.Width), camRect.Bottom + self.Height / 2);
                    pos = self.Pos;
                }

                lastFrame = anim.CurrentFrame;
            }
            else
            {
                // An inactive particle waits until the hero is inside a wind rectangle, then turns
                // on and becomes visible.
                if (manager.HeroInside)
                {
                    active = true;
                    self.Visible = true;
                }
            }
        }

        public void Reposition()
        {
            // Uses camRect as cached by the last Update; before any Update it is an all-zero
            // rectangle.
            pos.X = camRect.X + Utility.Randomize(camRect.Width);
            pos.Y = camRect.Y + Utility.Randomize(camRect.Height);
            self.SetPosition(pos);
        }
    }

    /// <summary>
    /// For an animated backdrop that has its speed dependent on its CaveWindManager's Wind Speed.
    /// </summary>
    public class WindyBackdrop : SpriteAnimator
    {
        CaveWindManager manager;
        private LightweightAnimator anim;

        public WindyBackdrop(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            // Requires an NPC named "CaveWindManager" in the level.
            manager = level.npcList["CaveWindManager"].GetAnimator<CaveWindManager>();
            anim = self.GetAnimator<LightweightAnimator>();
            anim.Speed = 0.2f;
            // A random start frame keeps neighbouring backdrops out of phase.
            anim.CurrentFrame = Utility.Randomize(anim.MaxFrame);
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // More wind gives slower frames: speed 0.5 gives about 0.186 and speed 5 gives
                // about 0.057.
                anim.Speed = 0.2f - manager.WindSpeed / 35;
            }
        }

    }

    public class WindyBackdropFullStop : SpriteAnimator
    {
        CaveWindManager manager;
        private LightweightAnimator anim;

        public WindyBackdropFullStop(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            manager = level.npcList["CaveWindManager"].MustGetAnimator<CaveWindManager>();
            anim = self.MustGetAnimator<LightweightAnimator>();
            anim.Speed = 0.2f;
            anim.CurrentFrame = Utility.Randomize(anim.MaxFrame);
            // Starts paused and runs only while the wind is above calm.
            anim.active = false;

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Calm wind sits at exactly 0.5, which fails this test, so the backdrop is stopped
                // between gusts. At speed 5 the frame speed is 0.3 - 0.2 = 0.1.
                if (Utility.Abs(manager.WindSpeed) > 0.5f)
                {
                    anim.active = true;
                    anim.Speed = 0.3f - manager.WindSpeed / 25;
                }
                else
                {
                    anim.active = false;
                }
            }
        }

    }

    /// <summary>
    /// Moves the hero and the camera to a destination when the hero
    /// enters a rectangle.
    /// </summary>
    public class DebugTeleport : SpriteAnimator
    {
        private Point destination;
        private Rectangle insideRect;

        public DebugTeleport(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var padd = args.Get<string>("destination");

            // Parsed once from the required "destination" argument; the trigger area is the first
            // defined rectangle.
            destination = Parse.ExtractPoint(padd);

            insideRect = self.definedRectangles[0];
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            var hero = level.hero;
            var cam = level.cam;

            if (hero.collisionRect.Intersects(insideRect))
            {
                // Runs on every update the hero overlaps the area, so a destination inside the
                // rectangle would repeat the move each update. The camera is snapped to the hero
                // rather than moved smoothly.
                hero.SetPosition(destination);
                cam.x = hero.X;
                cam.y = hero.Y;
            }
        }
    }

    public class FanPirateShip : SpriteAnimator
    {
        AlarmManager alarm;

        public FanPirateShip(Level level, TextureSprite self) : base(level, self)
        {
            // The position is shifted by the same amount as the new origin, so the drawn sprite
            // stays where the map put it while it turns about that point.
            self.SetOrigin(14, 15);
            self.X += 14;
            self.Y += 15;
        }

        public override void LoadAdditionalContent()
        {
            // Requires an "AlarmManager" NPC in the level.
            alarm = level.npcList["AlarmManager"].MustGetAnimator<AlarmManager>();

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Turns by the alarm's FanSpeed each active update, before base.Update runs, unlike
            // the other animators in this file.
            if (active)
                self.angle += this.alarm.FanSpeed;

            base.Update(parent);
        }
    }
}
