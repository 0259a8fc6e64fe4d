/*
 * Holds the settings for a Guardian1 jump: a start area from defined rectangle 0, a target point
 * parsed from rectangle 1, and a speed that defaults to 0.02. It registers itself in the level's
 * interactors, where other code can find it. Both rectangles must exist.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.ScreenManagement.Animators;

    public class Guardian1JumpGuide : SpriteAnimator
    {
        public readonly Rectangle StartArea;
        public readonly Vector2 TargetJumpPoint;
        public readonly float Speed;

        public Guardian1JumpGuide(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            this.StartArea = self.definedRectangles[0];
            this.TargetJumpPoint = Parse.ToVector2(self.definedRectangles[1]);
            this.Speed = args.GetMaybe<float>("speed").OrElse(.02f);

            level.AddToInteractors(this);
        }
    }
}
