namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Something the camera can follow: its position, the point the camera offsets from, and its
    /// centre.
    /// </summary>
    public interface ICameraTarget
    {
        int CameraX { get; }
        int CameraY { get; }
        int CameraOffsetX { get; }
        int CameraOffsetY { get; }
        int CameraCenterX { get; }
        int CameraCenterY { get; }
    }
}
