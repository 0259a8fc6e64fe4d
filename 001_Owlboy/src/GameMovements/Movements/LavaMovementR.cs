/*
 * Builds a lava pool like LavaMovementL, but its surface is a row of 16x16 tiles cut in turn from
 * a 128-wide repeating texture. Each tile bobs through its own LavaTopMovement. Contact hurts the
 * hero, and particles run above the surface while it is in view. Drain stops every ripple, then
 * lowers self and both piece lists a pixel per update before destroying them. lavaListTop is how
 * Drain reaches the ripple animators of the surface tiles.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using static GamedevUtility.Utility;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.Movements
{
    public class LavaMovementR : SpriteAnimator
    {
        private readonly Sprite hero;
        public bool drain;
        private readonly List<TextureSprite> lavaList;
        /// <summary>
        /// Holds only the surface tiles, each carrying a LavaTopMovement.
        /// </summary>
        private readonly List<TextureSprite> lavaListTop;
        private int drainY;

        public LavaMovementR(Level level, TextureSprite self) : base(level, self)
        {
            // The pool's top-left comes from definedRectangles[0] with a zero origin, so the piece
            // positions below are offsets from self.X and self.Y.
            self.origin = Vector2.Zero;
            self.SetPosition(self.definedRectangles[0].X, self.definedRectangles[0].Y);
            hero = level.hero;
            this.self = self;
            lavaList = new List<TextureSprite>();
            self.DestinationRect = self.definedRectangles[0];
            self.zOrder = int.MinValue;
            self.UpdateOffscreen = true;
            var layer = self.Layer;
            // Four corner pieces are created. The 10x14 top and 9x9 bottom corners sit on the
            // edges, and the right ones are flipped and placed at X plus the width.
            var spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerTop", 10, 14);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X;
            spr.Y = self.Y;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerTop", 10, 14);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X + self.DestinationRect.Width;
            spr.Y = self.Y;
            spr.flipped = SpriteEffects.FlipHorizontally;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerBottom", 9, 9);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X;
            spr.Y = self.Y + self.DestinationRect.Height;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerBottom", 9, 9);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X + self.DestinationRect.Width;
            spr.Y = self.Y + self.DestinationRect.Height;
            spr.flipped = SpriteEffects.FlipHorizontally;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            TextureSprite texSprTop = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprLavaBottom_128x16", 128, 16);
            lavaListTop = new List<TextureSprite>();
            // x is the source X inside the 128-pixel texture. It advances 16 per tile and wraps to
            // 0 at 128, so tiles take slices 0, 16, ..., 112 and every eighth tile starts over.
            // xAcc advances 16 across the rectangle, so a 40-wide rectangle gets three tiles.
            int x = 0;
            int xAcc = self.definedRectangles[0].X;
            while (xAcc < self.definedRectangles[0].Right)
            {
                spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprLavaTopRepeat_128x16", 16, 16);
                spr.LoadTexture();
                spr.X = 8 + xAcc;
                // Tiles sit 4 pixels below the top and 8 pixels in, at zOrder 30000.
                spr.Y = self.Y + 4;
                spr.origin = Vector2.Zero;
                spr.zOrder = 30000;
                spr.SetSourceRect(x, 0, 16, 16);
                x += 16;
                if (x >= 128)
                    x = 0;
                // Surface tiles go into lavaListTop, which drain moves and destroys with the pool.
                lavaListTop.Add(spr);
                layer.AddSprite(spr);
                // The ripple animator reads the tile's current Y as its rest position, so Y must
                // be set before the animator is created.
                spr.AddAnimator(new LavaTopMovement(level, spr, null, null));
                xAcc += 16;
            }

            // The bottom strip starts 8 pixels in along the bottom edge. Its destination width is
            // the rectangle width and its repeating source width is 16 less.
            texSprTop.origin = Vector2.Zero;
            texSprTop.SpriteRenderer.loadTexture();
            texSprTop.zOrder = int.MaxValue;
            texSprTop.X = self.X + 8;
            texSprTop.Y = self.Y + self.DestinationRect.Height;
            texSprTop.SetDestinationRectWidth(self.DestinationRect.Width);
            var extSprRendTop = texSprTop.SpriteRenderer as TextureSpriteRenderer;
            extSprRendTop.Repeat = true;
            extSprRendTop.SetSourceRectWidth(self.DestinationRect.Width - 16);

            layer.AddSprite(texSprTop);
            lavaList.Add(texSprTop);
            // After the pieces are placed, self drops 14 pixels and loses 9 in height, and the
            // collision definition takes that trimmed size.
            self.Y += 14;
            self.AddDestinationRectHeight(-9);
            self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
            active = true;
        }

        /// <summary>
        /// The pool itself starts moving on the next Update, once drain is set.
        /// </summary>
        public void Drain(int drainY)
        {
            drain = true;
            this.drainY = drainY;
            // The ripple sets each surface tile's Y on every update, so it stops here to let the
            // drain move the tiles down with the pool.
            foreach (var spr in lavaListTop) spr.MustGetAnimator<LavaTopMovement>().active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // There is no health check, so HurtPlayer is called on every update the hero
                // overlaps self.DestinationRect.
                if (hero.collisionRect.Intersects(self.DestinationRect))
                    level.heroMove.HurtPlayer(10000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");

                // Particles run only while the collision rect is in the camera view. They spawn
                // from a 4-pixel band 12 pixels above its top, at 270 degrees.
                if (level.cam.IsInCurrentView(self.collisionRect))
                {
                    var rect = self.collisionRect;
                    var rectTop = new Rectangle(rect.X, rect.Y - 12, rect.Width, 4);
                    List<Color> colors = new List<Color>()
                    {
                        new Color(255, 186, 38),
                        new Color(251, 111, 18),
                        new Color(214, 48, 28)
                    };
                    level.effects.CreatePixelParticleEffectRectangle(rectTop, 1, new GamedevUtility.Deg(270), 0, colors,
                        0.5f, 1, 0.025f, 0.05f, 0.05f, 2f, "lavalayer");
                }
            }

            if (drain)
            {
                // A drain moves lavaList and lavaListTop pieces and self one pixel per update, then
                // destroys them.
                if (self.Y <= drainY)
                {
                    // With self.Y 100 and drainY 102, the pool moves three times and reaches 103;
                    // the destroy branch runs on the following update.
                    self.Y += 1;
                    foreach (var spr in lavaList) spr.Y += 1;
                    foreach (var spr in lavaListTop) spr.Y += 1;
                    return;
                }

                // Both lists are destroyed and cleared before self is destroyed.
                foreach (var spr in lavaList)
                    spr.destroy();
                lavaList.Clear();
                foreach (var spr in lavaListTop)
                    spr.destroy();
                lavaListTop.Clear();
                self.destroy();
            }
        }
    }
}
