/*
 * Animates a sliding door frame by frame and toggles a solid collision area for it. Open and Close
 * set the target and change collision at once, while Update steps the shown frame one per tick
 * toward the last or the first frame; the Instant variants also jump the frame. Closing pushes
 * characters out of the area in a direction picked once from the sprite angle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LavaHubDoor : SpriteAnimator
    {
        private readonly Shift shift;
        private int currentFrame;
        private bool open;
        public LavaHubDoor(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // The optional "open" argument defaults to false, so the door starts closed.
            Option<bool> argument = args.GetMaybe<bool>("open");

            bool openInstant = argument.OrElse(false);
            // A ten-frame animation is defined, but frames are set by hand in Update rather than
            // played.
            self.CreateAnimations(level, 1, false);
            self.DefineAnimation(10, 0, 0, 0.12f, -1);
            DelaySeconds = 0.11999999731779099;
            // Collision is always added first; an instantly opened door removes it again right
            // after.
            level.col.AddCollisionArea(self.definedRectangles[0]);
            Rad myAngle = Parse.AsRad(self.angle);
            // Angles within 0.1 rad of 0 or 180 degrees push characters downward; any other angle
            // pushes them horizontally.
            shift = (myAngle.CloseTo(new Rad(0), 0.1f) || myAngle.CloseTo(Rad.FromDeg(180), 0.1f)) ? Shift.VERTICALDOWN : Shift.HORIZONTALFROMWALLTOWALL;
            if (openInstant)
            {
                OpenInstant();
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Elapsed time since StartSeconds is divided by FPS.Milliseconds / 17, and frames are
            // stepped only once that scaled value reaches DelaySeconds.
            float frameTimeScale = GameInfo.FPS.Milliseconds / 17f;
            double scaledElapsed = (_spriteHandler.CurrentElapsedTime - StartSeconds) / frameTimeScale;
            if (scaledElapsed >= DelaySeconds)
            {
                // Target is the last frame when open and frame 0 when closed; StepTowards moves
                // one frame per step, so a full swing takes nine steps.
                int targetFrame = (open ? (self.Animator.CurrentMaxFrame - 1) : 0);
                currentFrame = Utility.StepTowards(currentFrame, 1, targetFrame);
                self.Animator.CurrentFrame = currentFrame;
            }
        }
        
        public void OpenInstant()
        {
            open = true;
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
            // Sets both the field and the animator so the next Update steps from the frame
            // actually shown.
            self.Animator.CurrentFrame = currentFrame = self.Animator.CurrentMaxFrame - 1;
        }

        public void CloseInstant()
        {
            open = false;
            self.Animator.CurrentFrame = currentFrame = 0;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
        }

        public void Open()
        {
            open = true;
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
        }

        public void Close()
        {
            open = false;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
        }
    }
}
