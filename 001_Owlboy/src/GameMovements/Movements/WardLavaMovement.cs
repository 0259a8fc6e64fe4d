/*
 * A vertical enemy ward with stem sprites in place of ropes; all of its behaviour comes from
 * EnemyWardMovement.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class WardLavaMovement : EnemyWardMovement
    {
        public WardLavaMovement(Level level, TextureSprite self, string[] args)
            : base(level, self, args)
        {
            health = 1;
        }

        /// <summary>
        /// Called from the BaseWard constructor. The top cap sits at definedRectangles[0].Top and
        /// the bottom cap on its Bottom. A 32-pixel-wide middle starts 16 pixels down (the cap
        /// height) at X-12 and is Height-16 long, so a 200-pixel-tall track gets 184 pixels.
        /// </summary>
        protected override void CreateRopes(string layerName)
        {
            SpriteList layer = level.layerDictionary[layerName];

            sprRopeTop = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemTop_22x16", 22, 16, self.X, self.definedRectangles[0].Top, layer, true);
            sprRopeTop.origin = new Vector2(12, 0);


            sprRopeBottom = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemBottom_22x16", 22, 16, self.X, self.definedRectangles[0].Bottom, layer, true);
            sprRopeBottom.origin = new Vector2(12, 16);

            sprRopeMiddle = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemMid_32x64", 32, 64, self.X - 12, self.definedRectangles[0].Top + 16, layer, true);
            sprRopeMiddle.origin = new Vector2(4, 0);
            sprRopeMiddle.zOrder = -1000;
            sprRopeMiddle.TexRenderer.Repeat = true;
            sprRopeMiddle.SetSourceRect(0, 0, 32, (self.definedRectangles[0].Height - 16));
            sprRopeMiddle.SetDestinationRectHeight(sprRopeMiddle.TexRenderer.SourceRect.Height);
        }
    }
}
