/*
 * Drives one flying bat enemy through a small state machine. It first drops or hovers, then flaps
 * back and forth inside a horizontal room span, then flies toward a wall or floor, sticks there
 * and fires a fan of five spikes, and then flies about again. The State setter does the entry
 * setup for each state: timer, animation and gravity. MakeBadDecisions reads the shared timer,
 * animator frame and gravity each frame to move the bat and choose the next state. Flapping works
 * by giving gravity an upward force on one animation frame and letting the bat sink otherwise.
 * When health runs out the bat destroys itself and leaves its spawner's list.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System.Collections.Generic;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Movement attached to a bat sprite. It relies on the inherited level, self, health, animation
    /// ids and effect helpers.
    /// </summary>
    public class Bat : BaseEnemyMovement
    {
        /// <summary>
        /// Enemy states. GoToWall needs no entry setup; its wall search runs in MakeBadDecisions.
        /// </summary>
        private enum Action
        {
            Fall = 0,
            StandStillAndThreaten,
            FlyAbout,
            GoToWall,

            Shoot
        }

        /// <summary>
        /// Horizontal pixels per frame. The speed field holds the signed copy used for the current
        /// direction.
        /// </summary>
        private const int Speed = 4;
        private readonly Gravity gravity;
        private readonly TextureSpriteAnimator anims;

        /// <summary>
        /// X bounds of the room. FlyAbout turns the bat back when it crosses them, and both flying
        /// states use their midpoint to pick a direction.
        /// </summary>
        private readonly int roomLeft;
        private readonly int roomRight;

        /// <summary>
        /// Backing field that is only written through the State setter, so entry setup runs on
        /// every change.
        /// </summary>
        private Action state;
        /// <summary>
        /// Y value the bat must sink below before the next flap starts (larger Y is lower). It
        /// starts at origY plus 0..339, and later becomes origY plus 100..179 in FlyAbout or origY
        /// plus 50..129 in GoToWall.
        /// </summary>
        private int flapThreshold;
        private int origY;
        private int speed;
        /// <summary>
        /// Frame countdown shared by all states. UpdateTimer lowers it once per frame, and states
        /// change when it reaches 0.
        /// </summary>
        private int timer;

        /// <summary>
        /// Number of frames the white flash shader stays on after a hit.
        /// </summary>
        private int flashingDelay;
        public Bat(Level level, TextureSprite self, int roomLeft, int roomRight, bool standStillFirst = false) : base(level, self)
        {
            this.roomLeft = roomLeft;
            this.roomRight = roomRight;
            origY = self.Y;
            flapThreshold = origY + GameInfo.random.Next(340);
            self.SetCollisionDefinition(-30, -28, 60, 40);
            self.setOriginMiddle();
            // Gravity ignores collisions, so the bat can pass through tiles. Ground and walls are
            // found by the explicit IsObstacle and CheckBottom probes in MakeBadDecisions.
            gravity = MovementCreator.CreateGravityMovement(self, level);
            gravity.IgnoreCollisions = true;
            self.AddAnimator(gravity);
            anims = new TextureSpriteAnimator(level.sprites, 5);
            anims.setAnimationDetails(ANIM_IDLE, 6, 0, 0, ANIM_TIME_GENERAL);
            anims.setAnimationDetails(1, 8, -1, 0, ANIM_TIME_GENERAL);
            anims.setAnimationDetails(ANIM_RANGED, 8, 0, 0, ANIM_TIME_GENERAL - 0.02f);
            anims.setAnimationDetails(ANIM_ATTACK, 4, 0, 0, ANIM_TIME_GENERAL);
            anims.setAnimationDetails(ANIM_DIE, 1, 0, 0, ANIM_TIME_GENERAL);
            // This starting animation is replaced right away, because the State assignment below
            // sets ANIM_IDLE in either branch.
            anims.setAnimation(ANIM_DIE, true);
            anims.active = true;
            self.AddAnimator(anims);
            // BatSpawner passes true for bats from an instant batch, so those hover first; bats
            // from a timed spawn fall first.
            if (standStillFirst)
            {
                State = Action.StandStillAndThreaten;
            }
            else
            {
                State = Action.Fall;
            }

            // The cast assumes a TextureSpriteRenderer. The flash shader is loaded once here,
            // starts disabled, and CheckFlashing toggles it later.
            var renderer =  (TextureSpriteRenderer)self.SpriteRenderer;
            renderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            renderer.shader.LoadEffect();
            renderer.SetUseEffect(false);
            health = 10;
        }

        /// <summary>
        /// Null for a bat created outside a spawner; a dead bat then skips the list removal.
        /// </summary>
        public BatSpawner Spawner { get; set; }

        private Action State
        {
            get => state;
            set
            {
                state = value;
                switch (state)
                {
                    // Only the animator pauses here. Gravity, enabled in the constructor, keeps
                    // pulling, so the bat drops for 40 frames before FlyAbout.
                    case Action.Fall:
                        anims.setAnimation(ANIM_IDLE);
                        anims.active = false;
                        timer = 40;
                        break;
                    // Gravity is turned off, so the bat hangs in place for 160 frames while the
                    // idle animation loops.
                    case Action.StandStillAndThreaten:
                        timer = 160;
                        anims.PlayAnimation(ANIM_IDLE, true);
                        gravity.active = false;
                        break;
                    case Action.FlyAbout:
                        gravity.active = true;
                        if (self.Y > 6626)
                        {
                            gravity.force = -5;
                            anims.PlayAnimation(ANIM_IDLE, true);
                        }
                        else
                        {
                            gravity.force = 0;
                            anims.PlayAnimation(ANIM_IDLE, true);
                        }
                        gravity.force = -3;
                        timer = 200;
                        self.angle = 0;
                        // Heads toward the room middle. For example, with roomLeft 100 and
                        // roomRight 500 the middle is 300, so a bat at X 250 gets speed +4. A bat
                        // exactly at the middle keeps its previous speed.
                        int middleDistance = roomRight - roomLeft;
                        int middle = roomLeft + middleDistance / 2;
                        if (self.X < middle)
                        {
                            speed = Speed;
                        }
                        else if (self.X > middle)
                        {
                            speed = -Speed;
                        }
                        break;
                    case Action.GoToWall:
                        // keep wings flapping and move to left or right
                        break;
                    // Gravity is turned off so the bat stays where the wall probe hit. The
                    // ANIM_DIE animation plays once while the 60-frame wait runs.
                    case Action.Shoot:
                        anims.PlayAnimation(ANIM_DIE);
                        gravity.active = false;
                        break;
                }
            }
        }

        /// <summary>
        /// The order matters. Decisions move the bat first, then contact damage is checked at the
        /// new position, then the flash is applied, and only then do the counters drop. A timer set
        /// during a decision is therefore already one lower by the end of the same frame.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            MakeBadDecisions();
            CheckCollisions();
            CheckFlashing();
            UpdateTimer();
        }

        /// <summary>
        /// Each hit removes exactly one health whatever the damage value, so a fresh bat dies on
        /// its tenth hit. Each hit also restarts a 10-frame flash and spawns a hurt effect along
        /// the bullet's angle.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);
            if (health > 0)
            {
                health--;
                flashingDelay = 10;
                CreateHurtEffect(self.X, self.Y, 3, 40, bullet.Angle, 180);
            }

            // This is a separate check, so the hit that brings health to 0 also destroys the bat
            // in the same call.
            if (health <= 0)
            {
                self.destroy();
                CreateWhiteCircleEffect(self.X, self.Y, 1f);
                CreatePixelParticle(self.X, self.Y, bullet.Angle, 180, 10, 10, new List<Color> { Color.White });
                if (Spawner != null)
                {
                    Spawner.Bats.Remove(this);
                }
            }
        }

        private void MakeBadDecisions()
        {
            switch (State)
            {
                case Action.Fall:
                    // Wait until in the air
                    if (timer == 0)
                    {
                        State = Action.FlyAbout;
                    }
                    break;
                case Action.StandStillAndThreaten:
                    // Restarting the idle animation whenever it finishes keeps it looping while
                    // the bat hovers.
                    if (anims.AnimationFinished)
                    {
                        anims.PlayAnimation(ANIM_IDLE, true);
                    }
                    if (timer == 0)
                    {
                        State = Action.FlyAbout;
                    }
                    break;
                case Action.FlyAbout:
                    // On frame 2 of the flap animation, gravity gets an upward force, which is
                    // what lifts the bat.
                    if (anims.CurrentFrame == 2)
                    {
                        gravity.force = -5;
                    }
                    if (anims.AnimationFinished)
                    {
                        // When a flap ends, the next one only starts if the bat has sunk past
                        // flapThreshold or a tile lies 100 px below it. Otherwise the animation
                        // stays finished and the bat keeps sinking.
                        if (self.Y > flapThreshold
                            || level.col.IsObstacleTile(self.X, self.Y + 100))
                        {
                            anims.PlayAnimation(ANIM_IDLE, true);
                            flapThreshold = origY + GameInfo.random.Next(80) + 100;
                            // Apart from flapping, we may make bad sudden decisions
                            double chaos = GameInfo.random.NextDouble();
                            // This gives a 10% chance per new flap to turn toward the hero's X. An
                            // equal X keeps the current direction.
                            if (chaos < 0.1)
                            {
                                if (self.X > level.hero.X)
                                {
                                    speed = -Speed;
                                }
                                else if (self.X < level.hero.X)
                                {
                                    speed = Speed;
                                }
                            }
                        }
                    }

                    // Keep strafing within the room, don't go out
                    if (self.X > roomRight)
                    {
                        speed = -Speed;
                    }
                    if (self.X < roomLeft)
                    {
                        speed = Speed;
                    }

                    // Below the fixed Y of 6592, with an obstacle 70 px under the bat, it restarts
                    // the flap at frame 2. The next frame's frame-2 check then gives the upward
                    // push at once.
                    if ((self.Y > 6592) && level.col.IsObstacle(self.X, self.Y + 70, self, gravity))
                    {
                        anims.PlayAnimation(ANIM_IDLE, true);
                        anims.CurrentFrame = 2;
                    }

                    self.X += speed;

                    Flip();
                    // After 200 frames of flying about, the bat starts heading for a wall.
                    if (timer == 0)
                    {
                        State = Action.GoToWall;
                    }
                    break;
                case Action.GoToWall:
                    if (anims.CurrentFrame == 2)
                    {
                        gravity.force = -5;
                    }

                    // This roll happens on every frame the flap animation sits finished, not once
                    // per flap.
                    if (anims.AnimationFinished)
                    {
                        if (self.Y > flapThreshold
                            || level.col.CheckBottom(self, gravity))
                        {
                            anims.PlayAnimation(ANIM_IDLE, true);
                            flapThreshold = origY + GameInfo.random.Next(80) + 50;
                        }
                        // Apart from flapping, we may make bad sudden decisions
                        int middleDistance = roomRight - roomLeft;
                        int middle = roomLeft + middleDistance / 2;
                        double chaos = GameInfo.random.NextDouble();
                        // The random turn here steers away from the middle, toward the nearer
                        // wall. For example, with the middle at 300 a bat at X 400 gets speed +4,
                        // moving right.
                        if (chaos < 0.1)
                        {
                            if (self.X > middle)
                            {
                                speed = Speed;
                            }
                            else if (self.X < middle)
                            {
                                speed = -Speed;
                            }
                        }
                    }

                    self.X += speed;
                    Flip();
                    // Three probes run: 30 px left, 30 px right and 40 px below. The one checked
                    // last wins, so a floor hit sets angle 0 even if a wall was also found. The
                    // angle turns the sprite, and later the spike fan, toward the surface hit.
                    // Each hit gives a 60-frame wait before shooting.
                    if (level.col.IsObstacle(self.X - 30, self.Y, self, gravity))
                    {
                        State = Action.Shoot;
                        self.angle = (float)GamedevUtility.Geometry.Rad(90);
                        timer = 60;
                    }

                    if (level.col.IsObstacle(self.X + 30, self.Y, self, gravity))
                    {
                        State = Action.Shoot;
                        self.angle = -(float)GamedevUtility.Geometry.Rad(90);
                        timer = 60;
                    }

                    if (level.col.IsObstacle(self.X, self.Y + 40, self, gravity))
                    {
                        State = Action.Shoot;
                        self.angle = 0;
                        timer = 60;
                    }
                    break;
                case Action.Shoot:
                    // The animation checks stop ANIM_RANGED from restarting on every frame while
                    // the timer stays at 0.
                    if (timer == 0 && anims.CurrentAnimation != ANIM_RANGED && anims.CurrentAnimation != ANIM_ATTACK)
                    {
                        anims.PlayAnimation(ANIM_RANGED);
                    }
                    // On frame 3 of the ranged animation, five spikes fire at 180, 225, 270, 315
                    // and 360 degrees plus the bat's angle, so the fan turns with the surface.
                    // Resetting the timer to 60 stops frame 3 from firing again on the next frame.
                    if (anims.CurrentAnimation == ANIM_RANGED && anims.CurrentFrame == 3 && timer == 0)
                    {
                        CreateSpikeProjectile(270);
                        CreateSpikeProjectile(225);
                        CreateSpikeProjectile(315);
                        CreateSpikeProjectile(180);
                        CreateSpikeProjectile(360);
                        timer = 60;
                    }

                    // The attack animation starts only once ANIM_RANGED has finished and the
                    // 60-frame cooldown is down to 1. When it ends, the bat goes back to FlyAbout.
                    if (anims.CurrentAnimation == ANIM_RANGED && anims.AnimationFinished && timer == 1)
                    {
                        anims.PlayAnimation(ANIM_ATTACK);
                    }

                    if (anims.CurrentAnimation == ANIM_ATTACK && anims.AnimationFinished)
                    {
                        State = Action.FlyAbout;
                    }
                    break;
            }
        }

        private void CheckCollisions()
        {
            // Runs every frame, so the hero is hurt on each frame the two collision rectangles
            // overlap.
            if (self.collisionRect.Intersects(level.hero.collisionRect))
            {
                level.heroMove.HurtPlayer(20, true, false, true, 30, null, 30);
            }
        }
        /// <summary>
        /// Builds one spike sprite at the bat's position, gives it an EnemyProjectile animator with
        /// speed 4 and damage 20, and adds it to the sprite layer. The local Speed shadows the
        /// class constant of the same name.
        /// </summary>
        private void CreateSpikeProjectile(float projectileAngle)
        {
            const string SpritePath = "Levels\\Dungeon3\\sprSpiteBatSpike_17x9";
            const int SpriteWidth = 17;
            const int SpriteHeight = 9;

            const float Speed = 4f;
            const int Damage = 20;

            var projSprite = new TextureSprite(_spriteHandler, SpritePath, SpriteWidth, SpriteHeight);
            projSprite.SpriteRenderer.loadTexture();
            projSprite.setOriginMiddle();
            projSprite.AddAnimator(new EnemyProjectile(_spriteHandler, projSprite, self.X, self.Y, self.angle + MathHelper.ToRadians(projectileAngle), Speed, Damage));
            level.spriteLayer.AddSprite(projSprite);
        }

        /// <summary>
        /// Runs before UpdateTimer, so a hit that sets flashingDelay to 10 keeps the shader on for
        /// the next 10 updates.
        /// </summary>
        private void CheckFlashing()
        {
            if (flashingDelay > 0)
            {
                self.SpriteRenderer.SetUseEffect(true);
            }
            else
            {
                self.SpriteRenderer.SetUseEffect(false);
            }
        }
        private void UpdateTimer()
        {
            if (timer > 0)
            {
                timer--;
            }
            if (flashingDelay > 0)
            {
                flashingDelay--;
            }
        }
        /// <summary>
        /// Positive speed means moving right, which flips the sprite. A speed of 0 counts as
        /// unflipped.
        /// </summary>
        private void Flip()
        {
            if (speed > 0)
            {
                self.flipped = SpriteEffects.FlipHorizontally;
            }
            else
            {
                self.flipped = SpriteEffects.None;
            }
        }
    }
}
