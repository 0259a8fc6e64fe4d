/*
 * Gives a sprite six named clips: idle, blink, and a start clip plus a loop clip for spinning each
 * way. It then registers the sprite as a level interactor. Each start clip's extra number matches
 * the index of the loop clip defined right after it.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	internal class AegoliusNub : SpriteAnimator
	{
		public AegoliusNub(Level level, TextureSprite self) : base (level, self)
		{
			self.CreateAnimations(level, 6, true);
			self.DefineAnimation(1, 0, 0, 0.12f, animName: "idle");
			self.DefineAnimation(3, 0, 0, 0.12f, animName: "blink");
			self.DefineAnimation(3, 0, 0, 0.12f, 3, "startSpin");
			self.DefineAnimation(4, -1, 0, 0.12f, animName: "spin");
			self.DefineAnimation(3, 0, 0, 0.12f, 5, "startReverse");
			self.DefineAnimation(4, -1, 0, 0.12f, animName: "reverseSpin");
			level.AddToInteractors(this);
		}
	}
}
