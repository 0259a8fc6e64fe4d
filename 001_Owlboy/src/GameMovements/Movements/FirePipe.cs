/*
 * Drives a fire pipe that starts hidden and inactive. Once active, it waits until its target
 * touches the first defined rectangle. The target is the hero, or Alphonse after
 * SetAlphonseMode(true). Then it appears with a sound, a shake, a white flash and 15 metal debris
 * pieces, and it alternates between spewing and resting. On load it registers with the
 * FurnaceDreadnought named "Furnace" when one exists. In Alphonse mode the second rectangle
 * damages Alphonse once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
namespace Owlboy.GameMovements.Movements {
  public class FirePipe : BaseFirePipe {
    Pool<ReuseSprite> metalDebris;
    ShakerMovement shakeMove;
    int flameDelay;
    bool isSpewing;
    bool alphonseMode;
    TextureSprite target;
    /// <summary>
    /// If true, means alphonse has taken some damage already, and no more will be taken for the rest of the battle
    /// </summary>
    bool damagedAlphonse;
    public FirePipe(Level level, TextureSprite self) : base(level, self) {
      // Prepares 30 metal debris particles for the reveal burst.
      metalDebris = level.effects.PrepareMetalDebris(30);
      shakeMove = new ShakerMovement(level, self);
      shakeMove.AddTo(self);
      self.Visible = false;
      active = false;
    }
    public override void LoadAdditionalContent() {
      base.LoadAdditionalContent();
      Option<FurnaceDreadnought> furnace = level.TryGetAnimator<FurnaceDreadnought>("Furnace");
      if (furnace.HasValue) {
        furnace.Value.RegisterFirePipe(this);
      }
    }

    /// <summary>
    /// Inflate adds or removes 160 pixels on both the left and right, so the trigger width grows or
    /// shrinks by 320.
    /// </summary>
    public void SetAlphonseMode(bool a) {
      alphonseMode = a;
      if(a) {
        target = level.npcList["Alphonse"] as TextureSprite;
      }
      else {
        target = level.hero;
      }
      var rect = self.definedRectangles[0];
      rect.Inflate(a ? 160 : -160, 0);
      self.definedRectangles[0] = rect;
    }
    public override void Update(Sprite parent) {
      if (!active) {
        return;
      }
      if(!self.Visible) {
        if (!alphonseMode) {
          // Outside Alphonse mode the target is reset to the hero every frame, so it is set even
          // if SetAlphonseMode was never called.
          target = level.hero;
        }
        if(target.CollidesWith(self.definedRectangles[0])) {
          self.Visible = true;
          self.Animator.active = true;
          self.Animator.setAnimation(0);
          AudioManager.PlaySound("FirePipeHitHero", "flameSpark");

          shakeMove.SetShake(0F, 3F);
          level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5F, 0.05F);
          for(int i = 0; i < 15; i++) {
            var tile = metalDebris.PlaceParticle(self.RealDestRect.Center.AsVector2(), self.Layer);
            if (tile.HasValue) {
              var debrisMove = tile.Value.MustGetAnimator<ParticleMovement>();
              float spd = 3F + Utility.Randomize(3F);
              // Debris flies 45 to 135 degrees from the pipe's angle at a speed of 3 to 6.
              float dir = self.angle + Geometry.Rad(45F + Utility.Randomize(90F));
              debrisMove.SetSpeed(spd, dir);
            }
          }
          // isSpewing starts false, so the first toggle, 5 to 9 frames after the reveal, turns the
          // fire on.
          flameDelay = 5 + Utility.Randomize(5);
        }
      }
      else {
        if(flameDelay > 0) {
          flameDelay--;
          if(flameDelay <= 0) {
            // Bursts last 90 frames plus up to 30, with 60-frame rests between them.
            isSpewing = !isSpewing;
            if(isSpewing) {
              flameDelay = 90 + Utility.Randomize(30);
            }
            else {
              flameDelay = 60;
            }
          }
        }
        if(isSpewing) {
          SpewFire(alphonseMode);
        }

        // damagedAlphonse makes this a one-time hit for the rest of the battle.
        if(alphonseMode && !damagedAlphonse) {
          if(self.definedRectangles.Count > 1) {
            var r = self.definedRectangles[1];
            if(r.Intersects(target.collisionRect)) {
              damagedAlphonse = true;
              Option<AlphonseDreadnaughtEscape> aphDread = target.TryGetAnimator<AlphonseDreadnaughtEscape>();
              if (aphDread.HasValue) {
                aphDread.Value.Damage();
              }
            }
          }
        }
      }
    }
  }
}
