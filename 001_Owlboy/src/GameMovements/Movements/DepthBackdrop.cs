/*
 * Gives its sprite a fixed draw depth, parsed as an integer from the first argument, and marks the
 * sprite's layer for sorting.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
	public class DepthBackdrop : SpriteAnimator
	{
		public DepthBackdrop(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			self.Layer.sortList = true;
			self.zOrder = Parse.AsInt(args[0]);
		}
	}
}
