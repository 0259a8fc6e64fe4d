using System.Collections.Generic;

namespace Owlboy.GameMovements
{
  public interface IHasAdditionalSprites
  {
    /// <summary>
    /// Extra sprites belonging to the implementer, given as a lazily enumerable sequence.
    /// </summary>
    IEnumerable<Sprite> AdditionalSprites { get; }
  }
}
