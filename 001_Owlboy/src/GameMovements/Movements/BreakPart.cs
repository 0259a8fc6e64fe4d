/*
 * Turns a sprite into a breakable piece. Another caller can start it through StartBreak or Break,
 * or the hero can set it off by touching one of the sprite's defined rectangles. After an optional
 * delay it plays a crack sound, shakes, scatters ten fading particles, and then floats away while
 * spinning. Its position is kept in a float vector and written to the sprite every frame. Once it
 * has stayed out of view long enough, it destroys itself.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class BreakPart : SpriteAnimator
    {
        /// <summary>
        /// Frames to wait between StartBreak and Break; a value of zero or less breaks at once.
        /// </summary>
        private int breakDelay;
        private bool isBreaking;
        private bool isFloating;
        private string sndName;
        /// <summary>
        /// Counts frames spent out of view while floating, and is reset to 300 on every frame the
        /// piece is visible.
        /// </summary>
        private int hideDelay;
        private float rotateSpeed;
        /// <summary>
        /// Float position that grows a little each frame, so sub-pixel velocities still add up
        /// before SetPosition rounds them onto the sprite.
        /// </summary>
        private Vector2 pos;
        private Vector2 velocity;
        private ShakerMovement shakeMove;

        /// <summary>
        /// A first argument, if present, sets the break delay in frames, and a second one replaces
        /// the default sound name.
        /// </summary>
        public BreakPart(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            if (args.Count > 0)
                breakDelay = Parse.AsInt(args[0]);
            if (args.Count > 1)
                sndName = args[1];
        }

        public BreakPart(Level level, TextureSprite self) : base(level, self)
        {
            pos = self.Pos;
            sndName = "sndCrack";

            // The shaker is attached here so that Break can start a shake later.
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }

        public void StartBreak()
        {
            isBreaking = true;

            // Breaking right away sets isFloating, so with a zero delay Update never runs the
            // countdown branch.
            if (breakDelay <= 0)
                Break();
        }

        public void Break()
        {
            isFloating = true;
            rotateSpeed = 0.2f;

            // Rotation is 0.2 or -0.2 degrees per frame with even odds, and the sign of the
            // horizontal speed is picked the same way.
            if (Utility.Randomize(100) < 50)
                rotateSpeed = -0.2f;

            // Each axis starts between 0.25 and 0.5; for example, a roll of 0.1 gives 0.35.
            velocity.X = 0.25f + Utility.Randomize(0.25f);
            if (Utility.Randomize(100) < 50)
                velocity.X = -velocity.X;

            velocity.Y = 0.25f + Utility.Randomize(0.25f);

            AudioManager.PlaySoundPitched("Breaking" + sndName, sndName, Utility.Randomize(0.5f));
            // Marked to update off-screen so it keeps moving and counting down after it leaves the
            // view.
            self.UpdateOffscreen = true;

            shakeMove.SetShakeAmount(2, 2, true);

            // Ten particles appear within 16 pixels of the piece on each axis, each with a random
            // frame, a scale from 1 to 2 and a slow fade-out.
            for (var i = 0; i < 10; i++)
            {
                var particle = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X - 16 + Utility.Randomize(32), self.Y - 16 + Utility.Randomize(32), self.Layer);
                var animator = new LightweightAnimator(level, particle, 12, 0.14f + Utility.Randomize(0.4f), false, true);
                animator.SetRandomFrame();
                particle.AddAnimator(animator);
                particle.SetScale(1 + Utility.Randomize(1f));
                var movement = new ParticleMovement(level, particle)
                {
                    vspeed = Utility.Randomize(0.25f),
                    frictionX = 0.005f,
                    hspeed = 0.25f + Utility.Randomize(0.25f),
                    gravity = -(0.01f + Utility.Randomize(0.01f)),
                    vspeedMax = 0.5f
                };
                // Particles that spawned left of the piece get a negated horizontal speed, so
                // every particle drifts away from it.
                if (movement.self.X < self.X)
                    movement.hspeed = -movement.hspeed;
                particle.AddAnimator(movement);
                particle.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.005f, particle));
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            if (!isFloating && !isBreaking)
            {
                // Only pieces with defined rectangles can be set off by touch here; any other
                // piece needs StartBreak or Break to be called.
                if (self.definedRectangles != null && self.definedRectangles.Count > 0)
                {
                    //This is a hack to enable breakable blocks with custom collision
                    //(e.g. slanted break block tiles). Defining a rectangle in the
                    //spriteloader enables the use of non-standard collision.
                    foreach (var rect in self.definedRectangles)
                    {
                        if (level.hero.Intersects(rect))
                            StartBreak();
                    }
                }
            }
            else
            {
                //Wait for delay...
                if (isBreaking && !isFloating)
                {
                    // Counts down once per frame; Break sets isFloating, which ends this
                    // countdown.
                    breakDelay--;
                    if (breakDelay <= 0)
                    {
                        Break();
                    }
                }

                if (isFloating)
                {
                    //Slow down horizontal momentum...
                    velocity.X = Utility.StepTowards(velocity.X, 0.002f, 0);

                    //Increase gravity...
                    velocity.Y = Utility.StepTowards(velocity.Y, 0.005f, -1);

                    //Apply velocity...
                    pos += velocity;
                    // Horizontal speed decays by 0.002 per frame toward 0, and vertical speed
                    // moves by 0.005 per frame toward -1, so a starting Y speed of 0.4 reaches -1
                    // after 280 frames.
                    self.SetPosition(pos);

                    //Apply rotation speed and gradually slow it down...
                    if (rotateSpeed > 0)
                    {
                        // Spin grows away from zero by 0.0001 per frame, up to a magnitude of 1 in
                        // its own direction.
                        rotateSpeed = Utility.StepTowards(rotateSpeed, 0.0001f, 1);
                    }
                    else
                    {
                        rotateSpeed = Utility.StepTowards(rotateSpeed, 0.0001f, -1);
                    }
                    self.angle += Geometry.Rad(rotateSpeed);

                    //Remove sprite if off-screen for a while...
                    if (!self.IsInsideView(level))
                    {
                        // hideDelay starts at 0, so a piece that is out of view on its first
                        // floating frame is destroyed at once; a piece that has been seen gets 300
                        // frames.
                        hideDelay--;
                        if (hideDelay <= 0)
                        {
                            self.destroy();
                        }
                    }
                    else
                    {
                        hideDelay = 300;
                    }
                }
            }
        }
    }
}
