/*
 * A lightweight bullet that eases along EaseOutSine from its spawn point to a target and destroys
 * itself on arrival. The base class still handles enemy hits, walls and the view on every update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.BulletMovements
{
	public class TweenedBullet : LightweightBullet
	{
		public TweenedBullet(Level level, TextureSprite self, Vector2 endPos, float factorPerStep = 0.025f) : base(level, self)
		{
			this.origPos = new Vector2(self.X, self.Y);
			this.pos = this.origPos;
			this.endPos = endPos;
			this.factorPerStep = factorPerStep;
		}

		public override void Update(Sprite parent)
		{
			if (this.factor < 1f)
			{
				this.factor += this.factorPerStep;
				this.pos = Movements.Tween.ByFunction(this.origPos, this.endPos, this.factor, Movements.Tween.EaseOutSine);
				this.self.SetPosition(this.pos);
				// Arrival destroys the sprite in the same update that the base Update runs, so its
				// destroy effect can still fire.
				if (this.factor >= 1f)
				{
					this.self.destroy();
				}
			}
			base.Update(parent);
		}

		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 endPos;

		protected float factor;

		protected float factorPerStep;
	}
}
