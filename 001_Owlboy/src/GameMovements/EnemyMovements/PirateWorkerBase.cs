/*
 * Sets up the shared body, physics and movement helpers for pirate worker enemies. The constructor
 * registers 23 named animations, a collision box, a gravity movement, a shaker and a debris pool.
 * The walk, run and climb helpers move the sprite only on ticks where the playing animation
 * changes frame, using a fixed distance for each frame, so travel stays in step with the footstep
 * sounds. StartClimb also turns gravity off, and SetGravity turns it back on or off.
 */
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.ItemMovements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class PirateWorkerBase : BaseEnemyMovement {
    protected Gravity grav;
    protected TextureSpriteAnimator anims;
    
    protected ShakerMovement shakeMove;
    
    protected Pool<ReuseSprite> metalDebris;
    
    public PirateWorkerBase(Level level, TextureSprite self) : base(level, self) {
      // The 23 passed here matches the number of animations defined below.
      self.CreateAnimations(level, 23, true);

      self.DefineAnimation(10, -1, 0, 0.12f, -1, "idle");
      self.DefineAnimation(8, -1, 0, 0.1f, -1, "walk");
      self.DefineAnimation(6, -1, 0, 0.12f, -1, "talk");
      self.DefineAnimation(8, -1, 0, 0.06f, -1, "run");
      self.DefineAnimation(8, -1, 0, 0.1f, -1, "climb");
      self.DefineAnimation(2, 0, 0, 0.12f, -1, "jumpUp");
      self.DefineAnimation(3, -1, 1, 0.12f, -1, "jumpDown");

      self.DefineAnimation(6, -1, 0, 0.1f, -1, "clamor");

      self.DefineAnimation(7, -1, 0, 0.12f, -1, "turret");

      self.DefineAnimation(2, 0, 0, 0.12f, -1, "turretLook");
      self.DefineAnimation(2, 0, 0, 0.12f, -1, "turretLookStop");
      self.DefineAnimation(3, 0, 0, 0.12f, -1, "claw");
      self.DefineAnimation(4, 0, 0, 0.12f, -1, "deflect1");
      self.DefineAnimation(4, 0, 0, 0.12f, -1, "deflect2");

      self.DefineAnimation(15, 0, 0, 0.12f, -1, "circleThrow");
      self.DefineAnimation(2, 0, 0, 0.12f, -1, "drawBomb");
      self.DefineAnimation(8, -1, 0, 0.12f, -1, "reelBomb");
      self.DefineAnimation(6, 0, 0, 0.12f, -1, "slash");
      self.DefineAnimation(2, 0, 0, 0.12f, -1, "slashEnd");
      
      self.DefineAnimation(2, -1, 0, 0.12f, -1, "hurt");

      self.DefineAnimation(2, -1, 0, 0.12f, -1, "wallSlide");
      self.DefineAnimation(9, 0, 0, 0.12f, -1, "knockOut");
      self.DefineAnimation(4, -1, 0, 0.12f, -1, "daze");

      // anims points at the animator that holds the named animations, so the helpers can check
      // AnimationPlaying by name.
      anims = self.Animator;
      
      self.SetCollisionDefinition(-16, -48, 32, 37);

      // grav is kept in a field so climbing and SetGravity can switch it on and off later.
      grav = MovementCreator.CreateGravityMovement(self, level);
      grav.AddTo(self);
      
      shakeMove = new ShakerMovement(level, self);
      shakeMove.AddTo(self);

      // The debris pool is fetched by key from level.sharedPools, with a size of 50 and the level
      // effects' factory.
      metalDebris = level.sharedPools.Get("metalDebrisLite", 50, level.effects.PremakeMetalDebrisLite);
    }
    
    public override void Update(Sprite parent) {
      base.Update(parent);
    }

    protected void UpdateClimb() {
      int move = 0;
      bool playSound = false;
      bool rotate = false;

      // Distances apply only on the tick a frame changes. Frames 0 and 4 move 6 pixels and play a
      // sound, and one full 8-frame cycle raises the sprite 6+12+11+8+6+12+11+8 = 74 pixels.
      if (this.anims.AnimationPlaying == "climb") {
        if (anims.CheckFrameChange()) {
          if (anims.CurrentFrame == 0) {
            move = 6;
            playSound = true;
          } else {
            if (anims.CurrentFrame == 1) {
              move = 12;
            } else {
              if (anims.CurrentFrame == 2) {
                move = 11;
              } else if (anims.CurrentFrame == 3) {
                move = 8;
              } else if (anims.CurrentFrame == 4) {
                move = 6;
                playSound = true;
              } else if (anims.CurrentFrame == 5) {
                move = 12;
              } else if (anims.CurrentFrame == 6)  {
                move = 11;
              } else if (anims.CurrentFrame == 7) {
                move = 8;
              }
            }
          }
        }
      }

      // Pitch rises with distance from the hero: at 300 pixels it is 300/600*64 = 32. From 600
      // pixels on, no sound plays.
      if (playSound) {
        float dist = Geometry.PointDistance(self.Pos, level.hero.Pos);

        if (dist < 600) {
          float pitch = (dist / 600f) * 64f;

          AudioManager.PlaySoundPitched("PirateWorkerBaseClimb", "turn2", 0.25f, pitch);
        }
      }

      // On each sound frame the sprite also shakes and the animator is given 20 delay steps.
      if (playSound) {
        shakeMove.SetShake(0, 2f);
        anims.SetDelaySteps(20);
      }

      // Y decreases to move upward. On ticks without a frame change, move stays 0.
      this.self.Y -= move;
    }
    
    protected void UpdateWalk() {
      int move = 0;
      bool playSound = false;

      // One walk cycle covers 5+3+2+3+6+3+2+5 = 29 pixels, with sounds on frames 1 and 5.
      if (anims.AnimationPlaying == "walk" && anims.CheckFrameChange()) {
        switch (anims.CurrentFrame) {
          case 0:
            move = 5;
            break;
          case 1:
            move = 3;
            playSound = true;
            break;
          case 2:
            move = 2;
            break;
          case 3:
            move = 3;
            break;
          case 4:
            move = 6;
            break;
          case 5:
            move = 3;
            playSound = true;
            break;
          case 6:
            move = 2;
            break;
          case 7:
            move = 5;
            break;
        }
      }

      if (playSound) {
        float dist = Geometry.PointDistance(self.Pos, level.hero.Pos);

        if (dist < 600) {
          // Pitch falls with distance: it is 6 at the hero's position, 6 - 0.5*16 = -2 at 300
          // pixels, and nearly -10 just inside 600.
          float pitch = 6f - (dist / 600f) * 16f;

          AudioManager.PlaySoundPitched("PirateWorkerBaseWalk", "turn2", 0.25f, pitch);
        }
      }

      // A flipped sprite moves toward positive X; an unflipped one moves toward negative X.
      if (this.self.IsFlipped) {
        this.self.X += move;
      } else {
        this.self.X -= move;
      }
    }
    
    protected void UpdateRun() {
      int move = 0;
      bool playSound = false;

      // One run cycle covers 56 pixels, almost twice a walk cycle, with sounds on frames 2 and 6.
      if (this.anims.AnimationPlaying == "run") {
        if (this.anims.CheckFrameChange()) {
          switch (this.anims.CurrentFrame) {
            case 0:
              move = 10;
              break;
            case 1:
              move = 7;
              break;
            case 2:
              move = 4;
              playSound = true;
              break;
            case 3:
              move = 7;
              break;
            case 4:
              move = 10;
              break;
            case 5:
              move = 5;
              break;
            case 6:
              move = 7;
              playSound = true;
              break;
            case 7:
              move = 6;
              break;
          }
        }
      }

      if (playSound) {
        float dist = Geometry.PointDistance(self.Pos, level.hero.Pos);

        if (dist < 600) {
          float pitch = (6f - (dist / 600f) * 16f);

          // Unlike the walk sound, this call passes no volume, only a pitch computed the same way
          // as for walking.
          AudioManager.PlaySound("PirateWorkerBaseRun", "turn2", pitch);
        }
      }

      if (this.self.IsFlipped) {
        this.self.X += move;
      } else {
        this.self.X -= move;
      }
    }

    public virtual void StartWalk() {
      this.anims.setAnimation("walk");
    }

    public virtual void StartRun() {
      this.anims.setAnimation("run");
    }

    public virtual void StartClimb() {
      this.anims.setAnimation("climb");
      // Gravity is switched off for the climb; SetGravity is how it is turned back on.
      this.grav.active = false;
    }

    public void SetGravity(bool g) {
      this.grav.active = g;
      // IgnoreCollisions is set to true on every call, whether gravity is being turned on or off.
      this.grav.IgnoreCollisions = true;
    }
  }
}
