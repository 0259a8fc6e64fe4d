/*
 * Fills the visible part of its layer with repeated copies of an ice wall texture. Update records
 * the camera edges, adjusted for the layer's scrolling, and also records the camera's left edge
 * the first time it runs while active. A replacement renderer reads those values and tiles the
 * texture in a grid aligned to fixed world steps, so the wall stays put as the camera moves.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.Renderers;

    public class IceBackWall : SpriteAnimator
    {
        private class IceBackWallRenderer : TextureSpriteRenderer
        {
            private readonly IceBackWall wall;

            public IceBackWallRenderer(SpriteHandler spriteHandler, IceBackWall wall) : base(spriteHandler)
            {
                this.wall = wall;
                // Copies the texture and source rectangle of the sprite's existing TexRenderer.
                this.SourceRect = wall.self.TexRenderer.SourceRect;
                this._texture = wall.self.TexRenderer._texture;
                this.RecalculateRealSourceRect();
            }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                var startPoint = this.wall.mStartPoint;
                var animatorEnabled = this.wall.active;
                var self = this.wall.self;
                // Nothing is drawn until Update has run once while active.
                if (startPoint.HasValue && animatorEnabled)
                {
                    var theX = startPoint.Value;
                    var endX = this.wall.camRight + parent.DestinationRect.Width;
                    var endY = this.wall.camTop - parent.DestinationRect.Height;
                    // The rightmost column never starts left of the camera edge recorded at the
                    // first active update.
                    endX = GamedevUtility.Utility.Max(theX, endX);
                    var theY = endY;

                    // Tiles step 50 less than the width and 20 less than the height, so
                    // neighbouring tiles overlap.
                    var wallWidth = parent.DestinationRect.Width - 50;
                    var wallHeight = parent.DestinationRect.Height - 20;

                    var modX = endX % wallWidth;
                    var modY = theY % wallHeight;

                    // Snapping to a multiple of the step keeps the grid fixed in the world; for
                    // example, width 300 gives a step of 250, and endX 1130 snaps to 1000. For
                    // negative values C#'s % keeps the sign, so -130 snaps to 0.
                    var thex = endX - modX;
                    var they = theY - modY;

                    var xFinish = this.wall.camLeft - parent.DestinationRect.Width;

                    var realDestRect = new Rectangle(0, 0, self.Width, self.Height);
                    var srcRect = new Rectangle(0, 0, self.Width, self.Height);

                    // Rows run downward from one tile above the camera top, and columns run
                    // leftward until one tile past the camera's left edge.
                    for (int y = they; y < this.wall.camBot; y += wallHeight)
                    {
                        realDestRect.Y = y;
                        for (int x = thex; x > xFinish; x -= wallWidth)
                        {
                            realDestRect.X = x;
                            this.UnsafeDrawSprite(spriteBatch, realDestRect, srcRect, parent.DrawingColor, parent.origin, parent.angle, parent.flipped);
                        }
                    }
                }
            }
        }

        private GamedevUtility.Option<int> mStartPoint;

        private int camLeft;
        private int camRight;
        private int camTop;
        private int camBot;

        public IceBackWall(Level level, TextureSprite self) : base(level, self)
        {
            self.Tint = Color.Gray;
            this.self.SpriteRenderer = new IceBackWall.IceBackWallRenderer(this.level.sprites, this);
            // Keeps updating while off screen so the camera edges stay current.
            this.self.UpdateOffscreen = true;
            this.level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active)
            {
                if (!this.mStartPoint.HasValue)
                {
                    this.mStartPoint = (GamedevUtility.Option<int>)this.level.cam.Left();
                }

                var scroll = this.self.Layer.scrollingCoeff;

                this.camRight = this.level.cam.Right(scroll.X);
                this.camTop = this.level.cam.Top(scroll.Y);
                this.camLeft = this.level.cam.Left(scroll.X);
                this.camBot = this.level.cam.Bottom(scroll.Y);
            }
        }
    }
}
