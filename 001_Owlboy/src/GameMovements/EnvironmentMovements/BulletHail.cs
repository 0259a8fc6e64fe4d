/*
 * Spawns a one-shot rain of 40 background beam bullets when the hero enters the tile's first
 * defined rectangle. All bullets are built in the constructor, each with the same direction and a
 * random size and speed. Entering the trigger starts a flash and a 110-update countdown; after
 * that, Place moves one bullet at a time onto the back layer with short random gaps between them.
 * After the last bullet is placed, the hail sprite destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    // Creating a bullet hail custom tile makes the following assumptions about the layer:
    // There is a defined rectangle for the layer
    public class BulletHail : SpriteAnimator
    {
        private readonly AdventCounterAttackBullet[] bullets;
        private SpriteList backLayer;
        private Rectangle triggerRect;
        private FlashPattern flash;
        private int nextBullet;
        private int delay;

        private const int BulletCount = 40;

        public BulletHail(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // args[0] names the layer the bullets fly on; its scroll coefficients scale both their
            // speed and their placed position.
            backLayer = level.layerDictionary[args[0]];
            bullets = new AdventCounterAttackBullet[BulletCount];
            for (int i = 0; i < BulletCount; i++)
            {
                bullets[i] = MakeBullet();
            }

            triggerRect = self.definedRectangles[0];

            flash = new FlashPattern(level, self, new Pattern<byte>(new byte[] { 160, 0, 140, 0, 128, 0, 75, 0, 40, 0, 25, 0 }), 0.04f) { active = false };
            self.AddAnimator(flash);
			// An 800x600 fully transparent sprite on the flash layer serves as the surface the
			// flash pattern lights up.
			var whiteRect = TextureSprite.CreateSprite(level, "white", 800, 600, -400, -300, level.layerDictionary["flashlayer"]);
			whiteRect.Alpha = 0;
			flash.FlashTexture = whiteRect;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            // Trigger
            if (triggerRect.Intersects(level.hero.collisionRect) && delay == 0)
            {
                delay = 110;
                flash.active = true;
            }

            // Once started, the countdown keeps running even if the hero leaves the trigger.
            if (delay > 0)
            {
                delay--;
                if (delay == 0)
                    Place(bullets[nextBullet]);
            }
        }

        public void Place(AdventCounterAttackBullet bullet)
        {
            // Get a random position for the bullet to go to.
            var min = new Point(-900, -1800);
            // The X offset is -900 plus Utility.Randomize(3800); the Y offset is always -1800.
            min.X += Utility.Randomize(3800);
            int x1 = self.X + min.X;
            int y1 = self.Y + min.Y;

            // Adjust the position so that it looks as though it's behind one tile, and in front of the next tile
            x1 = (int)(x1 * backLayer.scrollingCoeff.X);
            // Example: hail at (1000, 2000), a random 1900 and coefficient 0.5 give (2000, 200),
            // scaled to (1000, 100).
            y1 = (int)(y1 * backLayer.scrollingCoeff.Y);

            bullet.self.SetPosition(x1, y1);
            bullet.self.Layer = backLayer;

            nextBullet++;
            delay = NewDelay();
            if (nextBullet >= bullets.Length)
                self.destroy();
        }

        private int NewDelay()
        {
            return 5 + Utility.Randomize(5);
        }

        private AdventCounterAttackBullet MakeBullet()
        {
            // Make the bullets always go in the same direction
            float angle = Geometry.PointDirection(60, -120, 0, 0);
            var bulletSpeed = 12;

			TextureSprite sprite;
            bool smallBulet = Utility.Randomize(1f) > 0.5f;
            if (smallBulet)
            {
				sprite = new TextureSprite(level.sprites, "Bullets\\backgroundHyperBeam_56x10", 56, 10);
				sprite.Tint = new Color(128, 128, 128);
            }
            else
            {
				sprite = new TextureSprite(level.sprites, "Bullets\\backgroundHyperBeam_86x17", 86, 17);
                bulletSpeed = 24;
                sprite.Tint = new Color(230, 230, 180);
            }
            sprite.LoadTexture();
            sprite.angle = angle;
            sprite.setOriginMidRight();
            sprite.UpdateOffscreen = true;

            Func<Sprite, bool> deleteFunc = spr => spr.Y > 1600;
            var deleteStrategy = new DeleteWhen(level, self, deleteFunc);

            var bullet = new AdventCounterAttackBullet(level, sprite, Geometry.Deg(angle), backLayer, deleteStrategy, 1600);
            // This overrides the layer-scaled speed set by the bullet constructor; passing a
            // delete strategy also skips the default tint, scale and fade.
            bullet.Speed = bulletSpeed;

            sprite.AddAnimator(bullet);

            return bullet;
        }
    }
}
