/*
 * Makes a sprite bob up and down on a sine wave, with a separate balloon string sprite built from
 * the renderer's texture and linked to it. The constructor picks left or right side animations,
 * nudges the sprite's X and the base Y, and places the string under the base. Each update advances
 * the phase, sets the parent's Y and keeps the parent one zOrder step above the string.
 */
#region

using System;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class StationaryBalloonMovement : SpriteAnimator
    {
        private static Random random;
        private TextureSpriteAnimator anims;
        private TextureSprite balloonString;
        private bool onLeftSide;
        private float originalY;
        private int howMuch;
        private float speed;
        private float timer;
        private float y;

        public StationaryBalloonMovement(SpriteHandler sprites, TextureSpriteAnimator anims, bool isOnLeftSide,
            SpriteList currentLayer, TextureSpriteRenderer render, int howmuchHover, float hoverSpeed, Sprite s)
            : base(sprites)
        {
            if (random == null)
            {
                random = new Random();
            }

            this.anims = anims;
            onLeftSide = isOnLeftSide;
            originalY = s.Y;
            y = originalY;
            howMuch = howmuchHover;
            speed = hoverSpeed;
            // The random starting phase, between 0 and pi, keeps balloons built together out of
            // step; all instances share one static Random.
            timer = (float) random.NextDouble() * (float) Math.PI;

            balloonString = new TextureSprite(sprites, render.textureName[0], render.SourceRect.Width,
                render.SourceRect.Height);
            
            var BalloonAnimator = AnimationCreator.CreateBalloonAnims(sprites, balloonString);
            {
                if (onLeftSide)
                {
                    BalloonAnimator.setAnimation(3);
                    anims.setAnimation(0);
                    s.X -= 4;
                    originalY -= 14;
                }
                else
                {
                    BalloonAnimator.setAnimation(2);
                    anims.setAnimation(1);
                    s.X += 7;
                    originalY -= 19;
                }
            }

            balloonString.X = s.X;
            balloonString.Y = (int) originalY + render.SourceRect.Height;

            int indexOfOwl = currentLayer.IndexOf(s);
            currentLayer.AddSprite(balloonString);
            s.addLinkedSprite(balloonString);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // speed is added to the phase on each update, and the phase wraps at 2 pi.
            timer = (timer + speed) % ((float) Math.PI * 2f);
            // Y runs from originalY to originalY plus twice howMuch; for example, howMuch 3 gives
            // offsets of 0 to 6 pixels.
            y = originalY +  howMuch + (float) Math.Sin( timer) * howMuch;
            parent.Y = (int) y;

            if (onLeftSide)
            {
                // The left side uses int.MinValue plus 2 and the right side uses int.MinValue, so
                // the parent always stays one step above its own string.
                balloonString.zOrder = -2147483646;
                parent.zOrder = balloonString.zOrder + 1;
            }
            else
            {
                balloonString.zOrder = int.MinValue;
                parent.zOrder = balloonString.zOrder + 1;
            }
        }
    }
}
