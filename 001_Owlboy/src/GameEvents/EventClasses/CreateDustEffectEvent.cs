/*
 * Scatters a burst of animated smoke puffs around a position and finishes at once. createEvent
 * first resolves the two position expressions, then builds the cloud, then raises onFinish and
 * destroys itself, all in one call, so the queue never waits on the smoke. Each puff carries three
 * animators: a frame cycler, a randomized fade-out that destroys the sprite, and a particle
 * movement with its own speed and drift.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class CreateDustEffectEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		PositionExpression targetX, targetY;

		int x, y, radius, amount;

		public CreateDustEffectEvent (EventQueue thisQueue, PositionExpression targetX, PositionExpression targetY, int radius, int amount) : base (thisQueue)
		{
			this.targetX = targetX;
			this.targetY = targetY;
			this.radius = radius;
			this.amount = amount;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			x = EvaluatePosition (targetX);
			y = EvaluatePosition (targetY);
			CreateDustCloud ();
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}

		void CreateDustCloud ()
		{
			for (int i = 0; i < amount; i++) {
				TextureSprite thisSmokeSprite = new TextureSprite (thisQueue.GetSpriteHandler (), "sprSmoke_37x25", 37, 25);
				thisSmokeSprite.SpriteRenderer.loadTexture ();
				thisSmokeSprite.setOriginBottom ();
				level.spriteLayer.AddSprite (thisSmokeSprite);
				// Next(radius * 2) returns 0 to 2·radius−1, so the offset runs from −radius+1 to
				// +radius. For radius 10 that gives x−9 to x+10, and the same holds for Y.
				thisSmokeSprite.X = x + radius - GameInfo.random.Next (radius * 2);
				thisSmokeSprite.Y = y + radius - GameInfo.random.Next (radius * 2);
				// The scale lies in [1, 2), so a puff is drawn between 37x25 and just under 74x50.
				float scale = 1 + (float)GameInfo.random.NextDouble ();
				float width = 37 * scale;
				float height = 25 * scale;
				thisSmokeSprite.SetDestinationRectWidth ((int)width);
				thisSmokeSprite.SetDestinationRectHeight ((int)height);

				TextureSpriteAnimator idle = new TextureSpriteAnimator (level.sprites, 1);
				idle.setAnimationDetails (0, 7, -1, 0, 0.12f, -1, "", 0, null);
				idle.active = true;

				idle.setAnimation (0, true, 0);
				// Each puff starts on a random frame from 0 to 6, so puffs do not animate in step.
				idle.CurrentFrame = GameInfo.random.Next (7);
				thisSmokeSprite.AddAnimator (idle);
				// The fade rate lies in [0.01, 0.03), so puffs vanish at different times.
				float randomizedFade = ((0.01f) + ((float)(0.02f * GameInfo.random.NextDouble ())));
				var fader = new FadeOutAndDestroy (level.sprites, randomizedFade, thisSmokeSprite);
				thisSmokeSprite.AddAnimator (fader);
				var particleDriver = new ParticleMovement (level, thisSmokeSprite);

				particleDriver.gravity = 5f / 1000f;
				// vspeed lies in (−3, −1]. The small gravity then pulls it back toward zero over
				// time.
				particleDriver.vspeed = -(float)(1 + (GameInfo.random.NextDouble () * 2));
				particleDriver.frictionX = 50f / 1000f;

				// hspeed lies in (−2, 2], so puffs drift either way, and frictionX slows the
				// drift.
				particleDriver.hspeed = (float)(2 - (GameInfo.random.NextDouble () * 4));

				thisSmokeSprite.AddAnimator (particleDriver);
			}
		}
	}
}
