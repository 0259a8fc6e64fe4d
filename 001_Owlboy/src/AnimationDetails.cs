/*
 * Groups animation playback settings in a mutable struct; without a using for System,
 * ActionOnFinish's type resolves to the parameterless Action delegate from EnemyMovements.
 */
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy
{
  public struct AnimationDetails
  {
    public int loops;
    public int frames;
    public int repeatframe;
    public float speed;
    public int jumpToAnimation;
    public string animId;
    public int frameToJumpTo;
    public bool isAdvanced;
    public Action ActionOnFinish;
  }
}
