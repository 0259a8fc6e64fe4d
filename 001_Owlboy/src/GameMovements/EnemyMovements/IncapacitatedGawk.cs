/*
 * Keeps a weakened gawk on the ground, jiggling, until it stands inside a dense-air area; after
 * flyDelay frames it hands the gawk to the GawkHiding sequence. While it is incapacitated, a spin
 * kick sends it into a short damped slide under gravity without damaging it. The first landing
 * raises dust, and the hero entering defined rectangle 0 starts the optional spotted event once.
 * In the Normal state, every frame and every other hit go to GawkHiding.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class IncapacitatedGawk : GawkHiding
    {
        private enum State
        {
            Normal, Incapacitated, CanFly
        }

        /// <summary>
        /// Normal means GawkHiding is in control; CanFly is the countdown before that.
        /// </summary>
        State state = State.Incapacitated;
        /// <summary>
        /// Phase for Stir while incapacitated, later reused as the flyDelay countdown.
        /// </summary>
        float ticks;
        private int flyDelay;
        /// <summary>
        /// Set on the first landing and never cleared, so dust appears only once.
        /// </summary>
        bool landedLast = false;
        Vector2 smackedVelocity;
        Option<string> spottedEvent;

        List<IDenseAirArea> denseAirAreas;

        /// <summary>
        /// Randomize(200) gives each gawk its own starting phase for Stir. The hurt animation and
        /// visibility override the hidden start set by GawkHiding.
        /// </summary>
        public IncapacitatedGawk(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            flyDelay = args.GetMaybe<int>("flyDelay").OrElse(0);
            spottedEvent = args.GetMaybe<string>("spottedEvent");
            spottedEvent.Try(AddEvent);
            state = State.Incapacitated;
            ticks = Utility.Randomize(200);
            self.Animator.PlayAnimation("hurt");
            self.Visible = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Dense-air areas are collected once at load, so CanFly only checks this snapshot.
            denseAirAreas = level.interactiveObjectList.OfType<IDenseAirArea>().ToList();
            // A level flag of 1 for this sprite drops the spotted event so it never starts.
            if (level.GetFlag(self) == 1)
            {
                spottedEvent = null;
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Only a spin kick before Normal sends it sliding: after 5 frames it gets speed 4 at
            // -135 or -45 degrees, depending on which side of the hero it is on.
            bool attackIsSpinKick = bullet.bulletType == BulletType.HeroSpinAttack;
            if (state != State.Normal && attackIsSpinKick)
            {
                flashDelay = 5;
                Delay(5, () =>
                {
                    var ang = self.X < hero.X ? Rad.FromDeg(-135f) : Rad.FromDeg(-45f);
                    smackedVelocity = Geometry.ToVector(4f, ang);
                });
            }
            else
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override void Update(Sprite parent)
        {
            switch (state)
            {
                case State.Incapacitated:
                    // Stir repeats every 90 ticks, which at 1.5 per frame means every 60 frames.
                    ticks += 1.5f;
                    self.offsetX = Stir(ticks);
                    // Once the gawk is inside dense air, gravity is switched off and flyDelay
                    // frames are counted down.
                    if (CanFly)
                    {
                        state = State.CanFly;
                        ticks = flyDelay;
                        grav.active = false;
                    }

                    var len = smackedVelocity.LengthSquared();
                    // The slide lasts while the squared speed is above 0.1. Each frame it keeps 98
                    // percent of its speed and adds 0.16 to Y, and a wall hit cancels the
                    // horizontal motion.
                    if (len > 0.1)
                    {
                        bool hitWall = false;
                        smackedVelocity *= .98f;
                        smackedVelocity.Y += 0.16f;
                        hitWall |= MoveHelper.MoveHorizontal(self, ref pos, grav, smackedVelocity.X);
                        hitWall |= MoveHelper.MoveVertical(self, ref pos, grav, smackedVelocity.Y);
                        if (hitWall)
                        {
                            smackedVelocity.X = 0;
                        }
                    }
                    var landed = grav.CheckBottom();
                    if (landed && !landedLast)
                    {
                        level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        landedLast = true;
                    }
                    TryStartCutscene();
                    UpdateFlashEffect();
                    break;
                case State.CanFly:
                    // With flyDelay 0, the first CanFly frame reaches -1 and hands over at once;
                    // pos is reread from the sprite before GawkHiding takes over.
                    ticks--;
                    if (ticks <= 0)
                    {
                        state = State.Normal;
                        // Activate only flags the gawk, so GawkHiding's hide state still waits for
                        // its delay before jumping.
                        Activate();
                        pos = self.Pos;
                    }
                    break;
                case State.Normal:
                    base.Update(parent);
                    break;
            }
        }

        /// <summary>
        /// Turns gravity on so the gawk can drop.
        /// </summary>
        public void Fall()
        {
            grav.active = true;
        }
            
        /// <summary>
        /// Starts the spotted event the first time the hero touches defined rectangle 0, then
        /// clears it so it cannot repeat.
        /// </summary>
        void TryStartCutscene()
        {
            if (self.definedRectangles.GetMaybe(0)
                .SuchThat(r => hero.CollidesWith(r)))
            {
                spottedEvent.Try(StartEvent);
                spottedEvent = null;
            }
        }

        /// <summary>
        /// Maps the phase to a horizontal offset: 2 from 0 to 5 and from 20 to 25, -2 from 10 to 15
        /// and from 30 to 35, and 0 everywhere else, bounds excluded. For example, ticks 112 gives
        /// 22 and an offset of 2, while ticks 102 gives 12 and an offset of -2.
        /// </summary>
        int Stir(float ticks)
        {
            int offset = 0;
            float quartAngle = ticks % 90;
            if (quartAngle < 5 || 20 < quartAngle && quartAngle < 25)
            {
                offset = 2;
            }
            else if (10 < quartAngle && quartAngle < 15 || 30 < quartAngle && quartAngle < 35)
            {
                offset = -2;
            }
            else
            {
                offset = 0;
            }
            return offset;
        }

        /// <summary>
        /// True if any dense-air area reports that this sprite can fly within it; every area is
        /// asked.
        /// </summary>
        private bool CanFly
        {
            get
            {
                bool willFly = false;
                foreach (var area in denseAirAreas)
                {
                    willFly |= area.CanFlyWithin(self);
                }
                return willFly;
            }
        }
    }
}
