/*
 * Plays a power-surge effect as a chain of sixteen animated textures drawn on this sprite's layer
 * at its position. The constructor builds every part up front with its own origin. Update advances
 * the current part by hand and switches to the next one when its frame nears the end. After the
 * last part, playback loops back to part 8 from frame 1, so parts 8 to 15 repeat until the
 * animator is deactivated.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
  class PowerSurge : SpriteAnimator
  {
    private readonly LightweightAnimator[] parts;
    
    private readonly SpriteList layer;
    private readonly int repeatTexture;
    private readonly int repeatFrame;
    
    private LightweightAnimator currentAnim;
    private int currentIndex;
    
    private int CurrentIndex
    {
      get
      {
        return currentIndex;
      }
      set
      {
        currentIndex = value;
      }
    }

    public PowerSurge(Level level, TextureSprite self) : base(level, self)
    {
      layer = self.Layer;
      string[] paths = {
        "1_143x145_strip15",
        "2_116x232_strip8",
        "3_68x44_strip13",
        "4_116x337_strip7",
        "5_98x98_strip4",
        "6_225x200_strip5",
        "7_98x124_strip16",
        "8_131x173_strip3",
        "9-1_418x399_strip4",
        "9-1_418x399_strip4",
        "9-2_418x399_strip4",
        "9-3_418x399_strip4",
        "9-4_418x399_strip4",
        "9-5_418x399_strip4",
        "9-6_418x399_strip4",
        "9-7_418x399",
      };

      Microsoft.Xna.Framework.Vector2[] offsets = {
        new Microsoft.Xna.Framework.Vector2(72, -12),
        new Microsoft.Xna.Framework.Vector2(60, 100), 
        new Microsoft.Xna.Framework.Vector2(39, -52),
        new Microsoft.Xna.Framework.Vector2(60, 100),
        new Microsoft.Xna.Framework.Vector2(51, -34),
        new Microsoft.Xna.Framework.Vector2(35, 62),
        new Microsoft.Xna.Framework.Vector2(51, -8),
        new Microsoft.Xna.Framework.Vector2(67, 1),
        new Microsoft.Xna.Framework.Vector2(217, 138), 
        new Microsoft.Xna.Framework.Vector2(217, 138),
        new Microsoft.Xna.Framework.Vector2(217, 138),
        new Microsoft.Xna.Framework.Vector2(217, 138),
        new Microsoft.Xna.Framework.Vector2(217, 138),
        new Microsoft.Xna.Framework.Vector2(217, 138),
        new Microsoft.Xna.Framework.Vector2(217, 138),
        new Microsoft.Xna.Framework.Vector2(217, 138)
      };

      // Paths and offsets pair by index; each offset becomes that part's origin, so both arrays
      // must keep the same length and order.
      var pathList = paths.Select(str => "Levels\\OwlboyLibrary\\Power\\" + str).ToArray();
      // ToArray forces the lazy GetParts, so all sprites are created once here and then reused
      // through destroy and Recover.
      parts = GetParts(pathList).ToArray();
      for (int i = 0; i < offsets.Length; ++i)
      {
        parts[i].self.origin = offsets[i];
      }
      // The loop restarts at part 8 (the first 9-1 texture) and from frame 1, not 0.
      repeatTexture = 8;
      repeatFrame = 1;
    }

    IEnumerable<LightweightAnimator> GetParts(IEnumerable<string> paths)
    {
      foreach (var path in paths)
      {
        var texInfo = path.AsSpriteInfo();
        var tex = TextureSprite.CreateSprite(level, path, texInfo.Width.Value, texInfo.Height.Value, layer, false);
        
        // A path without a strip count, like the final 9-7 texture, gets 1 frame through
        // OrElse(1).
        var anim = new LightweightAnimator(level, tex, texInfo.Frames.OrElse(1), 0.09f, false, false) {
        };
        tex.AddAnimator(anim);
        
        yield return anim;
      }
    }

    public void Show()
    {
      SetPart(0);
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      if (!active) return;

      if (currentAnim != null)
      {
        // The part's animator is updated here by hand; this drives its frame advance.
        currentAnim.Update(currentAnim.self);
        // The switch happens on the last frame index, one before MaxFrame.
        if (currentAnim.CurrentFrame == currentAnim.MaxFrame - 1)
        {
          SetPart(CurrentIndex + 1);
        }
      }
    }

    private void SetPart(int index)
    {
      // GetMaybe yields no value past the end, which sends playback to the repeat branch.
      var nextPart = Option.GetMaybe(parts, index);

      if (nextPart.HasValue)
      {
        if (currentAnim != null)
          currentAnim.self.destroy();
        var animator = nextPart.Value;
        animator.CurrentFrame = 0;
        animator.self.Recover();
        animator.self.Layer = layer;
        animator.self.SetPosition(self.Pos);
        currentAnim = animator;
      }
      else
      {
        // Past the last part, the current sprite is removed and part 8 is recovered mid-animation.
        // For example, index 16 becomes 8 showing frame 1.
        currentAnim.self.destroy();
        var animator = parts[repeatTexture];
        animator.self.Recover();
        animator.self.Layer = layer;
        animator.self.SetPosition(self.Pos);
        currentAnim = animator;
        index = repeatTexture;
        currentAnim.CurrentFrame = repeatFrame;
        currentAnim.self.Layer = layer;
      }

      CurrentIndex = index;
    }
  }
}
