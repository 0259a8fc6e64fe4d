/*
 * A wire hazard that, once activated, fires a bolt on a repeating timer and hurts the hero on
 * overlap during the later part of the bolt. The timer only counts down while the wire is in the
 * current room or close to the view. Firing plays animation 0 (13 frames), then animation 1 (5
 * frames), then rewinds and stops the animator. GiveShock starts it with a 10-frame first delay
 * and 150 frames between bolts, and Deactivate stops it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WireLightning : SpriteAnimator, IShockable
    {
        /// <summary>
        /// Used twice: as the delay before the first bolt after a shock, and as the frame index a
        /// bolt must pass before it hurts.
        /// </summary>
        private const int InitialDelay = 10;
        private const int DelayBetweenFlashes = 150;
        private readonly TextureSpriteAnimator anims;
        /// <summary>
        /// A world-space hit box worked out once from the position at construction; moving the
        /// sprite later does not move it.
        /// </summary>
        private readonly Rectangle shockRect;
        private int timer;
        private int delayBetweenFlashes;

        public WireLightning(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetNewTexture(157, 33,
                "Levels\\Dungeon3\\spr_WireLightning_157x33_strip13_Part1",
                "Levels\\Dungeon3\\sprWireLightning_157x33_strip5_Part2");
            self.UpdateOffscreen = true;

            anims = new TextureSpriteAnimator(level, self, 2);
            anims.setAnimationDetails(0, 13, 0, 0, 0.09f, -1, "");
            anims.setAnimationDetails(1, 5, 0, 0, 0.09f, -1, "");
            anims.setAnimation(0);
            anims.active = false;
            self.AddAnimator(anims);

            shockRect = new Rectangle(0, 0, 160, 20);
            shockRect = Geometry.RotateRectangle(shockRect, self.origin, self.angle);
            shockRect.Offset(self.X - (int)self.origin.X, self.Y - (int)self.origin.Y);
            Rectangle newRect = new Rectangle(shockRect.X - self.X, shockRect.Y - self.Y, shockRect.Width, shockRect.Height);
            self.SetCollisionDefinition(newRect);

            level.wireComponentList.Add(this);
        }

        public Sprite Self => self;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Returns when inactive, or when the wire is neither in the current room nor close to
            // the view, so the timer pauses offscreen.
            if (!active || !level.cam.IsInCurrentRoom(self.X, self.Y) && !level.cam.IsCloseWithinView(self.X, self.Y))
                return;

            // A timer of 0 means idle. With Activate(120), the first bolt fires after 120 counted
            // frames and then again every 120.
            if (timer > 0)
            {
                timer--;
                if (timer == 0)
                {
                    FireBolt();
                    timer = delayBetweenFlashes;
                }
            }

            CheckAnimationFinished();
            CheckCollision();
        }

        private void CheckAnimationFinished()
        {
            if (anims.AnimationFinished)
            {
                switch (anims.CurrentAnimation)
                {
                    case 0:
                        // The first strip chains into the second; when the second finishes, the
                        // animator rewinds to animation 0 and stops until the next FireBolt.
                        anims.PlayAnimation(1);
                        break;
                    case 1:
                        anims.setAnimation(0);
                        anims.active = false;
                        break;
                }
            }
        }

        private void CheckCollision()
        {
            // Only animation 0 has frames past index 10, so just its last frames hurt. The check
            // runs every frame of overlap.
            if (anims.CurrentFrame > InitialDelay && level.hero.collisionRect.Intersects(shockRect))
            {
                level.heroMove.HurtPlayer(20, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
            }
        }

        public void FireBolt()
        {
            anims.PlayAnimation(0, true);
        }

        public void Activate(int initialDelay, int betweenFlashes)
        {
            active = true;
            timer = initialDelay;
            delayBetweenFlashes = betweenFlashes;
        }

        /// <summary>
        /// This overload uses the same value for the first delay and the repeat interval.
        /// </summary>
        public void Activate(int betweenFlashes)
        {
            active = true;
            delayBetweenFlashes = betweenFlashes;
            timer = betweenFlashes;
        }

        public void Deactivate()
        {
            active = false;
            // Rewinds and stops any bolt in progress. The timer is left as is, but every Activate
            // overload sets it again.
            anims.setAnimation(0, false, 0);
            anims.active = false;
        }

        public void GiveShock()
        {
            // Each shock restarts the cycle with the 10-frame first delay and 150 frames between
            // bolts.
            Activate(InitialDelay, DelayBetweenFlashes);
        }
    }
}
