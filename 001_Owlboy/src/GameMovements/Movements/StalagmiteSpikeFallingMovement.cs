/*
 * A stalagmite that drops when the hero enters a trigger rectangle. While the hero touches the
 * rectangle, the fall timer starts at 30, a crack sound plays and debris is thrown. When the timer
 * runs out, the shared Gravity is switched on. While falling, contact with the hero calls
 * HurtPlayer(10000, true). When CheckBottom reports a collision, the spike spawns two broken
 * halves, shakes the camera if it is near the view, and destroys its sprite.
 */
#region

using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class StalagmiteSpikeFallingMovement : SpriteAnimator
    {
        private TextureSpriteAnimator anims;
        private bool landed;

        /// <summary>
        /// -1 means waiting for the hero, a positive value means counting down, and 0 means
        /// falling.
        /// </summary>
        private int fallTimer = -1;
        private Rectangle fallCheckRectangle;
        private Gravity gravity;

        public StalagmiteSpikeFallingMovement(SpriteHandler spriteHandler, string[] movementArgs, Gravity gravity,
            TextureSpriteAnimator anims) : base(spriteHandler)
        {
            active = true;
            this.gravity = gravity;
            // Gravity is off from construction, so the spike hangs in place until the timer
            // releases it.
            this.gravity.active = false;
            this.anims = anims;

            // movementArgs give two corners as x1, y1, x2, y2; for example, 100, 50, 180, 90 gives
            // an 80 by 40 rectangle at (100,50).
            int x = int.Parse(movementArgs[0]);
            int y = int.Parse(movementArgs[1]);
            int width = int.Parse(movementArgs[2]) - x;
            int height = int.Parse(movementArgs[3]) - y;
            fallCheckRectangle = new Rectangle(x, y, width, height);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!landed)
            {
                if (fallTimer == -1)
                {
                    if (level.hero.collisionRect.Intersects(fallCheckRectangle))
                    {
                        fallTimer = 30;
                        AudioManager.PlaySound("StalagmiteSpikeFallingHitHero", "sndCrack");
                        CreateCrackEffect(parent);
                    }
                }
                else
                {
                    if (fallTimer > 0)
                    {
                        fallTimer--;
                        if (fallTimer <= 0)
                        {
                            // Pinned to 0 so the waiting branch for -1 is never entered again.
                            fallTimer = 0;
                            gravity.active = true;
                        }
                    }

                    if (gravity.active)
                    {
                        if (level.hero.collisionRect.Intersects(parent.collisionRect))
                            level.heroMove.HurtPlayer(10000, true);
                        // CheckBottom fills gravity.collision, and index 3 of that array ends the
                        // fall.
                        level.col.CheckBottom(parent, gravity);
                        if (gravity.collision[3])
                        {
                            // landed is set before destroy, so the spike stops doing any work
                            // afterward.
                            landed = true;
                            CreateLandEffect(parent);
                            parent.destroy();
                        }
                    }
                }
            }
        }

        public void CreateCrackEffect(Sprite self)
        {
            // Makes eight debris chips. Each shows a random frame of a four-frame strip, held
            // because its frame animator is inactive, and has a random angle and spin. They start
            // within 25 pixels either side and up to 25 above the spike, with vspeed up to 4 and
            // gravity 0.1, and fade by 0.01.
            for (int i = 0; i < 8; i++)
            {
                var spr = new TextureSprite(_spriteHandler,
                    "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
                spr.SpriteRenderer.loadTexture();
                spr.setOriginMiddle();
                spr.zOrder = int.MaxValue - 1;
                spr.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
                var anim = new TextureSpriteAnimator(_spriteHandler);
                anim.setAnimationDetails(0, 4, 0, 0, 0, -1, "");
                anim.active = false;
                anim.CurrentFrame = GameInfo.random.Next(4);
                spr.AddAnimator(anim);

                var fade = new FadeOutAndDestroy(_spriteHandler, 0.01f, spr);
                spr.AddAnimator(fade);

                level.spriteLayer.AddSprite(spr);
                // The position is set after AddSprite, relative to the spike passed in.
                spr.X = self.X - 25 + GameInfo.random.Next(50);
                spr.Y = self.Y - 25 - GameInfo.random.Next(25);

                var move = new ParticleMovement(_spriteHandler, spr);
                move.rotateSpeed = (float) (-2.0 + 4.0 * GameInfo.random.NextDouble());
                move.vspeed = (float)(4.0 * GameInfo.random.NextDouble());
                move.gravity = 0.1f;
                spr.AddAnimator(move);
            }
        }

        public void CreateLandEffect(Sprite self)
        {
            // The effects only play when the spike is near the view, but the caller destroys the
            // spike either way.
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                level.cam.SetShakeAmount(2f, 0.1f);
                AudioManager.PlaySound("StalagmiteSpikeFallingLand", "sndPillarBreak");
                TextureSprite spr = new TextureSprite(_spriteHandler,
                    "levels\\dungeon2\\sprStalagmiteSpikePieces_58x71_strip2", 58, 71);
                spr.SpriteRenderer.loadTexture();
                spr.setOriginMiddle();
                spr.zOrder = int.MaxValue - 1;
                var anim = new TextureSpriteAnimator(_spriteHandler);
                anim.setAnimationDetails(0, 2, 0, 0, 0f, -1, "");
                anim.active = false;
                anim.CurrentFrame = 0;
                spr.AddAnimator(anim);
                var fade = new FadeOutAndDestroy(_spriteHandler, 0.1f, spr);
                spr.AddAnimator(fade);
                level.spriteLayer.AddSprite(spr);
                // Two halves share the strip: frame 0 moves with hspeed -1 and frame 1 with hspeed
                // 1. Both start with vspeed -2 and gravity 0.2 and fade by 0.1.
                spr.X = self.X;
                spr.Y = self.Y;

                var move = new ParticleMovement(_spriteHandler, spr);
                move.gravity = 0.2f;
                move.vspeed = -2f;
                move.hspeed = -1f;
                spr.AddAnimator(move);

                TextureSprite spr2 = new TextureSprite(_spriteHandler,
                    "levels\\dungeon2\\sprStalagmiteSpikePieces_58x71_strip2", 58, 71);
                spr2.SpriteRenderer.loadTexture();
                spr2.setOriginMiddle();
                spr2.zOrder = int.MaxValue - 1;
                var anim2 = new TextureSpriteAnimator(_spriteHandler);
                anim2.setAnimationDetails(0, 2, 0, 0, 0f, -1, "");
                anim2.active = false;
                anim2.CurrentFrame = 1;
                spr2.AddAnimator(anim2);
                var fade2 = new FadeOutAndDestroy(_spriteHandler, 0.1f, spr2);
                spr2.AddAnimator(fade2);
                level.spriteLayer.AddSprite(spr2);
                spr2.X = self.X;
                spr2.Y = self.Y;

                var move2 = new ParticleMovement(_spriteHandler, spr2);
                move2.gravity = 0.2f;
                move2.vspeed = -2f;
                move2.hspeed = 1f;
                spr2.AddAnimator(move2);
            }
        }
    }
}
