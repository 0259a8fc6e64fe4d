namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// The look of the crosshair (see CameraMovement.SetCursorAnimation): Gunner and Speaking are
    /// centred on the sprite, Normal is the mouse pointer at its top-left corner.
    /// </summary>
    public enum CrossHairType
    {
        Normal,
        Gunner,
        Speaking,
        Arrow
    }
}
