/*
 * Drives a defender sprite in a scene with the NPC named Molstrom through a small state machine:
 * waiting, running toward Molstrom, knocked back by a hit, pushed back, or stopped. Entering a
 * state through CurrentState sets its velocity and animation once, and Update applies the
 * per-frame physics of that state before adding the velocity to a stored position. Beat adds a
 * white hit flash, sounds, camera shake and spin.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    public class CityDefender : SpriteAnimator
    {
        /// <summary>
        /// pos is the position that counts; Update writes it to the sprite every frame, so other
        /// moves are overwritten unless pos is resynced.
        /// </summary>
        private Vector2 vel;
        private Vector2 pos;
        /// <summary>
        /// Frames left of the white hit flash drawn by the FullColorShader.
        /// </summary>
        int flashDelay = 0;
        float rotateSpeed;
        private ShakerMovement shakeMove;

        private State m_state;

        public CityDefender(Level level, TextureSprite self) : base(level, self)
        {
            AnimationCreator.CreateCityDefenderAnims(level.sprites, self);
            self.Animator.setAnimation("idle");
            self.SetCollisionDefinition(-20, -80, 40, 160);
            self.Shader = new Shaders.FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();
            self.UpdateOffscreen = true;
            pos = self.Pos;
            CurrentState = State.Waiting;
            level.AddToInteractors(this);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }

        /// <summary>
        /// Entry actions run only when the value changes; setting the current state again does
        /// nothing, and PushBack has no entry case.
        /// </summary>
        State CurrentState
        {
            get => m_state;
            set
            {
                if (m_state != value)
                {
                    m_state = value;
                    switch (m_state)
                    {
                        case State.Waiting:
                            break;
                        case State.RunTowardsMolstrom:
                            int moveSpeed = 6;
                            // True when the defender is right of Molstrom, giving a velocity of -6
                            // and a flipped sprite; otherwise +6.
                            bool leftOf = self.X > level.npcList["Molstrom"].X;
                            int speed = leftOf ? -moveSpeed : moveSpeed;
                            vel = new Vector2(speed, 0);
                            self.IsFlipped = leftOf;
                            bool randomRun = Utility.Randomize(100) > 50;
                            self.Animator.PlayAnimation(randomRun ? "run" : "runGunRaised");
                            break;
                        case State.Knockbacked:
                            // Resyncs pos before the knockback so the arc starts from where the
                            // sprite is now.
                            pos = self.Pos;
                            break;
                        case State.Stopped:
                            self.Animator.setAnimation("idle");
                            break;
                    }
                }
            }
        }

        public void Beat(bool right)
        {
            // Hits are ignored while already knocked back.
            if (CurrentState == State.Knockbacked) return;
            // A hit from the right launches at -35 degrees, otherwise at 215, at speed 8 with up
            // to 0.2 radians of jitter; gravity in Update bends it into an arc.
            float dir = (right ? -Geometry.Rad(35) : Geometry.Rad(215));
            vel = Geometry.ToVector(8, dir + (float)Rad.Between(-0.2f, 0.2f));
            string beat = "beaten";
            if (Utility.Randomize(100) < 50)
                beat = "beaten2";
            // With 5, Update keeps the flash on for four frames as it counts 4 to 1, and turns it
            // off at 0.
            flashDelay = 5;
            self.Animator.PlayAnimation(beat);
            level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
            AudioManager.PlaySound("MolstromAnchorHitAdvent", "sndHit");
            CurrentState = State.Knockbacked;
            shakeMove.SetShake(3, 3);
            level.cam.SetWildShake(16, 0.5f, 3);
            if (right)
                rotateSpeed = Geometry.Rad(2f + Utility.Randomize(2f));
            else
                rotateSpeed = -Geometry.Rad(2f + Utility.Randomize(2f));
        }

        public void GoGoGo()
        {
            CurrentState = State.RunTowardsMolstrom;
        }

        public void PushBack()
        {
            CurrentState = State.PushBack;
            if (self.X < level.npcList["Molstrom"].X)
                vel.X = -6;
            else
                vel.X = 6;
            self.Animator.setAnimation("beaten2");
        }

        public void Stop()
        {
            CurrentState = State.Stopped;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            switch (CurrentState)
            {
                case State.RunTowardsMolstrom:
                    break;
                case State.Knockbacked:
                    // Gravity of 0.25 per frame plus steady spin while knocked back.
                    vel.Y += 0.25f;
                    self.angle += rotateSpeed;
                    break;
                case State.Stopped:
                    // Horizontal speed steps to 0 by 0.5 per frame, so a run or a push at 6 stops
                    // after 12 frames.
                    vel.X = Utility.StepTowards(vel.X, 0.5f, 0);
                    break;
                case State.PushBack:
                    vel.X = Utility.StepTowards(vel.X, 0.5f, 0);
                    break;
            }

            if (flashDelay > 0)
            {
                flashDelay--;
                self.UseEffect = (flashDelay > 0);
            }

            // Velocity applies in every state, including Waiting, where it starts at zero.
            pos += vel;
            self.SetPosition(pos);
        }

        private enum State
        {
            Waiting,
            Stopped,
            RunTowardsMolstrom,
            Knockbacked,
            KnockedOut,
            PushBack,
        }
    }
}
