/*
 * Keeps a camera point on a circle of radius 500 in the XZ plane, which Owlboy3DPart projects
 * from. SetDistFromCenter turns a 2D position into the angle and height. Update then recomputes x
 * and z from that angle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Owlboy3DCamera : SpriteAnimator
    {
        private const int Radius = 500;

        public Vector3 pos3D;

        public Owlboy3DCamera(Level level, TextureSprite self)
            : base(level, self)
        {
            pos3D = new Vector3(0, 0, -Radius);
            level.AddToInteractors(this);
        }

        public Rad Angle { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            Vector2 circle = Geometry.ToVector(Radius, Angle);
            float x = circle.X, y = pos3D.Y, z = circle.Y;
            pos3D = new Vector3(x, y, z);
            GameInfo.DebugStrings["Position"] = string.Format("{0}, {1}, {2}. Angle: {3}", x, y, z, Angle);
        }

        public void SetDistFromCenter(float x, float y)
        {
            // This is one circumference, about 3141.6, and x times 6 wraps around it. For example,
            // x of about 261.8 gives ratio 0.5, so Angle becomes π minus π/2.
            float eeePie = Radius*(float) Rad.TwoPi;
            float currentDist = (x*6)%eeePie;
            float ratio = currentDist/eeePie;
            Angle = new Rad(ratio)*Rad.TwoPi - Rad.PiOverTwo;
            pos3D.Y = y;
        }
    }
}
