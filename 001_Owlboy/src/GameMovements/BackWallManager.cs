/*
 * Fills the "para2Layer" parallax layer with pooled wall sprites: 20 rows of four tiles and a
 * column of 20 side pieces. All of them start at the owner sprite's position scaled by that
 * layer's scroll coefficients (Cx, Cy). Each sprite carries a nested BackWall animator. Once the
 * sprite's bottom rises above the camera top for this layer, the animator moves it down by the
 * full height of its tiling. A fixed set of sprites therefore keeps covering the view as it moves
 * downward.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements {
    public class BackWallManager : Owlboy.ScreenManagement.Animators.SpriteAnimator {
        public readonly float   Cx;
        public readonly float   Cy;

        readonly Pool<ReuseSprite> backWalls;
        readonly Pool<ReuseSprite> sideBackWalls;
        readonly SpriteList backLayer;

        public BackWallManager(Level level, TextureSprite self) : base(level, self) {
            backWalls       = new Pool<ReuseSprite>(80, PremakeBackWall);
            sideBackWalls   = new Pool<ReuseSprite>(80, PremakeSideBackWall);
            backLayer       = level.layerDictionary["para2Layer"];
            Cx              = backLayer.scrollingCoeff.X;
            Cy              = backLayer.scrollingCoeff.Y;

            var spriteHeight= 110;
            // Tiling starts 900 px above the scaled owner Y. Each row moves down 110 px and holds
            // four tiles 120 px apart. The 119 px tall, 147 px wide tiles overlap a little, and 20
            // rows span 20 * 110 = 2200 px, the default jump.
            var BotY  =  (int)(self.Y * Cy) - 900;
            var totalRows =  20;
            var rowDiff    =  120;
            for (var i = 0; i < totalRows; i++) {
                var x = (int)(self.X * Cx);
                for (var z = 0; z < 4; z++) {                    
                    backWalls.PlaceParticle(x, BotY, backLayer);
                    x += rowDiff;
                }
                BotY += spriteHeight;
            }

            BotY  =  (int)(self.Y * Cy) - 900;
            // Side pieces sit at the owner's X minus 100, scaled by Cx. They are stacked 190 px
            // apart, so 20 of them span 3800 px, which matches their jump of 20 * 190.
            var sideSpriteRightX = (int)((self.X-100) * Cx);
            for (var i = 0; i < 20; i++) {                
                sideBackWalls.PlaceParticle(sideSpriteRightX, BotY, backLayer);
                BotY += 190;
            }
        }

        ReuseSprite PremakeSideBackWall(Pool<ReuseSprite> pool) {
            var sprite = new ReuseSprite(level, pool, "Levels\\Dungeon2\\_Lava\\backwallleft2", 107, 226);
            sprite.IsFlipped = false;
            var anim = new BackWall(level, sprite, this) { jump = 20 * 190 };
            sprite.AddAnimator(anim);
            return sprite;
        }

        ReuseSprite PremakeBackWall(Pool<ReuseSprite> pool) {
            var sprite     = new ReuseSprite(level, pool, "Levels\\Dungeon2\\_Lava\\backWall", 147, 119);
            var randomFlip = Utility.Randomize(1f) > 0.5f;
            sprite.IsFlipped = randomFlip;
            // About half the tiles are mirrored. Only mirrored tiles get offsetX set to the sprite
            // width.
            sprite.offsetX   = randomFlip ? sprite.Width : 0;
            var anim       = new BackWall(level, sprite, this);
            sprite.AddAnimator(anim);
            return sprite;
        }

        class BackWall : ChaseAnimator {
            readonly BackWallManager manager;
            // Height spanned by the full tiling; back wall rows span 20 * 110 px.
            public int jump = 20 * 110;

            public BackWall(Level level, TextureSprite self, BackWallManager manager) : base(level, self) {
                this.manager = manager;
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                // The camera top is taken with the layer's Cy, so the comparison happens in this
                // parallax layer's coordinates.
                if (self.DestinationRect.Bottom < chase.GetCamTop(manager.Cy))
                    self.Y += jump;
            }
        }
    }
}
