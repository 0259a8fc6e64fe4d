/*
 * Adds nothing to SpriteAnimator; its constructor only passes the level and sprite to the base.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChaseBombIgnoreArea : SpriteAnimator
	{
		public ChaseBombIgnoreArea(Level level, TextureSprite self) : base(level, self)
		{
		}
	}
}
