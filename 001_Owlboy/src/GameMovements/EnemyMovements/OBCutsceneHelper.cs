/*
 * Walks one sprite to a target x and teleports three named gunners into a row beside the hero.
 * While active, Update steps the float x toward targetX, writes its truncated value to the sprite
 * and plays walking; on arrival it restores the animation, toggles facing and deactivates.
 * LineUpGunners staggers one TeleportIn per name through Delay.
 */
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using System.Collections.Generic;
using System.Linq;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
  class OBCutsceneHelper : SpriteAnimator
  {
    Sprite spriteToMove;
    int targetX;
    float x;
    float speed;

    public OBCutsceneHelper(Level level, TextureSprite self) : base(level, self)
    {
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      if (!active) return;

      if (spriteToMove != null)
      {
        var animator = spriteToMove.MustGetAnimator<IAnimationController>();
        this.x = GamedevUtility.Utility.StepTowards(this.x, this.speed, this.targetX);
        spriteToMove.X = (int)x;
        
        // The check uses the truncated int, so approaching from above it passes early: x at 100.4
        // heading for 100 already counts as arrived.
        if (this.spriteToMove.X == this.targetX)
        {
          animator.RestoreAnimation();
          spriteToMove.IsFlipped = !spriteToMove.IsFlipped;
          this.active = false;
        }
        else
        {
          animator.PlayWalkingAnimation();
          spriteToMove.IsFlipped = this.targetX < this.x;
        }
      }
    }

    public void LineUpGunners()
    {
      var positionList = new Dictionary<string, int>();
      positionList.Add("Mechanic", 25);
      positionList.Add("Alphonse", 70);
      positionList.Add("Spiderguy", 110);

      var keys = positionList.Keys.ToList();
      for (int i = 0; i < keys.Count; i++)
      {
        var spriteName = keys[i];
        var offsetX = positionList[spriteName];
        // The hero's position is read when the line-up is scheduled, not when each delayed
        // teleport fires.
        var toX = level.hero.X + offsetX;
        var toY = level.hero.Y - 60;
        // Key i teleports after 60 * i delay units, so arrivals fall at 0, 60 and 120; with the
        // hero at (200, 300), offset 70 lands at (270, 240).
        Delay(60 * i, () => TeleportIn(spriteName, toX, toY));
      }
    }

    private void TeleportIn(string spriteName, int x, int y)
    {
      level.callGunners.TeleportToPosition(spriteName, x, y);
      level.storedSprites[spriteName].IsFlipped = true;
    }
  }
}
