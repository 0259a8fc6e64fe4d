/*
 * An invisible sprite that the menu camera follows, so moving it pans the view. The centre of the
 * menu comes from the sprite's first defined rectangle. The PanIn methods place the sprite at a
 * start point and set a target. The PanAwayToOffset overloads change only the target. Update eases
 * the position toward the target every frame, with a per-pan speed multiplier divided by the
 * camera's current axis weights.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class OptionScreenCamTarget : MenuSpriteAnimator
    {
        private readonly Vector2 middleOfMenu;
        private Vector2 pos;
        private Vector2 offscreen;
        private Vector2 target;
        private float speedMultiplier;

        public OptionScreenCamTarget(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            middleOfMenu = self.definedRectangles[0].ToVector2();
            self.Visible = false;
        }

        public void PanInFromSide(bool rightSide)
        {
            // The entry point is one full game-resolution width beside the centre; for example,
            // centre X 400 and width 640 give 1040 from the right or -240 from the left.
            var xEntranceEdge = rightSide ? (int) middleOfMenu.X + (int) GameInfo.GameResolution.X :
                (int) middleOfMenu.X - (int) GameInfo.GameResolution.X;
            pos.X = xEntranceEdge;
            pos.Y = (int) middleOfMenu.Y;
            self.SetPosition(pos);
            screen.Camera.fixTarget();
            screen.Camera.lockX = true;
            // Remembered so the parameterless PanAwayToOffset can send the view back to where it
            // entered.
            offscreen = pos;
            target = middleOfMenu;
            speedMultiplier = 1f;
        }

        public void PanIn(Vector2 fromOffset, Vector2 toOffset)
        {
            var fromX = middleOfMenu.X + fromOffset.X;
            var fromY = middleOfMenu.Y + fromOffset.Y;
            var toX = middleOfMenu.X + toOffset.X;
            var toY = middleOfMenu.Y + toOffset.Y;
            var distX = Geometry.Distance(pos.X, toX);
            var distFromX = Geometry.Distance(fromX, toX);
            // If the sprite already lies between the start and the target on this axis, it
            // continues from where it is instead of jumping back. For example, fromX 0, toX 100
            // and pos.X 60 give a distance of 40 against 100, both points are below the target,
            // and fromX becomes 60.
            if (distX < distFromX && (pos.X < toX) == (fromX < toX))
            {
                fromX = pos.X;
            }
            var distY = Geometry.Distance(pos.Y, toY);
            var distFromY = Geometry.Distance(fromY, toY);
            if (distY < distFromY && (pos.Y < toY) == (fromY < toY))
            {
                fromY = pos.Y;
            }
            pos.X = fromX;
            pos.Y = fromY;
            self.SetPosition(pos);
            screen.Camera.fixTarget();
            target = new Vector2(toX, toY);
            speedMultiplier = 0.5f;
        }
        
        public void PanInFromBottom()
        {
            pos.X = (int) middleOfMenu.X;
            pos.Y = (int) middleOfMenu.Y + (int) GameInfo.GameResolution.Y;
            self.SetPosition(pos);
            screen.Camera.fixTarget();
            screen.Camera.setWeightX(0.01f);
            screen.Camera.setWeightY(1f);
            screen.Camera.lockY = true;
            offscreen = pos;
            target = middleOfMenu;
            speedMultiplier = 0.5f;
        }

        public void PanAwayToOffset(float y, float? speedCoefficient = null)
        {
            screen.Camera.lockX = true;
            // Adds to the current target rather than to the menu centre, so repeated calls add up.
            target = target + new Vector2(0, y);
            speedMultiplier = speedCoefficient ?? 1f;
        }

        public void PanAwayToOffset(Vector2 offset)
        {
            screen.Camera.lockX = true;
            target = middleOfMenu + offset;
            speedMultiplier = 1f;
        }

        public void PanAwayToOffset()
        {
            screen.Camera.lockX = true;
            target = offscreen;
            speedMultiplier = 1f;
        }

        public override void Update(Sprite parent)
        {
            var camXWeight = screen.Camera.getWeightX();
            var camYWeight = screen.Camera.getWeightY();

            // A weight of zero or less counts as 1, so the division below never uses it.
            float actualXSpeed = camXWeight > 0 ? camXWeight : 1f;
            float actualYSpeed = camYWeight > 0 ? camYWeight : 1f;

            // For example, multiplier 0.5 with an X weight of 0.01 gives 0.1 * 0.5 / 0.01 = 5. Y
            // starts from twice X's base rate.
            var finalXSpeed = 0.1f * speedMultiplier / actualXSpeed;
            var finalYSpeed = 0.2f * speedMultiplier / actualYSpeed;
            
            pos.X = Utility.EaseTowards(pos.X, finalXSpeed, target.X);
            pos.Y = Utility.EaseTowards(pos.Y, finalYSpeed, target.Y);
            self.SetPosition(pos);
        }
    }
}
