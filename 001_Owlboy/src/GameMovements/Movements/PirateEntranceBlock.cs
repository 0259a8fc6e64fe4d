/*
 * Lowers an entrance block sprite into place. Close starts a gradual descent that Update advances
 * by one pixel per update, with horizontal jitter and periodic explosion sprites. CloseInstant
 * jumps straight to the final position. Both paths end with a camera shake and the same closing
 * sound. Only the Closing status does any work in Update, so Open and Closed leave the block
 * still.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class PirateEntranceBlock : SpriteAnimator
    {
        public TextureSpriteAnimator anims;
        private SpriteList spriteLayer;
        enum Status { Open, Closing, Closed }
        Random random = new Random();

        
        
        int fall;
        float drawX;
        int orgX;
        Status status;
        int effectTimer = -35;

        /// <summary>
        /// The block starts active and open, and records its starting X.
        /// </summary>
        public PirateEntranceBlock(Level level, TextureSpriteAnimator anims, TextureSprite parent, SpriteList layer) : base(level, parent)
        {
            active = true;
            this.anims = anims;
            this.spriteLayer = layer;
            orgX = parent.X;
            status = Status.Open;
        }

        public void Close()
        {
            status = Status.Closing;
        }

        public void CloseInstant()
        {
            status = Status.Closed;
            self.Y = 1458;
            level.cam.SetWildShake(6, 0.5f, 3);
            AudioManager.PlaySound("PirateEntranceBlockClosed", "sndExplosionSmall2");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            switch (status)
            {
                case Status.Closing:
                    // From Y 1400 the block needs 58 updates to reach its resting Y of 1458.
                    if (self.Y < 1458)
                    {
                        
                        // The jitter is written to offsetX on every update, leaving X itself
                        // untouched.
                        self.offsetX = 2 - Utility.Randomize(4);
                        self.Y += 1;

                        // On every 15th level tick an explosion spawns 32 to 64 pixels left of the
                        // block, between Y 1332 and 1364. It is given the highest possible zOrder.
                        if(level.ticks % 15 == 0)
                        {
                            effectTimer = 0;
                            int x = (int)(self.X - 64 + random.NextDouble() * 32);
                            int y = (int)(1332 + random.NextDouble() * 32);

                            var explosion = TextureSprite.CreateSprite(_spriteHandler, "steambomb-explode", 130, 114, x, y, spriteLayer);
                            explosion.setOriginBottom();
                            explosion.AddAnimator(new LightweightAnimator(level, explosion, 9, 0.06f, true, true));
                            explosion.zOrder = int.MaxValue;
                        }

                        // This check comes after the increment, so the status switches to Closed
                        // on the same update the block reaches 1458.
                        if (self.Y >= 1458)
                        {
                            status = Status.Closed;
                            level.cam.SetWildShake(6, 0.5f, 3);
                            AudioManager.PlaySound("PirateEntranceBlockClosed", "sndExplosionSmall2");
                        }
                    }
                    break;
                
            }
        }
    }
}
