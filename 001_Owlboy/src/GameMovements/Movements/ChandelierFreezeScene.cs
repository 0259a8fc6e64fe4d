/*
 * Swings the sprite around a target angle of -45 degrees once active is set. It stays inactive
 * after construction. The code speeds up toward the target, overshoots, and then brakes and
 * reverses, so the sprite keeps swinging back and forth. It registers itself in the level's NPC
 * list and fetches the EscapingAirArea named "EscapeAirHoleLite" at load.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  public class ChandelierFreezeScene : SpriteAnimator {
    /// <summary>
    /// Current angle of the chain.
    /// </summary>
    float angle;
    /// <summary>
    /// Current angular speed.
    /// </summary>
    float angleSpeed;
    /// <summary>
    /// Current angle target.
    /// </summary>
    float angleTarget;
    /// <summary>
    /// The speed used for acceleration.
    /// </summary>
    float angleSpeedMax;
    /// <summary>
    /// The manager for emitting escaping air particles.
    /// </summary>
    EscapingAirArea escapeArea;
    public ChandelierFreezeScene(Level level, TextureSprite self) : base(level, self) {
      // The first speed cap is 3 to 4 degrees per frame.
      angleSpeedMax = 3F + Utility.Randomize(1F);
      angleTarget = -Geometry.Rad(45F);
      level.AddToNpcList(self);
      active = false;
    }
    public override void LoadAdditionalContent() {
      escapeArea = level.npcList["EscapeAirHoleLite"].MustGetAnimator<EscapingAirArea>();
      base.LoadAdditionalContent();
    }
    public override void Update(Sprite parent) {
      if(active) {
        // angle is in radians, while angleSpeed is in degrees per frame and goes through Rad
        // before it is added.
        if(angle < angleTarget) {
          // Accelerates by 0.25 to 0.275 degrees per frame, capped at angleSpeedMax.
          angleSpeed += 0.25F + Utility.Randomize(0.025F);
          if(angleSpeed > angleSpeedMax) {
            angleSpeed = angleSpeedMax;
          }
          angle += Geometry.Rad(angleSpeed);
          // Each time the swing crosses the target a new cap is drawn, so each swing has a
          // different top speed.
          if(angle > angleTarget) {
            angleSpeedMax = 3F + Utility.Randomize(1F);
          }
        }
        else {
          angleSpeed -= 0.25F + Utility.Randomize(0.025F);
          if(angleSpeed < -angleSpeedMax) {
            angleSpeed = -angleSpeedMax;
          }
          angle += Geometry.Rad(angleSpeed);
          if(angle < angleTarget) {
            angleSpeedMax = 3F + Utility.Randomize(1F);
          }
        }
        // The sprite angle is written only while active, so it holds still when inactive.
        self.angle = angle;
      }
      base.Update(parent);
    }
  }
}
