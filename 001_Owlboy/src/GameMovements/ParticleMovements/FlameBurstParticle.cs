/*
 * Keeps an animated flame sprite pinned at the position captured by Reset, with the highest
 * zOrder. Reset rewinds the frame, picks a random animation speed and turns on off-screen updates.
 * Update turns those updates off once the sprite reports it should be deleted.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class FlameBurstParticle : SpriteAnimator, IResettable
	{
		Vector2 pos;
		LightweightAnimator anim;
		float ySpeed;

		public FlameBurstParticle(Level level, TextureSprite self)
			: base(level, self)
		{
			self.SetOrigin(10, 23);
			self.zOrder = int.MaxValue;
			anim = new LightweightAnimator(level, self, 10, 0.12f, true, false);
			self.AddAnimator(anim);
		}

		public void Reset()
		{
			anim.CurrentFrame = 0;
			anim.Speed = 0.02f + Utility.Randomize(0.02f);
			this.pos = self.Pos;
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			self.SetPosition(this.pos);

			if (self.ShouldDelete())
				self.UpdateOffscreen = false; 
		}
	}
}
