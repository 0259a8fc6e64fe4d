/*
 * Four unlockable item identifiers, numbered 0 to 3, with GoldenCoin as default.
 */
namespace Owlboy
{
  public enum UnlockedItemID
  {
    GoldenCoin,
    AlphonseCooldownReduction,
    GeddyRange,
    SpectreCloak,
  }
}
