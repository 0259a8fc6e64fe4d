/*
 * Wall door that breaks after two accepted rams and shatters into particles cut from its own
 * texture. The constructor builds a queue of masked particles and registers the door as
 * interactive. Each accepted Ram costs one health, starts a 60-frame cooldown that Update counts
 * down, and sprays dust toward the hero. When health reaches zero, Ram stores the hit angle and
 * force and calls Destroy, which hides the door, launches the queued parts with that angle and
 * force, and starts the optional named event. Particles hand themselves back through Requeue.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Option;

namespace Owlboy.GameMovements.Movements
{
	public class BreakableDoor : DoorDungeonMovement, IRammable, IParticleCreator, IDestructible
	{
		private Queue<IRecycler> parts;

		private int partsPerMaskFrame;
		
		private int currentMaskFrame;

		private int health;

		private int cooldown;

		private Rad explodeAngle;

		private float explodeForce;

		private Option<string> eventName;

		public BreakableDoor(Level level, TextureSprite self, Arguments args) : base(level, self, self.definedRectangles[0], args.UnnamedArgs)
		{
			eventName = args.GetMaybe<string>("event");
			eventName.Try(AddEvent);
			partsPerMaskFrame = PartsPerMaskFrame;
			// The Queue constructor enumerates the lazy CreateParticles at once, so the mask-frame
			// counter set on the line above is used up here.
			parts = new Queue<IRecycler>(CreateParticles(NumParticles));
			health = 2;
			level.interactiveObjectList.Add(this);
		}

		/// <summary>
		/// Spreads the particles over four mask frames. With 20 particles this gives ceil(20/4.0) =
		/// 5 per frame. With 10 it gives ceil(2.5) = 3, so the frames run 0,0,0,1,1,1,2,2,2,3.
		/// </summary>
		protected int PartsPerMaskFrame => (int) Math.Ceiling(NumParticles / 4.0);

		protected virtual int NumParticles => 20;

		private IEnumerable<IRecycler> CreateParticles(int count)
		{
			for (int i = 0; i < count; i++)
			{
				var newSprite = TextureSprite.FromSameTexturedSprite(level, self, true);
				// The copy starts destroyed so it stays hidden until PlacePart recovers it.
				newSprite.destroy();
				var particle = new MaskedSpriteParticle(level, newSprite, this, currentMaskFrame);
				partsPerMaskFrame--;
				if (partsPerMaskFrame == 0)
				{
					partsPerMaskFrame = PartsPerMaskFrame;
					currentMaskFrame++;
				}
				newSprite.AddAnimator(particle);
				yield return particle;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (cooldown > 0)
			{
				cooldown--;
			}
		}

		public void Requeue(IRecycler part)
		{
			parts.Enqueue(part);
		}

		public bool Ram(Rad angle, float force)
		{
			// Hits during the cooldown are ignored and cost no health.
			if (cooldown > 0)
			{
				return false;
			}

			health--;
			cooldown = 60;
			// Only one StirMovement is added at a time, so repeated rams do not stack.
			if (!self.HasAnimator<StirMovement>())
			{
				var stir = new StirMovement(level, self, 2) { Timer = 20 };
				self.AddAnimator(stir);
			}

			for (int i = 0; i < 20; i++)
			{
				CreateParticle();
			}

			// Health starts at 2 and each accepted ram subtracts one, so the second accepted ram
			// breaks the door and returns true; every other call returns false.
			if (health == 0)
			{
				explodeAngle = angle;
				explodeForce = force;
				Destroy();
				return true;
			}

			return false;
		}

		/// <summary>
		/// When called directly rather than through Ram, the parts use whatever explode angle and
		/// force were stored last; explodeForce stays 0 if Ram never set it.
		/// </summary>
		public void Destroy()
		{
			self.destroy();
			
			for (int i = 0; i < NumParticles; i++)
			{
				PlacePart();
			}
			
			eventName.Try(StartEvent);
		}

		private void CreateParticle()
		{
			int x = self.X - 20 + Utility.Randomize(40);
			int y = self.Y - 20 + Utility.Randomize(40);
			var sprite = TextureSprite.CreateSprite(level, "black", 3, 3, x, y, self.Layer, true);
			sprite.setOriginMiddle();
			sprite.Tint = Color.Black;
			var hero = level.hero;

			float ef = 1 + Utility.Randomize(3f);
			Rad a = (Rad.Direction(self.X, self.Y, hero.X, hero.Y));
			// Subtracting 20 degrees and adding 40 leaves a net direction 20 degrees off the line
			// from the door to the hero.
			var v = Geometry.ToVector(ef, (a - Rad.FromDeg(20)) + Rad.FromDeg(40));
			var mov = ParticleMovement.BouncerWithSpeed(level, sprite, v);
			
			sprite.AddAnimator(mov);
		}

		private void PlacePart()
		{
			var maybePart = Option.GetMaybe(parts);
			maybePart.Try(part =>
			{
				part.self.SetRandomPosition(self.definedRectangles[1]);
				part.self.Layer = self.Layer;
				part.self.Recover();
				part.Place();
				var bitPart = (MaskedSpriteParticle) part;
				bitPart.SetVelocity(explodeAngle + Rad.Random * 0.2f, explodeForce * Utility.Randomize(2f));
			});
		}
		
	}
}
