/*
 * Plays a timed chain of dust puffs and explosions around a sprite, then destroys it. Each update
 * adds 0.1 to timer, and a step fires only when the floored timer changes, so steps 1 to 5 come
 * about ten updates apart. Step 5 destroys the sprite. Dust puffs are placed 16 units out along
 * offset, which swings by roughly 80 or 170 degrees per puff. Explosions land 8 units out in a
 * random direction.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class ExplodeSequenceMovement : SpriteAnimator, IResettable
	{
		private float timer;
		private float timerPerStep;
		private float offset;
		private int oldTimer;

		public ExplodeSequenceMovement(Level level, TextureSprite self)
			: base(level, self)
		{
			this.offset = Utility.ToRadians(Utility.Randomize(360));
			this.timerPerStep = 0.1f;
		}

		public override void Update(Sprite parent)
		{
			this.timer += this.timerPerStep;

			int t = Utility.Floor(this.timer);
			// oldTimer holds the last floored value, so each step runs once and not on every
			// update in between.
			if (this.oldTimer != t)
			{
				switch (t)
				{
					case 1:
						CreateDust();
						break;
					case 2:
						CreateExplosion();
						break;
					case 3:
						CreateDust();
						break;
					case 4:
						CreateExplosion();
						CreateDust();
						break;
					case 5:
						CreateDust();
						self.destroy();
						break;
				}

				this.oldTimer = Utility.Floor(this.timer);
			}

			base.Update(parent);
		}

		private void CreateExplosion()
		{
			var v = Utility.AsVector2(self.Position);

			Geometry.MoveInDirection(ref v, 8, Utility.ToRadians(Utility.Randomize(360)));

			var res = level.effects.CreateExplosionEffect(v, self.Layer);
			// The explosion is flipped at random, and only if the effect was created.
			if (res  != null && Utility.Round(Utility.Randomize(1f)) == 0)
				res.IsFlipped = true;
		}

		private void CreateDust()
		{
			if (Utility.Round(Utility.Randomize(1f)) == 0)
				this.offset += Utility.ToRadians(80 + Utility.Randomize(20));
			else
				this.offset += Utility.ToRadians(170 + Utility.Randomize(20));

			var v = Utility.AsVector2(self.Position);
			Geometry.MoveInDirection(ref v, 16, this.offset);
			var effect = level.effects.CreateExplosionDustEffect(v, self.Layer);
			if (effect != null)
				effect.angle = this.offset - Utility.ToRadians(60);
		}

		/// <summary>
		/// Restarts the chain from zero with a new random offset and spawns one explosion at the
		/// sprite's position right away.
		/// </summary>
		public void Reset()
		{
			this.offset = Utility.ToRadians(Utility.Randomize(360));
			this.timer = 0;

			var res = level.effects.CreateExplosionEffect(self.Pos, self.Layer);
			if (res != null)
				res.IsFlipped = Utility.Round(Utility.Randomize(1f)) == 0;
		}
	}
}
