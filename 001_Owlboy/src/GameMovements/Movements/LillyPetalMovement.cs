/*
 * Moves one lily petal like LeafMovement does: it fades in, drifts toward the shared wind, and
 * fades out and is destroyed when its lifetime ends or it leaves the view sideways or over the
 * top. The petal also spins at a random speed and direction and is drawn as a 2-pixel-wide strip.
 * Its wind target is scaled down by the layer's scrolling coefficient. Reset must follow
 * SetWindManager for the petal to get a starting velocity and feel the wind.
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
    public class LillyPetalMovement : SpriteAnimator, IResettable
    {
        LeafWindManager windManager;
        LightweightAnimator animator;

        Vector2 velocity;

        Vector2 pos;
        int fadeTimer;
        bool fade;

        float rotateSpeed;

        public LillyPetalMovement(Level level, TextureSprite self) : base(level, self)
        {
        }

        public void SetWindManager(LeafWindManager manager)
        {
            windManager = manager;
        }

        public override void Update(Sprite parent)
        {
            var viewRect = level.cam.ViewRect;
            // The view edges are scaled by the layer's scrolling coefficient to match sprite
            // coordinates on parallax layers.
            var left = viewRect.Left * self.Layer.scrollingCoeff.X;
            var right = viewRect.Right * self.Layer.scrollingCoeff.X;
            var top = viewRect.Top * self.Layer.scrollingCoeff.Y;

            if (!fade)
            {
                fadeTimer--;
                self.Alpha = self.Alpha.StepTowards(0.01f, 1f);
                bool isOfScreenVertical = self.X < left - 5 || self.X > right + 5;
                bool isOfScreenHorizontal = self.Y < top - 5;
                if (fadeTimer <= 0 | isOfScreenVertical | isOfScreenHorizontal)
                {
                    fade = true;
                }
            }
            else
            {
                self.Alpha -= 0.01f;
                // Fading out from full alpha takes about 100 updates.
                if (self.Alpha <= 0f)
                {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }

            if (windManager != null)
            {
                // The target wind shrinks with the layer's horizontal scrolling coefficient, so
                // petals on slower layers drift more slowly. For example, coefficient 0.5 and
                // windVelocity (1.2, -0.8) give a target of (0.3, -0.3).
                float parallax = self.Layer.scrollingCoeff.X;
                velocity.X = velocity.X.StepTowards(Utility.Randomize(0.0025f), windManager.windVelocity.X * parallax * 0.5f);
                velocity.Y = velocity.Y.StepTowards(Utility.Randomize(0.0005f), windManager.windVelocity.Y * parallax * 0.75f);
            }



            // pos keeps the sub-step sum of the velocity apart from the sprite's own position.
            pos += velocity;
            self.SetPosition(pos);

            self.angle += rotateSpeed;

            base.Update(parent);
        }

        public void Reset()
        {
            self.UpdateOffscreen = true;

            if (windManager != null)
            {
                velocity = new Vector2(windManager.windVelocity.X * Utility.Randomize(0.25f), -Utility.Randomize(0.1f));
            }

            pos = self.Pos;

            // The spin speed is 0.25 plus up to 0.75 degrees per update, converted to radians, and
            // a 50/50 roll picks the direction.
            rotateSpeed = Geometry.Rad(0.25f + Utility.Randomize(0.75f));
            if (Utility.Randomize(100) < 50)
            {
                rotateSpeed = -rotateSpeed;
            }

            // A width of 2 with origin (1, 0) puts the pivot at the strip's horizontal centre and
            // top edge, so the petal rotates around that point.
            self.SetDestinationRectWidth(2);
            self.SetOrigin(1, 0);


            fade = false;
            // The lifetime of 800 plus up to 240 updates is far longer than a leaf's.
            fadeTimer = 800 + Utility.Randomize(240);
            self.Alpha = 0f;

        }
    }
}
