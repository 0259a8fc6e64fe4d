/*
 * A rock platform that rises a fixed amount each active frame and crumbles when its countdown runs
 * out. The countdown is cut to 90 frames once the rock climbs above Y 950 or the player stands on
 * it. On that cut it plays two sounds, shakes and turns red, and the red then fades back to white.
 * Above Y 950 is a height check; Y falling lower means the rock is rising. The active, pos,
 * playerOnTop, shakeMove and level members it uses are not declared here, so they come from its
 * base class.
 */
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    public class ChaseBridgeRock : BridgeRock
    {
        /// <summary>
        /// Subtracted from y each frame, so a positive speed lowers Y, which moves the rock up the
        /// screen.
        /// </summary>
        float ySpeed;
        /// <summary>
        /// Float copy of the height, so fractional speeds add up instead of being lost to the
        /// sprite's position.
        /// </summary>
        float y;
        /// <summary>
        /// Frames left before the rock breaks; it drops by one on every active Update.
        /// </summary>
        int destroyDelay;
        Color tint;

        public ChaseBridgeRock(Level level, TextureSprite self, float ySpeed, int destroyDelay) :base(level, self)
        {
            this.ySpeed = ySpeed;
            this.destroyDelay = destroyDelay;
            y = self.Y;

            self.UpdateOffscreen = true;
            self.setOriginMiddle();
            self.spriteID = "PassingBridgeRock" + GameInfo.UniqueSpriteId;
            self.ObstacleEnabled = true;
            self.AddToObstacleList(level);
            tint = Color.White;
        }

        /// <summary>
        /// Latches once the rock passes Y 950 and is never cleared, so the shortened countdown
        /// keeps applying.
        /// </summary>
        bool tooHigh;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            y -= ySpeed;
            pos.Y = y;
            self.SetPosition(pos);

            if (self.Y < 950)
            {
                tooHigh = true;
            }

            // Far above the play area the rock is removed at once, with no break sound or
            // explosion.
            if(self.Y < 750)
            {
                self.destroy();
            }

            destroyDelay--;

            if (tooHigh || playerOnTop)
            {
                // The "> 90" test makes the warning run only once: after the clamp the counter
                // keeps falling and never exceeds 90 again. If the counter was already at 90 or
                // below, the warning never plays and the rock breaks on its normal schedule.
                if (destroyDelay > 90)
                {
                    destroyDelay = 90;
                    AudioManager.PlaySound("ChaseBridgeRockStartDestroy", "crushSmall");
                    AudioManager.PlaySound("ChaseBridgeRockStartDestroy", "sndSand");
                    shakeMove.SetShake(3, 3);
                    tint = Color.Red;
                }
            }

            if (tint != Color.White)
            {
                // Fades from red back to white: Color.Red starts with B and G at 0, and each frame
                // adds 5. After 50 frames they reach 250, which passes 249, so the tint snaps to
                // white before the byte can wrap.
                tint.B += 5;
                tint.G += 5;
                if (tint.B >= 249)
                {
                    tint = Color.White;
                }
            }

            self.Tint = tint;

            // Expiry covers both cases: the full original delay, or the 90 frames left after the
            // warning.
            if(destroyDelay <= 0)
            {
                AudioManager.PlaySound("ChaseBridgeRockDestroy", "break");
                level.effects.CreateSmallExplosion(self.Pos, self.Layer);
                self.destroy();
            }
        }
    }
}
