/*
 * Keeps dust drifting through the level's parallax depth by spawning a FloatingDustParticle from a
 * shared pool every second frame. Each particle goes to a random point of the camera view on one
 * of eleven layers, and its position is scaled into that layer's space. LoadAdditionalContent must
 * fill the layer list before Update runs, since Update picks an index from the list's count. The
 * cooldown, camera and pool come from the AirDustManager base.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements {
  public class AirDustManagerD3 : AirDustManager {
    List<SpriteList> layerList;
    public AirDustManagerD3(Level level, TextureSprite self) : base (level, self) {
      // The pool is shared under the name "floatDust", so other users of that name draw from the
      // same 100-count pool.
      dustPool = Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 100, "Effects\\sprParticle1_2x2_strip13");
      layerList = new List<SpriteList>();
    }
    public override void LoadAdditionalContent() {
      layerList.Add(level.layerDictionary["para03"]);
      layerList.Add(level.layerDictionary["para04"]);
      layerList.Add(level.layerDictionary["para05"]);
      layerList.Add(level.layerDictionary["para06"]);
      layerList.Add(level.layerDictionary["para07"]);
      layerList.Add(level.layerDictionary["para08"]);
      layerList.Add(level.layerDictionary["para09"]);
      layerList.Add(level.layerDictionary["aboveLayer"]);
      layerList.Add(level.layerDictionary["para11"]);
      layerList.Add(level.layerDictionary["para12"]);
      layerList.Add(level.layerDictionary["para13"]);
      base.LoadAdditionalContent();
    }
    public override void Update(Sprite parent) {
      particleCooldown--;
      if(particleCooldown <= 0) {
        Rectangle camRect = cam.GetViewRect();
        int xp = camRect.X + Utility.Randomize(camRect.Width);
        int yp = camRect.Y + Utility.Randomize(camRect.Height);
        // A value of 2 makes one spawn attempt every second frame.
        particleCooldown = 2;
        int layerIndex = Utility.Randomize(layerList.Count);
        SpriteList list = layerList[layerIndex];
        // Multiplying by the layer's scrolling coefficient maps the view point into that layer,
        // for example xp 1000 with coefficient 0.5 becomes 500.
        xp = (int)(xp * list.scrollingCoeff.X);
        yp = (int)(yp * list.scrollingCoeff.Y);
        var tile = dustPool.PlaceParticle(xp, yp, list);
        // PlaceParticle can come back without a value, and then nothing is set up for this frame.
        if (tile.HasValue) {
          FloatingDustParticle particle = tile.Value.MustGetAnimator<FloatingDustParticle>();
          particle.SetVelocity(0.1F + Utility.Randomize(0.1F), Geometry.Rad(270));
          // Particles on slower layers (coefficient 0.7 or less) are drawn at half size, and
          // nearer layers get full size.
          if(list.scrollingCoeff.X <= 0.7F) {
            particle.self.SetScale(0.5F);
          }
          else {
            particle.self.SetScale(1F);
          }
        }
      }      
    }
  }
}
