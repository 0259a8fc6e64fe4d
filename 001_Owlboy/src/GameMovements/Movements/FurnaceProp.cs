/*
 * Creates the sprite's animations when constructed and defines a single animation, with no
 * per-frame logic.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  public class FurnaceProp : SpriteAnimator {
    public FurnaceProp(Level level, TextureSprite self) : base(level, self) {
      self.CreateAnimations(level, 1, true);
      self.DefineAnimation(6, -1, 0, 0.12F);
    }
  }
}
