using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    /// <summary>
    /// The teapot (map movement type 6): an item with gravity that the hero can pick up, carry and
    /// throw. TeapotChecker looks for exactly these two animators on it to see when it rests on
    /// the table.
    /// </summary>
    public class TeapotMovement : SpriteAnimator
    {
        public readonly Gravity    gravity;
        public readonly PickUpItem pickup;

        public TeapotMovement(Level level, TextureSprite self) : base(level, self)
        {
            gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            self.AddAnimator(gravity);

            pickup = new PickUpItem(level, self, gravity, 0, 0, -1, true);
            self.AddAnimator(pickup);
        }
    }
}
