/*
 * Makes a flying gawk that loops along a path carrying a flashlight and a light cone, and flees
 * when the alarm goes off. The private CurrentState setter runs each state's entry actions. Update
 * moves the gawk through the base class only while patrolling or escaping, then pins both light
 * sprites to it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PatrolGawk : PirateGawk
    {
        /// <summary>
        /// Distance in pixels at which a path point counts as reached.
        /// </summary>
        private const float PointDistanceThreshold = 40;

        private readonly TextureSprite flashLight;
        private readonly TextureSprite light;
        private readonly Path path;

        private AlarmSystem alarmSystem;

        /// <summary>
        /// SpottedHero lasts until this drops below zero. Update is the only code that changes it.
        /// </summary>
        private int timer;

        private State m_state;

        public PatrolGawk(Level level, TextureSprite self) : base(level, self)
        {
            path = new Path(level, self);

            flashLight = CreateFlashLight();
            light = CreateLight();

            self.Animator.PlayAnimation(0);

            CurrentState = State.Patrolling;
        }

        public override void LoadAdditionalContent()
        {
            // Uses the first AlarmSystem among the level's interactors. Escaping switches it on,
            // and Escaping ends when something switches it off.
            alarmSystem = level.Interactors.Equals<AlarmSystem>().First();
        }

        private State CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;

                // Offscreen updating is on only while Escaping, so a fleeing gawk keeps moving
                // after it leaves the view.
                self.UpdateOffscreen = false;

                switch (m_state)
                {
                    default:
                        return;
                    case State.Patrolling:
                        path.Reset();
                        Target = path.NextPoint();
                        break;
                    case State.SpottedHero:
                        SetShakeAmount(2, 2);
                        // Targeting its own position keeps the gawk in place. Update also skips
                        // the base movement in this state.
                        Target = self.Position;
                        break;
                    case State.Escaping:
                        alarmSystem.AlarmActive = true;
                        Target = new Point(0, 0);
                        self.UpdateOffscreen = true;
                        break;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            switch (CurrentState)
            {
                case State.Patrolling:

                    base.Update(parent);

                    // Target.Value requires the path to have produced a point, including right
                    // after Reset.
                    if (Geometry.DistanceTo(self.Pos, Target.Value) < PointDistanceThreshold)
                    {
                        // When the path runs out, it is reset and the first point is targeted
                        // again, so patrols loop.
                        var nextPoint = path.NextPoint();
                        if (!nextPoint.HasValue)
                        {
                            path.Reset();
                            SetTarget(path.NextPoint());
                        }
                        else
                        {
                            SetTarget(nextPoint);
                        }
                    }
                    break;
                case State.SpottedHero:
                    --timer;

                    if (timer < 0)
                    {
                        CurrentState = State.Escaping;
                    }
                    break;

                case State.Escaping:
                {
                    var viewRect = level.cam.ViewRect;

                    // The escape target is recomputed every frame as 100 px up and left of the
                    // camera view's corner, so it moves with the camera.
                    SetTarget(new Point(viewRect.X - 100, viewRect.Y - 100));

                    base.Update(parent);

                    if (!alarmSystem.AlarmActive)
                    {
                        CurrentState = State.Patrolling;
                    }
                    break;
                }
            }

            UpdateFlashLight();
        }

        private void SetTarget(Option<Point> target)
        {
            Target = target;

            if (Target.HasValue)
            {
                // Both light sprites face left when the target is to the left of the gawk.
                flashLight.IsFlipped = light.IsFlipped = Target.Value.X < self.X;
            }
        }

        private void UpdateFlashLight()
        {
            // The flashlight sits 4 px above the gawk, and the light cone shares its position.
            flashLight.SetPosition(self.X, self.Y - 4);
            light.SetPosition(flashLight.X, flashLight.Y);
        }

        private TextureSprite CreateLight()
        {
            TextureSprite light = TextureSprite.CreateSprite(level, "Misc\\Lights\\yellowFlashLight_237x163", 237, 163, self.X, self.Y, self.Layer, true);

            // The cone pivots 20 px left of its mid-left point, is scaled to 75% and drawn at 80%
            // alpha. It sits one zOrder above the flashlight.
            light.setOriginMidLeft();
            light.SetScale(.75f);
            light.origin = new Vector2(light.origin.X - 20, light.origin.Y);
            light.zOrder = self.zOrder + 2;
            light.Alpha = .8f;

            return light;
        }

        private TextureSprite CreateFlashLight()
        {
            TextureSprite flashLight = TextureSprite.CreateSprite(level, "Misc\\TorchOwl\\tempFlashLight_57x45", 57, 45, self.X, self.Y, self.Layer, true);
            flashLight.setOriginMiddle();
            flashLight.zOrder = self.zOrder + 1;

            return flashLight;
        }

        private enum State
        {
            Patrolling,
            SpottedHero,
            Escaping
        }
    }
}
