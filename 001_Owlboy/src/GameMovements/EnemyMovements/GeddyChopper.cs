/*
 * Runs a scripted chopper that stays invisible until Charge, then flies at Molstrom, crashes into
 * him and throws Geddy clear. The CurrentState setter performs the one-time effects of entering a
 * state. Update does the per-frame motion of the current state and then moves the sprite by
 * velocity scaled by the level's SlowdownController. LoadAdditionalContent must run before Charge
 * or Update, since both read molstrom and slowdown. Contact switches the chopper to
 * CollidingWithMolstrom, and the following update switches it to KnockedAway.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class GeddyChopper : BaseParticle
    {
        private enum State { Hidden, ChargingMolstrom, CollidingWithMolstrom, KnockedAway }

        SlowdownController slowdown;
        MolstromInCabin molstrom;
        MechanicMovement geddy;

        private int collideDelay;

        State m_state;

        State CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;

                // Hidden needs no loaded references, so the constructor can set it before
                // LoadAdditionalContent fills molstrom.
                switch (m_state)
                {
                    case State.Hidden:
                        self.Alpha = 0;
                        break;
                    case State.ChargingMolstrom:
                        self.Alpha = 1;
                        // The charge direction is fixed once, from the chopper's center to
                        // Molstrom's center at that moment, with a speed of 7; the chopper does
                        // not steer afterwards.
                        var angle = Geometry.PointDirection(self.CenterPos, molstrom.self.CenterPos);
                        velocity = Geometry.ToVector(7, angle);
                        break;
                    case State.CollidingWithMolstrom:
                        velocity = Vector2.Zero;
                        SetShakeAmount(4, 4);
                        self.Animator.PlayAnimation("dead");
                        level.effects.CreateHitLines(self.Center.X, self.Center.Y, 4);
                        AudioManager.PlaySound("GeddyChopperHitsMolstrom", "hitWall2");
                        Delay(1, StopTime);
                        level.cam.SetWildShake(32, 0.3f, 3);
                        break;
                    case State.KnockedAway:
                        // KnockedAway destroys the chopper sprite, spreads three small explosions
                        // over its destination rectangle and throws metal debris. It then knocks
                        // Molstrom back and launches Geddy through PlaceGeddy.
                        self.destroy();

                        var r = self.RealDestRect;
                        const int amount = 3;
                        for (var i = 0; i < amount; ++i)
                        {
                            var point = Utility.RandomPos(r);
                            level.effects.CreateSmallExplosion(point, self.Layer, 0, -1);
                        }
                        
                        velocity = Geometry.ToVector(7.0f, Geometry.Rad(45));
                        level.effects.CreateMetalDebrisCircle(self.X, self.Y, self.Layer);
                        molstrom.Knockback(this);

                        PlaceGeddy();
                        break;
                }
            }
        }

        public GeddyChopper(Level level, TextureSprite self) : base(level, self)
        {
            self.zOrder = 1;
            self.CreateAnimations(level, 2);
            self.DefineAnimation(8, -1, 0, .06f, -1, "idle");
            self.DefineAnimation(3, -1, 0, .06f, -1, "dead");
            self.Animator.PlayAnimation(0);

            CurrentState = State.Hidden;
            // Metal debris is prepared here, ahead of the CreateMetalDebrisCircle call in the
            // KnockedAway setter.
            level.effects.PrepareMetalDebris(50);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            slowdown = level.Interactors.Is<SlowdownController>();
            molstrom = level.GetAnimator<MolstromInCabin>("Molstrom");
            geddy = level.GetAnimator<MechanicMovement>("Mechanic");
        }

        public void Charge() => CurrentState = State.ChargingMolstrom;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            switch (this.CurrentState)
            {
                case State.ChargingMolstrom:
                    // The sprite is moved to where the next step would put it only to test contact
                    // with Molstrom, then put back to ob. The real move still happens once below,
                    // with the slowdown multiplier applied.
                    self.SetPosition(ob + velocity);
                    
                    if (molstrom.self.CollidesWith(self))
                    {
                        CurrentState = State.CollidingWithMolstrom;
                    }

                    //Reset position
                    self.SetPosition(ob);
                    break;
                case State.CollidingWithMolstrom:
                    // collideDelay is never assigned here, so it starts at 0. The first update in
                    // this state drops it to -1 and switches to KnockedAway.
                    collideDelay -=1;
                    if (collideDelay <= 0)
                    {
                        CurrentState = State.KnockedAway;
                    }
                    break;
                case State.KnockedAway:
                    // Falling arc: 0.16 of gravity per update, 1% drag, and 0.02 added to the
                    // angle per update, starting from 7 at 45 degrees.
                    velocity.Y += 0.16f;
                    velocity *= .99f;
                    self.angle += .02f;
                    break;
                default:
                    break;
            }

            // All states share this move. For example, a multiplier of 0.5 moves a velocity of 7
            // by 3.5 per update.
            var multiplier = slowdown.SpeedMultiplier;
            ob += velocity * multiplier;
            self.SetPosition(ob);
        }

        private void PlaceGeddy()
        {
            // Geddy is flipped, placed at the chopper's center and launched at speed 9 at 180
            // degrees through his PickUpGeddy animator, which must exist, then shown with the
            // "thrown" animation.
            geddy.self.IsFlipped = true;
            geddy.self.SetPosition(self.CenterPos);
            var pickup = geddy.self.MustGetAnimator<PickUpGeddy>();
            pickup.Launch(9, Geometry.Rad(180));
            geddy.Animator.setAnimation("thrown", false);
        }

        private void StopTime()
        {
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 30));
        }
    }
}
