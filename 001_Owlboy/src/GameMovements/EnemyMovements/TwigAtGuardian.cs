/*
 * Moves a Twig sprite through three phases: a drop onto a guardian's head, a stand there, and a
 * climb away carrying the hero. pos is kept relative to guardian.Head.Pos, and every active Update
 * ends by placing the sprite at pos plus the head position, so Twig rides along with the head.
 * Setting CurrentState runs that state's entry step. JumpDown, Speak and JumpUp are the outside
 * triggers.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TwigAtGuardian : SpriteAnimator
    {
        private readonly GuardianInChaseScene guardian;
        private readonly TextureSpriteAnimator anims;

        private Vector2 pos;

        private enum State { JumpingDown, Standing, JumpingUp }
        private State m_state;

        public TwigAtGuardian(Level level, TextureSprite self, GuardianInChaseScene guardian)
            : base(level, self)
        {
            this.guardian = guardian;

            anims = AnimationCreator.CreateSpiderAnims(level.sprites, self);

            self.spriteID = "Twig";
            self.UpdateOffscreen = true;
            self.setOriginBottom();

            level.AddToNpcList(self);
        }

        private State CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;

                switch (CurrentState)
                {
                    case State.JumpingDown:
                        // TargetGuardianPart is the head itself, so this works out to a constant
                        // (-1000, -1000) from the head.
                        pos = TargetGuardianPart.Pos
                            + new Vector2(-1000, -1000)
                            - guardian.Head.Pos;

                        self.SetPosition(pos + guardian.Head.Pos);
                        self.AddToLayer(guardian.self.Layer);
                        self.IsFlipped = false;

                        anims.PlayAnimation("jumpDown");

                        break;
                    case State.Standing:
                        anims.PlayAnimation("worried");

                        break;
                    case State.JumpingUp:
                        self.IsFlipped = false;

                        anims.PlayAnimation("jumpUp");

                        break;
                }
            }
        }

        public void Speak()
        {
            StartEvent("Dungeon2Lava//twigAtGuardian");
        }

        public void JumpUp()
        {
            // The hero must carry a HeroCarryingGuardian animator at this point; the held item is
            // dropped before Pull is called.
            var holdingSprite = level.hero.MustGetAnimator<HeroCarryingGuardian>();
            level.heroMove.DropItem();
            holdingSprite.Pull();

            CurrentState = State.JumpingUp;
        }

        public void JumpDown()
        {
            CurrentState = State.JumpingDown;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            switch (CurrentState)
            {
                case State.JumpingDown:
                    var standingOnGuardian = StandingOnGuardian;

                    // X closes 10% of the remaining gap per frame while Y moves 7 per frame. Going
                    // from -1000 to the standing Y of -20 takes about 140 frames.
                    pos.X = Utility.EaseTowards(pos.X, 0.1f, standingOnGuardian.X);
                    pos.Y = Utility.StepTowards(pos.Y, 7, standingOnGuardian.Y);

                    if (Utility.IsCloseTo(pos.Y, standingOnGuardian.Y))
                        CurrentState = State.Standing;

                    break;
                case State.Standing:
                    pos = StandingOnGuardian;
                    break;
                case State.JumpingUp:
                    // The hero is pinned 15 pixels above Twig's position from the previous frame,
                    // because self is only moved at the end of Update.
                    level.hero.X = self.X;
                    level.hero.Y = self.Y - 15;
                    self.IsFlipped = false;

                    // Twig climbs 7 per frame toward -700 while drifting 2 per frame toward X 170,
                    // which is the standing X of -30 plus 200. From -20 that takes about 98
                    // frames, after which Update stops moving the sprite.
                    pos.Y = Utility.StepTowards(pos.Y, 7, -700);
                    pos.X = Utility.StepTowards(pos.X, 2, StandingOnGuardian.X + 200);

                    if (Utility.IsCloseTo(pos.Y, -700))
                        active = false;
                    break;
            }

            self.SetPosition(pos + guardian.Head.Pos);
        }

        private Sprite TargetGuardianPart => guardian.Head;
        /// <summary>
        /// The head position minus itself cancels out, leaving a constant (-30, -20) relative to
        /// the head.
        /// </summary>
        private Vector2 StandingOnGuardian
            => TargetGuardianPart.Pos - guardian.Head.Pos
            + new Vector2(-30, -20);
    }
}
