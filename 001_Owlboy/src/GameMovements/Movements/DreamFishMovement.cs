/*
 * Moves a dream fish sprite left by 1 pixel per frame while it bobs up and down around its start
 * height. setSpeed replaces both speeds and stops the bobbing. The fish is frozen while fully
 * transparent.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DreamFishMovement : SpriteAnimator
    {
        private float xPos;
        private float yPos;
        private float xOrg;
        private float yOrg;
        float vspeed;
        float hspeed;
        private bool scaredAway;

        public DreamFishMovement(SpriteHandler sprHandler, TextureSprite self, float vspeed) : base(sprHandler) 
        {
            xPos = self.X;
            yPos = self.Y;
            xOrg = self.X;
            yOrg = self.Y;
            this.vspeed = vspeed;
            hspeed = -1;
            scaredAway = false;
            self.flipped = SpriteEffects.FlipHorizontally;
        }

        public override void Update(Sprite parent)
        {
            // No movement happens while the sprite is invisible.
            if (parent.Alpha <= 0)
                return;

            //Just move up and down if not scared away...
            if (!scaredAway)
            {
                // Below its origin the fish accelerates back up, and above it accelerates down, by
                // 0.025 per frame within ±0.5, so it swings around the original Y.
                if (yPos > yOrg)
                {
                    vspeed -= 0.025f;
                    if (vspeed < -0.5f)
                        vspeed = -0.5f;
                }
                else
                {
                    vspeed += 0.025f;
                    if (vspeed > 0.5f)
                        vspeed = 0.5f;
                }
            }

            // Position is kept in floats and cut to whole pixels when written to the sprite.
            xPos += hspeed;
            yPos += vspeed;
            parent.X = (int)xPos;
            parent.Y = (int)yPos;
        }

        /// <summary>
        /// Sets a fixed velocity and turns off the bobbing for good.
        /// </summary>
        public void setSpeed(float hspeed, float vspeed)
        {
            this.hspeed = hspeed;
            this.vspeed = vspeed;
            scaredAway = true;
        }
    }
}
