/*
 * Draws a web strand as two tiled sprites. One runs from the nearest solid tile above the object
 * down to it, and the other runs from the object down to the nearest solid tile below. Both end
 * points are measured once in the constructor, and Update only changes each strand's angle and
 * length to follow the object. Update can also pin the object to AttachedTo plus AttachPoint. Once
 * the object drifts more than 100 pixels sideways from its spawn X, it destroys itself and both
 * strands.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class WebsMovement : SpriteAnimator
    {
        TextureSprite webTop, webBottom;
        /// <summary>
        /// These are the fixed top and bottom anchor points in world space.
        /// </summary>
        Point bottomPt, topPt;
        /// <summary>
        /// This is the spawn X used for the 100 pixel break distance.
        /// </summary>
        int origX;

        public TextureSprite AttachedTo { get; set; }
        public Point AttachPoint { get; set; }

        public WebsMovement(Level level, TextureSprite self) : base(level, self)
        {
            webTop = new TextureSprite(_spriteHandler, @"Characters\Twig\web_128x8", 128, 8);
            webTop.LoadTexture();

            webBottom = new TextureSprite(_spriteHandler, @"Characters\Twig\web_128x8", 128, 8);
            webBottom.LoadTexture();

            // Each end is found in two passes: a coarse 16 pixel walk that stops inside a solid
            // tile, a step back of 16, then a 1 pixel walk to the first solid row. For example,
            // from Y 100 with rows at 40 and above solid, the coarse pass stops at 36, backs up to
            // 52, and the fine pass stops at 40.
            var top = self.Y;
            var bottom = self.Y;
            FindObstacle(-16, ref top);
            top += 16;
            FindObstacle(-1, ref top);

            FindObstacle(16, ref bottom);
            bottom -= 16;
            FindObstacle(1, ref bottom);

            bottomPt = new Point(self.X, bottom);
            topPt = new Point(self.X, top);

            webTop.SetPosition(topPt);
            var ang = Geometry.PointDirection(topPt, self.Position);
            webTop.angle = ang;

            // The length is the rounded-up distance between the two ends. The source width is set
            // to the same value with Repeat on, so the texture repeats along the strand.
            webTop.SetDestinationRectWidth((int)Math.Ceiling(Geometry.PointDistance(topPt, self.Position)));
            var textRend = (TextureSpriteRenderer)webTop.SpriteRenderer;
            textRend.SetSourceRectWidth(webTop.DestinationRect.Width);
            textRend.Repeat = true;
            webTop.AddToLayer(level);

            // The lower strand starts at the object and points at the floor point, the reverse of
            // the upper strand, so the two strands meet at the object.
            webBottom.SetPosition(self.Position);
            ang = Geometry.PointDirection(self.Position, bottomPt);
            webBottom.angle = ang;

            webBottom.SetDestinationRectWidth((int)Math.Ceiling(Geometry.PointDistance(self.Position, bottomPt)));
            textRend = webBottom.TexRenderer;
            textRend.SetSourceRectWidth(webBottom.DestinationRect.Width);
            textRend.Repeat = true;

            level.interactiveObjectList.Add(this);
            origX = self.X;

            webBottom.AddToLayer(level);

            // This gives the object a small 8 by 8 hit box centred on it.
            self.SetCollisionDefinition(-4, -4, 8, 8);
        }

        public override void Update(Sprite parent)
        {
            if (!this.active)
                return;

            // Both strands are re-aimed from the position held before the attachment move below,
            // so they trail an attached object by one update.
            var ang = Geometry.PointDirection(topPt, self.Position);
            webTop.angle = ang;

            webTop.SetDestinationRectWidth((int)Math.Ceiling(Geometry.PointDistance(topPt, self.Position)));
            var textRend = (TextureSpriteRenderer)webTop.SpriteRenderer;
            textRend.SetSourceRectWidth(webTop.DestinationRect.Width);
            textRend.Repeat = true;

            webBottom.SetPosition(self.Position);
            ang = Geometry.PointDirection(self.Position, bottomPt);
            webBottom.angle = ang;

            webBottom.SetDestinationRectWidth((int)Math.Ceiling(Geometry.PointDistance(self.Position, bottomPt)));
            textRend = webBottom.TexRenderer;
            textRend.SetSourceRectWidth(webBottom.DestinationRect.Width);
            textRend.Repeat = true;

            if (AttachedTo != null)
            {
                self.X = AttachedTo.X + AttachPoint.X;
                self.Y = AttachedTo.Y + AttachPoint.Y;
            }

            // Only horizontal distance counts, so the object can be carried any distance
            // vertically without breaking the web.
            if (Math.Abs(self.X - origX) > 100)
            {
                self.destroy();
                webBottom.destroy();
                webTop.destroy();
                return;
            }


        }

        /// <summary>
        /// FindObstacle changes the caller's variable in place through ref and tests only the
        /// object's own X column.
        /// </summary>
        private void FindObstacle(int increment, ref int checker)
        {
            // Loops until it finds a solid tile or passes the top edge; if no obstacle lies below
            // the loop never ends.
            while (!this.level.col.IsObstacleTile(self.X, checker) && checker >= 0)
            {
                checker += increment;
            }
        }
    }
}
