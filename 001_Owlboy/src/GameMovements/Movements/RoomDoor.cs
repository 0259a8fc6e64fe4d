/*
 * Controls when the camera may treat a room as active by toggling the room's priority as the hero
 * crosses its doorways. Every defined rectangle but the last is a gateway, each with a direction
 * given by an unnamed argument, and the last rectangle is a spawn area. At construction the room's
 * priority is stored and replaced by int.MinValue. It is restored if the hero starts inside the
 * spawn area. After that, each update sets it by which side of a gateway's center the hero's
 * collision center lies on.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class RoomDoor : SpriteAnimator
    {

        private enum EntranceFrom { Left, Right, Top, Bottom }

        private readonly Rectangle spawnRect;
        private readonly Rectangle[] gateways;
        private readonly EntranceFrom[] directions;
        private readonly int roomIndex;
        private readonly int priority;

        public RoomDoor(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            roomIndex = args.Get<int>("room");
            // With no defined rectangles this count is -1, and creating the array throws before
            // the try.
            var roomRectCount = self.definedRectangles.Count - 1;
            gateways = new Rectangle[roomRectCount];
            try
            {
                directions = args.UnnamedArgs.Select(str => (EntranceFrom)Enum.Parse(typeof(EntranceFrom), str)).ToArray();
                gateways = self.definedRectangles.Take(roomRectCount).ToArray();
                spawnRect = self.definedRectangles.Last();
                if (directions.Length != gateways.Length)
                    throw new Exception();
            }
            catch (Exception)
            {
                throw new Exception("For every entrance into the room, you need a defined rectangle. For each of these defined rectangles, you need to specify a direction: Left, Right, Top, or Bottom, that the player might enter the gateway from.");
            }
            // The room argument is 1-based.
            var room = level.cam.roomList[roomIndex - 1];
            priority = room.priority;
            room.priority = int.MinValue;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            if (spawnRect.Contains(level.hero.Position))
            {
                var room = level.cam.roomList[roomIndex - 1];
                room.priority = priority;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            for (var i = 0; i < gateways.Length; i++)
            {
                var area = gateways[i];
                if (level.hero.CollidesWith(area))
                {
                    var room = level.cam.roomList[roomIndex - 1];
                    var playerPos = level.hero.collisionRect.Center;
                    // The room gets its priority back once the hero is past the gateway's center
                    // on the inside. Example for Left: with a gateway center X of 100, a hero
                    // center X of 110 restores the stored priority and 90 gives int.MinValue. Top
                    // and Bottom compare Y the same way, and for Bottom a smaller Y counts as
                    // inside.
                    switch (directions[i])
                    {
                        case EntranceFrom.Left:
                            room.priority = playerPos.X > area.Center.X ? priority : int.MinValue;
                            break;
                        case EntranceFrom.Right:
                            room.priority = playerPos.X < area.Center.X ? priority : int.MinValue;
                            break;
                        case EntranceFrom.Bottom:
                            room.priority = playerPos.Y < area.Center.Y ? priority : int.MinValue;
                            break;
                        case EntranceFrom.Top:
                            room.priority = playerPos.Y > area.Center.Y ? priority : int.MinValue;
                            break;
                    }
                }
            }
        }
    }
}
