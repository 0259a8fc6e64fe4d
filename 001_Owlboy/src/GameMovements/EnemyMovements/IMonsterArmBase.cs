/*
 * Declares read-only contracts for a chain leader's stopped state and speed, and for a monster arm
 * base's position, rendering data and arm-regrowth request.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
  public interface IChainLeader {
    bool Stopped { get; }
    float Speed { get; }
  }

  public interface IMonsterArmBase {
    bool Flipped { get; }
    SpriteShader Shader { get; }
    Point Pos { get; }
    int ZOrder { get; }
    Option<TextureSpriteAnimator> ShieldRingAnims { get; }
    bool IsArmMonster { get; }
    void QueueArmRegrowth();
    string SpriteID { get; }
  }
}
