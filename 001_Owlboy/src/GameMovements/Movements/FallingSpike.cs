/*
 * A cutscene actor for a spike that hangs with its gravity switched off and does not fall until
 * gravity.active is set. Platforms are always ignored, and collisions are ignored while the
 * spike's position lies inside an optional rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class FallingSpike : CutsceneActorMovement
    {
        public Gravity gravity;
        private Rectangle ignoreCollisionsRect;

        public FallingSpike(SpriteHandler sprHandler, TextureSprite self, string[] args) : base(sprHandler.level, self)
        {
            self.SetCollisionDefinition(new Rectangle(-16, -71, 32, 50));
            gravity = MovementCreator.CreateGravityMovement(sprHandler, self, level.collisions, level.obstacleList);
            gravity.active = false;
            gravity.IgnorePlatforms = true;
            self.AddAnimator(gravity);
           
            // Exactly four integer args (x, y, width, height) define the rectangle. Otherwise it
            // stays empty, XNA's Contains returns false for it, and collisions are never ignored.
            if (args != null && args.Length == 4)
            {
                ignoreCollisionsRect = new Rectangle(args[0].AsInt(),args[1].AsInt(),args[2].AsInt(),args[3].AsInt());
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (ignoreCollisionsRect.Contains(self.X, self.Y))
                gravity.IgnoreCollisions = true;
            else
                gravity.IgnoreCollisions = false;
        }

        /// <summary>
        /// True when y is strictly within 5 px of the spike's Y; for a Y of 100, that is 96 to 104.
        /// </summary>
        public bool IsAtPosition(int y)
        {
            return self.Y - 5 < y && y < self.Y + 5;
        }
    }
}
