/*
 * Watches a lightning ball until its X leaves the horizontal span of a border rectangle, then
 * spawns a burst effect, hides the ball, plays an explosion sound with camera shake, and destroys
 * the ball 60 frames later. While the ball overlaps its second defined rectangle, when it has one,
 * the border check is skipped.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LightningBallMovement : SpriteAnimator
    {
        private Gravity grav;
        /// <summary>
        /// Zero while the ball is live; once positive it counts frames down to destruction.
        /// </summary>
        private int deleteTimer;
        /// <summary>
        /// Only Left and Right are read, so the rectangle's vertical extent has no effect.
        /// </summary>
        private Rectangle border;
        public LightningBallMovement(Level level, TextureSprite self, Rectangle border) : base(level, self)
        {
            this.border = border;
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // While the timer runs, the border check is skipped, so the burst happens only once.
            if (deleteTimer > 0)
            {
                deleteTimer--;
                if (deleteTimer <= 0)
                {
                    self.destroy();
                    return;
                }
            }
            else
            {
                if (self.definedRectangles.Count > 1 && self.collisionRect.Intersects(self.definedRectangles[1]))
                {
                    return;
                }
                // Comparisons are strict, so an X exactly on an edge still counts as inside.
                if (self.X < border.Left || self.X > border.Right)
                {
                    TextureSprite textureSprite = new TextureSprite(_spriteHandler, 216, 100, new[]
                    {
                        "Effects\\sprLightningBurst_216x100"
                    });
                    textureSprite.LoadTexture();
                    textureSprite.X = self.X + 16;
                    textureSprite.Y = self.Y;
                    textureSprite.setOriginMiddle();
                    // The burst is rotated to 270 degrees when the ball is flipped and to 90
                    // degrees otherwise.
                    if (self.IsFlipped)
                    {
                        textureSprite.angle = Utility.ToRadians(270);
                    }
                    else
                    {
                        textureSprite.angle = Utility.ToRadians(90);
                    }
                    // Two animations, eight then five frames; DestroyAfterAnimation removes the
                    // burst sprite when its animation ends.
                    textureSprite.CreateAnimations(level, 2, true);
                    textureSprite.DefineAnimation(8, 0, 0, 0.08f, 1);
                    textureSprite.DefineAnimation(5, 0, 0, 0.08f, -1);
                    textureSprite.AddAnimator(new DestroyAfterAnimation(_spriteHandler, textureSprite.Animator));
                    textureSprite.AddToLayer(level.spriteLayer);
                    // The ball is hidden now and destroyed only when deleteTimer runs out.
                    self.Visible = false;
                    deleteTimer = 60;
                    AudioManager.PlaySound("LightningBallExplode", "sndExplodeBig");
                    level.cam.SetShakeAmount(4f, 0.2f);
                }
            }
        }
    }
}
