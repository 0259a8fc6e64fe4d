/*
 * Builds a lava pool like LavaMovement, but with flat repeating strips at the top and bottom
 * instead of animated surface tiles. While active, contact hurts the hero and the gunner is
 * teleported out. While the pool is in view, a particle effect runs over a band above its surface.
 * Drain lowers self and every piece one pixel per update, then destroys them all. There is no
 * obstacle registration, bullet handling or MoveToY here.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.Movements
{
    public class LavaMovementL : SpriteAnimator
    {
        private readonly Sprite hero;

        public bool drain;
        private readonly List<TextureSprite> lavaList;
        private int drainY;

        public LavaMovementL(Level level, TextureSprite self) : base(level, self)
        {
            self.origin = Vector2.Zero;
            // The pool's top-left comes from definedRectangles[0] with a zero origin, so the piece
            // positions below are offsets from self.X and self.Y.
            self.SetPosition(self.definedRectangles[0].X, self.definedRectangles[0].Y);
            hero = level.hero;
            this.self = self;
            lavaList = new List<TextureSprite>();
            self.DestinationRect = self.definedRectangles[0];
            self.zOrder = int.MinValue;
            self.UpdateOffscreen = true;
            var layer = self.Layer;
            // Four corner pieces are created. The 10x14 top corners and 9x9 bottom corners sit on
            // the top and bottom edges, and the right ones are flipped and placed at X plus the
            // width.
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
            // texSprBot uses the repeating top texture and is drawn along the top edge; texSprTop
            // uses the bottom texture along the bottom edge. Both start 8 pixels in. Each has the
            // rectangle width as destination width and a repeating source width 16 less, for
            // example 200 and 184.
            var texSprBot = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprLavaTopRepeat_128x16", 128, 16);
            var texSprTop = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprLavaBottom_128x16", 128, 16);
            texSprBot.origin = Vector2.Zero;
            texSprBot.SpriteRenderer.loadTexture();
            texSprBot.zOrder = int.MaxValue;
            texSprBot.X = self.X + 8;
            texSprBot.Y = self.Y;
            texSprBot.SetDestinationRectWidth(self.DestinationRect.Width);
            var extSprRendBot = texSprBot.SpriteRenderer as TextureSpriteRenderer;
            extSprRendBot.Repeat = true;
            extSprRendBot.SetSourceRectWidth(self.DestinationRect.Width - 16);
            texSprTop.origin = Vector2.Zero;
            texSprTop.SpriteRenderer.loadTexture();
            texSprTop.zOrder = int.MaxValue;
            texSprTop.X = self.X + 8;
            texSprTop.Y = self.Y + self.DestinationRect.Height;
            texSprTop.SetDestinationRectWidth(self.DestinationRect.Width);
            var extSprRendTop = texSprTop.SpriteRenderer as TextureSpriteRenderer;
            extSprRendTop.Repeat = true;
            extSprRendTop.SetSourceRectWidth(self.DestinationRect.Width - 16);
            layer.AddSprite(texSprBot);
            layer.AddSprite(texSprTop);
            lavaList.Add(texSprBot);
            lavaList.Add(texSprTop);
            // After the pieces are placed, self drops 14 pixels and loses 9 in height. The
            // collision definition is then taken from that trimmed size.
            self.Y += 14;
            self.AddDestinationRectHeight(-9);
            self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
            active = true;
        }

        /// <summary>
        /// This only records the request. Update does the lowering and destruction.
        /// </summary>
        public void Drain(int drainY)
        {
            drain = true;
            this.drainY = drainY;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Contact is tested against self.DestinationRect, with no health check, so
                // HurtPlayer is called on every update the hero overlaps.
                if (hero.collisionRect.Intersects(self.DestinationRect))
                    level.heroMove.HurtPlayer(10000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");

                if (level.sprGunner != null && level.sprGunner.collisionRect.Intersects(self.DestinationRect))
                    level.CurrentGunnerMovement.TeleportOutOfDanger();

                // Particles run only while the collision rect is in the camera view. They spawn
                // from a 4-pixel band 12 pixels above its top, in the three lava colours, at 270
                // degrees.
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
                // With self.Y 100 and drainY 102, the pool moves on three updates to 103. The
                // return defers destruction to the next update, which destroys every piece, clears
                // the list and then destroys self.
                if (self.Y <= drainY)
                {
                    self.Y += 1;
                    foreach (var spr in lavaList) spr.Y += 1;
                    return;
                }

                foreach (var spr in lavaList)
                    spr.destroy();
                lavaList.Clear();
                self.destroy();
            }
        }
    }
}
