/*
 * Sets up a hidden furnace flame. At load it gives its LightweightAnimator a speed of 0.08 to
 * 0.12, when it has one, and registers itself with the FurnaceDreadnought on the "Furnace" NPC.
 * Update only passes through to the base.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  public class FurnaceFire : SpriteAnimator {
    FurnaceDreadnought furnace;
    public FurnaceFire(Level level, TextureSprite self) : base(level, self) {
      self.Visible = false;
    }
    public override void LoadAdditionalContent() {
      var thing = self.TryGetAnimator<LightweightAnimator>();
      if (thing.HasValue) {
        // Each flame gets its own random speed below 0.12, so the flames don't animate in step.
        thing.Value.Speed = 0.12F - Utility.Randomize(0.04F);
      }
      furnace = level.npcList["Furnace"].MustGetAnimator<FurnaceDreadnought>();
      furnace.RegisterFire(this);
      base.LoadAdditionalContent();
    }
    public override void Update(Sprite parent) {
      base.Update(parent);
    }
  }
}
