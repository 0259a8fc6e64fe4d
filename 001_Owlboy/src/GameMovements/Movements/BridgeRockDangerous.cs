/*
 * Drives a hazard rock that rolls sideways at a fixed xSpeed and spins 4 to 6 degrees per frame in
 * a random direction. It plays a sound and shakes once when it first enters the view. Touching the
 * hero hurts the hero and destroys the rock, and so does passing X 12500.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
namespace Owlboy.GameMovements.Movements {
  public class BridgeRockDangerous : BridgeRockBase {
    float xSpeed;
    bool madeSound;
    public BridgeRockDangerous(Level level, TextureSprite self, float xSpeed) : base(level, self) {
      rotateSpeed = 4F + Utility.Randomize(2F);
      if (Utility.Randomize(100) > 50) {
        rotateSpeed = -rotateSpeed;
      }
      this.xSpeed = xSpeed;
      self.UpdateOffscreen = true;

      // The start angle and frame are set here at construction instead of in
      // LoadAdditionalContent.
      angle = Utility.Randomize(360);
      self.angle = Geometry.Rad(angle);
      float factor = angle / 360F;
      int animFrame = (int)Tween.ByFunction(20, 0, factor, Tween.LinearTween);
      self.SetSourceRectX(animFrame * 54);
    }
    public override void Update(Sprite parent) {
      // The base runs first, so rotation is applied before the horizontal move.
      base.Update(parent);
      pos.X += xSpeed;
      self.X = (int)pos.X;
      if (self.X > 12500) {
        self.destroy();
      }
      // madeSound limits the appear sound and shake to the first time the rock is in view.
      if (!madeSound && self.IsInsideView(level)) {
        madeSound = true;
        AudioManager.PlaySound("RockAppear", "crush");
        shakeMove.SetShakeAmount(3F, 3F, true);
      }
      if(self.CollidesWith(level.hero)){
        AudioManager.PlaySound("ChaseBridgeRockDestroy", "break");
        level.effects.CreateSmallExplosion(self.Pos, self.Layer, 0F, -1);
        level.heroMove.HurtPlayer(10, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
        // Destroying the rock right after the hit means it can hurt the hero only once.
        self.destroy();
      }
    }
  }
}
