/*
 * Groups hurt-action identifier strings; const values are copied into each use site at compile
 * time, so changing one needs every user rebuilt. Values are compared as strings, so their exact
 * spelling and casing matter.
 */
namespace Owlboy.GameMovements
{
  internal static class HurtAction
  {

    public const string TwigWebBullet = "twigWeb";

    public const string MetalChunk = "MetalChunk";

    public const string RolledOver = "rolledOver";

    public const string Fruit = "fruit";

    public const string Firefly = "fireFly";

    public const string GawkThrown = "thrownGawk";

    public const string Explode = "explode";

    public const string Screw = "screw";

    public const string Ward = "ward";

    public const string BreakableRock = "breakablerock";

    public const string ChestPickup = "chestPickup";

    /// <summary>
    /// PascalCase like MetalChunk and a few others, unlike the camelCase majority; default C#
    /// string equality is ordinal and case-sensitive.
    /// </summary>
    public const string PirateBullet = "PirateBullet";

    public const string Guardian1 = "Guardian1";

    public const string MoltFlame = "moltFlame";

    public const string FireBlast = "fireBlast";

    public const string Lighter = "lighter";

    public const string TurretPellet = "TurretPellet";

    public const string HyperBeam = "HyperBeam";

    public const string TriggerBomb = "TriggerBomb";

    public const string Missile = "missle";

    public const string Crush = "crush";

    public const string TwigSwish = "twigSwish";

    public const string HeroRoll = "heroRoll";

    public const string HeroSpin = "heroSpin";

    public const string AnneWhack = "anneWhack";

    public const string Water = "water";

    public const string Waterfall = "waterfall";

    /// <summary>
    /// Value wording differs from the name, as with GawkThrown ("thrownGawk"), so search by value
    /// when tracing where a string came from.
    /// </summary>
    public const string GeddyCollision = "collideWithGeddy";

    public const string SpectreAttack = "spectreAttack";

    public const string SpectreRoll = "spectreRoll";
  }
}
