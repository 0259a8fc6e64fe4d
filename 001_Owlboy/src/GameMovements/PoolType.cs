/*
 * String keys for object pools; const values are copied into use sites at compile time. Several
 * names differ from their values, so trace by the string: SmallFlame is "flameBurst" and
 * SurpriseEffect is "surprise".
 */
namespace Owlboy.GameMovements
{
  internal static class PoolType
  {

    public const string MetalDebris = "metalDebris";

    public const string MetalDebrisLite = "metalDebrisLite";

    public const string BushLeaves = "bushLeaves";

    public const string SmallFlame = "flameBurst";

    public const string Glow = "glow";

    public const string Wood = "wood";

    /// <summary>
    /// All lowercase, like "chasebomb"; string keys compare case-sensitively by default, so casing
    /// must match exactly.
    /// </summary>
    public const string ProxyBomb = "proxybomb";

    public const string ChaseBomb = "chasebomb";

    public const string Missile = "missile";

    public const string Sparks = "sparks";

    public const string DirectDust = "directDust";

    public const string FeetDust = "feetDust";

    /// <summary>
    /// Starts with a capital D, unlike the surrounding camelCase keys.
    /// </summary>
    public const string D1Debris = "D1Debris";

    public const string WoodDebris = "woodDebris";

    public const string BrownRocks = "brownRocks";

    public const string CeilingDebris = "ceilingDebris";

    public const string HpEffect = "hpEffect";

    public const string SurpriseEffect = "surprise";

    public const string FloatDust = "floatDust";

    public const string BeamDust = "beamDust";

    public const string CannonSmoke = "cannonSmoke";
  }
}
