using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  public class EscapeAirParticleLite : SpriteAnimator, IResettable {
    /// <summary>
    /// Current speed of the particle
    /// </summary>
    float speed;
    /// <summary>
    /// Current angle of the particle
    /// </summary>
    float angle;
    /// <summary>
    /// Max speed of the particle.
    /// </summary>
    float targetSpeed;
    /// <summary>
    /// Scale to maintain
    /// </summary>
    float scale;
    /// <summary>
    /// Determines if the particle is on it's way out and shouldn't be colliding with anything.
    /// </summary>
    bool fadeOut;
    /// <summary>
    /// Extra precision pos to prevent loss of movement speed due to inconsistent roundings of data types.
    /// </summary>
    Vector2 pos;
    Vector2 velocity;
    EscapingAirArea areaManager;
    public EscapeAirParticleLite(Level level, TextureSprite self) : base(level, self) {
      self.SetCollisionDefinition(-1, -1, 2, 2);
    }
    public void Reset() {
      pos = self.Pos;
      velocity = Vector2.Zero;
      angle = 0F;
      speed = 0F;
      targetSpeed = 0F;
      fadeOut = false;
      self.Alpha = 0F;
      // Speeds up by 0.25 per frame toward 16 to 24, stretching the streak to 1 plus 8 times the
      // speed in pixels. For example, a speed of 16 gives a width of 129.
      targetSpeed = 16F + Utility.Randomize(8F);
      self.UpdateOffscreen = true;
    }
    public void SetVelocity(float spd, float ang) {
      speed = spd;
      angle = ang;
      velocity = Geometry.ToVector(speed, angle);
      self.SetDestinationRectWidth(1);
    }
    public void SetManager(EscapingAirArea manager) {
      areaManager = manager;
    }
    public override void Update(Sprite parent) {
      pos += velocity;
      self.SetPosition(pos);
      if(speed < targetSpeed) {
        speed = Utility.StepTowards(speed, 0.25F, targetSpeed);
        // The width grows with speed so fast particles read as streaks.
        int w = (int)(1 + speed * 8);
        self.SetDestinationRectWidth(w);
        velocity = Geometry.ToVector(speed, angle);
      }
      // Fades in to 0.5 at 0.025 per frame, which takes 20 frames. It then fades out at 0.02 per
      // frame, taking 25 frames, and returns to the pool.
      if(fadeOut) {
        self.Alpha -= 0.02F;
        if(self.Alpha <= 0F) {
          self.UpdateOffscreen = false;
          self.destroy();
        }
      }
      else if(self.Alpha < 0.5F) {
        self.Alpha += 0.025F;
        if(self.Alpha >= 0.5F) {
          fadeOut = true;
        }
      }
      base.Update(parent);
    }
  }
}
