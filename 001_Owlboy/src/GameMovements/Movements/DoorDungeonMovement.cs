/*
 * Controls a dungeon door that blocks a given level rectangle while closed. It runs its own
 * five-animation animator, where 0 is the closed pose and 3 the open one; Open starts 1 and Close
 * starts 4. The constructor picks the starting state from args. args[0] says whether the door
 * starts closed. args[1] names a level flag, and args[2] and args[3] give the range of flag values
 * that open it. AddCollisionArea and RemoveCollisionArea swap the main area with optional
 * definedRectangles 1 and 2. Those extra rectangles exist only while the door is open.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DoorDungeonMovement : SpriteAnimator
    {
        private Rectangle collisionArea;
        private TextureSpriteAnimator anims;
        public DoorDungeonMovement(Level level, TextureSprite self, Rectangle collisionArea, string[] args) : base(level, self)
        {
            self.UpdateOffscreen = true;
            this.collisionArea = collisionArea;
            // This animator is separate from the sprite's default one, and every method here
            // drives it.
            this.anims = new TextureSpriteAnimator(_spriteHandler, 5);
            anims.setAnimationDetails(0, 1, 0, 0, 0, -1, "");
            anims.setAnimationDetails(1, 4, 0, 0, 0.08f, 2, "");
            anims.setAnimationDetails(2, 4, 0, 0, 0.08f, 3, "");
            anims.setAnimationDetails(3, 4, 0, 0, 0.08f, -1, "");
            anims.setAnimationDetails(4, 8, 0, 0, 0.08f, 0, "");
            anims.active = true;
            self.AddAnimator(anims);

            // collisionArea is in level coordinates, but the sprite's collision definition is
            // relative to the sprite. An area at (400, 200) on a sprite at (384, 192) becomes (16,
            // 8).
            Rectangle col = collisionArea;
            col.Offset(-self.X, -self.Y);
            self.SetCollisionDefinition(col); 

            // bool.Parse throws for anything other than true or false, and args[0] must exist.
            bool startClosed = bool.Parse(args[0]);
            if (startClosed)
            {
                if(args.Length > 1)
                {
                    // With only a flag name, any positive flag value opens the door, because max
                    // defaults to int.MaxValue.
                    int min = 1;
                    int max = int.MaxValue;
                    if (args.Length > 2)
                        min = args[2].AsInt();
                    if (args.Length > 3)
                        max = args[3].AsInt();
                    int flagValue = level.Flags[args[1]];
                    // The flag value must be positive even if min is set to 0 or below. A value of 0
                    // always leaves the door closed.
                    if(flagValue > 0 && flagValue >= min && flagValue <= max )
                    {
                        RemoveCollisionArea();
                        anims.setAnimation(3);
                        // Jumping to frame 3 shows the door already open without playing the
                        // animation.
                        anims.CurrentFrame = 3;
                    }
                    else
                    {
                        AddCollisionArea();
                        anims.setAnimation(0);
                    }                    
                }
                else
                {
                    AddCollisionArea();
                    anims.setAnimation(0);
                }
            }
            else
            {
                RemoveCollisionArea();
                anims.setAnimation(3);
                anims.CurrentFrame = 3;
            }
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // The crash sound and shake fire only when animation 3 reaches frame 3 on screen.
                // The instant-open paths skip this by starting there.
                if (anims.ChangedFrameTo(3) && anims.CurrentAnimation == 3 && self.IsInsideView(level))
                {
                    AudioManager.PlaySound("DDoorOpenCrash", "rockBlam");
                    level.cam.SetWildShake(12, 0.5f, 3);
                }
                // When the closing animation 4 finishes, the door plays the closed sound and
                // shakes the camera, even off screen.
                if (anims.animationJustFinished && anims.PreviousAnimation == 4)
                {
                    AudioManager.PlaySound("DoorDungeonClosed", "sndDoorCloseBoulder");
                    level.cam.SetWildShake(6, 0.5f, 3);
                }
            }
        }
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            // A destroyed door leaves the passage clear, and the extra rectangles are added as in
            // the open state.
            RemoveCollisionArea();
        }
        public void Open(){
            RemoveCollisionArea();
            anims.setAnimation(1);
			
            // Only the sound depends on visibility; the collision change always happens.
            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("DoorDungeonOpen", "sndDoorOpen");
            }

        }
        public void Close()
        {
            AddCollisionArea();
            anims.setAnimation(4);
        }
        public void CloseInstant()
        {
            AddCollisionArea();
            anims.setAnimation(0);
        }

        public void AddCollisionArea()
        {
            // The extra rectangles are optional, so each is touched only when the list holds it.
            if (self.definedRectangles.Count > 1)
                level.col.RemoveCollisionArea(self.definedRectangles[1]);
            if (self.definedRectangles.Count > 2)
                level.col.RemoveCollisionArea(self.definedRectangles[2]);

            Rad angle= new Rad(self.angle);
            // An angle within 0.1 radians of 0 or 180 degrees pushes characters right. A door
            // turned 90 degrees pushes them up.
            Shift s = angle.CloseTo(new Rad(0),0.1f) || angle.CloseTo(Rad.FromDeg(180), 0.1f) ? Shift.Right : Shift.Up;
            level.col.AddCollisionsAndMoveCharacters(this.collisionArea, s);
        }
        public void RemoveCollisionArea()
        {
            level.col.RemoveCollisionArea(this.collisionArea);

            if (self.definedRectangles.Count > 1)
                level.col.AddCollisionArea(self.definedRectangles[1]);
            if (self.definedRectangles.Count > 2)
                level.col.AddCollisionArea(self.definedRectangles[2]);
        }
    }
}
