/*
 * Drives a fire pipe that spews flames every frame. If the sprite has a second defined rectangle,
 * that rectangle is a zone. On the frame the hero enters the zone while grappling, a swoosh sound,
 * dust and three flame particles appear at the hero.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
namespace Owlboy.GameMovements.Movements {
  public class ConstantFirePipe : BaseFirePipe {
    bool heroInside;
    public ConstantFirePipe(Level level, TextureSprite self) : base(level, self) {
      self.Animator.PlayAnimation(0);
    }
    public override void Update(Sprite parent) {
      base.Update(parent);
      SpewFire(false);
      if(self.definedRectangles.Count > 1) {
        // heroInside keeps the previous frame's state, so the effect fires only on entry. A hero
        // who enters without grappling must leave and come back in to trigger it.
        if(!heroInside) {
          heroInside = level.hero.CollidesWith(self.definedRectangles[1]);
          if(heroInside && level.heroMove.IsGrappling) {
            AudioManager.PlaySound("FireSwoosh", "shoot4");
            level.effects.CreateDustEffect(level.hero.X, level.hero.Y, 5, 16, self.Layer);
            for(int i = 0; i < 3; i++) {
              // Each of the three flames gets a random direction and a speed of 1 to 2.
              flameParticles.CreateNewParticle(level.hero.X, level.hero.CenterY, Geometry.Rad(Utility.Randomize(360)), 1F + Utility.Randomize(1F), -500, self.Layer);
            }
          }
        }
        else {
          heroInside = level.hero.CollidesWith(self.definedRectangles[1]);
        }
      }
    }
  }
}
