/*
 * Turns a rotation in degrees into both the sprite's angle and one of 21 frames of a 54-pixel-wide
 * strip. Subclasses only set rotateSpeed and pos. The constructor attaches a ShakerMovement that
 * subclasses trigger through shakeMove.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
namespace Owlboy.GameMovements.Movements {
  /// <summary>
  /// Handles rock rotation and also handles the starting of the bridge mission.
  /// </summary>
  public class BridgeRockBase : SpriteAnimator {
    protected Vector2 pos;
    protected float angle;
    protected float rotateSpeed;
    protected ShakerMovement shakeMove;
    public BridgeRockBase(Level level, TextureSprite self) : base(level, self) {
      // A 40 by 40 collision box centred near the sprite's origin.
      self.SetCollisionDefinition(-20, -16, 40, 40);
      pos = self.Pos;
      shakeMove = new ShakerMovement(level, self);
      shakeMove.AddTo(self);
    }
    public override void LoadAdditionalContent() {
      angle = Utility.Randomize(360);
      self.angle = Geometry.Rad(angle);
      float factor = angle / 360F;
      // Maps the angle to a frame that counts down, so 0 degrees gives 20, 180 gives 10 and 360
      // gives 0. Each frame is 54 pixels along the strip.
      int animFrame = (int)Tween.ByFunction(20, 0, factor, Tween.LinearTween);
      self.SetSourceRectX(animFrame * 54);
      base.LoadAdditionalContent();
    }
    public override void Update(Sprite parent) {
      angle +=  rotateSpeed;
      self.angle = Geometry.Rad(angle);
      // The factor is taken from the angle before wrapping, so the frame for this update uses the
      // angle even when it has just passed 0 or 360.
      float factor = angle / 360F;
      // Wraps past either end back into 0 to 360.
      if(angle > 360F) {
        angle = 0F;
      }
      if(angle < 0F) {
        angle = 360F;
      }
      int animFrame = (int)Tween.ByFunction(20, 0, factor, Tween.LinearTween);
      self.SetSourceRectX(animFrame * 54);
      base.Update(parent);
    }
  }
}
