namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// How the Mechanic's current weapon fires.
    /// </summary>
    public enum GeddyWeaponSystem
    {
        Normal,
        Rapid,
        Charge
    }
}
