/*
 * Keeps an exit blocked until the pirate_open_exit game flag exists, then blows it open. The
 * constructor places a tripled-scale darkness sprite at a fixed world position on the given layer.
 * Each Update of an active movement whose parent is a TextureSprite checks the flag. Once the flag
 * is present, it spawns an explosion sprite at the block and destroys both the darkness sprite and
 * the block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class PirateExitBlock : SpriteAnimator
    {
        public TextureSpriteAnimator anims;
        SpriteList spriteLayer;
        TextureSprite blackDarkness;

        public PirateExitBlock(SpriteHandler spriteHandler, TextureSpriteAnimator anims, TextureSprite parent, SpriteList layer)
            : base(spriteHandler)
        {
            active = true;
            this.anims = anims;
            this.spriteLayer = layer;

            /* Init blackDarkness sprite */
            blackDarkness = new TextureSprite(spriteHandler, "levels//level1//dungeon_cloud_center", 64, 64);
            blackDarkness.X = 8486;
            blackDarkness.Y = 1731;
            blackDarkness.SetScale(3);
            layer.AddSprite(blackDarkness);
        }

        public override void Update(Sprite parent)
        {
            // A parent that is not a TextureSprite gets no behaviour at all.
            TextureSprite self = parent as TextureSprite;
            base.Update(parent);

            if (self != null)
            {
                if (active)
                {
                    // Only the flag's presence is tested; its value is never read.
                    if (level.CurrentPlayerInfo.gameFlags.ContainsKey("pirate_open_exit"))
                    {

                        //spawn explosion
                        TextureSprite sprExplode = new TextureSprite(_spriteHandler, "steambomb-explode", 130, 114);
                        sprExplode.setOriginBottom();
                        sprExplode.SpriteRenderer.loadTexture();

                        TextureSpriteAnimator animExplode = new TextureSpriteAnimator(_spriteHandler, 2);
                        animExplode.active = true;
                        // Both explosion animations have nine frames at 0.06 per step, and the
                        // same animator is handed to DestroyAfterAnimation below.
                        animExplode.setAnimationDetails(0, 9, 0, 0, 0.06f);
                        animExplode.setAnimationDetails(1, 9, 0, 0, 0.06f);
                        sprExplode.SpriteAnimators.Add(animExplode);
                        sprExplode.zOrder = int.MaxValue;

                        DestroyAfterAnimation animDestroy = new DestroyAfterAnimation(_spriteHandler, animExplode);
                        sprExplode.SpriteAnimators.Add(animDestroy);

                        spriteLayer.AddSprite(sprExplode);

                        // The position is set after the sprite is added to the layer, placing the
                        // explosion 16 units above the block's Y.
                        sprExplode.X = self.X;
                        sprExplode.Y = self.Y - 16;

                        //destroy blocks
                        blackDarkness.destroy();
                        self.destroy();
                    }
                }               
            }
        }
    }
}
