/*
 * A dream tile that stays invisible until Show is called. It then plays its opening animation and,
 * 60 updates later, plays an equip sound, switches to its second animation and throws out ten dust
 * particles from a shared pool.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    using NON = GamedevUtility.NonNull<SpriteList>;

    public class JugTileDream : SpriteAnimator
    {
        int nextDelay;
        Owlboy.ScreenManagement.Pool<ReuseSprite> pool;

        public JugTileDream(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0;

            // Collision reaches 8 pixels above the tile's top.
            self.SetCollisionDefinition(0, -8, self.Width, self.Height + 8);
            self.CreateAnimations(level, 3);

            self.DefineAnimation(6, 0, 0, 0.12f);
            self.DefineAnimation(4, 0, 0, 0.12f);
            self.DefineAnimation(1, -1, 0, 0.12f);

            // identifier for NPC
            self.spriteID = "JugTileDream";
            self.AddToNPCList(level);

            // Same pool arguments as DreamRockFrontPiece, so both spawn the same dust.
            pool = Owlboy.ScreenManagement.Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 50, "Effects\\sprParticle1_2x2_strip13");
        }

        public void Show()
        {
            self.Alpha = 1;
            self.Animator.active = true;
            nextDelay = 60;
        }

        public override void Update(Sprite parent)
        {
            // nextDelay stays 0 until Show, so this block runs only after Show, and its payload
            // fires once when the count reaches 0.
            if (nextDelay > 0)
            {
                --nextDelay;

                if (nextDelay <= 0)
                {
                    AudioManager.PlaySound("JugPad", "sndEquip");
                    self.Animator.setAnimation(1);

                    const int START_PARTICLES = 10;

                    for (int i = 0; i < START_PARTICLES; ++i)
                    {
                        pool.PlaceParticle(self.RealDestRect, (NON)self.Layer);
                    }
                }  
            }

            base.Update(parent);
        }
    }
}
