/*
 * A horizontal ward that differs only in its track art: CreateRopes lays stem sprites instead of
 * rope sprites, and the constructor repeats the base's health and ropeRect setup.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    public class WardLavaHorizontal : WardHorizontal
    {
        public WardLavaHorizontal(Level level, TextureSprite self, string[] args)
            : base(level, self, args)
        {
            health = 1;
            ropeRect = self.definedRectangles[0];
        }

        /// <summary>
        /// Same layout as the rope version but with stem art: 16-pixel caps at the two ends and a
        /// 32-pixel-wide middle starting 14 pixels in from the left. The middle is Width-24 long,
        /// so a 300-pixel-wide track gets 276 pixels.
        /// </summary>
        protected override void CreateRopes(string layerName)
        {
            SpriteList layer = level.layerDictionary[layerName];

            Rectangle rect = self.definedRectangles[0];

            sprRopeTop = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemTop_22x16", 22, 16, rect.Right, self.Y, layer, true);
            sprRopeTop.origin = new Vector2(11, 0);
            sprRopeTop.angle = Utility.ToRadians(90);

            sprRopeBottom = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemBottom_22x16", 22, 16, rect.Left, self.Y, layer, true);
            sprRopeBottom.origin = new Vector2(12, 16);
            sprRopeBottom.angle = Utility.ToRadians(90);


            sprRopeMiddle = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemMid_32x64", 32, 64, rect.Left + 14, self.Y, layer, true);
            sprRopeMiddle.origin = new Vector2(16, 0);
            sprRopeMiddle.zOrder = -1000;
            sprRopeMiddle.TexRenderer.Repeat = true;
            sprRopeMiddle.angle = Utility.ToRadians(270);
            sprRopeMiddle.SetSourceRect(0, 0, 32, rect.Width - 24);
            sprRopeMiddle.SetDestinationRectHeight(sprRopeMiddle.TexRenderer.SourceRect.Height);
        }
    }
}
