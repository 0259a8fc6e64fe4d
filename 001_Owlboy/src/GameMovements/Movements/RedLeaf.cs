/*
 * A falling leaf particle that spins through an 8-frame animation. It drifts down under weak
 * gravity with horizontal friction, passes through obstacles, and fades out and is destroyed after
 * a delay. Each step, Update checks for ground below the leaf. Once it touches ground, its spin
 * and frame animation stop, so it lies still until the fade removes it.
 */
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class RedLeaf : SpriteAnimator
	{
		private LightweightAnimator anim;
		public ParticleMovement ParticleMove;

		public RedLeaf(Level level, TextureSprite self) : base(level, self)
		{
			self.setOriginMiddle();
			self.SetCollisionDefinition(-5, -5, 10, 10);

			anim = new LightweightAnimator(level, self, 8, .2f, false, true);
			self.AddAnimator(anim);

			ParticleMove = new ParticleMovement(level, self, true);
			ParticleMove.bounceFromGround = true;
			ParticleMove.grav.active = true;
			ParticleMove.grav.PullDelay = ParticleMove.grav.MaxPull = 0.01f;
			// The initial gravity force is the particle's current vertical speed, so any downward
			// motion it already has is kept.
			ParticleMove.grav.force = ParticleMove.vspeed;
			ParticleMove.grav.FloatingPointPrecision = true;
			ParticleMove.grav.Bounce = false;
			ParticleMove.grav.RecalculateDetectors(self);
			ParticleMove.IgnoreObstacles = true;
			ParticleMove.rotateSpeed = Utility.Choose(-(2f + Utility.Randomize(1f)), 2f + Utility.Randomize(1f));
			ParticleMove.frictionX = .025f;
			ParticleMove.PlaySound = false;
			self.AddAnimator(ParticleMove);

			// The fade only begins after 180 update steps.
			self.AddAnimator(new FadeOutAndDestroy(level, self, 0.01f, 0) { delaySteps = 180 });
		}

		public override void Update(Sprite parent)
		{
			if (active && ParticleMove.grav.CheckBottom(self))
			{
				ParticleMove.rotateSpeed = 0;
				anim.active = false;
			}

			base.Update(parent);
		}
	}
}
