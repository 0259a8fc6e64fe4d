/*
 * Particle that stays hidden and inactive until SetPath builds a Bezier path from the sprite's
 * current position through two control points to an end point. Each Update then flickers its alpha
 * at random, speeds up gradually, and moves it along the path. It is drawn with a white blend
 * shader.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SolusStar : Particle
    {
        PathWalker path;
        float speed = 0;

        public SolusStar(Level level, TextureSprite self) : base(level, self)
        {
            pos = self.Pos;
            // Inactive and fully transparent, so Update returns early and nothing shows until
            // SetPath.
            active = false;
            self.Alpha = 0;
            self.Shader = new BlendColorShader(_spriteHandler, Color.White, 1f);
            self.UseEffect = true;
        }

        public void SetPath(float q2x, float q2y, float q3x, float q3y, float q4x, float q4y)
        {
            // The path starts from wherever the sprite is now, and speed is reset, so each call
            // starts a new flight from rest.
            pos = self.Pos;
            Vector2 start = pos;
            Vector2 quad2 = new Vector2(q2x, q2y);
            Vector2 quad3 = new Vector2(q3x, q3y);
            Vector2 target = new Vector2(q4x, q4y);
            path = new PathWalker(new BezierPath(start, quad2, quad3, target));
            active = true;
            speed = 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            // Alpha is 0.4 plus a random amount, redrawn every frame, which gives the flicker.
            self.Alpha = 0.4f + Utility.Randomize(0.6f);
            // Speed grows by 0.01 per frame toward 3, so it reaches full speed after 300 frames.
            speed = Utility.StepTowards(speed, 0.01f, 3);
            pos = path.AdvanceBy(speed, 0.2f);
            self.SetPosition(pos);
        }

        public override void Requeue()
        {
        }
    }
}
