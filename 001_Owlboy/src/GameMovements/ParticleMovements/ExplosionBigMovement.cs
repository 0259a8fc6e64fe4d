/*
 * Runs a one-shot big explosion. The constructor attaches a non-looping animator with two
 * animations, starts animation 0, and gives the sprite a random rotation and a random horizontal
 * flip. Update destroys the parent once that animation finishes, and Reset replays animation 0 so
 * the sprite can be reused.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Utility = GamedevUtility.Utility;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class ExplosionBigMovement : SpriteAnimator, IResettable
	{
		readonly TextureSpriteAnimator anim;

		public ExplosionBigMovement(SpriteHandler sprites, TextureSprite self)
			: base(sprites)
		{
			this.anim = new TextureSpriteAnimator(sprites, 2);
			anim.Loop = false;
			anim.active = true;
			anim.setAnimationDetails(0, 19, 0, 0, 0.03f, -1, "", 0, null);
			anim.setAnimationDetails(1, 7, 0, 0, 0.03f, -1, "", 0, null);
			anim.setAnimation(0, true, 0);

			self.AddAnimator(anim);

			self.angle = Utility.ToRadians(Utility.Randomize(360));
			if (Utility.Round(Utility.Randomize(1f)) == 0)
				self.flipped = SpriteEffects.FlipHorizontally;
		}

		public void Reset()
		{
			anim.PlayAnimation(0, true);
		}

		public override void Update(Sprite parent)
		{
			if (active && anim.AnimationFinished)
			{
				// The finish check needs this animator to be active.
				parent.destroy();
				
			}
			base.Update(parent);
		}
	}
}
