namespace Owlboy.GameEvents
{
  /// <summary>
  /// Numbers for the Vellie story flags. The values 3, 13 and 14 are not defined in this class.
  /// </summary>
  internal static class FlagType
  {

    public const int Vellie_AsioFliesOff = 1;

    public const int Vellie_Bullied = 2;

    public const int Vellie_ChasingTwig = 4;

    public const int Vellie_CompletedDungeonVellie = 5;

    public const int Vellie_PirateAttackOver = 6;

    public const int Vellie_TownMeetingOver = 7;

    public const int Vellie_LeftVellie = 8;

    public const int Vellie_AdventDestroyed = 9;

    public const int Vellie_RebuildingBegun = 10;

    public const int Vellie_GeddyLeftParty = 11;

    public const int Vellie_GeddyBackInParty = 12;

    public const int Vellie_MolstromDefeated = 15;
  }
}
