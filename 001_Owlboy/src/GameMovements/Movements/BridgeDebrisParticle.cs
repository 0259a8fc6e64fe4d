/*
 * Animates one pooled debris piece. Reset gives it a random frame, angle, spin and upward speed,
 * and it starts invisible. Update spins it, lifts it, fades it in for a random time, then fades it
 * out and destroys it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  public class BridgeDebrisParticle : SpriteAnimator, IResettable {
    float rotateSpeed;
    float ySpeed;
    /// <summary>
    /// Keeps a float position so that sub-pixel rise speeds add up between frames.
    /// </summary>
    Vector2 pos;
    int fadeDelay;
    public BridgeDebrisParticle(Level level, TextureSprite self) : base(level, self) {
      self.setOriginMiddle();
    }
    public void Reset() {
      pos = self.Pos;
      // Chooses one of the seven frames in the strip by shifting the source rectangle a whole
      // frame width.
      self.SetSourceRectX(self.Width * Utility.Randomize(7));
      self.angle = Geometry.Rad(Utility.Randomize(360F));
      rotateSpeed = Geometry.Rad(0.5F + Utility.Randomize(0.5F));
      if(Utility.Randomize(100) < 50) {
        rotateSpeed = -rotateSpeed;
      }
      // The speed is negative so the piece moves up by 0.1 to 0.35 each frame.
      ySpeed = -(0.1F + Utility.Randomize(0.25F));

      // Alpha rises by 0.025 each frame for 240 to 299 frames before the fade-out starts.
      fadeDelay = 240 + Utility.Randomize(60);
      self.Alpha = 0F;
      self.UpdateOffscreen = true;
    }
    public override void Update(Sprite parent) {
      self.angle += rotateSpeed;
      pos.Y += ySpeed;
      self.SetPosition(pos);
      if(fadeDelay > 0) {
        fadeDelay--;
        self.Alpha += 0.025F;
      }
      else {
        self.Alpha -= 0.01F;
        if(self.Alpha <= 0F) {
          // Offscreen updating is turned off before destroy, so a destroyed piece is no longer
          // updated off view.
          self.UpdateOffscreen = false;
          self.destroy();
        }
      }
      base.Update(parent);
    }
  }
}
