/*
 * Controls a small black square enemy that falls under gravity, hops, and clings to the hero. It
 * has two states. In Moving it lands, slides horizontally and latches on when it touches the hero.
 * In LatchedOn, gravity is off and the enemy is pinned at a fixed offset from the hero. The
 * CurrentState setter does the work of each transition, so state changes must go through it. The
 * hero's spin attack knocks the enemy loose and starts a 60-frame grab cooldown, while any other
 * bullet makes it and its collision box bigger.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class Gnat : BaseEnemyMovement
    {
        Gravity grav;
        bool onGroundLast;
        /// <summary>
        /// Horizontal speed per frame. It is set by GiveJumpForce and zeroed on landing or when a
        /// horizontal move reports a bonk.
        /// </summary>
        float move;
        /// <summary>
        /// Float copy of the horizontal position, so fractional movement adds up even though self.X
        /// is an integer.
        /// </summary>
        float x;
        float scale;
        /// <summary>
        /// Frames left before the enemy may latch on again; latching needs it to be exactly 0.
        /// </summary>
        int grabCooldown;
        /// <summary>
        /// Enemy position minus hero position, recorded at the moment of latching.
        /// </summary>
        Point offset;

        enum State
        {
            Moving,
            LatchedOn
        }

        State m_currentState;
        State CurrentState
        {
            get
            {
                return m_currentState;
            }
            set
            {
                m_currentState = value;
                switch (m_currentState)
                {
                    case State.Moving:
                        grav.active = true;
                        break;
                    case State.LatchedOn:
                        grav.active = false;
                        // The offset must be captured here, at the instant of latching, so Update
                        // can keep the same relative spot as the hero moves.
                        offset = new Point(self.X - hero.X, self.Y - hero.Y);
                        break;
                    default:
                        break;
                }
            }
        }

        public Gnat(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // A plain 32x32 white texture tinted black. Its collision box is 20x20, centered
            // horizontally and sitting on the bottom origin.
            self.SetNewTexture("", 32, 32, "white");
            self.Tint = Color.Black;
            self.setOriginBottom();
            self.Visible = true;
            self.SetCollisionDefinition(-10, -20, 20, 20);
            // The gravity animator is kept in a field because the state setter toggles it and the
            // jump and landing code read and write its force.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            self.AddAnimator(grav);
            x = self.X;
            scale = 1;
            level.AddToEnemyList(self);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (bullet.bulletType == BulletType.HeroSpinAttack)
            {
                // Only the spin attack removes health here, one point per hit, on top of whatever
                // the base class does.
                health--;
                grabCooldown = 60;
                if (CurrentState == State.LatchedOn)
                {
                    // Detaching through the setter turns gravity back on before the jump force
                    // below is applied.
                    CurrentState = State.Moving;
                }
                GiveJumpForce(4, self.X > hero.X);
                level.effects.CreateHitLines(self.X, self.Y, 3);
                CreateHitSteamEffect(self.X, self.Y, 0, 360, 2, 2, null, 99999, -1);
                GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 8), -1);
            }
            else
            {
                // Other bullets grow the enemy by 0.05 per hit, capped at 4 times its size. The
                // box stays bottom-centered: at scale 1.5 the size is 48, giving a box at (-24,
                // -48) that is 48 by 48.
                scale += 0.05f;
                scale = scale.Clamp(1, 4);
                self.SetScale(scale);
                int size = (int)(32 * scale);
                self.SetCollisionDefinition(-size / 2, -size, size, size);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            switch (CurrentState)
            {
                case State.Moving:
                    {
                        bool onGround;
                        bool landed;
                        // landed is true only on the first frame of ground contact, so the dust
                        // effect and the horizontal stop happen once per landing.
                        CheckLanded(out onGround, out landed, ref onGroundLast);
                        if (landed)
                        {
                            CreateLandEffect();
                            move = 0;
                        }
                        if (grabCooldown > 0)
                        {
                            grabCooldown--;
                        }
                        // Latching needs both contact and an expired cooldown, so after a
                        // spin-attack hit the enemy cannot grab again for 60 frames.
                        bool touchesHero = self.CollidesWith(hero);
                        if (touchesHero && grabCooldown == 0)
                        {
                            CurrentState = State.LatchedOn;
                        }
                        // The jump attack counts as started only on the frame the hero's animation
                        // changes into it, so the hop is given once rather than every frame the
                        // animation plays.
                        bool jumpAttackStarted = heroMovement.animator.AnimationPlaying == "jumpAttack" && heroMovement.animator.LastAnimation != heroMovement.animator.CurrentAnimation;
                        if (jumpAttackStarted)
                        {
                            GiveJumpForce(4, self.X > hero.X);
                        }
                        Vector2 pos = new Vector2(x, self.Y);
                        // Moving from the float x keeps sub-pixel progress, and writing pos.X back
                        // into x below carries it to the next frame.
                        bool bonked = Owlboy.ScreenManagement.MoveHelper.MoveHorizontal(self, ref pos, grav, move);
                        if (bonked)
                        {
                            move = 0;
                        }
                        x = pos.X;
                        self.X = (int)x;
                    }
                    break;
                case State.LatchedOn:
                    {
                        self.X = hero.X + offset.X;
                        self.Y = hero.Y + offset.Y;
                        // Keeping x in step means movement resumes from the latched spot after the
                        // enemy lets go.
                        x = self.X;
                    }
                    break;
                default:
                    break;
            }
        }

        private void CheckLanded(out bool onGround, out bool landed, ref bool onGroundLast)
        {
            onGround = grav.CheckBottom(null);
            landed = onGround && !onGroundLast;
            // The ref parameter shadows the field of the same name. The caller passes the field,
            // so this line stores this frame's ground state for the next check.
            onGroundLast = onGround;
        }

        private void GiveJumpForce(float force, bool right)
        {
            // The angle is -45° when the enemy is right of the hero and -135° otherwise. The two
            // directions are mirror images, so only the sign of the horizontal part differs. The
            // vertical part becomes gravity's force and the horizontal part becomes move.
            Vector2 vector = Geometry.ToVector(force, right ? -Geometry.Rad(45) : -Geometry.Rad(135));
            grav.force = vector.Y;
            move = vector.X;
        }

        private void CreateLandEffect()
        {
            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
        }
    }
}
