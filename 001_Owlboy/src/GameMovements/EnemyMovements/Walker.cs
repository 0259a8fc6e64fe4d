/*
 * An enemy built from a square head and two leg sprites, driven by a state machine. Walking moves
 * between the edges of its first defined rectangle. Seeing the hero in a box in front of the head
 * switches to SpottedHero, and staying in view long enough leads to Chasing, which turns it red.
 * Spin attacks cause Flinching. Setting CurrentState also restarts the timers, so every change
 * restarts their countdowns. Whatever the state, each frame the leg length eases toward the next
 * value from a pattern, the head is moved up or down to rest on the ground at that length, and the
 * legs swing with horizontal speed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements {
    public class Walker : BaseEnemyMovement {
        private enum Action {
            Walking, SpottedHero, Chasing, Flinching
        }

        /// <summary>
        /// Hero animation indices. IsHeroSpotted only counts the hero as seen while the hero's
        /// current animation is none of these or 11 to 13.
        /// </summary>
        private const int MOVING_FRONT = 0;
        private const int MOVING_LEFT = 8;
        private const int MOVING_RIGHT = 9;
        private const int MOVING_BACK = 10;

        /// <summary>
        /// Width and height in pixels of the box in front of the head where the hero can be seen.
        /// </summary>
        private const int SPOT_RANGE_X = 200;
        private const int SPOT_RANGE_Y = 100;

        private readonly CeilingDeathSpawner ceilingManager;
        private readonly Gravity gravity;
        
        private int lookAwayTimer;
        private int chaseTimer;
        private int findNewSpotTimer;

        private int targetX;
        private float baseSpeed;

        /// <summary>
        /// Horizontal speed in pixels per frame. It steps toward targetVelocity and also drives the
        /// leg swing.
        /// </summary>
        private float velocity;

        private float targetVelocity;

        /// <summary>
        /// Fractional X kept apart from the sprite's whole-pixel X, so speeds below one pixel per
        /// frame still add up over frames.
        /// </summary>
        private float x;

        /// <summary>
        /// Current leg length in pixels. It also sets how high the head sits above the ground.
        /// </summary>
        private float height;
        private float targetHeight;
        private int newHeightTimer;
        private Pattern<int> heightPattern;

        private TextureSprite leftLeg;
        private TextureSprite rightLeg;

        private float legOffset;

        private Rectangle walkRect;

        private Action m_state;
        /// <summary>
        /// Each assignment restarts the timers for the new state, even when the state is unchanged.
        /// </summary>
        private Action CurrentState {
            get => m_state;
            set {
                m_state = value;
                switch (m_state) {
                    case Action.SpottedHero:
                        chaseTimer = 60;
                        lookAwayTimer = 180;
                        // Tint goes back to black here, undoing the red that Chasing fades in.
                        self.Tint = Color.Black;
                        break;

                    case Action.Walking:
                    case Action.Chasing:
                        chaseTimer = 60;
                        lookAwayTimer = 120;
                        break;

                    // Flinching restarts only chaseTimer, which here counts the flinch length.
                    // lookAwayTimer keeps its value.
                    case Action.Flinching:
                        chaseTimer = 60;
                        break;
                }
            }
        }

        private TextureSprite head => self;
        private Option<Rad> targetAngle;
        
        public Walker(Level level, TextureSprite self, Arguments args)
        : base(level, self) {
            self.SetNewTexture(
                32, 32,
                "white"
            );
            self.Visible = true;
            self.Tint = Color.Black;
            self.setOriginMiddle();
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.SetCollisionDefinition(-16, -16, 32, 32);
            // The head is both an obstacle and a platform, using its collision box.
            self.SetObstacleRect(self.collisionDefinition);
            self.ObstacleEnabled = true;
            self.IsPlatform = true;

            // Legs start 72 wide, matching the starting height. SetHeight later sets their width
            // to the current leg length.
            leftLeg = TextureSprite.CreateSprite(level,
                "white",
                72, 12,
                self.X, self.Y, self.Layer,
                true
            );

            rightLeg = TextureSprite.CreateSprite(level,
                "white",
                72, 12,
                self.X, self.Y, self.Layer,
                true
            );
            leftLeg.Tint = Color.Black;
            rightLeg.Tint = Color.Black;

            self.addLinkedSprite(leftLeg);
            self.addLinkedSprite(rightLeg);

            height = 72f;
            targetHeight = 72f;
            newHeightTimer = 20;
            heightPattern = new Pattern<int>(50, 100, 150);

            // The first defined rectangle gives the left and right edges used as patrol targets.
            walkRect = self.definedRectangles[0];

            // The optional speed argument defaults to 1 pixel per frame.
            baseSpeed = args.GetMaybe<float>("speed").OrElse(1f);
            ceilingManager = new CeilingDeathSpawner(level, self);
            // The gravity animator is used in SetHeight to find the ground under the feet.
            gravity = MovementCreator.CreateGravityMovement(level, self, 56);
            self.AddAnimator(gravity);

            // Starts moving the way it faces: right unless flipped.
            velocity = !self.IsFlipped ? baseSpeed : -baseSpeed;
            x = self.X;

            // Only spin attacks call TakeDamage, which removes one point each.
            health = 3;
            CurrentState = Action.Walking;

            level.AddToEnemyList(self);
            level.AddToObstacleList(self);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // Other bullets go through the base handling only and do not reach TakeDamage.
            if (bullet.bulletType == BulletType.HeroSpinAttack) {
                TakeDamage();
            }

            // The explosion is made here when health is at or below zero.
            if (health <= 0) {
                level.effects.CreateExplosionCentered(
                    self.Pos,
                    self.Layer, null, self,
                    makeSound: true
                );
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            switch (CurrentState) {
                case Action.Walking:
                    self.angle = 0f;
                    self.IsFlipped = velocity < 0;
                    
                    // Steps 0.2 per frame, so reversing from +1 to -1 takes 10 frames.
                    velocity = GamedevUtility.Utility.StepTowards(velocity, 0.2f, targetVelocity);

                    findNewSpotTimer--;
                    // The timer restarts each time it runs out, so the target swaps edge every 60
                    // frames while walking.
                    if (findNewSpotTimer <= 0) {
                        // targetX starts at 0 and findNewSpotTimer at 0, so on the first walking
                        // frame the target becomes the left edge, unless that edge is at 0.
                        targetX = targetX != walkRect.Left ? walkRect.Left : walkRect.Right;
                        findNewSpotTimer = 60;
                    }

                    // Speed is chosen from which side of the current X the target lies.
                    bool towardsLeft = targetX < self.X;
                    if (towardsLeft) {
                        targetVelocity = -baseSpeed;
                    }
                    else {
                        targetVelocity = baseSpeed;
                    }

                    x += velocity;
                    self.X = Utility.Floor(x);

                    if (IsHeroSpotted()) {
                        CurrentState = Action.SpottedHero;
                    }
                    break;

                case Action.SpottedHero:
                    velocity = 0f;
                    self.IsFlipped = hero.X < self.X;

                    // While the hero stays in view, lookAwayTimer is held at 180 and the head
                    // points at the hero.
                    bool targetSpotted = IsHeroSpotted();
                    if (targetSpotted) {
                        lookAwayTimer = 180;
                        var angleToHero = head.PointDirection(hero);
                        head.angle = angleToHero;
                        targetAngle = Option<Rad>.None;
                    }
                    else {
                        // While the hero is out of view, chaseTimer is held at 20 and drops to 19
                        // below, so it cannot run out. For example, losing sight at 50 leaves 19
                        // more frames in view before the chase starts. lookAwayTimer only runs
                        // down while the hero is unseen, so 180 unseen frames return it to
                        // Walking.
                        chaseTimer = 20;
                        findNewSpotTimer--;
                        if (findNewSpotTimer <= 0) {
                            // Every 60 frames out of view, a new look angle within 20 degrees of
                            // the current one is chosen. This timer is shared with Walking.
                            var offset = Rad.Between(new Deg(-20), new Deg(20));
                            var angle = new Rad(self.angle);
                            targetAngle = angle + offset;
                            findNewSpotTimer = 60;
                        }

                        if (targetAngle.HasValue) {
                            var targetAngleValue = targetAngle.Value;
                            var currAngle = Parse.AsRad(self.angle);
                            
                            // Turns at most 0.1 radians per frame toward the chosen angle.
                            currAngle = currAngle.StepTowards(new Rad(0.1f), targetAngleValue);
                            self.angle = (float)currAngle;
                        }
                    }

                    lookAwayTimer--;
                    if (lookAwayTimer <= 0) {
                        CurrentState = Action.Walking;
                    }

                    chaseTimer--;
                    if (chaseTimer <= 0) {
                        CurrentState = Action.Chasing;
                    }
                    break;

                case Action.Chasing:
                    // The tint moves one step per frame toward red while chasing.
                    self.Tint = GamedevUtility.Utility.StepTowards(
                        self.Tint,
                        1,
                        Color.Red
                    );

                    chaseTimer--;
                    // Uses an exact match, so SlamFloor runs once, on the 60th chasing frame. The
                    // timer then goes negative and never equals 0 again.
                    if (chaseTimer == 0) {
                        SlamFloor();
                    }

                    lookAwayTimer--;
                    // After 120 frames of chasing it goes back to SpottedHero, which resets the
                    // tint to black.
                    if (lookAwayTimer <= 0) {
                        CurrentState = Action.SpottedHero;
                    }
                    break;

                case Action.Flinching:
                    chaseTimer--;
                    if (chaseTimer <= 0) {
                        CurrentState = Action.SpottedHero;
                    }
                    break;
            }

            // Height changes every 30 frames in every state. The first change comes 20 frames
            // after construction.
            newHeightTimer--;
            if (newHeightTimer <= 0) {
                targetHeight = heightPattern.GetNext();
                newHeightTimer = 30;
            }

            height = GamedevUtility.Utility.EaseTowards(height, 0.1f, targetHeight);
            SetHeight(height);

            UpdateFlashEffect();
            UpdateLegs();
        }

        private void SetHeight(float height) {
            // The fraction is dropped for the leg sprite width but kept for the detectors.
            int roundHeight = (int)height;
            leftLeg.SetDestinationRectWidth(roundHeight);
            rightLeg.SetDestinationRectWidth(roundHeight);

            // The ground detectors are rebuilt for the new leg length, less the head's 32, before
            // the loops below test the ground.
            gravity.RecalculateDetectors(self,
                (int)(height - 32)
            );

            // The first loop moves the head down until the bottom detector touches ground. The
            // second lifts it until it no longer does, leaving it one pixel above contact.
            while (!gravity.CheckBottom()) {
                self.Y += 1;
            }

            while (gravity.CheckBottom()) {
                self.Y -= 1;
            }
        }

        private void TakeDamage() {
            // Flashes for 7 frames, shakes, loses one health and starts a 60-frame flinch.
            flashDelay = 7;
            CreateHitSteamEffect(
                self.X, self.Y,
                0, 360,
                2, 0,
                null, 99999, -1
            );
            SetShakeAmount(2, 0);
            
            health--;
            CurrentState = Action.Flinching;
        }

        private void SlamFloor() {
            var goLeft = Utility.Randomize(1f) < 0.5f;
            int xTarget = goLeft ? hero.X - 360 : hero.X - 40;
        }

        private void UpdateLegs() {
            leftLeg.SetPosition(self.Position);
            rightLeg.SetPosition(self.Position);

            // Both legs point at 90 degrees plus a swing of up to 0.4 radians. Sin and cos put
            // them a quarter cycle apart.
            leftLeg.angle = Geometry.Rad(90) + Geometry.Sin(legOffset) * 0.4f;
            rightLeg.angle = Geometry.Rad(90) + Geometry.Cos(legOffset) * 0.4f;

            // The phase moves with velocity, so the legs stop when it stands still and swing
            // backwards when it walks left.
            legOffset += velocity / 10;
        }

        private bool IsHeroSpotted() {
            // True when not flipped, meaning it faces right. The box then starts at the head's X
            // and reaches right, otherwise it ends there. Its top matches the head's collision
            // box.
            bool isFlipped = !self.IsFlipped;
            bool notAnimating = !heroMovement.animator.CurrentAnimation.Is(
                Enumerable.Empty<int>()
                .Append(MOVING_FRONT)
                .Append(MOVING_LEFT).Append(MOVING_RIGHT).Append(MOVING_BACK)
                .Append(11)
                .Append(12).Append(13)
                .ToArray());

            Rectangle spotRect = new Rectangle(
                isFlipped ? head.X : head.X - SPOT_RANGE_X,
                head.collisionRect.Y,
                SPOT_RANGE_X,
                SPOT_RANGE_Y
            );

            return notAnimating && spotRect.Intersects(hero.collisionRect);
        }
    }
}
