/*
 * Background debris that scrolls up or down with the chase manager's current speed and wraps
 * between Y 720 and Y 1300. Each piece gets a factor of 0.5 plus a random amount. That factor sets
 * its scale, its grey tint and its share of the scroll speed, so smaller pieces are darker and
 * slower, which gives a depth effect.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class D3ChaseDebris : SpriteAnimator
    {
        float moveFactor;

        D3ChaseManager chaseManager;

        Vector2 pos;

        public D3ChaseDebris(Level level, TextureSprite self, D3ChaseManager chaseManager) : base(level, self)
        {
            this.chaseManager = chaseManager;
            // The same factor drives scale, tint and speed, so those three stay consistent with
            // each other.
            moveFactor = 0.5f + GamedevUtility.Utility.Randomize(0.5f);

            self.UpdateOffscreen = true;
            self.setOriginMiddle();

            pos = self.Pos;

            self.SetScale(moveFactor);

            // The grey level grows with the factor: a factor of 0.5 gives 32 + 32 = 64, and a
            // factor of 1 gives 96.
            float tintResult = 32 + 64 * moveFactor;
            self.Tint = new Color((int)tintResult, (int)tintResult, (int)tintResult);
        }

        public override void Update(Sprite parent)
        {
            // The float pos holds the fractional movement, and the sprite gets the truncated
            // integer.
            pos.Y += chaseManager.GetCurrentSpeed() * moveFactor;
            self.Y = (int)pos.Y;

            // The wrap edge follows the scroll direction. When moving down, passing 1300 jumps
            // back to 720. When the speed is zero or negative, dropping below 720 jumps to 1300.
            if (chaseManager.GetCurrentSpeed() > 0)
            {
                if(self.Y > 1300)
                {
                    self.Y = 720;
                    pos.Y = self.Y;
                }
            }
            else
            {
                if (self.Y < 720)
                {
                    self.Y = 1300;
                    pos.Y = self.Y;
                }
            }
        }
    }
}
