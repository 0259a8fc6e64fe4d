/*
 * Renders a sprite as a point in 3D seen from the level's Owlboy3DCamera. Update projects pos3D
 * through the camera into a screen position, a size and a zOrder. The nested renderer replaces the
 * sprite's normal draw with a rectangle built from those values. LoadAdditionalContent must run
 * before Update, since it finds the camera and installs the renderer.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Owlboy3DPart : SpriteAnimator
    {
        public Vector3 pos3D;
        private Owlboy3DCamera cam;

        public Owlboy3DPart(Level level, TextureSprite self)
            : base(level, self)
        {
            // Starts in the z = 0 plane at the sprite's 2D position.
            pos3D = new Vector3(self.X, self.Y, 0);
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            cam = level.Interactors.Is<Owlboy3DCamera>();
            self.SpriteRenderer = new Owlboy3DPartRenderer(_spriteHandler, self.TexRenderer, this, cam);
            self.setOriginMiddle();
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            Vector3 pPos = pos3D;
            Vector3 cPos = cam.pos3D;
            float distance = Geometry.PointDistance(cPos.X, cPos.Z, pPos.X, pPos.Z);

            const int CAM_DISTANCE = 300;
            // The perspective scale comes from the XZ distance to the camera. The camera starts
            // 500 from a part at the origin, giving 300 / 500 = 0.6.
            float scale = CAM_DISTANCE / distance;

            Rad angle = Rad.Direction(0, 0, cPos.X, cPos.Z);
            var sin = (float)Math.Sin((float)angle);
            var cos = (float)Math.Cos((float)angle);

            // Rotates the part's XZ position by the camera's direction from the origin, so the
            // horizontal screen axis faces the camera, then applies the scale.
            float screenX = (pPos.X*sin*scale) - (pPos.Z*cos*scale);
            float screenY = (pPos.Y - cPos.Y)*scale;
            drawPos = new Vector2(screenX, screenY);
            width = self.TexRenderer.Width*scale;
            height = self.TexRenderer.Height*scale;
            drawPos *= 2;
            width *= 2;
            height *= 2;
            // Draw adds drawPos to these values to place the destination rectangle.
            scrMidX = level.cam.getRealScreenWidth();
            scrMidY = level.cam.getRealScreenHeight();

            // Nearer parts get a larger scale and so a higher zOrder; scale 0.6 gives 6000.
            self.zOrder = (int)(scale*10000);
        }

        public Vector2 drawPos { get; private set; }
        public float width { get; private set; }
        public float height { get; private set; }
        public int scrMidX { get; private set; }
        public int scrMidY { get; private set; }

        private class Owlboy3DPartRenderer : TextureSpriteRenderer
        {
            private readonly Owlboy3DPart part;

            public Owlboy3DPartRenderer(SpriteHandler spriteHandler, TextureSpriteRenderer existingRenderer, Owlboy3DPart part, Owlboy3DCamera cam)
                : base(spriteHandler)
            {
                this.part = part;
                Texture = existingRenderer.Texture;
                SourceRect = existingRenderer.SourceRect;
            }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                if (texture == null)
                    RecalculateRealSourceRect();

                Rectangle destRect = new Rectangle(part.scrMidX + (int)part.drawPos.X,
                    part.scrMidY + (int)part.drawPos.Y, (int)part.width, (int)part.height);

                // Draws at screen coordinates without the batch's scale and camera, because the
                // position is already projected.
                spriteBatch.DrawIgnoreScaleAndCamera(texture, destRect, realSourceRect, parent.DrawingColor, parent.angle,
                    parent.origin, parent.flipped, 0);
            }
        }
    }
}
