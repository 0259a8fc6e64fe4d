/*
 * Sends rock debris rising from just below the camera view, but only while the hero is inside the
 * sprite's first defined rectangle. Each spawn picks para05 or para06 and scales the point into
 * that layer. Pooled BridgeDebrisParticle instances then animate and destroy themselves.
 * UpdateOffscreen keeps the timer running when the area's own sprite is out of view.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  public class BridgeDebrisArea : SpriteAnimator {
    /// <summary>
    /// A list of the sprite layers that needs the rock debris.
    /// </summary>
    List<SpriteList> layerList;
    /// <summary>
    /// Pool for particle reuse.
    /// </summary>
    Pool<ReuseSprite> debrisPool;

    /// <summary>
    /// Frames left until the next debris piece. It starts at 0, so a piece appears on the first
    /// frame the hero is inside.
    /// </summary>
    int debrisDelay;
    public BridgeDebrisArea(Level level, TextureSprite self) : base(level, self) {
      self.UpdateOffscreen = true;
      layerList = new List<SpriteList>();
      debrisPool = Pool.SharedSprites<BridgeDebrisParticle>("bridgeParticle", level, 50, "Levels\\Dungeon3\\_Bridge\\bridgeDebrisBack_17x12_strip7", 17, 12);
    }
    public override void LoadAdditionalContent() {
      layerList.Add(level.layerDictionary["para05"]);
      layerList.Add(level.layerDictionary["para06"]);
      base.LoadAdditionalContent();
    }
    public override void Update(Sprite parent) {
      if(level.hero.Intersects(self.definedRectangles[0])) {
        debrisDelay--;
        if(debrisDelay <= 0) {
          Rectangle camRect = level.cam.GetViewRect();
          int xp = camRect.X + Utility.Randomize(camRect.Width);
          // The spawn point is 64 pixels below the bottom edge of the view, so the rock starts
          // unseen and rises in.
          int yp = camRect.Y + camRect.Height + 64;
          // The next spawn waits 60 frames plus a random amount up to 30.
          debrisDelay = 60 + Utility.Randomize(30);
          int layerIndex = Utility.Randomize(layerList.Count);
          SpriteList list = layerList[layerIndex];
          // The point is scaled by the layer's scrolling coefficient, in the same way as the dust
          // spawner.
          xp = (int)(xp * list.scrollingCoeff.X);
          yp = (int)(yp * list.scrollingCoeff.Y);
          debrisPool.PlaceParticle(xp, yp, list);
        }
      }
      base.Update(parent);
    }
  }
}
