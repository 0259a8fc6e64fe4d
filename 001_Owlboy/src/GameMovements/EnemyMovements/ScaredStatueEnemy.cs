/*
 * Drives a ground enemy through four states: waiting near the hero, preparing, charging and
 * escaping. Timed decisions choose between waiting and a delayed charge, while a slash from the
 * hero's piloted statue makes it jump away when it is vulnerable and grounded. Its true position
 * is kept in pos and moved by gravity and horizontal speed. The drawn position adds a swaying
 * offset that is weighted in while waiting. Blade bullets also knock it back and cut its health,
 * but not during a charge.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{

    public class ScaredStatueEnemy : BaseEnemyMovement
    {
        enum Action { Wait, Escaping, Attack, PrepareForMove }

        private Action m_currentAction;
        private bool vulnerable;
        private bool jumpedThisSlash;
        private float moveSpeed;
        /// <summary>
        /// Underlying position moved each Update; the sprite is placed at pos plus the weighted
        /// sway offset, so the sway never accumulates into real movement.
        /// </summary>
        private Vector2 pos;
        private Vector2 offset;
        private float sinOffsetX;
        private float sinOffsetY;
        /// <summary>
        /// Blend of the sway offset from 0 to 1: eased up while waiting and down while preparing to
        /// charge.
        /// </summary>
        private float offsetWeight;
        private Gravity grav;

        public ScaredStatueEnemy(Level level, TextureSprite self) : base(level, self)
        {
            // Runs before grav is created, which works because the Wait case of the setter never
            // touches grav; Escaping would need it.
            CurrentAction = Action.Wait;
            
            self.setOriginMiddle();
            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.FloatingPointPrecision = true;
            self.AddAnimator(grav);
            
            sinOffsetX = (float)Rad.Random;
            sinOffsetY = (float)Rad.Random;
            // Overrides the true set by the setter above, so the enemy starts invulnerable until
            // its next state change.
            vulnerable = false;
            enemyDamage = 20;
            Delay(60, MakeNextDecision);

            self.Visible = true;
            pos = self.Pos;

            level.AddToEnemyList(self);
        }

        private Action CurrentAction
        {
            get { return m_currentAction; }
            set
            {
                m_currentAction = value;
                // Every state change zeroes the horizontal speed and makes the enemy vulnerable;
                // only Attack undoes these.
                moveSpeed = 0;
                vulnerable = true;
                switch (value)
                {
                    case Action.Escaping:
                        {
                            // Lifts the sprite one pixel at a time until it no longer touches
                            // ground, so the jump starts clear of the floor.
                            while (grav.CheckBottom(null))
                            {
                                self.Y -= 1;
                                pos.Y -= 1;
                            }
                            // Picks the −135° jump angle when the hero is to the right and the
                            // mirrored −45° otherwise.
                            float dir = pos.X < hero.X ? -Geometry.Rad(135) : -Geometry.Rad(45);
                            SetVelocity(4, new Rad(dir));
                        }
                        break;

                    case Action.Attack:
                        vulnerable = false;
                        if (pos.X < hero.X) { moveSpeed = 5; }
                        else { moveSpeed = -5; }
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // The extra effect applies only while vulnerable and only to bullets whose sprite ID
            // ends in Blade; such hits push it off at speed 3, with the side chosen by where the
            // blade is.
            if (vulnerable && bullet.self.spriteID.IsNotNull() && bullet.self.spriteID.EndsWith("Blade"))
            {
                TextureSprite blade = bullet.self;
                float dir = blade.X < self.X ? -Geometry.Rad(45) : -Geometry.Rad(135);
                SetVelocity(3, new Rad(dir));
                health -= bullet.GetDamage(DamageResistance.None);
                if (health <= 0)
                {
                    self.destroy();
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) { return; }

            if (!vulnerable)
            {
                // Not vulnerable only while charging or before the first decision; it then just
                // faces the hero.
                self.IsFlipped = pos.X < hero.X;
            }
            else
            {
                Option<TextureSprite> statueOption = heroMovement.PilotedStatue;
                if (statueOption.HasValue)
                {
                    TextureSprite statue = statueOption.Value;
                    Option<PilotStatueMovement> statueMove = statue.TryGetAnimator<PilotStatueMovement>();
                    if (statueMove.HasValue)
                    {
                        PilotStatueMovement statueMover = statueMove.Value;
                        // Jumps at most once per slash and only from the ground; the flag clears
                        // when the slash ends, so the next slash can trigger a jump again.
                        if (statueMover.Slashing && !jumpedThisSlash && grav.CheckBottom(null))
                        {
                            jumpedThisSlash = true;
                            JumpBack();
                        }
                        else if (!statueMover.Slashing)
                        {
                            jumpedThisSlash = false;
                        }
                    }
                }
            }

            switch (CurrentAction)
            {
                case Action.Escaping:
                    if (grav.CheckBottom(null))
                    {
                        // The escape ends on landing, and Wait(30) restarts the decision cycle
                        // sooner than the usual 60 ticks.
                        Wait(30);
                    }
                    break;

                case Action.Wait:
                    float targetMoveSpeed = 0;
                    int preferredX;
                    // Keeps about 150 px from the hero on its current side, with a ±10 px dead
                    // zone; example: hero at 500 and self at 300 give preferredX 350, and 300 <
                    // 340, so the target speed is 0.4.
                    if (self.X < hero.X)
                    {
                        preferredX = hero.X - 150;
                        if (self.X < preferredX - 10)
                        {
                            targetMoveSpeed = 0.4f;
                        }
                        else if (self.X > preferredX + 10)
                        {
                            targetMoveSpeed = -0.4f;
                        }
                    }
                    else
                    {
                        preferredX = hero.X + 150;
                        if (self.X < preferredX - 10)
                        {
                            targetMoveSpeed = 0.4f;
                        }
                        else if (self.X > preferredX + 10)
                        {
                            targetMoveSpeed = -0.4f;
                        }
                    }
                    // Eases toward the target by 0.02 per tick, so going from rest to 0.4 takes 20
                    // ticks.
                    moveSpeed = moveSpeed.StepTowards(0.02f, targetMoveSpeed);

                    // Both phases advance by a randomized amount each tick, which gives an uneven
                    // sway; only the X value, scaled by 20, is used.
                    sinOffsetX += 0.02f + 0.02f.Randomize();
                    sinOffsetY += 0.02f + 0.02f.Randomize();
                    float offX;
                    float offY;
                    Geometry.FastSin(sinOffsetX, out offX);
                    Geometry.FastSin(sinOffsetY, out offY);
                    offX *= 20;
                    offset = new Vector2(offX, 0);
                    offsetWeight = offsetWeight.StepTowards(0.02f, 1);
                    // Eases any tilt back to upright by a fraction of the remaining turn each
                    // tick.
                    if (!self.angle.IsCloseTo(0))
                    {
                        float dist = (Geometry.TurnDistance(self.angle, 0) / 16).Min(0.1f);
                        self.angle = self.angle.StepTowards(dist, 0);
                    }
                    break;

                case Action.PrepareForMove:
                    // Fades the sway out during the 60 ticks before the charge.
                    offsetWeight = offsetWeight.StepTowards(0.02f, 0);
                    break;

                case Action.Attack:
                    if (moveSpeed < 0)
                    {
                        // Moves the sprite to where this tick's step would take it, tests the
                        // leading side for collision, then moves it back; the real move happens
                        // below through MoveHelper.
                        int inc = (int)(pos.X + moveSpeed) - self.X;
                        self.X += inc;
                        bool collidingWithStuffAhead = grav.CheckLeft(null);
                        self.X -= inc;
                        // The charge ends once the enemy is 200 px past the hero or is blocked
                        // ahead.
                        if (self.X < hero.X - 200 | collidingWithStuffAhead)
                        {
                            Wait();
                        }
                    }
                    else if (moveSpeed > 0)
                    {
                        int inc = (int)(pos.X + moveSpeed) - self.X;
                        self.X += inc;
                        bool collidingWithStuffAhead = grav.CheckRight(null);
                        self.X -= inc;
                        if (self.X > hero.X + 200 | collidingWithStuffAhead)
                        {
                            Wait();
                        }
                    }
                    break;
            }

            // Every state ends here: horizontal speed is applied through MoveHelper, gravity's
            // force is added to pos.Y, and the sprite is placed with the weighted sway.
            MoveHelper.MoveHorizontal(self, ref pos, grav, moveSpeed);
            pos.Y += grav.force;
            Vector2 setPos = pos + offset * offsetWeight;
            self.SetPosition(setPos);
        }

        private void SetVelocity(float force, Rad angle)
        {
            // Splits a speed and angle into the horizontal move speed and gravity's vertical
            // force, so gravity carries the vertical part from then on.
            var v = Geometry.ToVector(force, angle);
            moveSpeed = v.X;
            grav.force = v.Y;
        }

        private void MakeNextDecision()
        {
            // An escape drives its own next step through Wait(30) on landing, so decisions that
            // come due mid-escape are dropped.
            if (CurrentAction == Action.Escaping)
            {
                return;
            }

            // Chooses between waiting another 60 ticks and queuing a charge.
            switch (2.Randomize())
            {
                case 0:
                    Wait();
                    break;

                case 1:
                    QueueAttack();
                    break;
            }
        }

        private void Wait(int timeBeforeNextDecision = 60)
        {
            CurrentAction = Action.Wait;
            Delay(timeBeforeNextDecision, MakeNextDecision);
        }

        private void JumpBack()
        {
            CurrentAction = Action.Escaping;
        }

        private void QueueAttack()
        {
            if (CurrentAction == Action.Escaping)
            {
                return;
            }

            // The charge starts 60 ticks later, and the sway fades out in the meantime.
            Delay(60, Attack);
            CurrentAction = Action.PrepareForMove;
        }

        private void Attack()
        {
            // Skipped if a jump-back replaced PrepareForMove in the meantime, which cancels the
            // charge.
            if (CurrentAction == Action.PrepareForMove)
            {
                CurrentAction = Action.Attack;
            }
        }
    }
}
