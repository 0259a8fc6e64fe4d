/*
 * Animates one falling, spinning piece of rubble that hurts the hero on contact and crumbles when
 * shot. The constructor picks a random spin, and each Update call advances a float position with
 * gravity and horizontal drag, copies it to the sprite, and flashes the tint while trailing dust.
 * Touching the hero deals damage, plays a sound, throws a cloud of dust and destroys the sprite.
 * Leaving the camera's near view also destroys it. CreateDust and CreateCrumbleEffect add
 * short-lived effect sprites to the shared sprite layer, and each one removes itself as it fades.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RubbleMovement : BaseEnemyMovement
    {
        public float hspeed = 0;
        public float vspeed = 0;
        public float gravity = 0.075f;
        public Vector2 pos;
        public TextureSprite sprite;
        float angleIncrease;
        int cooldown = 10;

        public RubbleMovement(SpriteHandler spriteHandler, TextureSprite sprite) : base(spriteHandler)
        {
            bulletCollision = BulletCollisionType.Destroy;
            this.sprite = sprite;
            pos = new Vector2(sprite.X, sprite.Y);
            // Spin is 2 to 5 degrees per update; the coin flip below makes it negative half the
            // time, so the rubble turns either way.
            angleIncrease = 2 + MainGameFrame.random.Next(4);
            heroCollisionSoundEffect = "strike2";
            int a = MainGameFrame.random.Next(2);
            if (a == 0)
            {
                angleIncrease = -angleIncrease;
            }
        }

        /// <summary>
        /// Bullet hits scatter one debris fragment and remove the rubble at once.
        /// </summary>
        public override void bulletDamage(Sprite bullet, Sprite parent, int damage, bool isProjectille)
        {
            base.bulletDamage(bullet, parent, damage, isProjectille);
            CreateCrumbleEffect(parent);
            parent.destroy();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The cooldown runs from 10 down to 0, so a dust puff is made every 5 updates and the
            // tint flips every 10, which gives a steady brown and white flicker.
            cooldown--;
            if (cooldown == 5)
            {
                CreateDust(parent.X, parent.Y, 1, 1);
            }
            if (cooldown <= 0)
            {
                cooldown = 10;
                CreateDust(parent.X, parent.Y, 1, 1);
                if (parent.Tint == Color.Brown)
                {
                    parent.Tint = Color.White;
                }
                else
                {
                    parent.Tint = Color.Brown;
                }
            }
            // update positions
            pos.X += hspeed;
            // The position is kept in floats and cut to whole pixels only when copied to the
            // sprite, so speeds below one pixel per update still add up over time.
            pos.Y += vspeed;

            // gravity
            vspeed += gravity;
            if (vspeed > 12) vspeed = 12;  // terminal speed!

            // Decelleration
            if (hspeed < 0)
            {
                // Drag moves hspeed toward zero by 0.005 each update and clamps it so it never
                // crosses zero; a starting speed of 1 stops after 200 updates.
                hspeed += 0.005f;
                if (hspeed >= 0)
                {
                    hspeed = 0;
                }
            }
            if (hspeed > 0)
            {
                hspeed -= 0.005f;
                if (hspeed <= 0)
                {
                    hspeed = 0;
                }
            }

            parent.X = (int)pos.X;
            parent.Y = (int)pos.Y;

            parent.angle += MathHelper.ToRadians(angleIncrease);

            // Contact is only checked against the hero's collision rectangle; the rubble is
            // destroyed after one hit, so it can hurt the hero only once.
            if (parent.collisionRect.Intersects(MainGameFrame.heroSprite.collisionRect))
            {
                MainGameFrame.heroMovement.HurtPlayer(25, true);
                MainGameFrame.heroMovement.horizontalSpeed = 0;
                
                // Stopping a sound that is already playing makes the impact sound restart from the
                // beginning instead of overlapping.
                if (AudioManager.isSoundPlaying("Flame"))
                {
                    AudioManager.stopSound("Flame");
                }
                AudioManager.playSound("Flame");
                CreateDust(parent.X, parent.Y, 20, 32);
                parent.destroy();
            }

            if (!MainGameFrame.cameraMain.IsCloseWithinView(parent.X, parent.Y))
            {
                parent.destroy();
            }
            // Set on every update so the rubble is drawn above other sprites, including its own
            // debris, which sits one level lower.
            parent.zOrder = int.MaxValue;
        }
        /// <summary>
        /// The offset is radius minus Next(2 * radius), so it falls from -radius + 1 to +radius;
        /// with radius 1 it is only 0 or +1, and with 32 it ranges from -31 to 32.
        /// </summary>
        public void CreateDust(int x, int y, int amount, int radius)
        {
            for (int i = 0; i < amount; i++)
            {
                TextureSprite puff = new TextureSprite("sprSmoke_37x25", 37, 25);
                puff.SpriteRenderer.loadTexture();
                puff.setOriginBottom();
                MainGameFrame.spriteLayer.AddSprite(puff);
                puff.X = x + radius - MainGameFrame.random.Next(radius * 2);
                puff.Y = y + radius - MainGameFrame.random.Next(radius * 2);

                // The scale runs from 0.5 up to but not including 1.0, so a puff is drawn between
                // 18 and 37 pixels wide after truncation.
                float scale = 0.5f + ((float)MainGameFrame.random.NextDouble() * 0.5f);

                float width = 37 * scale;
                float height = 25 * scale;

                puff.DestinationRect.Width = (int)width;
                puff.DestinationRect.Height = (int)height;

                TextureSpriteAnimator anim = new TextureSpriteAnimator(_spriteHandler, 1);
                anim.setAnimationDetails(0, 7, -1, 0, 0.12f);
                anim.active = true;
                anim.setAnimation(0, true);
                // A random starting frame keeps puffs made in the same update from animating in
                // step.
                anim.CurrentFrame = MainGameFrame.random.Next(7);
                puff.SpriteAnimators.Add(anim);

                puff.Alpha = 0.5f;

                // The puff starts at half alpha and fades from there, and FadeOutAndDestroy
                // removes the sprite when the fade completes.
                FadeOutAndDestroy destroyMe = new FadeOutAndDestroy(_spriteHandler, 0.02f, puff);
                puff.SpriteAnimators.Add(destroyMe);
            }
        }
        private void CreateCrumbleEffect(Sprite p)
        {
            TextureSprite puff = new TextureSprite("barb-debris", 12,13);
            TextureSpriteRenderer renderer = puff.SpriteRenderer as TextureSpriteRenderer;
            // The debris sheet holds four 12 pixel frames side by side, so the source X is 0, 12,
            // 24 or 36.
            renderer.SourceRect.X = 12 * MainGameFrame.random.Next(4);
            puff.SpriteRenderer.loadTexture();
            puff.setOriginMiddle();
            puff.zOrder = int.MaxValue - 1;
            puff.angle = MathHelper.ToRadians(MainGameFrame.random.Next(360));
            MainGameFrame.spriteLayer.AddSprite(puff);
            FadeOutAndDestroy destroyMe = new FadeOutAndDestroy(_spriteHandler, 0.025f, puff);
            puff.SpriteAnimators.Add(destroyMe);
            puff.X = p.X - 8 + MainGameFrame.random.Next(16);
            puff.Y = p.Y - 8 + MainGameFrame.random.Next(16);

            // Rotation and both speeds are random from -2 up to 2, and ParticleMovement then moves
            // the fragment under its own gravity.
            ParticleMovement react = new ParticleMovement(_spriteHandler, puff);
            react.rotateSpeed = (float)(-2 + 4 * (MainGameFrame.random.NextDouble()));
            react.vspeed = (float)(-2 + 4 * (MainGameFrame.random.NextDouble()));
            react.hspeed = (float)(-2 + 4 * (MainGameFrame.random.NextDouble()));
            react.gravity = 0.10f;
            puff.SpriteAnimators.Add(react);
        }
    }
}
