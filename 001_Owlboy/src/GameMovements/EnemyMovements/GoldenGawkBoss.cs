/*
 * Runs the golden gawk boss as a state machine of Idle, Spawning, Attacking and Dying, with states
 * switched from outside through SetState by name. Idle keeps it hidden, and Spawning flaps it up
 * on the background layer until it is above spawnTarget. Attacking makes it hop after the hero on
 * the sprite layer, releasing hiding assistant gawks now and then. Dying fires the death event,
 * sets off a stream of explosions and finally destroys the sprite. Only Geddy bullets and Alphonse
 * shotgun blasts cost it health, and each hit also lowers the boss health bar.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GoldenGawkBoss : BaseEnemyMovement
    {
        readonly string deathEvent;
        /// <summary>
        /// Taken from the sprite's first defined rectangle; Spawning keeps flapping while the boss
        /// is below its Y.
        /// </summary>
        readonly Vector2 spawnTarget;
        List<GGHidingGawk> assistants;
        Vector2 pos;
        Vector2 velocity;
        /// <summary>
        /// Scales horizontal hop speed; it grows by 0.25 per flap up to 1 and drops back to 0.25
        /// whenever the boss turns around.
        /// </summary>
        float turnSpeedFactor;
        int flapDelay;
        int explosionDelay;
        int deathDelay;
        int assistantDelay;
        HealthBarBoss HPBar;
        /// <summary>
        /// Reused each time assistants are picked, so selection does not allocate a new list.
        /// </summary>
        readonly FastClearList<GGHidingGawk> gawksToSpawn = new FastClearList<GGHidingGawk>();

        public GoldenGawkBoss(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            deathEvent = args[0];
            AddEvent(deathEvent);

            spawnTarget = Parse.ToVector2(self.definedRectangles[0]);

            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(6, 0, 0, .12f, -1, "flap");

            self.SetCollisionDefinition(-32, -64, 64, 64);

            pos = self.Pos;
            health = 200;

            HPBar = level.guiUpdater.CreateHealthBarBoss(health);
            flashEffect = new Shaders.FullColorShader(_spriteHandler);
            flashEffect.LoadEffect();

            flapDelay = 120 + Utility.Randomize(60);

            KnockOutHero = true;
            enemyDamage = 30;

            CurrentState = State.Idle;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Collected here rather than in the constructor; each GGHidingGawk adds itself with
            // level.AddToInteractors when it is constructed.
            assistants = level.Interactors.Are<GGHidingGawk>();
        }

        enum State
        {
            Idle,
            Spawning,
            Attacking,
            Dying,
        }

        State m_state;

        State CurrentState
        {
            get => m_state;
            set
            {
                // Resyncing pos first keeps any position set from outside, so a state change never
                // snaps the boss back to a stale location.
                pos = self.Pos;
                m_state = value;
                switch (m_state)
                {
                    case State.Idle:
                        self.Visible = false;
                        break;

                    case State.Spawning:
                        velocity = Vector2.Zero;
                        // A zero flapDelay lets Spawning flap on its first frame if the boss is
                        // below spawnTarget.
                        flapDelay = 0;
                        self.Animator.PlayAnimation("flap", false, 0);
                        self.Visible = true;
                        self.Layer = level.layerDictionary["bg"];
                        break;

                    case State.Attacking:
                        self.Layer = level.spriteLayer;
                        break;

                    case State.Dying:
                    {
                        StartEvent(deathEvent);
                        self.Animator.FreezeFrame = 0;
                        // The first explosion comes 70 frames into Dying and the sprite is
                        // destroyed at 200 frames.
                        explosionDelay = 70;
                        deathDelay = 200;
                        break;
                    }
                }
            }
        }

        public void SetPos(Vector2 newPos)
        {
            pos = newPos;
            self.SetPosition(pos);
        }

        public void SetState(string state)
        {
            // The name must match a State member exactly, for example "Spawning"; Enum.Parse
            // throws on any other string.
            CurrentState = (State) Enum.Parse(typeof(State), state);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                // Super important to check activity here
                return;
            }

            switch (CurrentState)
            {
                case State.Idle:
                    break;

                case State.Spawning:
                {
                    flapDelay--;
                    // Restarting the flap every 30 frames only while below spawnTarget lets the
                    // boss rise to that height and then sink after its last impulse.
                    if (flapDelay <= 0 && self.Y > spawnTarget.Y)
                    {
                        self.Animator.PlayAnimation("flap", true, 0);
                        flapDelay = 30;
                    }

                    // The upward kick lands on frame 2 of each flap, and 0.1 per frame pulls it
                    // back down.
                    if (self.Animator.ChangedFrameTo(2))
                    {
                        velocity.Y = -2.3f;
                    }

                    velocity.Y += 0.1f;
                    pos += velocity;
                    self.SetPosition(pos);
                    break;
                }
                
                case State.Attacking:
                {
                    // Keeps the boss health bar from hiding during the fight.
                    HPBar.ResetHideDelay();
                    
                    int xDistance = Utility.Abs(self.X - level.hero.X);
                    int yDistance = Utility.Abs(self.Y - level.hero.CenterY);
                    // Distances are normalised over 200 pixels and capped at 1; for example, a
                    // hero 100 pixels away horizontally gives xAmount 0.5.
                    float xAmount = Utility.Clamp(xDistance / 200f, 0f, 1f);
                    float yAmount = Utility.Clamp(yDistance / 200f, 0f, 1f);

                    // True when the boss's CenterY is greater than the hero's; that case gets the
                    // stronger upward kick below.
                    bool above = self.CenterY > level.hero.CenterY;
                    
                    self.UpdateOffscreen = true;
                    if (self.Animator.ChangedFrameTo(2))
                    {
                        // Example: after a turn the factor is 0.25, and the following flaps use
                        // 0.5, 0.75, then 1. With xMax 5 this gives hop speeds of 1.25, 2.5, 3.75
                        // and 5.
                        turnSpeedFactor = Utility.StepTowards(turnSpeedFactor, 0.25f, 1f);
                        
                        if (!above)
                        {
                            velocity.Y = -(0.5f + Utility.Randomize(0.5f));
                        }
                        else
                        {
                            // Tweens between -3 and -4 by yAmount, then subtracts up to
                            // Utility.Randomize(1f) more.
                            float yMax = Tween.ByFunction(-3f, -4f, yAmount, Tween.LinearTween);
                            velocity.Y = yMax - Utility.Randomize(1f);
                        }
                        
                        float xMax = Tween.ByFunction(4f, 6f, xAmount, Tween.LinearTween);
                        if (self.X > level.hero.X)
                        {
                            if (!self.IsFlipped)
                            {
                                turnSpeedFactor = 0.25f;
                            }
                            velocity.X = -xMax * turnSpeedFactor;
                        }
                        else
                        {
                            if (self.IsFlipped)
                            {
                                turnSpeedFactor = 0.25f;
                            }
                            velocity.X = xMax * turnSpeedFactor;
                        }

                        // Facing follows the sign of the new horizontal velocity, which the turn
                        // checks above compare against on the next flap.
                        self.IsFlipped = velocity.X < 0f;
                        level.cam.SetWildShake(6, 0.25f, 3);

                        level.effects.CreateLandingDust(self.X, self.Y - 16, self.Layer);
                    }
                    else
                    {
                        // Between flaps the boss falls at 0.1 per frame, with vertical speed kept
                        // from rising past about 12.
                        if (velocity.Y < 12)
                        {
                            velocity.Y += 0.1f;
                        }

                        velocity.X = Utility.StepTowards(velocity.X, 0.05f, 0f);
                        // Horizontal speed always decays by 0.05 per frame. Once the boss has
                        // passed the hero in its facing direction it decays by a further 0.1,
                        // braking at 0.15 per frame.
                        if (!self.IsFlipped)
                        {
                            if (self.X > level.hero.X)
                            {
                                velocity.X = Utility.StepTowards(velocity.X, 0.1f, 0f);
                            }
                        }
                        else
                        {
                            if (self.X < level.hero.X)
                            {
                                velocity.X = Utility.StepTowards(velocity.X, 0.1f, 0f);
                            }
                        }
                    }

                    // Each flap plays once: the animator rests on frame 0 until the trigger below
                    // starts it again.
                    if (self.Animator.IsFinished)
                    {
                        self.Animator.CurrentFrame = 0;
                        self.Animator.active = false;
                    }

                    flapDelay--;
                    // A new flap starts when the boss is at or below the hero's Y, more than 300
                    // pixels away horizontally, or when flapDelay runs out. It waits until the
                    // previous flap has ended.
                    if (pos.Y >= level.hero.Y || xDistance > 300 || flapDelay <= 0)
                    {
                        if (!self.Animator.active)
                        {
                            flapDelay = 60 + Utility.Randomize(30);
                            self.Animator.setAnimation(0, true);

                            float speed = 0.12f;
                            float highestMultiplier = Math.Max(xAmount, yAmount);
                            // Example: with the larger normalised distance at 1 the speed value is
                            // 0.06, and at 0 it is 0.12.
                            speed = 0.12f - 0.06f * highestMultiplier;
                            
                            self.Animator.setAnimationSpeed(0, speed);
                            self.Animator.active = true;
                        }
                    }

                    pos += velocity;
                    self.SetPosition(pos);
                    
                    // Assistants are only released while attacking.
                    CheckSpawnAssistant();

                    if (health <= 0)
                    {
                        // Every assistant is killed and removed from the enemy list before Dying
                        // begins.
                        foreach (GGHidingGawk gawk in assistants)
                        {
                            gawk.KilledWithBoss();
                        }

                        CurrentState = State.Dying;
                    }

                    break;
                }
                
                case State.Dying:
                {
                    // After the first explosion, one more comes every 8 frames, each with shake,
                    // flash and sound.
                    explosionDelay--;
                    if (explosionDelay <= 0)
                    {
                        Point point = Utility.RandomPosition(self.collisionRect);
                        level.effects.CreateExplosionEffect(point.X, point.Y, self.Layer);
                        level.cam.SetWildShake(5, 0.2f, 3);

                        SetShakeAmount(4f, 4f);
                        flashDelay = 7;

                        explosionDelay = 8;
                        AudioManager.PlaySound("GoldenGawkExplode", "explode");
                    }

                    deathDelay--;
                    // When the death delay ends, the sprite is destroyed along with ten explosions
                    // at random points in its collision box.
                    if (deathDelay <= 0)
                    {
                        self.destroy();
                        AudioManager.PlaySound("GoldenGawkExplodeBig", "sndExplodeBig");

                        for (int i = 0; i < 10; i++)
                        {
                            Point point = Utility.RandomPosition(self.collisionRect);
                            level.effects.CreateExplosionEffect(point.X, point.Y, self.Layer);
                        }
                    }

                    break;
                }
            }

            // Runs in every state, so hit flashes from flashDelay fade out even while dying.
            UpdateFlashEffect();
        }

        /// <summary>
        /// Counts down a randomised delay and then releases one random hiding assistant.
        /// assistantDelay starts at 0, so the first Attacking frame already tries to spawn one.
        /// </summary>
        void CheckSpawnAssistant()
        {
            assistantDelay--;
            if (assistantDelay <= 0)
            {
                gawksToSpawn.Clear();
                
                foreach (GGHidingGawk gawk in assistants)
                {
                    // The distance is between boss and hero and is the same for every gawk;
                    // assistants only come out while the boss is more than 200 pixels from the
                    // hero.
                    float distance = Geometry.PointDistance(self.Pos, level.hero.Pos);
                    if (gawk.IsHiding() && distance > 200f)
                    {
                        gawksToSpawn.Add(gawk);
                    }
                }

                if (gawksToSpawn.Count > 0)
                {
                    GGHidingGawk gawkToSpawn = gawksToSpawn.GetRandomItem();
                    gawkToSpawn.JumpOut();
                }

                // The next attempt comes after 120 frames plus Utility.Randomize(30), whether or
                // not a gawk was released.
                assistantDelay = 120 + Utility.Randomize(30);
            }
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // The damage argument is not used for health: Geddy bullets cost 1 and Alphonse
            // shotgun blasts cost 2, and every other bullet type costs nothing here.
            int bulletDamage = 0;
            
            switch (bullet.GetBulletType)
            {
                case BulletType.GeddyBullet:
                    AudioManager.PlayRandomSound("guardianHurt1", new[] {"guardianHurt2"});
                    bulletDamage = 1;
                    break;
                case BulletType.AlphonseShotgunBlast:
                    AudioManager.PlayRandomSound("guardianHurt1", new[] {"guardianHurt2"});
                    bulletDamage = 2;
                    break;
            }

            if (bulletDamage != 0)
            {
                level.guiUpdater.HealthBarBoss.DecreaseHp(bulletDamage);
                health -= bulletDamage;
                // Each counted hit also trims horizontal speed by 5%, flashes for 7 frames and
                // shakes the sprite.
                velocity.X = velocity.X * 0.95f;
                flashDelay = 7;
                SetShakeAmount(3f, 3f);

                CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 360, 3, 12, self.Layer);
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        /// <summary>
        /// Returns false without touching health, so damage through this route does not reduce the
        /// boss.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            return false;
        }
    }
}
