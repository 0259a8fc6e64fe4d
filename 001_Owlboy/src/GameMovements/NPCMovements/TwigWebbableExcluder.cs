/*
 * Turns the sprite's defined rectangles into areas once at construction and registers with the
 * level's interactors. It then yields those stored areas one by one to any caller asking for
 * excluded regions, so rectangles changed later are not seen.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using System.Collections.Generic;
  using System.Linq;
  using GamedevUtility;
  using GameEvents;
  using Movements;
  using Owlboy.ScreenManagement.Animators;

  public class TwigWebbableExcluder : SpriteAnimator, ITwigWebbableExcluder
  {
    public TwigWebbableExcluder(Level level, TextureSprite self) : base(level, self)
    {
      excludeAreas = self.definedRectangles.Select(r => new Area(r)).ToList();
      level.AddToInteractors(this);
    }

    private readonly List<Area> excludeAreas;

    public IEnumerable<Area> GetExcludedRects()
    {
      foreach (var area in excludeAreas)
      {
        yield return area;
      }
    }
  }
}
