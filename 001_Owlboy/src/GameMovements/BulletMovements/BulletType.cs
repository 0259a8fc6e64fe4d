/*
 * Bullet kinds, with None as the zero default, then one entry per named attack.
 */
namespace Owlboy.GameMovements.BulletMovements
{
  public enum BulletType
  {
    None,
    GeddyBullet,
    GeddyHammer,
    AlphonseShotgunBlast,
    AlphonseLighter,
    HeroSpinAttack,
    WilkFireball,
    SurvivorCrutch,
    TwigBullet,
  }
}
