/*
 * Sets up six animations for a teleport pod sprite and otherwise does nothing. Update is empty, so
 * this animator itself never changes the animation.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class TeleportPod : SpriteAnimator
	{
		public TeleportPod(Level level, TextureSprite self)
			: base(level, self)
		{
			self.CreateAnimations(level, 6);
			self.DefineAnimation(1, "idle", -1, 0, 0.12f);
			self.DefineAnimation(3, -1, 1, 0.12f, -1, "pop");
			self.DefineAnimation(3, 0, 0, 0.12f, 3, "startGlow");
			self.DefineAnimation(4, -1, 0, 0.12f, -1, "glowLoop");
			self.DefineAnimation(3, 0, 0, 0.12f, 5, "startGlowReverse");
			self.DefineAnimation(4, -1, 0, 0.12f, -1, "glowLoopReverse");
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		/// <summary>
		/// The override is empty, so base.Update does not run either.
		/// </summary>
		public override void Update( Sprite parent )
		{

		}

	}
}
