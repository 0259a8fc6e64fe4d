using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    /// <summary>
    /// Marks a rock built by MovementCreator.CreateRockMovement2 and holds its pick-up and gravity,
    /// so that the rock spawner, the dream intro and the dream island can reach both.
    /// </summary>
    public class ThrowableRockMovement : SpriteAnimator
    {
        public readonly PickUpItem pickup;
        public readonly Gravity    gravity;

        public ThrowableRockMovement(Level level, PickUpItem pickup, Gravity gravity, TextureSprite self) : base(level, self)
        {
            this.pickup  = pickup;
            this.gravity = gravity;
        }
    }
}
