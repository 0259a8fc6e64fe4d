/*
 * Spawns flying targets from a pool. The last defined rectangle is the spawn point and the earlier
 * rectangles are destinations. A counter first delays spawning by 40 ticks, and each newly built
 * target takes the rectangle at the current counter index as its destination.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class PirateTargetRow : SpriteAnimator
  {
    private readonly Point spawnPos;

    private readonly Pool<ReuseSprite> targets;

    private int counter;

    public PirateTargetRow(Level level, TextureSprite self) : base(level, self)
    {
      spawnPos = self.definedRectangles.Last().ToPoint();
      var targetPositions = self.definedRectangles.Take(self.definedRectangles.Count - 1).Select(r => r.ToPoint()).ToList();

      targets = new Pool<ReuseSprite>(targetPositions.Count - 1, CreateTarget);

      // Construction fails with ArgumentException unless there are more than two destination
      // rectangles.
      if (targetPositions.Count() <= 2)
      {
        throw new ArgumentException("PirateTargetRow needs at least two defined rectangles." +
          "A target will be spawned for every rectangle beyond the first.");
      }

      counter = 40;
    }

    public override void Update(Sprite parent)
    {
      if (!active)
      {
        return;
      }

      counter--;

      // Once counter reaches zero, each tick asks the pool to place a target at the spawn point.
      // When the pool builds a new sprite it calls CreateTarget, which moves counter up by one.
      if (counter <= 0)
      {
        targets.PlaceParticle(spawnPos.X, spawnPos.Y, self.Layer);
      }
    }

    private ReuseSprite CreateTarget(Pool<ReuseSprite> pool)
    {
      var spawnPos = self.definedRectangles[counter].ToPoint();

      var result = new ReuseSprite(level, pool, "targetflying", 57, 70);

      result.setOriginBottom();

      var pt = new PirateTarget(level, result, spawnPos);

      result.AddAnimator(pt);

      counter++;

      return result;
    }
  }
}
