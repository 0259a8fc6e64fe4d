/*
 * Drifts one leaf sprite on a shared wind. Reset seeds the leaf's position, velocity and lifetime
 * and sets its alpha to zero. Each Update then fades the leaf in, eases its velocity toward the
 * LeafWindManager's current windVelocity and writes the accumulated position back to the sprite.
 * When the lifetime runs out, or the leaf leaves the view sideways or over the top, it fades out
 * and destroys its sprite. SetWindManager must be called before Reset; otherwise the leaf starts
 * with no velocity and ignores the wind.
 */
using Microsoft.Xna.Framework;

using Owlboy;
using Owlboy.Shaders;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class LeafMovement : SpriteAnimator, IResettable
    {
        LeafWindManager windManager;
        LightweightAnimator animator;

        Vector2 velocity;

        Vector2 pos;
        int fadeTimer;
        bool fade;

        public LeafMovement(Level level, TextureSprite self) : base(level, self)
        {
            animator = new LightweightAnimator(level, self, 12, 0.15f + Utility.Randomize(0.1f), false, true);
            self.AddAnimator(animator);
        }

        public void SetWindManager(LeafWindManager manager)
        {
            windManager = manager;
        }

        public override void Update(Sprite parent)
        {
            // The view edges are multiplied by the layer's scrolling coefficient so they can be
            // compared with sprite coordinates on parallax layers.
            var viewRect = level.cam.ViewRect;
            var left = viewRect.Left * self.Layer.scrollingCoeff.X;
            var right = viewRect.Right * self.Layer.scrollingCoeff.X;
            var top = viewRect.Top * self.Layer.scrollingCoeff.Y;

            if(!fade)
            {
                fadeTimer--;
                self.Alpha = self.Alpha.StepTowards(0.01f, 1f);
                bool isOfScreenVertical = self.X < left - 5 || self.X > right + 5;
                bool isOfScreenHorizontal = self.Y < top - 5;
                // Only the left, right and top edges count, so a leaf below the view lives until
                // fadeTimer reaches 0.
                if(fadeTimer <= 0 | isOfScreenVertical | isOfScreenHorizontal)
                {
                    fade = true;
                }
            }
            else
            {
                // Starting from full alpha, the fade-out takes about 100 updates at 0.01 per
                // update.
                self.Alpha -= 0.01f;
                if(self.Alpha <= 0f)
                {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }

            if(windManager != null)
            {
                velocity.X = velocity.X.StepTowards(Utility.Randomize(0.003f), windManager.windVelocity.X);
                velocity.Y = velocity.Y.StepTowards(Utility.Randomize(0.001f), windManager.windVelocity.Y);
            }

            

            // pos accumulates the tiny per-update velocities separately from the sprite, and the
            // sprite is then placed from it.
            pos += velocity;

            self.SetPosition(pos);

            base.Update(parent);
        }

        public void Reset()
        {
            self.UpdateOffscreen = true;

            if(windManager != null)
            {
                velocity = new Vector2(windManager.windVelocity.X * Utility.Randomize(0.5f), -Utility.Randomize(0.2f));
            }

            pos = self.Pos;

            fade = false;
            // The lifetime is 300 updates plus a random amount of up to 240.
            fadeTimer = 300 + Utility.Randomize(240);
            self.Alpha = 0f;
                
        }
    }
}
