/*
 * Defines seven animations for a teleporter pad sprite and chains two pairs of them each step:
 * when animation 2 finishes it switches to 3, and when 4 finishes it switches to 5.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class TeleporterPad : SpriteAnimator
	{
		public TeleporterPad(Level level, TextureSprite self)
			: base(level, self)
		{
			self.CreateAnimations(level, 7);

			self.DefineAnimation( 1, "idle", -1, 0, 0.12f);
			self.DefineAnimation( 4, 0, 0, 0.12f, -1, "open");
			self.DefineAnimation( 7, 0, 0, 0.12f, -1, "startGlow");
			self.DefineAnimation( 3, -1, 0, 0.12f, -1, "glowLoop");
			self.DefineAnimation( 5, 0, 0, 0.12f, -1, "teleportPart1");
			self.DefineAnimation( 6, 0, 0, 0.12f, -1, "teleportPart2");
			self.DefineAnimation( 3, 0, 0, 0.12f, -1, "close");
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		/// <summary>
		/// base.Update is not called.
		/// </summary>
		public override void Update( Sprite parent )
		{
			// Nothing changes until the current animation has finished. Any finished animation
			// other than 2 or 4 is left as it is.
			if( self.Animator.AnimationFinished)
			{
				if ( self.Animator.CurrentAnimation == 2 )
				{
					self.Animator.setAnimation(3);
				}
				if ( self.Animator.CurrentAnimation == 4 )
				{
					self.Animator.setAnimation(5);
				}
			}
		}
	}
}
