/*
 * Builds four arm bases stacked along a wall, with shooting arms at the ends and vine arms between
 * them, and runs their attack timing. While the hero overlaps the wall's collision area, a shared
 * countdown sends each arm its attack signal at its own tick and points attacking arms at the
 * hero. Out of range, nothing updates.
 */
using System.Globalization;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class WallArms : SpriteAnimator
    {
        private const int AttackFrequency = 180;
        private const int VerticalSpread = 100;
        private const int NumArms = 4;

        private ArmBase[] arms;

        private int timer;

        /// <summary>
        /// Countdown values at which arms 0 to 3 attack; arms 0 and 3 fire together.
        /// </summary>
        private int[] attackTimings = new int[] { 100, 5, 40, 100 };

        public WallArms(Level level, TextureSprite self) : base(level, self)
        {
            // The first countdown from 50 reaches only 40 and 5, so arms 2 and 1 attack first;
            // later 180-tick cycles also fire arms 0 and 3 at 100.
            timer = 50;

            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.UpdateOffscreen = true;

            arms = new ArmBase[NumArms];
            GrowArm(0, false, new Deg(-75));
            GrowArm(1, true, new Deg(-45));
            GrowArm(2, true, new Deg(45));
            GrowArm(3, false, new Deg(75));
        }

        public override void Update(Sprite parent)
        {
            if (!active) { return; }
            TextureSprite target = level.hero;
            float direction = Geometry.PointDirection(self.Pos, target.Pos);
            Rectangle collisionRect = self.definedRectangles[0];
            bool inAttackRange = target.collisionRect.Intersects(collisionRect);
            if (!inAttackRange) { return; }

            // Update arms
            for (int i = 0; i < arms.Length; i++)
            {
                var currArm = arms[i];
                int attackTime = attackTimings[i];
                // Checked before the countdown moves, so the value tested is the one left by the
                // previous Update.
                if (TimerAt(attackTime))
                {
                    currArm.SendAttackSignal();
                }
                if (currArm.Arm.HasValue)
                {
                    if (currArm.Arm.Value.Attacking)
                    {
                        currArm.TargetAngle = new Rad(direction);
                    }
                }
            }

            // Variables
            if (timer > 0)
            {
                timer--;
                if (timer == 0)
                {
                    // Resets in the same tick it reaches zero, so the tested values cycle from 180
                    // down to 1.
                    timer = AttackFrequency;
                }
            }
        }

        private void GrowArm(int index, bool vine, Deg angle)
        {
            // Spreads the arms over 100 px centered on the wall: index 0 at Y−50, 1 at Y−17, 2 at
            // Y+16 and 3 at Y+50.
            float d = (index / 3f);
            int y = self.Y - (VerticalSpread / 2);
            y += (int)(d * VerticalSpread);
            TextureSprite sprite = TextureSprite.CreateSprite(level, "white",
                32, 32, self.X, y, self.Layer, true);
            sprite.spriteID = self.spriteID + "ArmBase" + index.ToString(CultureInfo.InvariantCulture);
            sprite.Visible = false;
            sprite.UpdateOffscreen = true;
            var armBase = CreateArmbase(sprite);
            if (vine)
            {
                armBase.GrowVineArm();
            }
            else
            {
                // Only index 0 grows with the top flag set.
                armBase.GrowShootArm(index == 0);
            }
            armBase.BaseAngle = angle.Rad;
            sprite.AddAnimator(armBase);
            arms[index] = armBase;
        }

        private bool TimerAt(int time)
        {
            return timer == time;
        }

        private ArmBase CreateArmbase(TextureSprite spr)
        {
            return new ArmBase(level, spr);
        }
    }
}
