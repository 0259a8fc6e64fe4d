/*
 * Scatters a fixed number of spores at random points in a box, once, when built. Each spore gets a
 * SporeDudMovement aimed at one target point. args holds amount, minX, minY, maxX, maxY, target X
 * and target Y, in that order, each parsed with int.Parse. Update is not overridden, so nothing
 * more happens after construction.
 */
#region

using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class SporeSpawnerArea : SpriteAnimator
    {
        private int amount;
        private int maxX;
        private int maxY;
        private int minX;
        private int minY;
        private Vector2 sporePosTarget;

        public SporeSpawnerArea(SpriteHandler spriteHandler, string[] args) : base(spriteHandler)
        {
            amount = int.Parse(args[0]);
            minX = int.Parse(args[1]);
            minY = int.Parse(args[2]);
            maxX = int.Parse(args[3]);
            maxY = int.Parse(args[4]);
            sporePosTarget = new Vector2(int.Parse(args[5]), int.Parse(args[6]));

            for (int i = 0; i < amount; i++)
            {
                // Positions run from the minimum toward the maximum; for example, minX 100 and
                // maxX 300 give X from 100 up to just below 300.
                int posX = minX + GameInfo.random.Next(maxX - minX);
                int posY = minY + GameInfo.random.Next(maxY - minY);
                SpawnSpore(posX, posY);
            }
        }

        private void SpawnSpore(int x, int y)
        {
            var spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprSpore_29x28", 29, 28);
            spr.SpriteRenderer.loadTexture();
            spr.setOriginMiddle();
            spr.X = x;
            spr.Y = y;

            spr.UpdateOffscreen = true;

            spr.collisionDefinition = new Rectangle(-4, -4, 8, 8);
            spr.UpdateOffscreen = true;
            var anim = new SporeDudMovement(level, spr, sporePosTarget);
            spr.AddAnimator(anim);

            level.spriteLayer.AddSprite(spr);
        }
    }
}
