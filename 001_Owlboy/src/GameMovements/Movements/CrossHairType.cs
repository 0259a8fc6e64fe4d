namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// The look of the crosshair (see CameraMovement.SetCursorAnimation): Gunner and Speaking are
    /// centred on the sprite, Normal is the mouse pointer at its top-left corner. The value is the
    /// animation of the level's three-animation arrow sprite (PlatformMovement.AdjustCamera), so
    /// Arrow, the pointer shown when nothing is aimed, is Normal's.
    /// </summary>
    public enum CrossHairType
    {
        Normal,
        Gunner,
        Speaking,
        Arrow = Normal
    }
}
