/*
 * Raises a room's priority while the hero is inside any of this sprite's defined rectangles.
 * Otherwise, and whenever the animator is inactive, the room gets back the priority it had at
 * construction.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class RoomFocus : SpriteAnimator
    {
        private Room room;
        private int roomIndex;
        private int roomPriority;
        private int origPriority;

        public RoomFocus(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // args[0] is the 1-based room index, and args[1] is an optional priority that defaults
            // to 1000.
            roomIndex = GamedevUtility.Parse.AsInt(args[0]);
            roomPriority = 1000;
            if (args.Count > 1)
            {
                roomPriority = GamedevUtility.Parse.AsInt(args[1]);
            }
            room = level.cam.roomList[roomIndex - 1];
            origPriority = room.priority;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {

            base.Update(parent);
            if (!active)
            {
                // origPriority is read once at construction, so any later change made elsewhere is
                // overwritten here on each update.
                room.priority = origPriority;
                return;
            }
            bool focusOnRoom = false;
            foreach (var rect in self.definedRectangles)
            {
                if (level.hero.CollidesWith(rect))
                {
                    focusOnRoom = true;
                    break;
                }
            }
            room.priority = focusOnRoom ? roomPriority : origPriority;
        }
    }
}
