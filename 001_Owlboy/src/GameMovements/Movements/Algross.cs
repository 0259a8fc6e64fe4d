/*
 * Runs a boss enemy as a frame-by-frame state machine. The CurrentState setter does each state's
 * one-time entry work, and Update advances the current state and chooses the next one. The main
 * loop is ChargeSpew, Spew, Charge, Somersault, ShowOff, StoneShieldSpawning, StoneShield,
 * DroolingLava, then back to ChargeSpew. Nested types provide the opening and closing shell
 * hitbox, pooled spit bullets, glowing rocks the hero can pick up or reflect, lava droplets that
 * raise the lava, and a camera helper that shrinks the room as the lava rises. Shared references
 * such as the lava, boss room, pegs and stalagtites are only available after LoadAdditionalContent
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using Rect = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.Movements
{
    // ReSharper disable once UnusedType.Global
    internal class Algross : BaseParticle
    {
        /// <summary>
        /// The same texture path is used for the rock pool and for the recolored bright texture in
        /// GlowingRock, so both draws share source dimensions.
        /// </summary>
        private const string RockTexture = "levels\\misc\\_breakablerocks\\rock1";
        private readonly string killerLavaName;
        private readonly string deathEvent;
        /// <summary>
        /// The three pools are created once in the constructor, and their particles are reused
        /// through Requeue instead of being allocated during the fight.
        /// </summary>
        private readonly Pool<SpitRain> spitRainPool;
        private readonly Pool<GlowingRock> glowRocks;
        private readonly Pool<LavaDroplet> lavaDroplets;
        /// <summary>
        /// Holds the rocks of the current shield in spawn order. StoneShield fires and removes them
        /// from the end, and StoneShieldSpawning stops at eight.
        /// </summary>
        private readonly List<GlowingRock> spawnedRocks;
        private readonly Shell shell;
        private List<Stalagtite> stalagtites;
        /// <summary>
        /// The state that ShowOff switches to when showOffDelay runs out. It is set just before
        /// each transition into ShowOff.
        /// </summary>
        private State subsequentState;
        private BezierPath path;
        private Room bossRoom;
        private AlgrossCameraManager cameraManager;
        private AlgrossGrowableLava killerLava;
        private List<Peg> pegs;
        /// <summary>
        /// The area Algross moves inside, taken from a defined rectangle. Chase targets and
        /// somersault destinations are clamped into it, and Update shrinks its height as the lava
        /// rises.
        /// </summary>
        private Rect insideRect;
        /// <summary>
        /// All of these delays are frame counters. Each state decrements its own counter in Update
        /// and acts when it reaches zero or below.
        /// </summary>
        private int spewDelay;
        private int majorAttackDelay;
        private int backToFightingDelay;
        private int showOffDelay;
        private int spawnStoneDelay;
        private int shootStoneDelay;
        private int spawnDropletDelay;
        private int explosionDelay;
        private int deathDelay;
        /// <summary>
        /// Toggled on every spit volley so that alternate volleys are rotated by half the angular
        /// step.
        /// </summary>
        private bool alternateSpitRain;
        private float pathRatio;
        /// <summary>
        /// Set from outside. Chase only steers and counts down to its attack while this is true,
        /// and otherwise just applies the existing velocity.
        /// </summary>
        public bool Fight;
        /// <summary>
        /// Backing field. Assign through CurrentState so the entry actions run. Reading it directly
        /// skips nothing, but writing it directly would.
        /// </summary>
        private State m_state;

        /// <summary>
        /// Tint used for the full-screen flash on each spit bullet fired during Spew.
        /// </summary>
        public static readonly Color FlashColor = new Color(243, 155, 70);

        /// <summary>
        /// Reads level arguments, builds the sprite sheet and animations, sets up the hitbox and
        /// the shell, and creates the particle pools. Level-wide lookups are left to
        /// LoadAdditionalContent.
        /// </summary>
        public Algross(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            deathEvent = args.Get<string>("deathEvent");
            // The indices from the arguments are shifted down by one before they are used to index
            // definedRectangles, as are the top and bottom shell ranges below.
            var moveRect = args.Get<int>("moveRect") - 1;
            var bodyRect = args.Get<int>("bodyRect") - 1;
            var top = args.Get<Range>("top").WithOffset(-1);
            var bot = args.Get<Range>("bot").WithOffset(-1);

            killerLavaName = args.Get<string>("lava");
            // Every strip is 247 by 247 pixels. CreateAnimations and DefineAnimation then name the
            // sequences that the state setter plays.
            self.SetNewTexture(
                "Enemies\\Algross\\",
                247,
                247,
                new[]
                {
                    "spr_Algross_247x247_strip8",
                    "spewSmall_strip6",
                    "spewCharge_strip6",
                    "spewLoopStart_strip3",
                    "spewLoop_strip4",
                    "spewFinished_strip2",
                    "closePart1_strip5",
                    "closePart2_strip5",
                    "closed",
                    "hammer1_strip4",
                    "hammer2_strip4",
                    "hammerFinished_strip6"
                });
            self.CreateAnimations(level, 12, true);
            self.DefineAnimation(8, -1, 0, 0.1f, -1, "fly");
            self.DefineAnimation(6, 0, 0, 0.12f, 0, "spew");
            self.DefineAnimation(6, 2, 2, 0.05f, -1, "closeSpew");
            self.DefineAnimation(3, 0, 0, 0.05f, 4, "explodeSpew");
            self.DefineAnimation(4, -1, 0, 0.1f, -1, "spewLoop");
            self.DefineAnimation(2, 0, 0, 0.12f, 0, "spewFinished");
            self.DefineAnimation(5, 0, 0, 0.12f, 7, "close1");
            self.DefineAnimation(5, 0, 0, 0.12f, 8, "close2");
            self.DefineAnimation(1, "closed", -1, 0, 0.12f, -1);
            // The body rectangle is made relative to the sprite position to form the collision
            // definition. The move rectangle stays in level coordinates as insideRect.
            var rects = self.definedRectangles;
            self.SetCollisionDefinition(rects[bodyRect].WithOffset(-self.Pos));
            insideRect = rects[moveRect];

            // Must come after SetCollisionDefinition, because the Shell constructor copies the
            // collision definition and throws if it is still empty.
            shell = new Shell(level, self, rects, top, bot);
            shell.AddTo(self);

            health = 200;
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            reflectShader = new ReflectShader(_spriteHandler, self);

            spawnedRocks = new List<GlowingRock>();
            // Pool sizes cap how many particles can be live at once. PlaceParticle returns no
            // value when a pool is exhausted, and callers check HasValue.
            spitRainPool = Pool.CreateAnims<SpitRain>(level, 200, "Bullets\\sprSpitBullet_64x59_strip4", 64, 59);
            glowRocks = Pool.CreateAnims<GlowingRock>(level, 10, RockTexture, 43, 42);
            lavaDroplets =
                Pool.SharedAnims<LavaDroplet>("AlgrossLavaDroplet", level, 200, "sprWhiteCircle_64x64", 64, 64);
            // Each rock needs a back-reference to reach Algross's position, boss room and
            // HurtEnemy.
            foreach (var rock in glowRocks)
            {
                rock.algross = this;
            }

            // The death event is registered here and started later on entry to Dying.
            AddEvent(deathEvent);
            level.AddToEnemyList(self);
            CurrentState = State.Idle;
        }

        /// <summary>
        /// Resolves objects that only exist once the level is loaded, then passes the boss room and
        /// lava into the pooled particles and creates the camera manager.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            pegs = level.Interactors.Are<Peg>();
            killerLava = level.GetAnimator<AlgrossGrowableLava>(killerLavaName);
            stalagtites = level.Interactors.Are<Stalagtite>();
            // The boss room is the first camera room whose rectangle overlaps Algross's collision
            // rect. First throws if no room overlaps.
            bossRoom = level.cam.roomList.First(r => r.AsRect().Intersects(self.collisionRect));
            // Spit bullets destroy themselves once they stop touching this rectangle.
            foreach (var p in spitRainPool)
            {
                p.room = bossRoom.AsRect();
            }

            // Droplets use the lava to raise its level and the boss room to cap how high it can
            // go.
            foreach (var p in lavaDroplets)
            {
                p.bossRoom = bossRoom;
                p.lava = killerLava;
            }

            glowRocks.LoadAdditionalContent();
            cameraManager = new AlgrossCameraManager(level, self, killerLava, bossRoom);
            cameraManager.AddTo(self);
        }

        /// <summary>
        /// Setting the state runs that state's entry actions once. Update only moves between states
        /// by assigning this property, so every transition goes through here.
        /// </summary>
        private State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (CurrentState)
                {
                    case State.Idle:
                        self.Animator.PlayAnimation("closed", false, 0);
                        break;
                    case State.Emerge:
                        // Set initial velocity
                        velocity.Y = -9f;
                        var landingDust = TextureSprite.CreateSprite(
                            level,
                            "sprLandingDust_79x50_strip8",
                            79,
                            50,
                            self.X,
                            self.Y,
                            level.spriteLayer);
                        landingDust.setOriginBottom();
                        landingDust.AddAnimator(
                            new LightweightAnimator(level, landingDust, 8, 0.12f, false, true));
                        landingDust.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.015f, landingDust));

                        level.cam.SetShakeAmount(3f, 0.1f);
                        AudioManager.PlaySound("AlgrossEmerge", "sndBoulderLand");
                        for (var i = 0; i < 20; ++i)
                        {
                            level.effects.CreateDustEffect(
                                self.X,
                                self.Y,
                                32,
                                level.spriteLayer,
                                0.005f,
                                -1f,
                                -3f,
                                -2f,
                                2f,
                                1f,
                                1f);
                        }

                        break;
                    // Freezes the fly animation on frame 0 and shakes and flashes for 80 frames.
                    // Initialize only captures the camera values on the first ShowOff.
                    case State.ShowOff:
                        cameraManager.Initialize();
                        velocity = Vector2.Zero;
                        self.Animator.PlayAnimation("fly", false, 0);
                        self.Animator.CurrentFrame = 0;
                        self.Animator.active = false;
                        SetShakeAmount(4f, 4f, true);
                        flashDelay = 7;
                        showOffDelay = 80;
                        break;
                    // Chase gives 180 frames of pursuit before the next ChargeSpew.
                    case State.Chase:
                        self.Animator.PlayAnimation("fly", false, 0);
                        majorAttackDelay = 180;
                        break;
                    // Stops movement and plays close1. Update then watches close2 finish to start
                    // Fall.
                    case State.Close:
                        velocity = Vector2.Zero;
                        self.Animator.PlayAnimation("close1", false, 0);
                        break;
                    case State.Fall:
                        self.Animator.PlayAnimation("closed", false, 0);
                        break;
                    // Stops vertical motion and repeats the emerge dust, shake and sound. Update
                    // has no case for Landed, so Algross stays here until another state is set
                    // from outside.
                    case State.Landed:
                        velocity.Y = 0f;
                        var landingDust2 = TextureSprite.CreateSprite(
                            level,
                            "sprLandingDust_79x50_strip8",
                            79,
                            50,
                            self.X,
                            self.Y,
                            level.spriteLayer);
                        landingDust2.setOriginBottom();
                        landingDust2.AddAnimator(
                            new LightweightAnimator(level, landingDust2, 8, 0.12f, false, true));
                        landingDust2.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.015f, landingDust2));

                        level.cam.SetShakeAmount(3f, 0.1f);
                        AudioManager.PlaySound("AlgrossLand", "sndBoulderLand");
                        for (var i = 0; i < 20; ++i)
                        {
                            level.effects.CreateDustEffect(
                                self.X,
                                self.Y,
                                32,
                                level.spriteLayer,
                                0.005f,
                                -1f,
                                -3f,
                                -2f,
                                2f,
                                1f,
                                1f);
                        }

                        break;
                    case State.ChargeSpew:
                        self.Animator.PlayAnimation("closeSpew", false, 0);
                        break;
                    // Gives the spew phase 200 frames. spewDelay is not reset here, so the first
                    // volley's timing carries over from the previous spew phase.
                    case State.Spew:
                        self.Animator.PlayAnimation("explodeSpew", false, 0);
                        backToFightingDelay = 200;
                        break;
                    // Launches toward the hero at speed 3. Update then speeds this up until
                    // Algross hits an obstacle.
                    case State.Charge:
                        self.Animator.PlayAnimation("closeSpew", false, 0);
                        level.cam.SetWildShake(6, 0.2f, 3);
                        var dir = Rad.Direction(self.CenterPos, level.hero.CenterPos);
                        Velocity = 3f.ToVector(dir);
                        var dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        if (dust != null)
                        {
                            // Moves the landing dust 40 pixels behind the launch direction and
                            // rotates it to stand perpendicular to that direction.
                            var dustPos = dust.Pos + (-40f).ToVector(dir);
                            dust.SetPosition(dustPos);
                            dust.angle = dir + 90.Rad();
                        }

                        break;
                    // Builds a cubic Bezier hop from the current position to the hero's position,
                    // clamped into insideRect. pathRatio restarts at zero for Update to advance
                    // along it.
                    case State.Somersault:
                        pathRatio = 0f;
                        level.cam.SetWildShake(6, 0.2f, 3);
                        var dest = level.hero.Pos;
                        var insideRectCpy = insideRect;
                        // Clamping keeps the landing point inside the movement area even when the
                        // hero is outside it.
                        dest.X = Utility.Clamp(dest.X, insideRectCpy.X, insideRectCpy.Right);
                        dest.Y = Utility.Clamp(dest.Y, insideRectCpy.Top, insideRectCpy.Bottom);
                        var deltaX = dest.X - self.X;
                        var start = self.Pos;
                        var end = dest;
                        // The control points sit at one third and two thirds of the horizontal
                        // distance, 100 pixels above the start and end heights. For example, going
                        // from x 100 to x 400 puts them at x 199 and x 298, so the path arcs
                        // upward.
                        var anchorA = new Vector2(self.X + deltaX * 0.33f, start.Y - 100f);
                        var anchorB = new Vector2(self.X + deltaX * 0.66f, end.Y - 100f);
                        path = new BezierPath(start, anchorA, anchorB, end);
                        break;
                    case State.StoneShieldSpawning:
                        self.Animator.PlayAnimation("fly", false, 0);
                        break;
                    // Sends every spawned rock behind Algross. The first rock is fired after 120
                    // frames.
                    case State.StoneShield:
                        SetShakeAmount(2f, 2f, true);
                        foreach (var rock in spawnedRocks)
                        {
                            rock.MoveBehindAlgross();
                        }

                        shootStoneDelay = 120;
                        break;
                    // Freezes frame 0 for 180 frames while Update spills droplets that raise the
                    // lava.
                    case State.DroolingLava:
                        self.Animator.PlayAnimation("fly", false, 0);
                        self.Animator.FreezeFrame = 0;
                        backToFightingDelay = 180;
                        break;
                    // Starts the death event, resets the camera bounds, turns off the camera
                    // manager, and clears every active glowing rock before the explosion sequence
                    // begins.
                    case State.Dying:
                        StartEvent(deathEvent);
                        bossRoom.maxZoom = 1f;
                        // Fixes the room at 720 pixels tall, overriding whatever height the camera
                        // manager had eased it to.
                        bossRoom.maxY = bossRoom.minY + 720;
                        cameraManager.active = false;
                        foreach (var rock in glowRocks.ActiveParticles)
                        {
                            // Rock destruction is put off by one frame through Delay, while the
                            // explosion clouds are created right away.
                            Delay(1, rock.self.destroy);
                            if (rock.self.Layer != null)
                            {
                                level.effects.CreateExplosionCloud(rock.self.Pos, rock.self.Layer);
                            }
                        }

                        self.Animator.PlayAnimation("fly", false, 0);
                        self.Animator.FreezeFrame = 0;
                        explosionDelay = 70;
                        deathDelay = 400;
                        break;
                    // No value of State reaches this branch, because every member has its own case
                    // above.
                    default:
                        return;
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        public void SetState(string state)
        {
            // The string must match a State name exactly. Enum.Parse throws on an unknown name.
            CurrentState = (State) Enum.Parse(typeof(State), state);
        }

        // ReSharper disable once UnusedMember.Global
        public string GetState()
        {
            // Returns the state's enum name, which SetState accepts in turn.
            return CurrentState.ToString();
        }

        /// <summary>
        /// Applies boss-specific damage for the named actions before handing the rest to the base
        /// class. A twigWeb hit is swallowed with no effect.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "StalagtiteShockFromShell")
            {
                var sprite = otherMovement.self;
                health -= 20;
                MajorHitEffect(sprite.X, sprite.Y, 20, 100f);
                return true;
            }

            // This branch has no return, so after the 2 damage and the rock's destruction the call
            // also continues into the base HurtEnemy.
            if (action == "ReflectedGlowingRock")
            {
                var sprite = otherMovement.self;
                MajorHitEffect(sprite.X, sprite.Y, 3, 20f);
                health -= 2;
                otherMovement.self.destroy();
            }
            
            // Returning true here reports the hit as handled without changing health.
            if (action == "twigWeb") {
                return true;
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Shared hit feedback: a flash, sprite and camera shakes, hit lines, upward steam, and a
        /// number of explosions scattered at random inside the given radius.
        /// </summary>
        private void MajorHitEffect(int x, int y, int numExplosions, float radius)
        {
            flashDelay = 7;
            SetShakeAmount(4f, 4f, true);
            level.cam.SetWildShake(8, 0.2f, 3);
            level.effects.CreateHitLines(x, y, 3);
            level.effects.CreateHitSteamEffect(
                x,
                y,
                90.Rad(),
                20f,
                8,
                0,
                self.Layer,
                zOrder: -1);
            for (var i = 0; i < numExplosions; ++i)
            {
                // A random length within the radius, pointed in a random direction.
                var delta = Utility.Randomize(radius).ToVector(Rad.Random);
                var point = new Vector2(x, y) + delta;
                level.effects.CreateExplosionEffect(point.X, point.Y, self.Layer);
            }
        }

        /// <summary>
        /// Thrown objects, passed with isProjectile set, always cost 5 health whatever damage is
        /// given. Other bullets are destroyed on contact, and their damage and knockback depend on
        /// the bullet type.
        /// </summary>
        public override void bulletDamage(
            BulletMovements.BulletMovement bullet,
            Sprite parent,
            int damage,
            bool isProjectile,
            LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // ReflectBulletsFromShell passes 20 here, but this branch subtracts a fixed 5.
            if (isProjectile)
            {
                SetShakeAmount(4f, 4f, true);
                health -= 5;
                return;
            }

            // Applies to every non-projectile hit, including bullet types the switch does not
            // list.
            bulletCollision = BulletCollisionType.Destroy;
            switch (bullet.bulletType)
            {
                case BulletType.AlphonseShotgunBlast:
                    if (CanBeKnockbacked())
                    {
                        var dir = Geometry.PointDirection(bullet.self.Center, self.Center);
                        var delta = 5f.ToVector(dir);
                        velocity += delta;
                    }

                    health -= 5;
                    flashDelay = 7;
                    break;
                case BulletType.GeddyBullet:
                    if (CanBeKnockbacked())
                    {
                        var dir = Geometry.PointDirection(bullet.self.Center, self.Center);
                        var delta = 0.2f.ToVector(dir);
                        velocity += delta;
                    }

                    health -= 1;
                    flashDelay = 7;
                    break;
                // A spin attack only knocks Algross away from the hero by 2 and does no damage.
                case BulletType.HeroSpinAttack:
                    if (CanBeKnockbacked())
                    {
                        var dir = Geometry.PointDirection(level.hero.Center, self.Center);
                        var delta = 2f.ToVector(dir);
                        velocity += delta;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each frame: switch to Dying when health runs out, run the current state, then update the
        /// shell, the contact damage, the flash, the reflections, and finally the collision box
        /// taken from the shell.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // The check runs before the switch, so the Dying case already runs on the frame health
            // drops to zero or below.
            if (health <= 0)
            {
                if (CurrentState != State.Dying)
                {
                    CurrentState = State.Dying;
                }
            }

            var anim = self.Animator;
            var lavaY = killerLava.targetY;
            // The height is worked out again every frame from the lava's target level minus
            // insideRect.Y and a 100-pixel margin, so the movement area follows the lava as it
            // grows. The result goes through Utility.Min with 1.
            insideRect.Height = (int) Utility.Min(lavaY - insideRect.Y - 100f, 1f);
            switch (CurrentState)
            {
                // A ballistic jump with gravity 0.16.
                case State.Emerge:
                    velocity.Y += 0.16f;
                    UpdatePos();
                    // Requiring downward motion skips the upward pass through the midline. Algross
                    // settles on the way down once it reaches the vertical center of insideRect.
                    if (velocity.Y > 0f &&
                        ob.Y >= insideRect.Center.Y)
                    {
                        subsequentState = State.ChargeSpew;
                        CurrentState = State.ShowOff;
                    }

                    break;
                // ShowOff is a timed pause between attacks, and subsequentState decides what
                // follows it.
                case State.ShowOff:
                    showOffDelay--;
                    if (showOffDelay <= 0)
                    {
                        CurrentState = subsequentState;
                    }

                    break;
                case State.Chase:
                    if (Fight)
                    {
                        // Steers toward the hero, clamped into insideRect, and counts 180 frames
                        // down to ChargeSpew.
                        velocity = AccelerateTowardsHero(velocity);
                        majorAttackDelay--;
                        if (majorAttackDelay <= 0)
                        {
                            CurrentState = State.ChargeSpew;
                        }
                    }

                    UpdatePos();
                    break;
                case State.Close:
                    // The shake fires once, on the first frame where frame 4 of close1 is shown,
                    // because LastFrame must still differ.
                    if (anim.AnimationPlaying == "close1" &&
                        anim.CurrentFrame == 4 &&
                        anim.LastFrame != 4)
                    {
                        SetShakeAmount(2f, 2f, true);
                    }

                    if (anim.AnimationPlaying == "close2" &&
                        anim.AnimationFinished)
                    {
                        CurrentState = State.Fall;
                    }

                    break;
                // Falls under gravity until it touches an uncrushed peg, which is crushed and
                // counts as a landing, or sinks below the lava sprite, which means death.
                case State.Fall:
                    velocity.Y += 0.16f;
                    UpdatePos();
                    var didLand = false;
                    // Every overlapping uncrushed peg in the same frame is crushed, not just the
                    // first one.
                    foreach (var peg in pegs)
                    {
                        if (!peg.IsCrushed && peg.self.CollidesWith(self))
                        {
                            didLand = true;
                            peg.Crush();
                        }
                    }

                    if (ob.Y > killerLava.self.Y)
                    {
                        CurrentState = State.Dying;
                    }

                    if (didLand)
                    {
                        CurrentState = State.Landed;
                    }

                    break;
                // The closeSpew animation acts as the wind-up, and Spew begins once it finishes.
                case State.ChargeSpew:
                    if (anim.AnimationFinished)
                    {
                        CurrentState = State.Spew;
                    }

                    break;
                case State.Spew:
                    // Zero velocity pins Algross in place while it fires.
                    velocity = Vector2.Zero;
                    UpdatePos();

                    spewDelay--;
                    if (spewDelay <= 0)
                    {
                        // Volleys come every 45 frames. With the 200-frame phase that gives four
                        // or five volleys, depending on the carried-over spewDelay.
                        spewDelay = 45;
                        alternateSpitRain = !alternateSpitRain;
                        SetShakeAmount(3f, 3f, true);
                        // With a step of 30 degrees (π/6), the plain volley fires at 0, π/6, … up
                        // to 11π/6, which is 12 spits, and stops short of 2π − π/12. The alternate
                        // volley starts at π/12 and ends at 23π/12, again 12 spits, offset by half
                        // a step.
                        var angle = Geometry.Rad(30);
                        var minDir = alternateSpitRain ? angle / 2f : 0f;
                        // ReSharper disable once RedundantCast
                        var maxDir = minDir + Rad.TwoPi - angle / 2f;
                        for (var dir = minDir; dir < maxDir; dir += angle)
                        {
                            // Any spit the exhausted pool cannot supply is skipped, along with its
                            // flash and shake.
                            var particle = spitRainPool.PlaceParticle(self.Pos, self.Layer);
                            if (particle.HasValue)
                            {
                                var spit = particle.Value;
                                spit.Velocity = 5f.ToVector(dir);
                                spit.self.angle = dir;
                                level.MainGameFrame.SetScreenFlashEffect(
                                    FlashColor,
                                    0.4f,
                                    8f / 255f);
                                level.cam.SetWildShake(4);
                            }
                        }
                    }

                    backToFightingDelay--;
                    if (backToFightingDelay <= 0)
                    {
                        CurrentState = State.Charge;
                    }

                    break;
                // Adds 0.3 to the speed every frame while keeping the heading, with the new speed
                // passed through Utility.Max against 10.
                case State.Charge:
                    var vel = Velocity;
                    var speed = vel.Length();
                    speed += 0.3f;
                    Velocity = Geometry.ToVector(Utility.Max(speed, 10f), Geometry.GetAngle(Velocity));
                    UpdatePos();
                    // Hitting any level obstacle ends the charge and starts the somersault from
                    // the current position.
                    if (level.col.HasObstacle(self.collisionRect))
                    {
                        CurrentState = State.Somersault;
                    }

                    break;
                case State.Somersault:
                    // At 0.02 per frame the hop takes 50 frames. Position is set along the path
                    // rather than integrated from velocity, and the sprite spins through 4π, which
                    // is two full turns.
                    pathRatio += 0.02f;
                    Velocity = Vector2.Zero;
                    ob = path.PositionAt(Utility.Max(pathRatio, 1f));
                    UpdatePos();
                    self.angle = Tween.ByFunction(
                        0,
                        Rad.TwoPi * 2f,
                        Utility.Max(pathRatio, 1f),
                        Tween.LinearTween);
                    // pathRatio is snapped back to exactly 1, then a ShowOff pause is set up to
                    // lead into the stone shield.
                    if (pathRatio >= 1f)
                    {
                        pathRatio = 1f;
                        SetShakeAmount(4f, 4f, true);
                        subsequentState = State.StoneShieldSpawning;
                        CurrentState = State.ShowOff;
                    }

                    break;
                case State.StoneShieldSpawning:
                    spawnStoneDelay--;
                    // Spawns one rock every 20 frames until eight exist, then waits 200 frames
                    // before switching to StoneShield.
                    if (spawnStoneDelay <= 0 &&
                        spawnedRocks.Count < 8)
                    {
                        var count = spawnedRocks.Count;
                        // The rock starts within 40 pixels horizontally of Algross, about 40 to 60
                        // pixels below the top of the lava's first defined rectangle, on the
                        // lava's layer so it appears to rise out of it.
                        var x = self.X - 20 + Utility.Randomize(40);
                        var typicalLavaY = killerLava.self.definedRectangles[0].Y + 60 - Utility.Randomize(20);
                        var emerge = glowRocks.PlaceParticle(x, typicalLavaY, killerLava.self.Layer);
                        if (emerge.HasValue)
                        {
                            var victim = emerge.Value;
                            // The spawn count sets each rock's slot on a 100-pixel ring. Rock 0
                            // goes at angle 0, rock 2 at π/2, and so on in steps of π/4.
                            var angle = count * Rad.TwoPi / 8f;
                            var delta = 100f.ToVector(angle);
                            victim.FloatTo(self.Pos + delta);
                            spawnedRocks.Add(victim);
                        }

                        // When a placement fails the count does not grow, so the same slot is
                        // tried again 20 frames later.
                        if (spawnedRocks.Count >= 8)
                        {
                            spawnStoneDelay = 200;
                        }
                        else
                        {
                            spawnStoneDelay = 20;
                        }
                    }

                    if (spawnedRocks.Count >= 8 &&
                        spawnStoneDelay <= 0)
                    {
                        CurrentState = State.StoneShield;
                    }

                    break;
                case State.StoneShield:
                    shootStoneDelay--;
                    if (shootStoneDelay <= 0)
                    {
                        shootStoneDelay = 15;
                        // Fires the most recently spawned rock every 15 frames and removes it from
                        // the list. Once the list is empty the phase ends.
                        spawnedRocks.LastOrDefault()?.ShootAtHero();
                        if (spawnedRocks.Count > 0)
                        {
                            spawnedRocks.RemoveAt(spawnedRocks.Count - 1);
                        }

                        if (spawnedRocks.Count <= 0)
                        {
                            CurrentState = State.DroolingLava;
                        }
                    }

                    break;
                case State.DroolingLava:
                    // While the sprite's bottom is below the lava's target level, Algross rises
                    // one pixel a frame. ob and self.Y are moved together to stay in step.
                    if (self.RealDestRect.Bottom > killerLava.targetY)
                    {
                        ob.Y--;
                        self.Y--;
                    }

                    spawnDropletDelay--;
                    if (spawnDropletDelay <= 0)
                    {
                        // The spawn curve runs under Algross from 41 pixels left to 41 pixels
                        // right, with control points 40 pixels lower. A random point along it
                        // becomes the droplet's start.
                        var start = new Vector2(-41f, 0) + self.Pos;
                        var anchor1 = new Vector2(-30f, 40) + self.Pos;
                        var anchor2 = new Vector2(30f, 40) + self.Pos;
                        var end = new Vector2(41f, 0) + self.Pos;
                        var dropletPath = new BezierPath(start, anchor1, anchor2, end);
                        var spawnPoint = dropletPath.PositionAt(Utility.Randomize(1f));
                        var drop = lavaDroplets.PlaceParticle(spawnPoint, killerLava.self.Layer);
                        if (drop.HasValue)
                        {
                            var droplet = drop.Value;
                            var deltaX = droplet.self.X - self.X;
                            // Horizontal speed is 1% of the droplet's offset from center, so a
                            // droplet 30 pixels right drifts at 0.3 and spreads outward.
                            droplet.Velocity = new Vector2(deltaX * 0.01f, 0f);
                        }

                        // Resetting to 1 means one droplet is placed on each frame of this phase
                        // while the pool lasts.
                        spawnDropletDelay = 1;
                    }

                    backToFightingDelay--;
                    if (backToFightingDelay <= 0)
                    {
                        // Eases the camera room's height and zoom toward the new lava level before
                        // the next spew cycle.
                        cameraManager.ShrinkRoomToLava();
                        CurrentState = State.ChargeSpew;
                    }

                    break;
                case State.Dying:
                    // After a 70-frame lead-in, an explosion appears at a random point in the
                    // hitbox every 12 frames.
                    explosionDelay--;
                    if (explosionDelay <= 0)
                    {
                        var position = Utility.RandomPosition(self.collisionRect);
                        level.effects.CreateExplosionEffect(position.X, position.Y, self.Layer);
                        level.cam.SetWildShake(5, 0.2f, 3);
                        SetShakeAmount(4f, 4f, true);
                        flashDelay = 7;
                        explosionDelay = 12;
                    }

                    deathDelay--;
                    // After 400 frames the sprite is destroyed with a final burst of 10
                    // explosions.
                    if (deathDelay <= 0)
                    {
                        self.destroy();
                        for (var i = 0; i < 10; ++i)
                        {
                            var position = Utility.RandomPosition(self.collisionRect);
                            level.effects.CreateExplosionEffect(position.X, position.Y, self.Layer);
                        }
                    }

                    break;
            }

            // The shell closes in every state that IsOpen does not list, for example Charge,
            // Somersault, Close and Fall.
            shell.IsClosed = !IsOpen();
            // Contact damage reaches 20 pixels beyond the hitbox on each side, whatever the state.
            if (self.collisionRect.WithInflate(20, 20).Intersects(level.hero.collisionRect))
            {
                level.heroMove.HurtPlayer(30, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
            }

            UpdateFlashEffect();
            ReflectBulletsFromShell();
            // The shell's collision definition replaces the body one every frame, so the hitbox
            // shrinks as the shell closes.
            self.SetCollisionDefinition(shell.GetColDef());
        }

        /// <summary>
        /// Each velocity axis is nudged by 0.08 a frame toward ±4, depending on which side of the
        /// clamped hero position Algross is on. A 0.99 damping factor is applied first, so
        /// overshoots slow down and turn around smoothly.
        /// </summary>
        private Vector2 AccelerateTowardsHero(Vector2 velocity)
        {
            var left = insideRect.Left;
            var right = insideRect.Right;
            var targetX = Utility.Clamp(level.hero.X, left, right);
            var top = insideRect.Top;
            var bot = insideRect.Bottom;
            var targetY = Utility.Clamp(level.hero.Y, top, bot);

            var dirX = targetX > ob.X ? 4 : -4;
            var dirY = targetY > ob.Y ? 4 : -4;

            // Faces the hero's real position, not the clamped target.
            self.IsFlipped = level.hero.X > ob.X;

            velocity *= 0.99f;
            velocity.X = Utility.StepTowards(velocity.X, 0.08f, dirX);
            velocity.Y = Utility.StepTowards(velocity.Y, 0.08f, dirY);

            return velocity;
        }

        /// <summary>
        /// Checks what has hit the shell this frame: thrown pickups damage Algross, Geddy round
        /// bullets bounce back, fallen stalagtites and reflected rocks deal heavy hits.
        /// </summary>
        private void ReflectBulletsFromShell()
        {
            var pickedUp = level.pickUpObjectList.Values;
            foreach (var obj in pickedUp)
            {
                var item = obj.TryGetAnimator<PickUpItem>();
                if (item.HasValue &&
                    item.Value.PlayerThrown &&
                    shell.Collided(obj))
                {
                    // Routed as a projectile hit, so it costs 5 health. The thrown object is
                    // destroyed either way.
                    bulletDamage(null, obj, 20, true);
                    obj.destroy();
                }
            }
            
            // Iterates a ToList snapshot, so the loop is not affected by changes made to
            // bulletList while bullets are reflected.
            var bullets = level.bulletList.Values.ToList();
            foreach (var obj in bullets) {
                if (shell.Collided(obj)) {
                    var bullet = obj.TryGetAnimator<GeddyRoundBullet>();
                    if (bullet.HasValue) {
                        var p = bullet.Value;
                        p.Reflect(self);
                    }
                }
            }

            foreach (var stalag in stalagtites)
            {
                if (!stalag.self.ShouldDelete() &&
                    stalag.Fallen &&
                    shell.Collided(stalag.self))
                {
                    stalag.self.destroy();
                    // The break limits this to one stalagtite hit per frame.
                    HurtEnemy(20, "StalagtiteShockFromShell", stalag);
                    break;
                }
            }

            foreach (var rock in glowRocks.ActiveParticles)
            {
                if (rock.reflected && shell.Collided(rock.self))
                {
                    rock.self.destroy();
                    HurtEnemy(20, "ReflectedGlowingRock", rock);
                }
            }
        }

        /// <summary>
        /// The shell is open only in these six states, which are the windows when Algross can be
        /// damaged through it.
        /// </summary>
        private bool IsOpen()
        {
            return CurrentState == State.Chase ||
                   CurrentState == State.Spew ||
                   CurrentState == State.DroolingLava ||
                   CurrentState == State.StoneShield ||
                   CurrentState == State.StoneShieldSpawning ||
                   CurrentState == State.ShowOff;
        }

        /// <summary>
        /// This always returns true, so every knockback branch in bulletDamage runs.
        /// </summary>
        private bool CanBeKnockbacked() {
            return true;
        }

        private enum State
        {
            Idle,
            Emerge,
            ShowOff,
            Chase,
            Close,
            Fall,
            Landed,
            ChargeSpew,
            Spew,
            Dying,
            Charge,
            Somersault,
            StoneShieldSpawning,
            StoneShield,
            DroolingLava
        }

        /// <summary>
        /// A pooled spit bullet. It deals 20 on contact with the hero and removes itself as soon as
        /// it leaves the boss room rectangle.
        /// </summary>
        private class SpitRain : EnemyParticle
        {
            private readonly Pool<SpitRain> pool;
            public Rect room;
            private int stopAccelDelay;

            public SpitRain(Level level, TextureSprite self, Pool<SpitRain> pool) : base(level, self)
            {
                this.pool = pool;
                enemyDamage = 20;
                // Gives each pooled bullet a distinct sprite ID.
                self.spriteID = "AlgrossBullet" + GameInfo.UniqueSpriteId;
                self.SetCollisionDefinition(-16, -16, 32, 32);
                self.setOriginMiddle();
                self.UpdateOffscreen = true;
                var animator = new LightweightAnimator(level, self, 4, 0.08f, false, true)
                                   {CurrentFrame = Utility.Randomize(4)};
                self.AddAnimator(animator);
                // First throws if the level defines no color swap with this ID.
                var swap = level.ColorSwaps.First(p => p.Id == "SpitSwap");
                self.Recolor(swap);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                UpdatePos();
                if (self.CollidesWith(level.hero))
                {
                    level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
                }

                // room is set in LoadAdditionalContent, so a spit placed before then would test
                // against an empty rectangle.
                if (!self.CollidesWith(room))
                {
                    self.destroy();
                }
            }

            public override void Reset()
            {
                base.Reset();
                stopAccelDelay = 60;
            }

            /// <summary>
            /// Returns this instance to the pool it was created from.
            /// </summary>
            public override void Requeue() => pool.Requeue(this);
        }

        /// <summary>
        /// Splits the hitbox into top and bottom plates made from defined rectangles. Closing
        /// slides them 20 pixels toward each other and shrinks the collision box to match.
        /// </summary>
        private class Shell : SpriteAnimator
        {
            /// <summary>
            /// Plate rectangles relative to the sprite position, next to their original Y values so
            /// offsets are always applied from the rest position.
            /// </summary>
            private readonly List<MutRect> top;
            private readonly List<MutRect> bot;
            private readonly List<int> origYTop;
            private readonly List<int> origYBot;
            private readonly Rect origColDef;
            private Rect colDef;
            private float topOffset;
            private float botOffset;
            private float lastTopOffset;
            private float lastBotOffset;
            /// <summary>
            /// Written by Algross every frame from IsOpen.
            /// </summary>
            public bool IsClosed;

            public Shell(Level level, TextureSprite self, List<Rect> rects, Range topRange, Range botRange) :
                base(level,
                    self)
            {
                // The ranges are inclusive. With min 2 and max 4, GetRange takes three rectangles
                // starting at index 2.
                this.top = rects.GetRange(topRange.min, topRange.max - topRange.min + 1).Select(RectToShieldPart).ToList();
                this.bot = rects.GetRange(botRange.min, botRange.max - botRange.min + 1).Select(RectToShieldPart).ToList();
                this.origYTop = top.Select(r => r.Y).ToList();
                this.origYBot = bot.Select(r => r.Y).ToList();
                origColDef = colDef = self.collisionDefinition;
                // This check comes after colDef has been copied, so an empty definition is
                // rejected before the shell is used.
                if (self.collisionDefinition == Rect.Empty)
                {
                    throw new ArgumentException("Collision definition must be set before making the shell.");
                }
            }

            /// <summary>
            /// Turns a level-space rectangle into one relative to the sprite, so the plates move
            /// with Algross.
            /// </summary>
            private MutRect RectToShieldPart(Rect r)
            {
                return new MutRect(r.WithOffset(-self.Pos));
            }

            /// <summary>
            /// Eases the offsets by a factor of 0.1 per frame toward ±20 when closed, or 0 when
            /// open, and only rewrites the plates when an offset changed.
            /// </summary>
            public override void Update(Sprite parent)
            {
                if (IsClosed)
                {
                    topOffset = Utility.EaseTowards(topOffset, 0.1f, 20f);
                    botOffset = Utility.EaseTowards(botOffset, 0.1f, -20f);
                }
                else
                {
                    topOffset = Utility.EaseTowards(topOffset, 0.1f, 0f);
                    botOffset = Utility.EaseTowards(botOffset, 0.1f, 0f);
                }

                if (lastTopOffset != topOffset)
                {
                    for (var i = 0; i < top.Count; i++)
                    {
                        var rect = top[i];
                        rect.Y = origYTop[i] + (int) topOffset;
                    }
                }

                if (lastBotOffset != botOffset)
                {
                    for (var i = 0; i < bot.Count; i++)
                    {
                        var rect = bot[i];
                        rect.Y = origYBot[i] + (int) botOffset;
                    }
                }

                lastBotOffset = botOffset;
                lastTopOffset = topOffset;
                // At a fully closed +20 and −20, the box moves down 20 and loses 40 in height.
                // Fully open, it equals the original definition.
                colDef = new Rect(
                    origColDef.X,
                    origColDef.Y + (int) topOffset,
                    origColDef.Width,
                    origColDef.Height - (int) (Utility.Abs(topOffset) + Utility.Abs(botOffset)));
            }

            public Rect GetColDef()
            {
                return colDef;
            }

            /// <summary>
            /// The tested sprite's rectangle is moved into the same sprite-relative space as the
            /// plates. The bottom plates are checked first.
            /// </summary>
            public bool Collided(Sprite sprite)
            {
                foreach (var rect in bot)
                {
                    if (rect.Intersects(sprite.collisionRect.WithOffset(-self.Pos)))
                    {
                        return true;
                    }
                }

                foreach (var rect in top)
                {
                    if (rect.Intersects(sprite.collisionRect.WithOffset(-self.Pos)))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A throwable rock that rises out of the lava, floats into the shield ring, and then
        /// either circles behind Algross, flies at the hero, or gets picked up. It is pooled and
        /// goes back to the pool on destroy.
        /// </summary>
        private class GlowingRock : PickUpItem, IRecycler
        {
            private const int Health = 4;
            private readonly Texture2D brightTexture;
            private readonly Pool<GlowingRock> pool;
            private readonly BlendColorShader blend;
            private readonly EnemyMove enemyMove;
            private readonly float scale;
            public Algross algross;
            /// <summary>
            /// Shadows the outer State type with the rock's own nested State enum.
            /// </summary>
            private State CurrentState;
            private Vector2 pos;
            private Vector2 start;
            private Vector2 target;
            private Vector2 velocity;
            private float floatRatio;
            private float startAngle;
            private float endAngle;
            private float blendAlpha;
            private float height;
            /// <summary>
            /// 0 means fully glowing and 1 means fully cooled. Draw cross-fades between the bright
            /// and normal textures based on it.
            /// </summary>
            private float coolness;
            public bool reflected;
            /// <summary>
            /// Only ShootAtHero sets this, so a rock can only be reflected after it has been fired.
            /// </summary>
            private bool canReflect;

            public GlowingRock(Level level, TextureSprite self, Pool<GlowingRock> pool) :
                base(level, self, null, 0, 0, -1, false, 0)
            {
                this.pool = pool;
                scale = 1f;
                self.SetScale(scale);
                throwSpeedMax = 12f;
                throwable = true;
                self.setOriginMiddle();
                self.UpdateOffscreen = true;
                self.spriteID = "GlowingRock" + GameInfo.UniqueSpriteId;
                // The inner enemy component holds the rock's own health, flash and damage to the
                // hero.
                enemyMove = new EnemyMove(level, self, this) {health = Health};
                self.AddAnimator(enemyMove);

                var purpleRev = FindColorSwap("tintedpurplerock");
                var lavaRev = FindColorSwap("lava rock");

                self.SetCollisionDefinition(-10, -10, 20, 20);
                self.Recolor(purpleRev);
                // A lava-colored version of the rock texture, used by Draw for the glow.
                brightTexture = TextureHandler.GetRecoloredTexture(RockTexture, lavaRev, CurrentLoadHandle);

                // Replaces the default rendering with Draw so the glow overlay can be composited.
                self.SpriteRenderer = new GenericRenderer(self, Draw);

                level.AddToEnemyList(self);
            }

            /// <summary>
            /// Texture slot 0 is swapped to the bright texture only for the draw call and put back
            /// afterwards, so other rendering still sees the normal texture.
            /// </summary>
            private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
            {
                if (self.UseEffect)
                {
                    self.Shader.BeginEffect(sb, null);
                }

                if (coolness <= 0f)
                {
                    var prev = self.TexRenderer._texture[0];
                    self.TexRenderer._texture[0] = brightTexture;
                    self.TexRenderer.DrawSpriteAtPosition(sb, self, self.X, self.Y);
                    self.TexRenderer._texture[0] = prev;
                }
                else if (coolness < 1f)
                {
                    // A partly cooled rock: the normal rock is drawn, then the bright one on top
                    // at alpha 1 − coolness. For example, coolness 0.25 gives a 0.75 overlay. The
                    // alpha is restored afterwards.
                    self.TexRenderer.DrawSpriteAtPosition(sb, self, self.X, self.Y);
                    var prev = self.TexRenderer._texture[0];
                    var prevAlpha = self.Alpha;
                    self.TexRenderer._texture[0] = brightTexture;
                    self.Alpha = 1f - coolness;
                    self.TexRenderer.DrawSpriteAtPosition(sb, self, self.X, self.Y);
                    self.Alpha = prevAlpha;
                    self.TexRenderer._texture[0] = prev;
                }
                else
                {
                    self.TexRenderer.DrawSpriteAtPosition(sb, self, self.X, self.Y);
                }

                if (self.UseEffect)
                {
                    self.Shader.EndEffect(sb);
                }
            }

            private ColorSwap FindColorSwap(string name)
            {
                foreach (var swap in level.ColorSwaps)
                {
                    if (swap.Id == name)
                    {
                        return swap;
                    }
                }

                // Thrown when the level has no color swap with the given ID.
                throw new ArgumentException("The required color swap " + name + "in the file.");
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                switch (CurrentState)
                {
                    // Rises 0.5 pixels a frame while revealing 0.5 more pixels of height, until
                    // the full height shows. Only then can it be grappled or picked up, and then
                    // it floats to its target.
                    case State.EmergingFromLava:
                        pos.Y -= 0.5f;
                        self.Y = (int) pos.Y;
                        var maxHeight = (int) (self.Height * scale);
                        height = Utility.StepTowards(height, 0.5f, maxHeight);
                        self.SetSourceRectHeight((int) height);
                        self.SetDestinationRectHeight((int) height);
                        if (self.DestinationRect.Height >= maxHeight)
                        {
                            CanBeGrappled = true;
                            CanBePickedUp = true;
                            level.AddToPickupList(self);
                            start = pos;
                            CurrentState = State.FloatUp;
                        }

                        break;
                    case State.FloatUp:
                        // At 0.02 per frame the float takes 50 frames, easing position in and out
                        // and turning through the start to end angles.
                        floatRatio += 0.02f;
                        self.angle = Tween.ByFunction(startAngle, endAngle, floatRatio, Tween.EaseOutSine);
                        pos =
                            Tween.ByFunction(start, target, Utility.Max(floatRatio, 1f), Tween.EaseInOutSine);
                        self.SetPosition(pos);

                        // Once arrived, the rock hurts the hero for 30, puffs smoke once while
                        // still fully hot, and then cools.
                        if (floatRatio >= 1f)
                        {
                            enemyMove.EnemyDamage = 30;
                            if (coolness == 0f)
                            {
                                level.effects.CreateSmokeEffect(self.X, self.Y, 1, 10, self.Layer);
                            }

                            coolness = Utility.EaseTowards(coolness, 0.2f, 1f);
                        }

                        blendAlpha = Utility.StepTowards(blendAlpha, 0.005f, 0.4f);
                        break;
                    case State.MoveBehindAlgross:
                        // Keeps the rock 100 pixels from Algross on the side away from the hero,
                        // easing a tenth of the way there each frame.
                        var dir = Rad.Direction(algross.self.Center, level.hero.Center) + Rad.Pi;
                        target = algross.ob + 100f.ToVector(dir);
                        pos = Utility.EaseTowards(pos, 0.1f, target);
                        self.SetPosition(pos);
                        blendAlpha = Utility.StepTowards(blendAlpha, 0.005f, 0.4f);
                        break;
                    // Flies straight and spins, and is destroyed once it leaves the boss room.
                    case State.ShootAtHero:
                        pos += velocity;
                        self.SetPosition(pos);
                        self.angle += 0.05f;
                        var r1 = self.RealDestRect;
                        var room = algross.bossRoom.AsRect();
                        if (!room.Intersects(r1))
                        {
                            self.destroy();
                        }

                        break;
                    case State.Reflected:
                        pos += velocity;
                        self.SetPosition(pos);
                        self.angle += 0.05f;
                        var r2 = self.RealDestRect;
                        var room2 = algross.bossRoom.AsRect();
                        if (!room2.Intersects(r2))
                        {
                            self.destroy();
                        }

                        // Damages Algross on every frame of overlap.
                        if (self.CollidesWith(algross.self))
                        {
                            algross.HurtEnemy(20, "ReflectedGlowingRock", this);
                        }

                        break;
                    // Once held, the rock is only destroyed when carried or thrown out of the boss
                    // room.
                    case State.PickedUp:
                        blendAlpha = Utility.StepTowards(blendAlpha, 0.005f, 0.4f);
                        var r3 = self.RealDestRect;
                        if (!algross.bossRoom.AsRect().Intersects(r3))
                        {
                            self.destroy();
                        }

                        break;
                }

                // Health is reset before destroying, so the pooled rock comes back with full
                // health.
                if (enemyMove.health <= 0)
                {
                    enemyMove.health = Health;
                    enemyMove.flashDelay = 0;
                    self.destroy();
                    level.effects.CreateExplosionDustEffect(self.Pos, self.Layer);
                }

                // The flash shader is active only while the hit flash counts down.
                self.UseEffect = enemyMove.flashDelay > 0;
            }

            /// <summary>
            /// Keeps the rock's current speed and points it at Algross, with a shake and hit lines
            /// as feedback.
            /// </summary>
            public void Reflect()
            {
                level.cam.SetWildShake(5, 0.2f, 3);
                enemyMove.flashDelay = 7;
                level.effects.CreateHitLines(self.X, self.Y, 2);
                velocity = velocity.Length().ToVector(self.RadDirTo(algross.self));
                CurrentState = State.Reflected;
            }

            /// <summary>
            /// Resets the rock to zero visible height and full heat at its placed position, sets
            /// the float target and angles, and starts the emerge sequence.
            /// </summary>
            public void FloatTo(Vector2 floatTarget)
            {
                canReflect = false;
                self.angle = 0f;
                pos = self.Pos;
                height = 0f;
                self.SetSourceRectHeight(0);
                self.SetDestinationRectHeight(0);
                blendAlpha = 1f;
                coolness = 0f;
                floatRatio = 0f;
                start = self.Pos;
                target = floatTarget;
                startAngle = Geometry.Rad(0);
                endAngle = Geometry.Rad(135);
                CurrentState = State.EmergingFromLava;
            }

            public void MoveBehindAlgross()
            {
                self.Layer = level.spriteLayer;
                // A rock held by the hero ignores these orders and only moves to the sprite layer.
                if (CurrentState != State.PickedUp)
                {
                    start = pos = self.Pos;
                    CurrentState = State.MoveBehindAlgross;
                }
            }

            public void ShootAtHero()
            {
                self.Layer = level.spriteLayer;
                if (CurrentState != State.PickedUp)
                {
                    canReflect = true;
                    enemyMove.EnemyDamage = 30;
                    level.cam.SetWildShake(6, 0.2f, 3);
                    var dir = Rad.Direction(self.Pos, hero.CenterPos);
                    // Adds a random spread of ±5 degrees to the aim at the hero, at speed 10.
                    dir += Rad.Between((-5f).Deg(), 5f.Deg());
                    velocity = 10f.ToVector(dir);
                    CurrentState = State.ShootAtHero;
                }
            }

            public override bool PickUpByHero(
                Rect[] origCollisions = null,
                bool? origIsCarrying = null)
            {
                // If the base pickup fails, the rock stays an enemy and keeps its state.
                var result = base.PickUpByHero(origCollisions, origIsCarrying);
                if (!result)
                {
                    return false;
                }

                // A held rock is no longer an enemy, so it stops hurting the hero.
                level.RemoveFromEnemyList(self);
                self.Layer = level.spriteLayer;
                CurrentState = State.PickedUp;
                return true;
            }

            public override void WebPull(TwigWebAnchor web)
            {
                base.WebPull(web);
                level.RemoveFromEnemyList(self);
                self.Layer = level.spriteLayer;
                CurrentState = State.PickedUp;
            }

            public override bool CanPull
            {
                // Prevents pulling while the rock is still rising out of the lava.
                get => base.CanPull && CurrentState != State.EmergingFromLava;
                set => base.CanPull = value;
            }

            public void Requeue() => pool.Requeue(this);

            /// <summary>
            /// Placement re-registers the rock as an enemy that does no damage until its float
            /// finishes.
            /// </summary>
            public void Place()
            {
                enemyMove.EnemyDamage = 0;
                level.AddToEnemyList(self);
                CurrentState = State.EmergingFromLava;
            }

            /// <summary>
            /// Destroying the rock puts it back into the pool.
            /// </summary>
            public override void OnDestroy(Sprite parent)
            {
                base.OnDestroy(parent);
                Requeue();
            }

            /// <summary>
            /// Carries the rock's health and hit reactions. A spin attack reflects a fired rock, a
            /// Geddy bullet removes 1 of its 4 health, and a shotgun blast destroys it outright.
            /// </summary>
            private class EnemyMove : BaseEnemyMovement
            {
                private readonly GlowingRock rock;

                public EnemyMove(Level level, TextureSprite self, GlowingRock rock) : base(level, self)
                {
                    this.rock = rock;
                    bulletCollision = BulletCollisionType.Destroy;
                    flashEffect = new FullColorShader(_spriteHandler, Color.White);
                }

                public override void bulletDamage(
                    BulletMovements.BulletMovement bullet,
                    Sprite parent,
                    int damage,
                    bool isProjectile,
                    LightweightBullet newBullet = null)
                {
                    base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
                    // Reflection needs the rock not yet reflected, already fired, and hit by a
                    // spin attack.
                    if (!rock.reflected &&
                        rock.canReflect &&
                        bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        rock.Reflect();
                    }

                    switch (bullet.bulletType)
                    {
                        case BulletType.GeddyBullet:
                            SetShakeAmount(2f, 2f, true);
                            flashDelay = 7;
                            --health;
                            break;
                        case BulletType.AlphonseShotgunBlast:
                            // Setting health to zero lets GlowingRock.Update destroy and reset the
                            // rock on its next update.
                            health = 0;
                            flashDelay = 7;
                            break;
                    }
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    // Keeps the white hit flash counting down each frame.
                    UpdateFlashEffect();
                }
            }

            private enum State
            {
                EmergingFromLava,
                FloatUp,
                MoveBehindAlgross,
                ShootAtHero,
                PickedUp,
                Reflected
            }
        }

        /// <summary>
        /// A pooled lava drop that falls from Algross. On reaching the lava it raises the lava a
        /// little and removes itself.
        /// </summary>
        private class LavaDroplet : Particle
        {
            private readonly Pool<LavaDroplet> pool;
            public GrowableLava lava;
            public Room bossRoom;
            private float scale;
            private float maxScale;

            public LavaDroplet(Level level, TextureSprite self, Pool<LavaDroplet> pool) : base(level, self)
            {
                this.pool = pool;
                // Size is 5 pixels plus a random extra. maxScale turns that into a scale relative
                // to the texture width.
                var scaleInPixels = 5 + Utility.Randomize(5);
                maxScale = (float) scaleInPixels / self.Width;
                self.SetDestinationRectBounds(scaleInPixels, scaleInPixels);
                self.Tint = Color.Orange;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Grows in from scale 0, set on each reset, by easing toward maxScale.
                scale = Utility.EaseTowards(scale, 0.1f, maxScale);
                self.SetScale(scale);
                // Gravity of 0.16 with 2% drag per frame.
                velocity.Y += 0.16f;
                velocity *= 0.98f;
                UpdatePos();
                // Counts as landed once it is more than 4 pixels below the top of the lava's first
                // defined rectangle.
                if (self.Y - 4 > lava.self.definedRectangles[0].Y)
                {
                    // Each droplet asks the lava to grow half a pixel upward from its current
                    // target. The new level goes through Utility.Min with 300 pixels below the top
                    // of the boss room.
                    var y = lava.targetY - 0.5f;
                    y = Utility.Min(y, bossRoom.minY + 300);
                    lava.GrowTo(y, 0.1f);
                    self.destroy();
                }
            }

            public override void Reset()
            {
                base.Reset();
                scale = 0f;
            }

            public override void Requeue() => pool.Requeue(this);
        }

        /// <summary>
        /// Eases the boss room's camera height and zoom toward targets set from the lava level, and
        /// writes the results back into the room every frame after Initialize.
        /// </summary>
        private class AlgrossCameraManager : SpriteAnimator
        {
            private readonly AlgrossGrowableLava lava;
            private readonly Room room;
            private float targetRoomHeight;
            private float roomHeight;
            private float targetZoom;
            private float zoom;
            private bool initialized;

            public AlgrossCameraManager(Level level, TextureSprite self, AlgrossGrowableLava lava, Room room) :
                base(level,
                    self)
            {
                this.lava = lava;
                this.room = room;
            }

            /// <summary>
            /// Captures the room's current height and zoom once. Later calls do nothing, so
            /// repeated ShowOff phases keep the first values.
            /// </summary>
            public void Initialize()
            {
                if (!initialized)
                {
                    targetRoomHeight = roomHeight = room.maxY - room.minY;
                    targetZoom = zoom = room.maxZoom;
                    initialized = true;
                }
            }

            /// <summary>
            /// The target height follows the lava. The target zoom is computed from the current
            /// eased height.
            /// </summary>
            public void ShrinkRoomToLava()
            {
                targetRoomHeight = GetRoomHeight(lava.targetY);
                targetZoom = GetZoomAt(roomHeight);
            }

            /// <summary>
            /// Does nothing until Initialize has run, or once Dying switches it off.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                {
                    return;
                }

                if (initialized)
                {
                    zoom = Utility.EaseTowards(zoom, 0.1f, targetZoom);
                    roomHeight = Utility.EaseTowards(roomHeight, 0.1f, targetRoomHeight);
                    room.maxY = room.minY + (int) roomHeight;
                    zoom = Utility.EaseTowards(zoom, 0.1f, targetZoom);
                    room.maxZoom = zoom;
                }
            }

            /// <summary>
            /// Maps a height of 720 to zoom 0.5 and 360 to 1.0 in a straight line. For example, 540
            /// gives 0.75.
            /// </summary>
            private static float GetZoomAt(float roomHeight)
            {
                var z1 = 0.5f;
                var z2 = 1f;
                var maxRoomHeight = 720f;
                var minRoomHeight = 360f;
                var ratio = 1f - ((roomHeight - minRoomHeight) / (maxRoomHeight - minRoomHeight));
                return z1 + (z2 - z1) * ratio;
            }

            /// <summary>
            /// The lava's offset below the room top plus 100, clamped to between 360 and 720. A
            /// lava level 500 below the top gives 600, and any level 620 or more below gives 720.
            /// </summary>
            private int GetRoomHeight(float minHeight)
            {
                var maxRoomHeight = 720f;
                var minRoomHeight = 360f;
                var offset = minHeight - room.minY;
                var target = Utility.Clamp(offset + 100, minRoomHeight, maxRoomHeight);
                var ratio = (target - minRoomHeight) / (maxRoomHeight - minRoomHeight);
                return (int) (minRoomHeight + (maxRoomHeight - minRoomHeight) * ratio);
            }
        }
    }
}
