/*
 * Handles a floating bridge rock for a library stage. It registers itself with the level's
 * interactors at load. Each frame it bobs on a sine wave, sinks with easing up to 64 pixels while
 * the hero stands on it, and spins against the hero's running speed. It sets pos and rotateSpeed
 * before handing off to BridgeRockBase, which turns them into the angle and the frame.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
namespace Owlboy.GameMovements.Movements {
  public class BridgeRockLibrary : BridgeRockBase {
    protected bool playerOnTop;
    protected Vector2 origPos;
    protected Vector2 bucklePos;
    float step;
    float buckleDownFactor;
    public BridgeRockLibrary(Level level, TextureSprite self) : base(level, self) {
      // The collision rectangle is the single obstacle that the hero stands on.
      self.ObstacleCollisionList = new Rectangle[1];
      self.ObstacleCollisionList[0] = self.collisionDefinition;
      step = Utility.Randomize(10F);
      origPos = pos;
    }
    public override void LoadAdditionalContent() {
      // The rock adds itself to the interactors once content is loaded.
      level.AddToInteractors(this);
      base.LoadAdditionalContent();
    }
    public override void Update(Sprite parent) {
      Rectangle rock = self.collisionRect;
      // Moving the test box up 8 pixels counts a hero resting on the top surface as touching.
      rock.Y -= 8;
      if(level.hero.collisionRect.Intersects(rock)) {
        if(level.heroMove.gravity.BottomCollision) {
          if(!playerOnTop) {
            // The sound plays only when the rock lands back near rest, with the factor under 0.1.
            if(buckleDownFactor < 0.1F) {
              buckleDownFactor = 0.1F;
              AudioManager.PlaySound("bridgeRockBuckle", "sndHit");
            }
          }
          playerOnTop = true;
          // The hero is locked to the rock's X while riding.
          level.hero.X = self.X;
          rotateSpeed = -level.heroMove.horizontalSpeed * 1.5F;
        }
      }
      else {
        if(playerOnTop) {
          shakeMove.SetShake(3F, 3F);
          AudioManager.PlaySound("bridgeRockShake", "sndHit");
        }
        playerOnTop = false;
        // Once the hero leaves, spin beyond 2 either way loses 0.02 per frame.
        if(rotateSpeed > 2F) {
          rotateSpeed -= 0.02F;
        }
        else if(rotateSpeed < -2F) {
          rotateSpeed += 0.02F;
        }
      }
      step += 0.01F + Utility.Randomize(0.005F);
      // The rock bobs ±16 pixels around its start Y.
      pos.Y = (int)(origPos.Y + Geometry.Sin(step) * 16F);
      if(playerOnTop) {
        // The factor steps 0.015 per frame toward 1 while the hero rides, and toward 0 otherwise.
        buckleDownFactor = Utility.StepTowards(buckleDownFactor, 15F/1000F, 1F);
      }
      else {
        buckleDownFactor = Utility.StepTowards(buckleDownFactor, 15F/1000F, 0F);
      }
      // The eased sink offset is 0 to 64 pixels, for example 32 at a factor of 0.5.
      float y = pos.Y + Tween.ByFunction(0F, 64F, buckleDownFactor, Tween.EaseInOutSine);
      self.Y = (int)y;
      base.Update(parent);
    }
  }
}
