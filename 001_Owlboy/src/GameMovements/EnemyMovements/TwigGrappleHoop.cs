/*
 * Hangs a grapple hoop from the nearest obstacle tile above it and draws a tiled chain down to it.
 * The constructor turns the hoop by pi, centres its origin and inflates its collision box by 50
 * pixels. It then finds the ceiling, places a chain cap there and stretches the chain sprite to
 * the cap-to-hoop distance.
 */
using GamedevUtility;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TwigGrappleHoop : TwigGrapplePoint
    {
        protected TextureSprite chain;
        const string ChainTexture = @"Misc\rope_32x32";

        public TwigGrappleHoop(Level level, TextureSprite self) : base(level, self)
        {
            self.angle = (float)Rad.Pi;
            Owlboy.ScreenManagement.MoveHelper.SafeChangeOrigin(self, self.Width / 2, self.Height / 2);
            self.SetCollisionDefinition(self.RealDestRect.WithOffset(-self.Pos).WithInflate(50, 50));
            // Scanning starts one pixel above the top edge of the hoop.
            int chainY = self.Y - self.Height - 1;
            //Skip platform collision
            while (!level.col.IsObstacleTile(self.X, chainY) && chainY >= 0)
            {
                chainY -= 16;
            }
            // The coarse 16-pixel scan stops inside or past a tile, so backing up one step lets
            // the 1-pixel scan find the exact edge. Both loops stop if Y drops below 0.
            chainY += 16;
            //Find top point of chain
            while (!level.col.IsObstacleTile(self.X, chainY) && chainY >= 0)
            {
                chainY--;
            }

            TextureSprite chainTop = TextureSprite.CreateSprite(level, @"Levels\Dungeon3\chainTop", 21, 8, self.X, chainY);
            chainTop.setOriginBottom();

            chain = TextureSprite.CreateSprite(level, ChainTexture, 32, 32, chainTop.X, chainTop.Y);
            chain.SetCollisionDefinition(new Rectangle(-chain.Width / 2, 0, chain.Width, 68));
            chain.origin = new Vector2(chain.Width / 2, 0);
            chain.Shader = new FullColorShader(_spriteHandler, Color.White);
            chain.TexRenderer.Repeat = true;
            // The length is read after the chain exists, since TotalChainLength reads chain.Pos.
            // Setting the height on the sprite, destination and source with Repeat on tiles the
            // 32×32 texture over that whole length.
            int length = TotalChainLength;
            chain.Width = 32;
            chain.SetDestinationRectWidth(32);
            chain.TexRenderer.SetSourceRectWidth(32);
            chain.Height = length;
            chain.SetDestinationRectHeight(length);
            chain.TexRenderer.SetSourceRectHeight(length);
        }


        protected int TotalChainLength
        {
            get
            {
                return (int)Geometry.PointDistance(chain.Pos, self.Pos);
            }
        }

        public override Option<Vector2> GetGrapplePoint()
        {
            return self.Pos;
        }
    }
}
