/*
 * Plain enum, not flags, so each resistance combination has its own member.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public enum DamageResistance
  {
    None,
    Physical,
    PhysicalAndFire,
    Fire,
    PhysicalFireAndExplosive,
    PhysicalAndExplosive,
    FireAndExplosive,
  }
}
