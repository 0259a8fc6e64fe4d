/*
 * Manages gawk enemies in two ways. GawkManager stores itself in the level under the id
 * "GawkManager" and keeps a list of registered gawk movements, so SendGawksBack can make all of
 * them forget their target. BackgroundGawkSwarm starts inactive with a pool of 50 recoloured
 * background gawks. Once active, it reads the camera rectangle each tick and, in the Spawn state,
 * places a gawk on a random camera edge every 30 ticks. Squawks come faster as more of the pool is
 * in use. In the Escape state, spawning stops and each gawk flies away from the camera centre and
 * is destroyed once it leaves the view.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    class GawkManager : SpriteAnimator
    {
        readonly List<EnemyGawkMovement> gawks;

        public GawkManager(Level level, TextureSprite self) : base(level, self)
        {
            gawks = new List<EnemyGawkMovement>();
            // The fixed id is the key other code uses to find this manager in storedSprites.
            self.spriteID = "GawkManager";
            level.storedSprites.Add(self.spriteID, self);
        }

        public void RegisterGawk(EnemyGawkMovement gawk)
        {
            gawks.Add(gawk);
        }

        public void RemoveGawk(EnemyGawkMovement gawk)
        {
            gawks.Remove(gawk);
        }

        public void SendGawksBack()
        {
            // The loop runs over the list directly, so gawks must not register or unregister from
            // inside ForgetTarget.
            foreach (EnemyGawkMovement gawk in gawks)
                gawk.ForgetTarget();
        }
    }

    class BackgroundGawkSwarm : SpriteAnimator
    {
        private enum State { Spawn, Escape }

        readonly Pool<BackgroundGawk> pool;
        readonly string palette;
        State CurrentState;

        int spawnDelay;
        int squawkDelay;

        Rectangle camRect;

        public BackgroundGawkSwarm(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // args[0] names the colour swap that every pooled gawk applies when its content loads.
            palette = args[0];
            // Gawks are only used in this reaction, so we're gonna create them all here
            pool = Pool.CreateAnims<BackgroundGawk>(
                level,
                50,
                "Enemies\\Gawk\\spr_Gawk_81x70",
                81,
                70
            );
            // The back-reference must be set before content loading, because each gawk reads
            // manager.palette in its LoadAdditionalContent.
            foreach (BackgroundGawk gawk in pool)
                gawk.manager = this;
            active = false;

        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Pooled gawks are not loaded by the base call, so the pool's content is forwarded
            // here.
            pool.LoadAdditionalContent();
        }

        public void SetState(string state)
        {
            // The string must match an enum name exactly, "Spawn" or "Escape"; Enum.Parse throws
            // ArgumentException for anything else.
            CurrentState = (State)System.Enum.Parse(typeof(State), state);
        }

        public bool AllGawksGone()
        {
            return pool.ActiveParticles.Count <= 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            // camRect is refreshed before any gawk update reads it, since the gawks wrap and
            // despawn against this rectangle.
            camRect = level.cam.GetViewRect();

            switch (CurrentState)
            {
                case State.Spawn:
                    // spawnDelay starts at zero, so the first active tick in Spawn places a gawk
                    // at once; after that one appears every 30 ticks.
                    spawnDelay--;
                    if (spawnDelay <= 0)
                    {
                        SpawnGawkAlongEdges();
                        spawnDelay = 30;
                    }
                    break;
                case State.Escape:
                    break;
            }

            // progress is the share of the pool now in use. For example, 25 of 50 gives 0.5.
            float progress = (float)pool.ActiveParticles.Count / pool.Capacity;
            squawkDelay--;
            if (!AllGawksGone() && squawkDelay <= 0)
            {
                // The interval tweens from about 90 (plus a random extra) when few gawks are out
                // toward about 20 (plus a random extra) when the pool is full. The ease-out curve
                // shortens it quickly at first.
                squawkDelay = (int)Tween.ByFunction(90 + Utility.Randomize(50), 20 + Utility.Randomize(15),
                    progress, Tween.EaseOutSine);

                float pitchModifier = Utility.Randomize(12f);
                // Randomize between two squacks minimal
                if (Utility.Randomize(1f) < 0.5f)
                    AudioManager.PlaySoundPitched("BackgroundGawkSquawk", "squawk1", Utility.Randomize(0.2f), pitchModifier);
                else
                    AudioManager.PlaySoundPitched("BackgroundGawkSquawk", "squawk2", Utility.Randomize(0.2f), pitchModifier);
            }
        }

        void SpawnGawkAlongEdges()
        {
            // Start with a random position
            Vector2 newPos = Utility.RandomPos(camRect);
            // Based on random start, move the point to one of the edges of the camera rect
            switch(Utility.Randomize(4))
            {
                case 0:
                    // Left egde
                    newPos.X = camRect.Left;
                    break;
                case 1:
                    // Right egde
                    newPos.X = camRect.Right;
                    break;
                case 2:
                    // Top
                    newPos.Y = camRect.Top;
                    break;
                case 3:
                    // Bottom
                    newPos.Y = camRect.Bottom;
                    break;
            }
            // Now place a gawk on these new coordinates
            pool.PlaceParticle(newPos, self.Layer);
        }

        class BackgroundGawk : Particle
        {
            readonly Pool<BackgroundGawk> pool;
            int flapDelay;
            public BackgroundGawkSwarm manager;

            public BackgroundGawk(Level level, TextureSprite self, Pool<BackgroundGawk> pool) : base(level, self)
            {
                this.pool = pool;
                self.CreateAnimations(level, 1);
                self.DefineAnimation(6, 0, 0, 0.09f, -1, "fly");
                // Horizontal speed starts between 1 and 3 with a random sign, and IsFlipped later
                // follows that sign.
                velocity.X = 1 + Utility.Randomize(2f);
                if (Utility.Randomize(1f) > 0.5f)
                    velocity.X = -velocity.X;
                // Gawks keep updating offscreen, which the wrap-around and despawn checks rely on.
                self.UpdateOffscreen = true;
            }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
                // Recolouring uses the palette named in the swarm's arguments.
                ColorSwap swap = level.GetColorSwap(out int _, manager.palette);
                self.Recolor(swap);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                switch (manager.CurrentState)
                {
                    case State.Spawn:
                        self.IsFlipped = velocity.X < 0;

                        // Gravity adds 0.1 per tick, and fall speed is capped at 7.
                        velocity.Y += 0.1f;
                        if (velocity.Y > 7)
                            velocity.Y = 7;
                        // Each time the animation reaches frame 1, the wing beat lifts the gawk
                        // with an upward speed of 2 to 4 and rolls a pause of up to 30 ticks
                        // before the next flap.
                        if (self.Animator.ChangedFrameTo(1))
                        {
                            velocity.Y = -2 - Utility.Randomize(2f);
                            flapDelay = Utility.Randomize(30);
                        }
                        if (self.Animator.AnimationFinished)
                        {
                            flapDelay--;
                            if (flapDelay <= 0)
                                self.Animator.PlayAnimation("fly");
                        }

                        // We'll just let them fly around the screen
                        UpdatePos();
                        // If they go wider than the screen, loop on the x axis
                        if (self.RealDestRect.Right < manager.camRect.Left - 50)
                            pos.X = manager.camRect.Right + 100;
                        if (self.RealDestRect.Left > manager.camRect.Right + 50)
                            pos.X = manager.camRect.Left - 100;
                        if (self.RealDestRect.Bottom < manager.camRect.Top - 50)
                            pos.Y = manager.camRect.Bottom + 100;
                        if (self.RealDestRect.Top > manager.camRect.Bottom + 50)
                            pos.Y = manager.camRect.Top - 100;
                        break;
                    case State.Escape:
                        self.IsFlipped = velocity.X < 0;

                        Vector2 center = manager.camRect.Center.AsVector2();
                        // The angle points from the camera centre to the gawk, so each flap pushes
                        // it outward.
                        float angle = Geometry.PointDirection(center, self.Pos);

                        velocity.Y += 0.1f;
                        if (velocity.Y > 7)
                            velocity.Y = 7;
                        if (self.Animator.ChangedFrameTo(1))
                        {
                            // Each flap replaces the velocity with speed 4 along that outward
                            // angle plus 1 of lift.
                            velocity = Geometry.ToVector(4, angle);
                            velocity.Y -= 1;
                        }
                        if (self.Animator.AnimationFinished)
                        {
                            // Escape never resets flapDelay, so the countdown continues from what
                            // Spawn left behind.
                            flapDelay--;
                            if (flapDelay <= 0)
                                self.Animator.PlayAnimation("fly");
                        }

                        // When they leave the screen, we delete them
                        if (!manager.camRect.Intersects(self.RealDestRect))
                            self.destroy();

                        break;
                }

                UpdatePos();

            }

            public override void Requeue()
            {
                // The particle goes back to its own pool so PlaceParticle can reuse it.
                pool.Requeue(this);
            }
        }
    }
}
