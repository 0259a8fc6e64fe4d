/*
 * Builds a pipe nozzle the hero turns by carrying its handle, to aim a stream of smoke or, in fire
 * mode, flames. The Angle setter is the single place where rotation spreads out: it clamps to the
 * allowed range and updates the pointer, both spawners, the handle angle and collision box, the
 * smoke cut-off and the handle's position. Each Update wanders the angle while firing, ticks the
 * active spawner, reads whether the handle is carried, moves the holes, applies left or right
 * input in 22.5-degree steps, reasserts the pickup settings, and counts down a pending explosion.
 * LoadAdditionalContent must run before the first Update, because PlaceHole writes to fireHole,
 * which is only created there.
 */
using System; 
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class SmokePointer : SpriteAnimator, ISmokeSpawner
    {
        /// <summary>
        /// Distance in pixels from the pointer's position to the smoke and fire holes, measured
        /// along Angle.
        /// </summary>
        const int HoleOffset = 40;
        /// <summary>
        /// Both stay 0 when fewer than three arguments are given, which clamps every angle to 0.
        /// </summary>
        readonly float minAngle, maxAngle;
        readonly bool handleLeft;
        readonly SmokeSpawner hole;
        readonly PickUpItem pickup;
        readonly TextureSprite handle, pointer;
        /// <summary>
        /// Created in LoadAdditionalContent, so it is null while the constructor runs.
        /// </summary>
        FireSpawner fireHole;

        float angle, targetAngle, turnSpeed;
        bool locked;
        /// <summary>
        /// Ticks left until the explosion; 0 means no explosion is pending.
        /// </summary>
        int flashDelay = 0;
        Tuple<Vector2, Vector2> cutoffVector;
        /// <summary>
        /// Set once the pointer explodes, and stops both spawners from ticking.
        /// </summary>
        bool dontTick;
        bool spawnFire;

        public SmokePointer(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // Animation 0 plays on each turn step, 1 when a step hits the maximum angle, and 2
            // when it hits the minimum.
            self.CreateAnimations(level, 3);
            self.DefineAnimation(4, 0, 0, 0.06f);
            self.DefineAnimation(4, 0, 0, 0.06f);
            self.DefineAnimation(4, 0, 0, 0.06f);
            pointer = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Pipes\\sprPointer_81x70", 81, 70, self.X, self.Y, self.Layer, true);
            pointer.origin = new Vector2(20, 37);
            // The pointer sits 50 pixels from the base, along the base sprite's angle minus 90
            // degrees.
            Vector2 cutoffPoint = Geometry.ToVector(50, self.angle - Geometry.Rad(90));
            Vector2 holepoint = pointer.Position.AsVector2() + cutoffPoint;
            pointer.SetPosition(holepoint);
            pointer.CreateAnimations(level, 2);
            pointer.DefineAnimation(8, -1, 0, 0.09f);
            pointer.DefineAnimation(8, -1, 0, 0.06f);
            handle = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Pipes\\sprPointerHandle_42x39", 42, 39, self.X, self.Y);
            handle.origin = new Vector2(0, 19);
            handle.SetCollisionDefinition(32, -5, 60, 60);
            handle.spriteID = self.spriteID + "Handle";
            handle.CreateAnimations(level, 2);
            handle.DefineAnimation(1, -1, 0, 0.12f);
            handle.DefineAnimation(8, -1, 0, 0.06f);
            // The handle is a pickup item with gravity off, registered under the base id plus
            // "Handle", so the hero can grab it.
            pickup = new PickUpItem(level, handle, null, handle.Width - 5, 0)
            {
                MoveWithHero = false,
                CarryOffsetX = 0,
                CarryOffsetY = 10,
                ResizeCollisions = false
            };
            pickup.Gravity.active = false;
            handle.AddAnimator(pickup);
            level.pickUpObjectList.Add(handle.spriteID, handle);
            // One shader object is shared by the base, pointer and handle.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            pointer.TexRenderer.shader =
            handle.TexRenderer.shader = self.TexRenderer.shader;

            // The handle goes on the left for "LEFT" in any letter case; any other first argument
            // leaves it on the right.
            if (args.Length != 0 && args[0].ToUpperInvariant() == "LEFT")
                handleLeft = true;
            // Arguments 2 and 3 are the minimum and maximum angles in degrees; they are read only
            // when both are present, and stored in radians.
            if (args.Length > 2)
            {
                // A comma is read as the decimal point. The value is then rounded toward
                // zero to a 22.5-degree step, so 50 becomes 45 and 100 becomes 90, matching the
                // turn step.
                float min = Parse.AsFloat(args[1].Replace(",", "."));
                min -= min % 22.5f;
                float max = Parse.AsFloat(args[2].Replace(",", "."));
                max -= max % 22.5f;
                minAngle = Geometry.Rad(min);
                maxAngle = Geometry.Rad(max);
            }
            float smokeSpeed = 3;
            // Argument 4 sets the smoke speed, default 3.
            if (args.Length > 3)
                smokeSpeed = Parse.AsFloat(args[3].Replace(",", "."));

            float defaultAngle = self.angle;
            // Argument 5 sets the starting angle in degrees; without it, the base sprite's own
            // angle is used.
            if (args.Length > 4)
                defaultAngle = Geometry.Rad(Parse.AsFloat(args[4].Replace(",", ".")));
            // Arguments from the sixth onward go to the SmokeSpawner; every other setting matches
            // the branch without them.
            if (args.Length > 5)
            {
                var sArgs = args;
                var parameters = sArgs.Skip(5).ToArray();
                hole = new SmokeSpawner(level, pointer, parameters)
                {
                    Force = smokeSpeed,
                    X = pointer.X + HoleOffset,
                    Y = pointer.Y,
                    Frequency = 3,
                    TicksTillStopped = 240
                };
            }
            else
                hole = new SmokeSpawner(level, pointer)
                {
                    Force = smokeSpeed,
                    X = pointer.X + HoleOffset,
                    Y = pointer.Y,
                    Frequency = 3,
                    TicksTillStopped = 240
                };
            // Goes through the clamping setter, which skips fireHole because it does not exist
            // yet.
            Angle = defaultAngle;
            SpawnFire = false;
            // The target is clamped the same way as Angle, so the pointer starts at rest.
            targetAngle = Utility.Clamp(defaultAngle, minAngle, maxAngle);
            GenerateCutoffPoint();
            PlaceHandle();
            level.interactiveObjectList.Add(this);
        }
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Expects the level's npcList to contain a "DarknessController" entry.
            var darknessController = level.npcList["DarknessController"].GetAnimator<DarknessControlMovement>();
            fireHole = new FireSpawner(level, self, 3, darknessController);
            // Copies the current angle, since the setter could not reach fireHole during
            // construction.
            fireHole.Angle = Angle;
            hole.LoadAdditionalContent();
        }
        public bool SpawnFire
        {
            get => spawnFire;
            // Fire mode plays animation 1 on the pointer and the handle; smoke mode plays
            // animation 0.
            set
            {
                spawnFire = value;
                pointer.Animator.PlayAnimation(spawnFire ? 1 : 0);
                handle.Animator.PlayAnimation(spawnFire ? 1 : 0);
            }
        }
        public float Angle
        {
            get { return angle; }
            set
            {
                float clampedAngle = Utility.Clamp(value, minAngle, maxAngle);
                angle = clampedAngle;
                pointer.angle = clampedAngle;
                hole.Angle = clampedAngle;
                if (fireHole != null) fireHole.Angle = clampedAngle;
                // The handle stands at 90 degrees to the pointer on its chosen side; the
                // right-hand version is also flipped vertically.
                if (handleLeft)
                {
                    handle.angle = clampedAngle - Geometry.Rad(90);
                }
                else
                {
                    handle.angle = clampedAngle + Geometry.Rad(90);
                    handle.flipped = SpriteEffects.FlipVertically;
                }
                // A 30 by 30 detector box centred 26 pixels out along the handle's angle.
                var detectorPoint = Geometry.ToVector(26, handle.angle).AsPoint();
                handle.SetCollisionDefinition(detectorPoint.X - 15, detectorPoint.Y - 15, 30, 30);
                GenerateCutoffPoint();
                PlaceHandle();
            }
        }
        void PlaceHandle()
        {
            float offset = handleLeft ? -Geometry.Rad(90) : Geometry.Rad(90);
            // The handle sits 17 pixels to the side of the pointer's position, on the side chosen
            // by handleLeft.
            Vector2 pos = Geometry.ToVector(17, pointer.angle + offset);
            Vector2 center = pointer.Position.AsVector2();
            handle.SetPosition(center + pos);
        }
        public bool IsCarried { get; set; }
        public override void Update(Sprite parent)
        {
            // Spawners tick before PlaceHole, so they fire from the hole position set on the
            // previous update. OverridePickupVars runs last and undoes any pickup changes made
            // earlier in the frame.
            base.Update(parent);
            if (!active) return;
            CheckOutOfControl();
            SpawnParticles();
            CheckDropPickup();
            PlaceHole();
            CheckPlayerMovement();
            OverridePickupVars();
            CheckExplode();
        }
        void CheckExplode()
        {
            // After Explode sets 12, the blast happens on the twelfth call.
            if (flashDelay > 0)
            {
                flashDelay--;
                if (flashDelay == 0)
                {
                    AudioManager.PlaySound("SmokePointerExplode", "sndExplosionSmall");
                    handle.destroy();
                    pointer.destroy();
                    dontTick = true;
                    // Twenty metal debris pieces, plus an explosion effect and landing dust at the
                    // base.
                    CreateExplodeParticles(20);
                    level.effects.CreateExplosionEffect(pointer.Pos, self.Layer);
                    level.effects.CreateLandingDust(self.X, self.Y);
                }
            }
        }
        void CreateExplodeParticles(int number)
        {
            for (int i = 0; i < number; i++)
            {
                // Picks one of the numbered debris textures, starting at 1.
                int sprNr = Utility.Randomize(4) + 1;
                TextureSprite spr = TextureSprite.CreateSprite(level, "Destructables\\Debris\\Metal\\" + sprNr, 13, 17, pointer.X, pointer.Y, self.Layer, true);
                spr.setOriginMiddle();
                spr.SetCollisionDefinition(-5, -5, 10, 10);
                spr.AddAnimator(new FadeOutAndDestroy(level, spr, 0.02f, 60));
                // Random speed and a random direction around the full circle.
                Vector2 force = Geometry.ToVector(4 + Utility.Randomize(5f), Utility.Randomize(MathHelper.Pi * 2));
                var movement = new ParticleMovement(level, spr, true, force.X, force.Y, Utility.Randomize(0.5f));
                movement.bounceFromGround = true;
                movement.grav.active = true;
                // Debris falls with gravity, starts from its launch speed, and bounces off the
                // ground.
                movement.grav.PullDelay = movement.grav.MaxPull = 0.16f;
                movement.grav.force = movement.vspeed;
                movement.grav.FloatingPointPrecision = true;
                movement.grav.Bounce = true;
                movement.grav.RecalculateDetectors(spr, 0);
                // Spin rate from -10 plus Randomize(20).
                movement.rotateSpeed =-10 + Utility.Randomize(20f);
                movement.frictionX = 0.02f;
                spr.AddAnimator(movement);
            }
        }
        public void Explode()
        {
            flashDelay = 12;
        }
        void CheckOutOfControl()
        {
            // In fire mode the pointer wanders by itself. Each time it reaches its target, it
            // picks a new random target between the limits and a new speed of 0.01 plus
            // Randomize(0.02); until then it steps toward the target and draws a fresh speed every
            // tick.
            if (SpawnFire)
            {
                if (Utility.IsCloseTo(Angle, targetAngle))
                {
                    targetAngle = minAngle + Utility.Randomize(maxAngle - minAngle);
                    turnSpeed = 0.01f + Utility.Randomize(0.02f);
                }
                else
                {
                    turnSpeed = 0.01f + Utility.Randomize(0.02f);
                    Angle = Utility.StepTowards(Angle, turnSpeed, targetAngle);
                }
            }
        }
        void SpawnParticles()
        {
            if (!dontTick)
            {
                if (SpawnFire)
                {
                    fireHole.Tick();
                    // Disables the pickup while flames are spawning.
                    pickup.active = false;
                }
                else
                {
                    hole.Tick();
                }
            }
        }
        void OverridePickupVars()
        {
            pointer.zOrder = self.zOrder + 1;
            handle.zOrder = pointer.zOrder - 1;
            pickup.Gravity.active = false;
            pickup.ResetThrow();
            pickup.CanBePickedUp = true;
        }
        void CheckDropPickup()
        {
            // Re-read every update from what the hero is carrying.
            IsCarried = level.heroMove.CarryingSprite == handle;
        }
        void CheckPlayerMovement()
        {
            if (IsCarried)
            {
                var input = Input.State;
                // A fixed 0.02 radians per tick while the handle is carried.
                turnSpeed = 0.02f;
                pickup.Gravity.active = false;
                // The block runs only while Angle is close to targetAngle, so a new step is taken
                // only once the previous turn has arrived and the turn animation has finished.
                bool targetReached = !Utility.IsCloseTo(targetAngle, Angle);
                if (!targetReached)
                {
                    if (self.Animator.AnimationFinished)
                    {
                        if (input.Left)
                        {
                            self.Animator.PlayAnimation(0, true);
                            targetAngle = angle - Geometry.Rad(22.5f);
                        }
                        // If both directions are held, Right is applied last and wins.
                        if (input.Right)
                        {
                            self.Animator.PlayAnimation(0, true);
                            targetAngle = angle + Geometry.Rad(22.5f);
                        }
                    }
                    // A step past either limit is pulled back to it and shows the blocked
                    // animation, but without cutting short a blocked animation that is still
                    // playing.
                    if (targetAngle < minAngle)
                    {
                        targetAngle = minAngle;
                        if (self.Animator.CurrentAnimation == 0 || self.Animator.AnimationFinished)
                            self.Animator.PlayAnimation(2);
                    }
                    if (targetAngle > maxAngle)
                    {
                        targetAngle = maxAngle;
                        if (self.Animator.CurrentAnimation == 0 || self.Animator.AnimationFinished)
                            self.Animator.PlayAnimation(1);
                    }
                }
            }
            // Moves by turnSpeed and snaps onto the target. A 22.5-degree step is about 0.393
            // radians, so at 0.02 it takes 20 ticks: 19 ticks reach 0.38, and the 20th overshoots
            // and snaps.
            if (targetAngle > Angle)
            {
                Angle += turnSpeed;
                if (Angle > targetAngle) Angle = targetAngle;
            }
            if (targetAngle < Angle)
            {
                Angle -= turnSpeed;
                if (Angle < targetAngle) Angle = targetAngle;
            }
        }

        void PlaceHole()
        {
            Vector2 position = pointer.Position.AsVector2();
            // Both holes are moved to the same point, 40 pixels out along Angle.
            Vector2 offset = Geometry.ToVector(HoleOffset, Angle);
            Vector2 holepoint = position + offset;
            hole.X = (int)holepoint.X;
            hole.Y = (int)holepoint.Y;
            fireHole.X = (int)holepoint.X;
            fireHole.Y = (int)holepoint.Y;
        }
        public Vector2 SmokeCurtainVector => Geometry.ToVector(1, hole.Angle);
        public Rectangle SmokeArea => self.definedRectangles[0];
        public bool Smoking => !SpawnFire;
        /// <summary>
        /// Reads the hole's coordinates through .Value, so X and Y must already be set, as the
        /// constructor does.
        /// </summary>
        public Point SmokePoint => new Point(hole.X.Value, hole.Y.Value);
        public Tuple<Vector2, Vector2> CutOffVector => cutoffVector;
        /// <summary>
        /// Walks from the hole in 16-pixel steps along the smoke direction until it reaches an
        /// obstacle tile, then steps back one to the last free spot and picks a surface normal. It
        /// stores null when the walk leaves SmokeArea first. It is called from the Angle setter, so
        /// the result follows every rotation.
        /// </summary>
        void GenerateCutoffPoint()
        {
            Vector2 cutOff = new Vector2(SmokePoint.X, SmokePoint.Y);
            Vector2 nudge = Geometry.ToVector(16, Geometry.ToAngle(SmokeCurtainVector));
            while (!level.col.IsObstacleTile((int)cutOff.X, (int)cutOff.Y))
            {
                cutOff += nudge;
                if (!SmokeArea.Contains(cutOff.AsPoint()))
                {
                    cutoffVector = null;
                    return;
                }
            }
            cutOff -= nudge;
            Vector2 normalVector;
            if (IsSurfaceHorizontal(cutOff))
            {
                normalVector = Geometry.ToVector(1, 0);
            }
            else if (IsSurfaceVertical(cutOff))
            {
                normalVector = Geometry.ToVector(1, Geometry.Rad(180));
            }
            else // surface slanted
            {
                normalVector = Geometry.ToVector(1, Geometry.ToAngle(SmokeCurtainVector) + Geometry.Rad(90));
            }
            cutoffVector = new Tuple<Vector2, Vector2>(cutOff, normalVector);
        }
        /// <summary>
        /// Samples the tiles 16 pixels to the left and right of the point.
        /// </summary>
        bool IsSurfaceHorizontal(Vector2 pos)
        {
            bool isSurface = true;
            int X = (int)pos.X,
                Y = (int)pos.Y;
            isSurface |= level.col.IsObstacleTile(X + 16, Y);
            isSurface |= level.col.IsObstacleTile(X - 16, Y);
            return isSurface;
        }
        /// <summary>
        /// Samples the tiles 16 pixels above and below the point.
        /// </summary>
        bool IsSurfaceVertical(Vector2 pos)
        {
            bool isSurface = true;
            int X = (int)pos.X,
                Y = (int)pos.Y;
            isSurface |= level.col.IsObstacleTile(X, Y + 16);
            isSurface |= level.col.IsObstacleTile(X, Y - 16);
            return isSurface;
        }
    }
}
