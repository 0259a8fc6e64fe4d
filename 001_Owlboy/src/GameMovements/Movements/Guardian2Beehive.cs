/*
 * Boss hive that bursts into a wave of charging bees. The hive triggers once the hero's collision
 * rectangle lies fully inside its first defined rectangle. Explode then zeroes health and spawns
 * four bees, and zero health makes every later Update run the timed explosion sequence. Each bee
 * eases from the camera's origin to a fixed slot relative to the camera. From the explosion frame
 * on, the hive asks one bee every 60 frames to Charge, moving to the next bee only when the charge
 * is accepted. A charging bee waits, flashes, then dashes past the hero's position and stops
 * following the camera.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;
using System.Linq;
using static GamedevUtility.Geometry;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Harmless while easing into its slot (enemyDamage 0), then deals 50 damage once it charges.
    /// </summary>
    public class Guardian2Bee : BaseEnemyMovement
    {
        private enum State
        {
            /// <summary>
            /// GetReady does nothing; the bee starts in GetIntoPosition and ends in Done.
            /// </summary>
            GetReady, Charge, GetIntoPosition, Done
        };

        private readonly Guardian2Beehive beehive;

        private State state;

        private float velocityPercentage = 1;

        private float maxSpeed = 8;

        public Vector2 velocity;

        /// <summary>
        /// Offset from the camera's top-left used to place the bee every frame until Done.
        /// </summary>
        private Vector2 targetPos;
        private Vector2 currentPos;
        /// <summary>
        /// Tween progress, raised by 0.02 per frame, so a tween takes about 50 frames; Charge
        /// requires it to have reached 1 and resets it.
        /// </summary>
        private float ratio;

        private Point position;
        private Point target;

        private float angleToHero;

        /// <summary>
        /// Frames the bee holds still after Charge before it starts moving; Charge sets 45.
        /// </summary>
        private int chargeTimer = 60;
        /// <summary>
        /// Frames the red shader stays on as a warning flash; Charge sets 14.
        /// </summary>
        private int flashAttackDelay;
        /// <summary>
        /// While positive, hits do not reduce health; Update counts it down to 0.
        /// </summary>
        private int invalnurableTimer = 5;

        Rectangle rectStop;

        public Guardian2Bee(Level level, TextureSprite self, Guardian2Beehive beehive, Point position) : base(level, self)
        {
            this.beehive = beehive;
            this.position = position;
            state = State.GetIntoPosition;

            // SpawnBee places the bee on the hive, so this starts at zero.
            currentPos = new Vector2(beehive.self.X - self.X, beehive.self.Y - self.Y);
            velocity = new Vector2(0, 0);

            self.UpdateOffscreen = true;
            enemyDamage = 0;
            health = 1;
            self.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));

            var renderer = (TextureSpriteRenderer)self.SpriteRenderer;
            // The solid red shader is loaded here and switched on and off through SetUseEffect
            // during the flash.
            renderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.Red);
            renderer.shader.LoadEffect();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);
            // Hits are ignored while the spawn timer runs; with health 1, the first hit after that
            // destroys the bee and plays the spawn sound.
            if (invalnurableTimer <= 0)
            {
                health--;
                if (health <= 0)
                {
                    RemoveFromBeehive();
                    Destroy();
                    AudioManager.PlaySound("Guardian2BeehiveSpawnBee", "sndBeeSpawn");


                }
            }
        }

        public void Destroy()
        {
            self.destroy();
            level.effects.CreateExplosionEffect(self.X, self.Y, level.spriteLayer);
        }

        public void RemoveFromBeehive()
        {
        }

        public bool Charge()
        {
            if (ratio >= 1)
            {
                // heroPoint is the hero's camera-space position, 48 pixels above hero.Y; the
                // target lies 200 pixels beyond it along the bee-to-hero angle, so the dash
                // overshoots the hero.
                Vector2 heroPoint = new Vector2(level.hero.X - level.cam.x, level.hero.Y - 48 - level.cam.y);
                TextureSprite target = level.hero;
                float angleToHero = PointDirection(self.Center, target.Center);
                flashAttackDelay = 14;
                chargeTimer = 45;
                this.target = (heroPoint + ToVector(200, angleToHero)).AsPoint();
                state = State.Charge;
                enemyDamage = 50;
                ratio = 0;
                return true;
            }
            // Returns false while the bee is still easing into place, and the hive retries on its
            // next 60-frame tick.
            return false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                invalnurableTimer = Utility.StepTowards(invalnurableTimer, 1, 0);
                if (flashAttackDelay > 0)
                {
                    flashAttackDelay--;
                    // The effect stays on while the counter is still positive and turns off on the
                    // frame it reaches 0.
                    parent.SpriteRenderer.SetUseEffect(flashAttackDelay > 0);

                }
                Vector2 heroPoint = new Vector2(level.hero.X - level.cam.x, level.hero.Y - 48 - level.cam.y);
                switch (state)
                {
                    case State.GetReady:
                        {
                            break;
                        }
                    case State.GetIntoPosition:
                        {
                            Point startPos = new Point(0, 0);
                            // Eases from the camera origin to the assigned slot; ratio keeps
                            // growing past 1 here until Charge resets it.
                            this.currentPos = Tween.ByFunction(startPos, position, ratio, Tween.EaseOutSine).AsVector2();
                            ratio += 0.02f;
                            break;
                        }
                    case State.Charge:
                        {
                            // Waits out chargeTimer, then eases from the slot to the target; Done
                            // is set on the frame the tween is applied at ratio 1 or more.
                            if (chargeTimer <= 0)
                            {
                                currentPos = Tween.ByFunction(position, target, ratio, Tween.EaseOutSine).AsVector2();
                                if (ratio >= 1)
                                {
                                    state = State.Done;
                                }
                                ratio += 0.02f;
                            }
                            else
                            {
                                chargeTimer--;
                            }
                            break;
                        }

                }

                // Once Done, the bee stops tracking the camera and stays at its last world
                // position.
                if (state != State.Done)
                {
                    self.X = (int)(level.cam.x + currentPos.X);
                    self.Y = (int)(level.cam.y + currentPos.Y);
                }

                // Flipped horizontally when at or left of the hero, unflipped when to its right.
                self.flipped = self.X > level.hero.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
            }
        }
    }
    public class Guardian2Beehive : BaseEnemyMovement
    {
        /// <summary>
        /// Index into the slot table and suffix of each bee's spriteID; SpawnBee advances it.
        /// </summary>
        int currentBee;
        public int currentNumberOfBees;

        /// <summary>
        /// Explosion countdown used by DeathEffect: the first blast comes 4 frames after Explode,
        /// then one every 30 frames, three in total.
        /// </summary>
        int explosionTimer;
        int numberOfExplosions;

        int flashDelay;
        int timer;
        /// <summary>
        /// Next bee to ask to charge; it advances only when Charge succeeds.
        /// </summary>
        int lastChargedBee;
        bool exploded;
        List<Guardian2Bee> bees;
        public Guardian2Beehive(Level level, TextureSprite self) : base(level, self)
        {
            health = 10;
            bees = new List<Guardian2Bee>(4);
        }
        public void Explode()
        {
            // The exploded flag makes this run once, although the containment test repeats every
            // frame.
            if (!exploded)
            {
                health = 0;
                exploded = true;
                
                explosionTimer = 4;
                numberOfExplosions = 3;

                for(int i = 0; i < 4; i++)
                {
                    this.SpawnBee();
                }


            }
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if (flashDelay > 0)
                {
                    flashDelay--;
                    parent.SpriteRenderer.SetUseEffect(flashDelay > 0);

                }

                if (health <= 0)
                {
                    DeathEffect();
                }

                // Contains needs the hero's rectangle to lie fully inside the first defined
                // rectangle; an overlap alone does not trigger.
                if(self.definedRectangles[0].Contains(level.hero.collisionRect))
                {
                    Explode();
                }

                if (exploded)
                {
                    // Tries at timer 0 and every 60 frames after; a refused Charge keeps the same
                    // bee for the next try.
                    if (timer % 60 == 0 && lastChargedBee < bees.Count)
                    {
                        bool success = bees[lastChargedBee].Charge();
                        if (success)
                        {
                            lastChargedBee++;
                        }

                    }

                    timer++;
                }

            }
        }
        void SpawnBee()
        {
            TextureSprite bee = new TextureSprite(_spriteHandler, 38, 43, new String[] { "Levels\\Enemies\\spr_EnemyBee_38x43" });
            bee.SpriteRenderer.loadTexture();
            bee.X = self.X;
            bee.Y = self.Y;
            bee.setOriginMiddle();

            // Slots are offsets from the camera origin, chosen by the bee index.
            Point[] beePositions = new Point[] {
                new Point(-200, -50),
                new Point(-100, 0),
                new Point(-200, 50),
                new Point(0, -100)
            };

            Guardian2Bee beeMovement = new Guardian2Bee(level, bee, this,beePositions[currentBee]);
            beeMovement.velocity.X = 6 + Utility.Random(4);
            // The horizontal launch direction flips with the parity of currentNumberOfBees.
            if (currentNumberOfBees % 2 == 0)
                beeMovement.velocity.X = -beeMovement.velocity.X;
            beeMovement.velocity.Y = -(4 + Utility.Random(2));
            bee.AddAnimator(beeMovement);

            level.spriteLayer.Add(bee);
            // The ID is the hive's ID plus "Bee" and the index, e.g. "h" gives "hBee0".
            bee.spriteID = self.spriteID + "Bee" + currentBee;
            level.AddToNpcList(bee);
            currentBee++;

            this.bees.Add(beeMovement);
        }
        void DeathEffect()
        {
            if (explosionTimer > 0)
            {
                explosionTimer--;
                if (explosionTimer <= 0)
                {
                    // Resets to 30 frames for the next blast and starts the hive's flash for 6
                    // frames.
                    explosionTimer = 30;
                    numberOfExplosions--;
                    flashDelay = 6;
                    level.effects.CreateExplosionEffect(self.X + (32 - Utility.Random(64)), self.Y + (32 - Utility.Random(64)), level.spriteLayer);
                    // The third blast adds five more explosions and dust, then hides the hive.
                    if (numberOfExplosions <= 0)
                    {
                        AudioManager.PlaySound("Guardian2BeehiveFinalExplode", "sndExplosionSmall");
                        for (int i = 0; i < 5; i++)
                            level.effects.CreateExplosionEffect(self.X + (32 - Utility.Random(64)), self.Y + (32 - Utility.Random(64)), level.spriteLayer);
                        level.effects.CreateDustEffect(self.X, self.Y, 10, 32, level.spriteLayer);
                        self.Alpha = 0;
                        // Zeroing the timer makes later DeathEffect calls do nothing.
                        explosionTimer = 0;
                        return;
                    }
                    AudioManager.PlaySound("Guardian1BeehiveExplode", "explode");
                }
            }
        }

    }
}
