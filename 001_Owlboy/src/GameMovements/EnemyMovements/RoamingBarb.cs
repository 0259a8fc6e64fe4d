/*
 * An enemy that keeps steering toward the hero through a RoamMovement, which owns the heading and
 * speed. Each tick the roam's target angle is set to the hero's direction, the sprite is rotated
 * to the roam's current heading, and the roam is advanced. The animator is left inactive, and
 * TurnAnim picks frames by hand every fifth tick to show the turn: frame 0 is straight, frames 1–2
 * are the right turn and frames 6–7 the left. TurnAnim also feeds back into the roam, lowering its
 * target speed on the sharpest-turn frames 2 and 6.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RoamingBarb : BaseEnemyMovement
    {
        private const float MinSpeed = 2;
        private const float MaxSpeed = 3;

        private TextureSpriteAnimator anim;
        private RoamMovement roam;
        private int waterAmount;
        /// <summary>
        /// Tick counter used only to throttle TurnAnim.
        /// </summary>
        private uint timer = 0;

        public RoamingBarb(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);

            TextureSpriteAnimator og = self.GetAnimator<TextureSpriteAnimator>();
            self.SpriteAnimators.Remove(og);
            anim = new TextureSpriteAnimator(level, self,5);
            anim.setAnimationDetails(0, 8, -1, 0, 0.12f, -1, "",0,null);
            anim.setAnimationDetails(1, 1, -1, 0, 0.05f, -1, "",0,null);
            anim.setAnimationDetails(2, 16, 0, 0, 0.02f, -1, "",0,null);
            anim.setAnimationDetails(3, 15, 0, 0, 0.04f, -1, "",0,null);
            anim.setAnimationDetails(4, 5, -1, 0, 0.06f, -1, "",0,null);
            self.AddAnimator(anim);
            self.Animator = anim;
            // Kept inactive so frames change only through TurnAnim.
            anim.active = false;

            // The roam works in degrees while self.angle is in radians. The initial heading is the
            // sprite's angle converted to degrees plus 180, and the start speed is MaxSpeed
            // rounded, 3.
            this.roam = new RoamMovement(level, self, Utility.Round(MaxSpeed), Utility.Round(Geometry.Deg(self.angle)) + 180);
            this.roam.TurnSpeed = 0.02f;
            this.roam.Epsilon = 0.05f;
            this.roam.Acceleration = 0.03f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // Reassigned every tick, so after the first Update the constructor's Epsilon of 0.05
            // is replaced by 0.1.
            this.roam.TurnSpeed = 0.02f;
            this.roam.Epsilon = 0.1f;

            TextureSprite hero = level.hero;

            // The target is recomputed every tick, so it tracks a moving hero. The sprite angle is
            // converted back to radians with a 90° offset.
            this.roam.TargetAngle = Geometry.Deg(Geometry.PointDirection(self.Position, hero.Position));
            self.angle = Geometry.Rad(this.roam.CurrentAngle) - Geometry.Rad(90);

            // TurnAnim runs before Tick, so it reads the Turning value left by the previous tick.
            TurnAnim();

            this.roam.Tick();
            timer++;
        }

        private void TurnAnim()
        {
            // Acts on ticks 0, 5, 10 and so on, moving frames one step at a time.
            if (timer % 5 != 0) return;

            switch (this.roam.Turning)
            {
                case (RoamMovement.TurnDirection.None):
                    // No turn: frames ease back to 0, 2→1→0 from the right side or 6→7→0 from the
                    // left.
                    if (anim.CurrentFrame <=2 && anim.CurrentFrame != 0)
                        anim.CurrentFrame--;
                    else if (anim.CurrentFrame == 6)
                        anim.CurrentFrame++;
                    else if (anim.CurrentFrame == 7)
                        anim.CurrentFrame = 0;

                    break;
                case (RoamMovement.TurnDirection.Left):

                    // A right-side frame is first stepped back toward 0, then 0 jumps to 7, and 6
                    // is used for a wide gap.
                    if (anim.CurrentFrame <= 2 && anim.CurrentFrame != 0)
                        anim.CurrentFrame--;
                    else if (anim.CurrentFrame == 0)
                        anim.CurrentFrame = 7;
                    else if(anim.CurrentFrame ==7 || anim.CurrentFrame == 6)
                    {
                        // The target is normalised to 0–360 by adding 360 before the modulo, e.g.
                        // -90 becomes 270. The gap is not wrapped, so a target of 350 against a
                        // current angle of 10 counts as 340. Against a current of 100, a target of
                        // 270 gives 170, which is over 120, so frame 6 is chosen.
                        float difference = Utility.Abs((this.roam.TargetAngle+360) % 360 - this.roam.CurrentAngle);
                        if(difference > 120)
                            anim.CurrentFrame = 6;
                        else
                            anim.CurrentFrame = 7;
                    }

                    break;
                case (RoamMovement.TurnDirection.Right):

                    // Mirror of the left case: 0 steps to 1, then 1 or 2 is chosen by the gap,
                    // while left-side frames first pass through 7 back to 0.
                    if (anim.CurrentFrame <= 2)
                    {
                        if (anim.CurrentFrame == 0)
                            anim.CurrentFrame++;
                        else
                        {
                            float difference = Utility.Abs((this.roam.TargetAngle + 360) % 360 - this.roam.CurrentAngle);
                            if (difference > 120)
                                anim.CurrentFrame = 2;
                            else
                                anim.CurrentFrame = 1;
                        }
                    }
                    else if (anim.CurrentFrame == 6)
                        anim.CurrentFrame++;
                    else if (anim.CurrentFrame == 7)
                        anim.CurrentFrame = 0;

                    break;
            }
            // Only the sharpest-turn frames slow the barb, to speed 2; every other frame targets
            // 3.
            if (anim.CurrentFrame == 2 || anim.CurrentFrame == 6)
                this.roam.TargetSpeed = MinSpeed;
            else
                this.roam.TargetSpeed = MaxSpeed;
        }
    }
}
