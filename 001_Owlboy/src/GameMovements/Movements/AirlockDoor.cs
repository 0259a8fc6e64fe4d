/*
 * Runs an airlock door through two-stage opening and closing animations and keeps its blocking
 * rectangle, definedRectangles[0], in the level's collision set to match. Construction shows the
 * door closed and adds that rectangle. The constructor that takes arguments can then open the door
 * at once from a level flag. Open and Close start a first-stage animation and a 15-tick delay.
 * Update then moves on to the matching second stage.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AirlockDoor : SpriteAnimator
    {
        int animDelay = 0;

        public AirlockDoor(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 4);
            self.DefineAnimation(8, 0, 0, 0.08f, -1, "close");
            self.DefineAnimation(4, 0, 0, 0.08f, -1, "closePart2");
            self.DefineAnimation(6, 0, 0, 0.08f, -1, "open");
            self.DefineAnimation(5, 0, 0, 0.08f, -1, "openPart2");

            self.Animator.setAnimation("closePart2", true, 3);
            // Every open and close method uses definedRectangles[0] as the door's blocking area,
            // so construction stops when no rectangles were defined.
            if (self.definedRectangles == null)
                throw new System.Exception("Define a rect for door collisions");

            level.col.AddCollisionArea(self.definedRectangles[0]);
        }
        public AirlockDoor(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // args[0] names a level flag and args[1] the value that means open.
            string flag = args[0];
            int flagVal = args[1].AsInt();

            if (level.Flags[flag] == flagVal)
            {
                // The chained constructor already added the collision area, so OpenInsta takes it
                // out again.
                OpenInsta();
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // The delay counts down only after the first stage has finished, so the door holds
            // that stage's last frame for 15 Update calls before the second stage starts.
            if(self.Animator.IsFinished && animDelay > 0)
            {
                animDelay--;
                if (animDelay <= 0)
                {
                    if(self.Animator.AnimationPlaying == "open")
                    {
                        self.Animator.setAnimation("openPart2");
                    }
                    if (self.Animator.AnimationPlaying == "close")
                    {
                        self.Animator.setAnimation("closePart2");
                    }
                }
            }
            base.Update(parent);
        }
        public void Open()
        {
            self.Animator.active = true;
            self.Animator.setAnimation("open");
            animDelay = 15;
            // The passage clears at once, before the opening animation has played.
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
            AudioManager.PlaySound("OpenAirlock", "d3GateOpen", 0);
        }

        public void OpenInsta()
        {
            self.Animator.active = true;
            self.Animator.setAnimation("openPart2", true, 4);
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
        }

        public void Close()
        {
            animDelay = 15;
            self.Animator.active = true;
            self.Animator.setAnimation("close");

            var startRect = self.RealDestRect;
            // A rectangle narrower than tall, say 16 by 64, is a vertical door and pushes
            // characters right; any other shape pushes them up.
            Shift s = startRect.Width < startRect.Height ? Shift.Right : Shift.Up;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], s);
            AudioManager.PlaySound("OpenAirlock", "d3GateClose", 0);
        }

        public void CloseInsta()
        {
            self.Animator.active = true;
            self.Animator.setAnimation("closePart2",false,3);
            // Unlike Close, this adds the area without moving characters out of it.
            level.col.AddCollisionArea(self.definedRectangles[0]);
        }
    }
}
