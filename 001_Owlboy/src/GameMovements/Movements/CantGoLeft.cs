/*
 * Pins a full-height obstacle strip to the camera's left edge and holds the camera's x at or below
 * the lowest value it has had since creation.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    class CantGoLeft : SpriteAnimator
    {
        float rightMostCamX;

        public CantGoLeft( Level level, TextureSprite self )
            : base( level, self )
        {
            self.X = level.cam.Left();
            self.Y = level.cam.Top();

            int height = level.cam.Bottom() - level.cam.Top();
            // The obstacle spans the camera's full height, and UpdateOffscreen keeps it updating
            // when it is off screen.
            self.SetObstacleRect( -32, -16, 16, height );
            self.ObstacleEnabled = true;

            rightMostCamX = level.cam.x;
            self.UpdateOffscreen = true;
            level.AddToObstacleList(self);
        }

        public override void Update( Sprite parent )
        {
            base.Update( parent );

            if(!active)
                return;

            // rightMostCamX can only decrease, so once the camera reaches a lower x it can never
            // move back past that value.
            rightMostCamX = Utility.Min( rightMostCamX, level.cam.x );
            level.cam.x = Utility.Min( level.cam.x, rightMostCamX );

            self.X = level.cam.Left() + 16;
            self.Y = level.cam.Top() + 16;
        }
    }
}
