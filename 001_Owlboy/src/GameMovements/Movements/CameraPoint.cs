/*
 * Fixed camera target at integer coordinates, immutable because both fields are readonly; offset,
 * position and center all report the same point. The Vector2 constructor truncates toward zero, so
 * (10.9, -2.5) becomes (10, -2).
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public struct CameraPoint : ICameraTarget
    {
        private readonly int x;
        private readonly int y;

        public CameraPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public CameraPoint(Vector2 pos)
        {
            x = (int)pos.X;
            y = (int)pos.Y;
        }
        public int CameraOffsetX { get { return CameraX; } }
        public int CameraOffsetY { get { return CameraY; } }
        public int CameraX { get { return x; } }
        public int CameraY { get { return y; } }
        public int CameraCenterX { get { return CameraX; } }
        public int CameraCenterY { get { return CameraY; } }
    }
}
