/*
 * Drives a tumbling book particle. Reset picks a random sideways speed, upward force, frame, spin
 * and fade delay. Update moves the book sideways through a float accumulator and vertically
 * through a gravity movement. Each ground hit bounces it up again with faster spin. After the fade
 * delay it loses 0.01 alpha per tick and destroys itself at zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FreezeBook : SpriteAnimator, IResettable
    {
        Gravity grav;
        float xPos;
        float hspeed;
        float rotateSpeed;
        int fadeDelay;

        public FreezeBook(Level level, TextureSprite self) : base(level, self)
        {
            // The strip's frames are 19 pixels wide, so steps of 38 land on every other frame. A
            // bounce adds 19 to show the frame next to it.
            var srcX = 38 * Utility.Randomize(10);
            self.SetSourceRectX(srcX);

            self.setOriginMiddle();
            self.SetCollisionDefinition(-8, -8, 16, 16);
            self.Tint = new Color(128, 128, 128);

            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.AddTo(self);
        }

        public override void Update(Sprite parent)
        {
            xPos += hspeed;
            // xPos keeps the fractional speed that the integer X would drop.
            self.X = (int)xPos;

            if(grav.BottomCollision)
            {
                // A negative force launches the book upward again on each landing.
                grav.force = -(4f + Utility.Randomize(2f));
                rotateSpeed = Geometry.Rad(20f + Utility.Randomize(5f));
                var srcX = self.TexRenderer.SourceRect.X + 19;
                self.SetSourceRectX(srcX);
            }
            self.angle += rotateSpeed;

            fadeDelay--;
            if(fadeDelay <= 0)
            {
                self.Alpha -= 0.01f;
                if(self.Alpha <= 0)
                {
                    // Offscreen updating is switched off before destroy, and Reset switches it
                    // back on when the sprite is reused.
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }

            base.Update(parent);
        }

        public void Reset()
        {
            var dir = Geometry.Rad(-75 + Utility.Randomize(45));
            // The vector holds the random speed in X and the angle in radians in Y, and the two
            // are used directly as hspeed and force. For example, Randomize(45) returning 0 gives
            // a force of Rad(-75), about -1.31.
            var xy = new Vector2(4f + Utility.Randomize(5f), dir);
            hspeed = xy.X;
            grav.force = xy.Y;

            var srcX = 38 * Utility.Randomize(10);
            self.SetSourceRectX(srcX);
            xPos = self.X;

            rotateSpeed = Geometry.Rad(3f + Utility.Randomize(2f));
            fadeDelay = 60 + Utility.Randomize(30);
            self.angle = Geometry.Rad(Utility.Randomize(360));

            self.Alpha = 1f;
            self.UpdateOffscreen = true;
            self.Tint = new Color(128, 128, 128);
        }
    }
}
