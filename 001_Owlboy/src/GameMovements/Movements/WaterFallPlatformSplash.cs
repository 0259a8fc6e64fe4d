/*
 * Builds a fixed set of animated waterfall splash sprites at hard-coded level coordinates, all
 * inside the constructor through CreateWaterSplash. Each splash is added to the given layer with a
 * looping frame animator and a DepthMovement at the hero's zOrder minus one. Update only reads
 * elapsed time and changes nothing, so the splashes animate through their own animators.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class WaterFallPlatformSplash : SpriteAnimator
    {
        SpriteList currentLayer;
        SpriteHandler spriteHandler;
        public WaterFallPlatformSplash(SpriteHandler spriteHandler, SpriteList currentLayer)
            : base(spriteHandler)
        {
            this.currentLayer = currentLayer;
            this.spriteHandler = spriteHandler;

            // Each call places one splash at explicit level coordinates; the bool selects a
            // horizontally flipped sprite.
            CreateWaterSplash(5648, 5675, true);
            
            CreateWaterSplash(5682, 5772, false);
            CreateWaterSplash(5758, 5772, true);

            CreateWaterSplash(5516, 5869, false);
            CreateWaterSplash(5588, 5869, true);

            // offset moves every splash in the groups below down by 57. xOffset moves an unflipped
            // splash right by 32.
            int offset = 57;
            int xOffset = 32;

            CreateWaterSplash(5852 + xOffset, 5056 + offset, false);
            CreateWaterSplash(5697 + xOffset, 5186 + offset, false);
            CreateWaterSplash(5490 + xOffset, 5137 + offset, false);
            CreateWaterSplash(5570 + xOffset, 5007 + offset, false);
            CreateWaterSplash(5471 + xOffset, 4897 + offset, false);
            CreateWaterSplash(5741 + xOffset, 4928 + offset, false);
            CreateWaterSplash(5482 + xOffset, 4223 + offset, false);
            CreateWaterSplash(5620 + xOffset, 4270 + offset, false);
            CreateWaterSplash(5746 + xOffset, 4336 + offset, false);
            CreateWaterSplash(5552 + xOffset, 4417 + offset, false);
            CreateWaterSplash(5443 + xOffset, 4512 + offset, false);
            CreateWaterSplash(5700 + xOffset, 4543 + offset, false);
            CreateWaterSplash(5866 + xOffset, 4465 + offset, false);


            // Flipped splashes use an xOffset of -32 instead, shifting them left by 32. For
            // example, 5478 - 32 gives 5446, and 5074 + 57 gives 5131.
            xOffset = -32;
            CreateWaterSplash(5478 + xOffset, 5074 + offset, true);
            CreateWaterSplash(5631 + xOffset, 5137 + offset, true);
            CreateWaterSplash(5838 + xOffset, 5186 + offset, true);
            CreateWaterSplash(5710 + xOffset, 5007 + offset, true);
            CreateWaterSplash(5610 + xOffset, 4897 + offset, true);
            CreateWaterSplash(5877 + xOffset, 4928 + offset, true);
            CreateWaterSplash(5617 + xOffset, 4223 + offset, true);
            CreateWaterSplash(5759 + xOffset, 4270 + offset, true);
            CreateWaterSplash(5888 + xOffset, 4337 + offset, true);
            CreateWaterSplash(5487 + xOffset, 4369 + offset, true);
            CreateWaterSplash(5695 + xOffset, 4417 + offset, true);
            CreateWaterSplash(5583 + xOffset, 4512 + offset, true);
            CreateWaterSplash(5839 + xOffset, 4543 + offset, true);
        }

        /// <summary>
        /// Computes elapsed progress but applies it to nothing; each splash's movement comes from
        /// the animators attached in CreateWaterSplash.
        /// </summary>
        public override void Update(Sprite parent)
        {
            TextureSprite textureSprite = parent as TextureSprite;

            if (textureSprite != null)
            {
                if (active)
                {
                    double currentAnimProgress = _spriteHandler.CurrentElapsedTime - StartSeconds;
                    double normalProgress = currentAnimProgress;
                }
            }
        }

        /// <summary>
        /// Creates a 100 by 94 splash sprite and loads its texture. setOriginBottom anchors it at
        /// its bottom, so y is where its base sits. The sprite joins currentLayer before its
        /// animators are attached. The animator gets the details (0, 4, -1, 0, 0.15f) and loops.
        /// The depth animator reads level.hero.zOrder, so the hero must exist when this runs.
        /// </summary>
        private void CreateWaterSplash(int x, int y, bool mirrored)
        {
            TextureSprite sprite = new TextureSprite(spriteHandler, "levels//level2//smallplatformwatersplash",
                    100, 94);
            sprite.SpriteRenderer.loadTexture();
            sprite.X = x;
            sprite.Y = y;
            sprite.setOriginBottom();

            if (mirrored)
            {
                sprite.flipped = SpriteEffects.FlipHorizontally;
            }
            currentLayer.AddSprite(sprite);

            TextureSpriteAnimator anim = new TextureSpriteAnimator(spriteHandler, 1);
            anim.setAnimationDetails(0, 4, -1, 0, 0.15f);
            anim.active = true;
            anim.Loop = true;
            sprite.SpriteAnimators.Add(new DepthMovement(spriteHandler, level.hero.zOrder - 1));
            sprite.SpriteAnimators.Add(anim);
        }
    }
}
