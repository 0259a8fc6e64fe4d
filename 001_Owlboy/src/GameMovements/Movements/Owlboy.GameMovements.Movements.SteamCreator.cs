/*
 * Spawns a puff of steam at the centre of the parent's collision rectangle on a fixed cycle while
 * active. Each puff is a fifteen-frame animated sprite added to the given layer. It carries a
 * DestroyAfterAnimation animator tied to that animation, so it is removed once the animation
 * finishes.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class SteamCreator : SpriteAnimator
    {
        private int delay;
        private int currentDelay;
        private SpriteList spriteLayer;

        public SteamCreator(SpriteHandler spriteHandler, SpriteList spriteLayer) : base(spriteHandler)
        {
            this.spriteLayer = spriteLayer;
            active = true;
            movementType = "SteamCreator";
            // With delay 30, the counter runs from 30 down to 0 and the next frame spawns, so one
            // puff appears every 31 frames.
            delay = 30;
            currentDelay = delay;
            _spriteHandler.AddCustomTexture("sprSteam_61x51_strip15");
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (currentDelay > 0)
                {
                    currentDelay--;
                }
                else
                {
                    currentDelay = delay;

                    TextureSprite tex = new TextureSprite(_spriteHandler, "sprSteam_61x51_strip15", 61, 51);
                    tex.Alpha = .7f;
                    tex.SpriteRenderer.loadTexture();
                    // The point (22, 29) of the 61x51 frame is the one placed on the
                    // collision-rectangle centre.
                    tex.origin = new Microsoft.Xna.Framework.Vector2(22, 29);
                    TextureSpriteAnimator anim = AnimationCreator.CreateOneAnimation(_spriteHandler, tex, 15, 0, 0, 0.08f);
                    tex.AddAnimator(anim);
                    tex.AddAnimator(new DestroyAfterAnimation(_spriteHandler, anim));

                    spriteLayer.AddSprite(tex);

                    parent.X = parent.X;
                    // The position is set after the sprite is added to the layer, using integer
                    // halves of the rectangle's size.
                    tex.X = parent.collisionRect.X + parent.collisionRect.Width / 2;
                    tex.Y = parent.collisionRect.Y + parent.collisionRect.Height / 2;
                }
            }
            base.Update(parent);
        }
    }
}
