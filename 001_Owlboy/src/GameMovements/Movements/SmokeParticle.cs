/*
 * Pooled smoke puffs that are pushed out with a force, slowed by friction to a stop, and zoomed in
 * from a small scale. Each puff ends when it goes off screen, stops moving, hits a pirate minion
 * or one of its custom targets, or collides. ReleaseWithForce sets its motion and targets, Place
 * resets its look when it is reused, and Requeue hands the puff back to the SmokeParticleCreator
 * that premade it.
 */
using System; 
using GamedevUtility;
using System.Collections.Generic;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SmokeParticle : Recycler
    {
        /// <summary>
        /// Kept only so Requeue can return this puff to the pool that made it.
        /// </summary>
        SmokeParticleCreator creator;
        LightweightAnimator animator;
        SpriteSprayEffect spray;
        ParticleMovement particleMove;
        SpawnParticleOnCollisionWith collisionChecker;
        ZoomIn zoomIn;
        public SmokeParticle(Level level, TextureSprite self, SmokeParticleCreator creator) : base(level, self)
        {
            this.creator = creator;
			self.setOriginMiddle();
			animator = new LightweightAnimator(level, self, 10, 0.09f, false, true);
            self.AddAnimator(animator);
            // A 22 by 22 box centred on the middle origin.
            self.SetCollisionDefinition(-11, -11, 22, 22);
            // Burst played when the puff hits something; ReleaseWithForce points it opposite the
            // travel direction.
            spray = new SpriteSprayEffect(level, "wispySmoke_52x58_strip10", 52, 58) { MaxFrames = 10, Amount = 3, AngleOffset = 90f, Friction = 0.02f, MinSpeed = 1f, Scale = 0.5f, Alpha = 1 };
            // Gravity is zero, so only the friction set in ReleaseWithForce slows the puff.
            particleMove = new ParticleMovement(level, self) { active = true, gravity = 0 };
            self.AddAnimator(particleMove);
            self.AddAnimator(new DeleteOffScreen(level, self));
            // Once movement drops below the inertness threshold of 1, the puff zooms out at 0.02
            // per step and is removed.
            self.AddAnimator(new DeleteInertParticle(level, particleMove, 1f) { Destroyer = new OldZoomOutAndDestroy(level, self, 0.02f) { RemoveWhenDone = true } });
            self.AddAnimator(new DestroyOnCollision(level, self) { Spray = spray, SpawnFromFront = true });
            // Matches any sprite that carries a PirateMinionMovement.
            Predicate<Sprite> searchForPirateMinion = (spr) => spr.GetAnimator<PirateMinionMovement>() != null;
            // Searches through the level's enemy searcher and skips the NPC list, destroying the
            // puff on a hit.
            collisionChecker = new SpawnParticleOnCollisionWith(level, self, spray, searchForPirateMinion, level.enemySearcher) { DestroyOnCollision = true, SearchNpcList = false };
            self.AddAnimator(collisionChecker);
            float maxScale = 0.4f;
            // Grows toward a scale of 0.4 in steps of 0.08; Place resets it for each reuse.
            zoomIn = new ZoomIn(level, self, maxScale) { Step = 0.08f};
            self.AddAnimator(zoomIn);
            self.zOrder--;
        }
        public void ReleaseWithForce(float force, Rad angle, float ticksTillStopped, IEnumerable<Sprite> customTargets)
        {
            // The stop time is pulled 5% earlier and then given a random extra of up to a tenth.
            // For 120 ticks this is 114 plus Randomize(12), so puffs released together do not all
            // stop on the same tick.
            float ticksTillDirectlyStopped = ticksTillStopped - ticksTillStopped / 20 + Utility.Randomize(ticksTillStopped / 10);
            Microsoft.Xna.Framework.Vector2 forceVector = Geometry.ToVector(force, angle);
            spray.Angle = angle + Geometry.Rad(180);
            particleMove.vspeed = forceVector.Y;
            particleMove.hspeed = forceVector.X;
            // Each axis gets friction equal to its speed divided by the stop time, so both axes
            // lose their speed over the same number of ticks and the puff slows along a straight
            // line.
            particleMove.frictionX = Utility.Abs(forceVector.X / ticksTillDirectlyStopped);
            particleMove.frictionY = Utility.Abs(forceVector.Y / ticksTillDirectlyStopped);
            // Extra sprites the collision checker also reacts to.
            collisionChecker.CustomTargets = customTargets;
        }
        public override void Place()
        {
            base.Place();
            self.Alpha = 1;
            // Random starting rotation for variety between reused puffs.
            self.angle = Utility.Randomize(Geometry.Rad(360));
            animator.CurrentFrame = 0;
            zoomIn.Reset();
        }
        public override void Requeue()
        {
            creator.Requeue(this); //the sprites are responsible for requeueing themself
        }
    }
    public class SmokeParticleCreator : OldEffectCreator<SmokeParticle>
    {
        public SmokeParticleCreator(Level level) : base(level)
        {
        }
        /// <summary>
        /// Builds a new creator on every call and passes it to Init with the smoke strip texture
        /// and its 52 by 58 frame size.
        /// </summary>
        public static SmokeParticleCreator GetOrNew(Level level)
        {
            SmokeParticleCreator creator = new SmokeParticleCreator(level);
            creator = (SmokeParticleCreator)Init(creator, "wispySmoke_52x58_strip10", 52, 58, 20);
            return creator;
        }
        /// <summary>
        /// Each pooled puff is a fresh texture sprite with its SmokeParticle attached as one of its
        /// animators.
        /// </summary>
        protected override SmokeParticle PremakeParticle()
        {
            var self = GetTextureSprite();
            SmokeParticle smokeParticle = new SmokeParticle(level, self, this);
            self.AddAnimator(smokeParticle);
            return smokeParticle;
        }
    }
}
