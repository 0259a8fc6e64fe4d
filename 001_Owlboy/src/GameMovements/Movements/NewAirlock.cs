using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Airlock door that blocks its first defined rectangle while closed and registers itself as an
    /// interactive object.
    /// </summary>
    public class NewAirlock : SpriteAnimator
    {
        private Rectangle insideRect;

        public NewAirlock(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var sClosedAtStart = args.GetMaybe<bool>("closed");
            // The door starts closed unless the "closed" argument is false.
            bool closedAtStart = sClosedAtStart.OrElse(true);

            self.SetNewTexture(94, 169, "Levels\\Dungeon3\\spr_AirlockClose_94x169_strip10",
                                        "Levels\\Dungeon3\\spr_AirlockOpen_94x169_strip11");

            self.LoadTexture();

            insideRect = self.definedRectangles[0];

            self.CreateAnimations(level, 2);
            self.DefineAnimation(10, 0, 0, 0.12f, -1, "close");
            self.DefineAnimation(11, 0, 0, 0.12f, -1, "open");

            if (closedAtStart)
            {
                CloseInstantly();
            }
            else
            {
                OpenInstantly();
            }
            level.interactiveObjectList.Add(this);
        }

        /// <summary>
        /// Skips the actual image sequence of closing and goes straight to the closed frame.
        /// </summary>
        public void CloseInstantly()
        {
            level.col.AddCollisionArea(insideRect);
            self.Animator.PlayAnimation("close", false, 0);
            // Steps the frame back one from the start of "close", presumably to land on its last
            // frame.
            self.Animator.CurrentFrame -= 1;
        }

        /// <summary>
        /// Skips the actual image sequence of opening and goes straight to the open frame.
        /// </summary>
        public void OpenInstantly()
        {
            level.col.RemoveCollisionArea(insideRect);
            self.Animator.PlayAnimation("open", false, 0);
            // Jumps to the last frame of "open" to show it fully open.
            self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
        }

        /// <summary>
        /// Closes the airlock and moves characters out of its area,
        /// along an axis chosen by whether the airlock is taller than wide.
        /// </summary>
        public void Close()
        {
            Rectangle dest = self.RealDestRect;
            // A tall narrow door pushes characters sideways, a wide one pushes them up or down, so
            // nobody is trapped inside.
            Shift shift = (dest.Width < dest.Height) ? Shift.Horizontal : Shift.Vertical;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift);
            self.Animator.PlayAnimation("close", false, 0);
        }

        /// <summary>
        /// Opens the airlock and removes its collision area.
        /// </summary>
        public void Open()
        {
            level.col.RemoveCollisionArea(insideRect);
            self.Animator.PlayAnimation("open", false, 0);
        }
    }
}
