/*
 * A metal crate variant whose death is permanent and whose constructor rejects a blank or
 * whitespace-only sprite ID.
 */
using System;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class PermanentlyBrokenMetalCrate : MetalBreakCrate
	{
		public PermanentlyBrokenMetalCrate(Level level, TextureSprite self)
			: base(level, self)
		{
			if (string.IsNullOrWhiteSpace(self.spriteID))
				throw new ArgumentException("Permanently breakable objects need a sprite id.");
			PermanentDeath = true;
		}
	}
}
