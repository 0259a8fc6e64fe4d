/*
 * Moves a bomb enemy around a closed loop of waypoints taken from its sprite's defined rectangles.
 * On each leg it eases its speed up and then down, and it turns at each corner. The constructor
 * splits the defined rectangles into two sets: the first maxIndex+1 become waypoints snapped to a
 * 16-pixel grid, and the rest become blindspot rectangles. It then places the sprite on the start
 * waypoint and picks the first leg. UpdatePatrol and UpdatePatrolFast both run a 0–2 speedFactor
 * tween; when the sprite passes targetPos, HitPatrolBorder snaps it there and DetermineDirection
 * picks the next leg. UpdatePatrol also fades the copter sound with visibility and switches to
 * SpottedHero through the blindspot checks.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using GamedevUtility;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseBombBorderPatrol : ChaseBomb
    {
        /// <summary>
        /// Index into posList of the waypoint the current leg heads for. DetermineDirection
        /// advances it and wraps it to 0 before it reads targetPos.
        /// </summary>
        int currentPosIndex;
        /// <summary>
        /// Waypoint the bomb starts on, taken from args[1] or 0. Reset returns to it, and the first
        /// leg then heads for the waypoint after it.
        /// </summary>
        public int startIndex;
        /// <summary>
        /// End of the current leg. The border check compares only the coordinate along the
        /// direction of travel against it.
        /// </summary>
        Point targetPos;
        /// <summary>
        /// Waypoints in patrol order, built once in the constructor. The last one links back to the
        /// first.
        /// </summary>
        List<Point> posList;
        HueShader hueShader;
        /// <summary>
        /// Facing at construction, restored by Reset.
        /// </summary>
        bool startFlipped;

        /// <summary>
        /// Index of the last defined rectangle used as a waypoint; rectangles after it are
        /// blindspots. For example, maxIndex 3 with 6 rectangles gives 4 waypoints and 2
        /// blindspots.
        /// </summary>
        public int maxIndex;

        public ChaseBombBorderPatrol(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            posList = new List<Point>();
            maxIndex = args[0].AsInt();
            // Needs at least maxIndex+1 defined rectangles, or the indexing throws.
            for (int i = 0; i <= maxIndex; i++)
            {
                Rectangle rect = self.definedRectangles[i];
                // Integer division snaps down to a multiple of 16: X 37 becomes 32 and X 48 stays
                // 48. Negative coordinates truncate toward zero, so -5 becomes 0.
                int roundedX = (rect.X / 16) * 16;
                int roundedY = (rect.Y / 16) * 16;
                posList.Add(new Point(roundedX, roundedY));
            }

            this.blindspotRects = new List<Rectangle>();
            for (int i = maxIndex + 1; i < self.definedRectangles.Count; i++)
            {
                this.blindspotRects.Add(self.definedRectangles[i]);
            }

            currentPosIndex = 0;
            // The second argument is optional and must be a valid index into posList.
            if (args.Count > 1)
            {
                currentPosIndex = args[1].AsInt();
            }
            this.startIndex = currentPosIndex;
            pos = posList[currentPosIndex].AsVector2();
            self.SetPosition(pos);

            // DetermineDirection increments currentPosIndex, so startIndex keeps the waypoint the
            // bomb sits on while the first leg targets the next one.
            DetermineDirection();

            // A bomb whose first leg runs left starts mirrored.
            if (directionState == Direction.Left)
            {
                self.IsFlipped = true;
                startFlipped = true;
            }

            // Kept in a field so Update can reassign it after something else has replaced
            // self.Shader.
            hueShader = new HueShader(_spriteHandler, 1.2f, true);

            self.Shader = hueShader;
            self.UseEffect = true;
        }

        public override void Update(Sprite parent)
        {
            // A hidden bomb, for example after Explode, skips all updating, base logic included,
            // until something makes it visible again.
            if (!self.Visible)
                return;

            // Once flashDelay has run out, the hue shader is reapplied every frame, which restores
            // it after any shader swap.
            if (flashDelay <= 0)
            {
                self.Shader = hueShader;
                self.UseEffect = true;
            }

            base.Update(parent);
        }

        public override void OnDestroy(Sprite parent)
        {
            // The copter sound is stopped before base cleanup so it doesn't outlive the sprite.
            sndCopter.Stop();
            base.OnDestroy(parent);
        }

        protected override void UpdatePatrol()
        {
            // speedDelay counts the frames of pause between legs. When it reaches 0 and the facing
            // disagrees with directionState, the sprite flips, plays "turn" and waits 15 more
            // frames. Otherwise a new leg starts at speed 4 from speedFactor 0.
            if (speedDelay > 0)
            {
                speedDelay--;
                if (speedDelay <= 0)
                {
                    bool shouldReturn = false;
                    if (directionState == Direction.Left && self.IsFlipped == false)
                    {
                        self.IsFlipped = true;
                        self.Animator.setAnimation("turn", false);
                        shouldReturn = true;
                        speedDelay = 15;
                    }
                    if (directionState == Direction.Right && self.IsFlipped == true)
                    {
                        self.IsFlipped = false;
                        self.Animator.setAnimation("turn", false);
                        shouldReturn = true;
                        speedDelay = 15;
                    }
                    if (shouldReturn == false)
                    {
                        targetSpeed = 4;
                        speedFactor = 0;
                    }
                }
            }


            // speedFactor rises by 0.05 a frame, so a leg lasts about 40 frames. From 0 to 1 the
            // speed eases in from 0 to targetSpeed, and from 1 to 2 it eases back out to 0; at 1.5
            // the ease-out tween is at its halfway point.
            if (speedFactor < 2)
            {
                speedFactor += 0.05f;
                float currentSpeed = 0f;
                if (speedFactor < 1)
                {
                    currentSpeed = Tween.ByFunction(0f, targetSpeed, speedFactor, Tween.EaseInSine);
                }
                else
                {
                    currentSpeed = Tween.ByFunction(targetSpeed, 0f, speedFactor - 1, Tween.EaseOutSine);

                }
                velocity = Geometry.ToVector(currentSpeed, targetAngle);
                // The end of the tween zeroes velocity and sets a 5-frame pause, which leads back
                // into the turn-or-start logic above.
                if (speedFactor >= 2)
                {
                    speedDelay = 5;
                    velocity = Vector2.Zero;
                }

                // Only overshooting targetPos along the leg's axis counts. Moving right from X 32
                // toward 128, any X above 128 ends the leg.
                bool borderReached = false;
                switch (directionState)
                {
                    case Direction.Right:
                        if (self.X > targetPos.X)
                        {
                            borderReached = true;
                        }
                        break;
                    case Direction.Down:
                        if (self.Y > targetPos.Y)
                        {
                            borderReached = true;
                        }
                        break;
                    case Direction.Left:
                        if (self.X < targetPos.X)
                        {
                            borderReached = true;
                        }
                        break;
                    case Direction.Up:
                        if (self.Y < targetPos.Y)
                        {
                            borderReached = true;
                        }
                        break;
                    default:
                        break;
                }
                if (borderReached)
                {
                    // HitPatrolBorder sets speedFactor to 2, so later frames skip this block until
                    // speedDelay restarts a leg.
                    HitPatrolBorder();
                }

                // The rotor animation slows as the bomb speeds up. At speed 0 it runs at 0.08, at
                // 2 of 4 at 0.04 and at full speed at 0. The guard skips this after a border hit
                // has set speedFactor to 2.
                if (speedFactor < 2)
                {
                    float rotationSpeed = 0.08f - (0.08f * (currentSpeed / targetSpeed));
                    rotationSpeed = Utility.Clamp(rotationSpeed, 0, 0.08f);
                    self.Animator.setAnimationSpeed(2, rotationSpeed);
                }

                // In view, the bomb keeps updating offscreen and the copter starts at -16. After
                // that it gets louder each frame, with pitch 0.1 + 0.9·speed/targetSpeed (0.55 at
                // half speed). Out of view it fades by 1 a frame toward -96; at -90 or below the
                // sound stops and offscreen updating is turned off.
                if (self.IsInsideView(level))
                {
                    self.UpdateOffscreen = true;
                    if (!sndCopter.IsPlaying())
                    {
                        sndCopter.Play();
                        sndCopter.SetVolume(-16);
                    }
                    else
                    {
                        float pitch = 0.1f + (currentSpeed / targetSpeed * 0.9f);
                        sndCopter.SetPitch(pitch);
                        sndCopter.IncreaseVolume(1,5);
                    }
                }
                else
                {
                    if (sndCopter.IsPlaying())
                    {
                        sndCopter.DecreaseVolume(1,-96);
                        if (sndCopter.GetVolume() <= -90)
                        {
                            self.UpdateOffscreen = false;
                            sndCopter.Stop();
                        }
                    }
                }
                //Rotation
                if (self.IsFlipped)
                    self.angle = -Geometry.Rad(velocity.Length() * 6f);
                else
                    self.angle = Geometry.Rad(velocity.Length() * 6f);

                // The hero is spotted only if the target overlaps any blindspot and is on the side
                // the bomb faces: right of it when unflipped, left of it when flipped.
                bool heroRecognized = false;
                if (this.blindspotRects != null)
                {
                    foreach (Rectangle blindspotRect in this.blindspotRects)
                    {
                        if (Target.CollidesWith(blindspotRect))
                        {
                            heroRecognized = true;
                            break;
                        }
                    }
                }
                if (heroRecognized)
                {
                    if (!self.IsFlipped)
                    {
                        if (Target.X > self.X)
                        {
                            CurrentState = State.SpottedHero;
                        }
                    }
                    else
                    {
                        if (Target.X < self.X)
                        {
                            CurrentState = State.SpottedHero;
                        }
                    }
                }
                //Check Other Enemy
                var gecekondular = level.enemySearcher.GetCloseSprites(self.collisionRect);
                // A nearby sprite other than this one also triggers SpottedHero under three
                // conditions. The target must be in a blindspot, the sprite must be on the facing
                // side, and it must be a ChaseBombBorderPatrol that is tangled, not picked up and
                // not thrown.
                foreach (var item in gecekondular)
                {
                    bool heroRecognizedBecauseOfEnemy = false;

                    if (item != self)
                    {
                        heroRecognized = false;
                        if (this.blindspotRects != null)
                        {
                            foreach (Rectangle blindspotRect in this.blindspotRects)
                            {
                                if (Target.CollidesWith(blindspotRect))
                                {
                                    heroRecognized = true;
                                    break;
                                }
                            }
                        }
                        if (heroRecognized)
                        {
                            if (!self.IsFlipped)
                            {
                                if (item.X > self.X)
                                {
                                    heroRecognizedBecauseOfEnemy = true;
                                }
                            }
                            else
                            {
                                if (item.X < self.X)
                                {
                                    heroRecognizedBecauseOfEnemy = true;
                                }
                            }
                        }
                    }

                    if (heroRecognizedBecauseOfEnemy)
                    {
                        Option<ChaseBombBorderPatrol> itemChaseBomb = item.TryGetAnimator<ChaseBombBorderPatrol>();
                        if (itemChaseBomb.HasValue)
                        {
                            ChaseBombBorderPatrol itemBomb = itemChaseBomb.Value;
                            if (itemBomb.isTangled && !itemBomb.pickup.isPickedUp && !itemBomb.pickup.thrown)
                            {
                                CurrentState = State.SpottedHero;
                            }
                        }
                    }
                }
            }

            // Runs every frame, paused or moving, so velocity is applied or cleared each time.
            UpdatePos();
        }

        /// <summary>
        /// Same leg cycle as UpdatePatrol at double pace. The step is 0.1, so a leg takes about 20
        /// frames; the speed is 8 and pauses are 1 frame. This path has no blindspot checks and no
        /// UpdateOffscreen changes, and out of view the sound fades by 0.05 toward -32.
        /// </summary>
        protected override void UpdatePatrolFast()
        {
            if (speedDelay > 0)
            {
                speedDelay--;
                if (speedDelay <= 0)
                {
                    bool shouldReturn = false;
                    if (directionState == Direction.Left && self.IsFlipped == false)
                    {
                        self.IsFlipped = true;
                        self.Animator.setAnimation("turn", false);
                        shouldReturn = true;
                        speedDelay = 1;
                    }
                    if (directionState == Direction.Right && self.IsFlipped == true)
                    {
                        self.IsFlipped = false;
                        self.Animator.setAnimation("turn", false);
                        shouldReturn = true;
                        speedDelay = 1;
                    }
                    if (shouldReturn == false)
                    {
                        targetSpeed = 8;
                        speedFactor = 0;
                    }
                }
            }


            if (speedFactor < 2)
            {
                speedFactor += 0.1f;
                float currentSpeed = 0f;
                if (speedFactor < 1)
                {
                    currentSpeed = Tween.ByFunction(0f, targetSpeed, speedFactor, Tween.EaseInSine);
                }
                else
                {
                    currentSpeed = Tween.ByFunction(targetSpeed, 0f, speedFactor - 1, Tween.EaseOutSine);

                }
                velocity = Geometry.ToVector(currentSpeed, targetAngle);
                if (speedFactor >= 2)
                {
                    speedDelay = 1;
                    velocity = Vector2.Zero;
                }

                bool borderReached = false;
                switch (directionState)
                {
                    case Direction.Right:
                        if (self.X > targetPos.X)
                        {
                            borderReached = true;
                        }
                        break;
                    case Direction.Down:
                        if (self.Y > targetPos.Y)
                        {
                            borderReached = true;
                        }
                        break;
                    case Direction.Left:
                        if (self.X < targetPos.X)
                        {
                            borderReached = true;
                        }
                        break;
                    case Direction.Up:
                        if (self.Y < targetPos.Y)
                        {
                            borderReached = true;
                        }
                        break;
                    default:
                        break;
                }
                if (borderReached)
                {
                    HitPatrolBorder();
                }

                if (speedFactor < 2)
                {
                    float rotationSpeed = 0.08f - (0.08f * (currentSpeed / targetSpeed));
                    rotationSpeed = Utility.Clamp(rotationSpeed, 0, 0.08f);
                    self.Animator.setAnimationSpeed(2, rotationSpeed);
                }

                if (self.IsInsideView(level))
                {
                    if (!sndCopter.IsPlaying())
                    {
                        sndCopter.Play();
                        sndCopter.SetVolume(-16);
                    }
                    else
                    {
                        float pitch = 0.1f + (currentSpeed / targetSpeed * 0.9f);
                        sndCopter.SetPitch(pitch);
                        sndCopter.IncreaseVolume(1, 5);
                    }
                }
                else
                {
                    if (sndCopter.IsPlaying())
                    {
                        sndCopter.DecreaseVolume(0.05f, -32);
                        if (sndCopter.GetVolume() < -32)
                        {
                            sndCopter.Stop();
                        }
                    }
                }
                //Rotation
                if (self.IsFlipped)
                    self.angle = -Geometry.Rad(velocity.Length() * 6f);
                else
                    self.angle = Geometry.Rad(velocity.Length() * 6f);
            }
            UpdatePos();
        }

        /// <summary>
        /// The sprite snaps exactly onto the waypoint before the next leg is chosen. This keeps
        /// overshoot from piling up and lets DetermineDirection's equal-Y test see exact
        /// coordinates.
        /// </summary>
        void HitPatrolBorder()
        {
            pos = targetPos.AsVector2();
            self.SetPosition(pos);
            speedFactor = 2;
            HitPatrolCorner();
            DetermineDirection();
        }

        /// <summary>
        /// Legs are treated as axis-aligned. Equal Y gives a horizontal leg and anything else a
        /// vertical one, decided by Y alone. For example, from (32,64), a target of (128,64) gives
        /// Right at 0°, and (32,0) gives Up at 270°. A target equal to the current position falls
        /// into Left at 180°.
        /// </summary>
        void DetermineDirection()
        {
            currentPosIndex++;
            if (currentPosIndex >= posList.Count)
            {
                currentPosIndex = 0;
            }

            Point currentPos = new Point(self.X, self.Y);
            targetPos = posList[currentPosIndex];

            if (currentPos.Y == targetPos.Y)
            {
                if (self.X < targetPos.X)
                {
                    directionState = Direction.Right;
                    targetAngle = 0f;
                }
                else
                {
                    directionState = Direction.Left;
                    targetAngle = Geometry.Rad(180);
                }
                return;
            }

            //Target is below
            if (self.Y < targetPos.Y)
            {
                directionState = Direction.Down;
                targetAngle = Geometry.Rad(90);
            }
            //Target is above
            else
            {
                directionState = Direction.Up;
                targetAngle = Geometry.Rad(270);
            }
        }

        /// <summary>
        /// Returns the bomb to its start waypoint in the patrol state, untangled and facing its
        /// original way. speedFactor 2 holds the tween idle, and speedDelay 120 starts the first
        /// leg about two seconds of frames later. The posList check skips placement while the
        /// waypoints haven't been built yet.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            CurrentState = State.Patroling;
            isTangled = false;
            if (posList != null)
            {
                currentPosIndex = this.startIndex;
                pos = posList[currentPosIndex].AsVector2();
                self.SetPosition(pos);
                DetermineDirection();
            }

            self.Animator.setAnimationSpeed(2, 0.08f);
            self.Animator.setAnimation(2);
            // 120 frames pass before the turn-or-start logic in UpdatePatrol runs again.
            speedDelay = 120;
            speedFactor = 2;

            if (gravity != null)
            {
                gravity.active = false;
                gravity.force = 0;
            }

            if (pickup != null)
            {
                pickup.ResetThrow();
                pickup.CanBeGrappled = true;
                pickup.CanBePickedUp = true;
            }
            self.IsFlipped = startFlipped;
            if (sprWeb != null)
                sprWeb.destroy();
        }

        

        /// <summary>
        /// The effects (sound, camera shake, explosion particle and 10 small blasts at random
        /// angles, at least 32 pixels out) play only when the bomb is in view. The threat
        /// registration, web removal, hiding and pickup disabling happen either way. Hiding makes
        /// Update return early until RespawnBombs shows the bomb again.
        /// </summary>
        public override void Explode()
        {
            sndCopter.Stop();
            if (self.IsInsideView(this.level))
            {
                AudioManager.PlaySound("chaseBombBorderPatrolExplode", "sndExplosionSmall");

                level.cam.SetWildShake(12, 0.3f, 3, null);
                Vector2 targetPos = pos.WithOffset(0,0);
                Option<ReuseSprite> spriteRef = explosions.PlaceParticle(targetPos, self.Layer);
                if (spriteRef.HasValue)
                {
                    ReuseSprite effect = spriteRef.Value;
                    effect.MustGetAnimator<GameMovements.ItemMovements.SteambombExplosionMovement>().Explode();
                }
                Vector2 bombCenter = self.Pos + new Vector2(0, 0);
                for (int i = 0; i < 10; i++)
                {
                    // Each small blast is 32 plus a random amount from the centre, at a random
                    // angle in degrees.
                    Vector2 randomPoint = bombCenter + Geometry.ToVector(32 + Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360)));
                    level.effects.CreateSmallExplosion(randomPoint, self.Layer);
                }
            }
            level.enemySearcher.RegisterThreat(self, 0, false);
            if (sprWeb != null)
                sprWeb.destroy();
            // With Visible false, Update stops at its first check, so the bomb stays inert.
            self.Visible = false;
            pickup.CanBeGrappled = false;
            pickup.CanBePickedUp = false;
        }
    }
}
