/*
 * Airlock door that toggles between open and closed, playing animation 0 when closing and 1 when
 * opening. Each toggle also switches the level's airlocked flag and the hero's flight. Closing
 * enables flight, while opening disables it, makes the hero throw, and sets the fall animation.
 * Blocking works in one of two ways: through the sprite's ObstacleEnabled flag, or by writing tile
 * collisions over TileRect. Because TileRect decides which way is used, it must be set before
 * calling Open, Close or CloseInstant.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Open state is read from ObstacleEnabled, so with a TileRect set that flag is not updated and
    /// IsOpen is taken from the last Open or Close instead.
    /// </summary>
    [System.Obsolete]
    public class DoorAirlock : SpriteAnimator
    {
        private readonly TextureSpriteAnimator anims;
        /// <summary>
        /// Starts true to match the constructor, which shows animation 1 and leaves ObstacleEnabled
        /// false.
        /// </summary>
        private bool isOpen = true;

        public DoorAirlock(TextureSprite self) : this(MovementCreator.buildingSprites, self) { }
        public DoorAirlock(SpriteHandler sprHandler, TextureSprite self) : base(sprHandler, self)
        {
            this.self.ObstacleEnabled = false;
            movementType = "DoorAirlock";

            this.anims = new TextureSpriteAnimator(sprHandler, 2);

            this.anims.setAnimationDetails(0, 10, 0, 0,
                            0.12f, -1, "", 0, null);
            this.anims.setAnimationDetails(1, 11, 0, 0,
                            0.12f, -1, "", 0, null);

            this.anims.active = true;
            this.anims.setAnimation(1, false, 0);
            this.self.AddAnimator(anims);
        }

        public bool IsOpen
        {
            get { return TileRect.HasValue ? this.isOpen : !this.self.ObstacleEnabled; }
        }

        public Rectangle? TileRect { get; set; }

        public void Open()
        {
            this.anims.setAnimation(1, false, 0);
            this.anims.active = true;
            // Opening clears level.airlocked and takes the hero out of flight, so the hero drops
            // into the fall animation.
            level.airlocked = false;
            this.isOpen = true;
            level.heroMove.flightEnabled = false;
            level.heroMove.Throw(false);
            level.heroMove.IsFlying = false;
            level.heroMove.animator.setAnimation("fall", false, 0);
            if (!TileRect.HasValue)
            {
                self.ObstacleEnabled = false;
                return;
            }
            // With a TileRect, the obstacle flag stays untouched and the tiles are cleared
            // instead.
            RemoveCollisions();
        }

        public void Close()
        {
            this.anims.setAnimation(0, false, 0);
            this.anims.active = true;
            level.heroMove.flightEnabled = true;
            level.airlocked = true;
            this.isOpen = false;
            if (!TileRect.HasValue)
            {
                self.ObstacleEnabled = true;
                return;
            }
            AddCollisions();
        }

        private void AddCollisions()
        {
            var rect = TileRect.Value;
            int left = rect.X;
            int top = rect.Y;
            int right = rect.X + rect.Width;
            int bottom = rect.Y + rect.Height;
            // Passes edge coordinates, so right and bottom are X+Width and Y+Height rather than
            // the last covered cells.
            level.AddCollision(left, top, right, bottom);
        }

        private void RemoveCollisions()
        {
            var rect = TileRect.Value;
            // Bounds run inclusive up to X+Width and Y+Height, the same edges AddCollision
            // receives; the grid is indexed as [y, x].
            for (int y = rect.Y; y <= rect.Y + rect.Height; ++y)
            {
                for (int x = rect.X; x <= rect.X + rect.Width; ++x)
                {
                    level.collisions[y, x] = null;
                }
            }
        }
        public void Reverse()
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }
        public void CloseInstant()
        {
            // Jumps straight to frame 9 of the close animation; unlike Close, it leaves the hero's
            // flightEnabled unchanged.
            this.anims.SetAnimationFrame(0, 9);
            level.airlocked = true;
            this.isOpen = false;
            if (TileRect.HasValue)
            {
                AddCollisions();
            }
            else
            {
                self.ObstacleEnabled = true;
            }
        }
    }
}
