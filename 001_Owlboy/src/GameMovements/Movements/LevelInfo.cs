using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// Class to attach in levels to handle variable values of the level that needs
	/// to be accessed by other ISOSceneAnimators.
	/// </summary>
	public abstract class LevelInfo: SpriteAnimator {

		protected LevelInfo(Level level, TextureSprite self) : base(level, self) {
            // Registering in the constructor makes a second LevelInfo in the same level fail
            // immediately.
            if (level.vars != null) throw new Exception("There should only ever be one LevelInfo-instance per level.");
            level.vars = this;
        }
    }
}
