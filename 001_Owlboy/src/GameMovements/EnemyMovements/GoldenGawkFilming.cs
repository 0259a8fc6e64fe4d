/*
 * Flies a scripted flock of gawks across the screen once GoldenGawkFilming.Activate is called. The
 * leader and every GawkFilming stay frozen until then, and Activate switches them all on. Each
 * bird drifts right at 2 pixels per frame and flaps upward while it is lower than a height tied to
 * the hero. Gravity of 0.1 per frame pulls it back between flaps. There is no collision; positions
 * are integrated from a float vector and written straight to the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GoldenGawkFilming : SpriteAnimator
    {
        int flapDelay;
        Vector2 pos;
        Vector2 velocity;
        List<GawkFilming> gawkList;

        public GoldenGawkFilming(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1);
            self.DefineAnimation(6, 0, 0, .12f, -1, "flap");
            pos = self.Pos;
            velocity = new Vector2(2f, 0);

            // Stays idle until Activate; LoadAdditionalContent must have run first so gawkList is
            // filled.
            active = false;
        }

        public override void LoadAdditionalContent()
        {
            gawkList = level.GetInteractiveAnimators<GawkFilming>();
            base.LoadAdditionalContent();
        }

        public void Activate()
        {
            active = true;
            foreach (var perchingGawk in gawkList)
            {
                perchingGawk.active = true;
            }
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }
            flapDelay--;
            // The leader flaps at most every 30 frames, and only while its Y is greater than the
            // hero's.
            if (flapDelay <= 0 && self.Y > level.hero.Y)
            {
                self.Animator.PlayAnimation("flap", true);
                flapDelay = 30;
            }
            if (self.Animator.ChangedFrameTo(2))
            {
                // Each flap kicks upward by 2.3 plus up to Utility.Randomize(0.5f), which varies
                // the flight height.
                velocity.Y = -(2.3f + Utility.Randomize(0.5f));
            }
            velocity.Y += 0.1f;
            pos += velocity;
            self.SetPosition(pos);
            base.Update(parent);
        }
    }

    public class GawkFilming : SpriteAnimator
    {
        int flapDelay;
        int heroYOffset;
        Vector2 pos;
        Vector2 velocity;

        public GawkFilming(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1);
            self.DefineAnimation(6, 0, 0, .12f, -1, "flap");
            pos = self.Pos;
            velocity = new Vector2(2f, 0);

            active = false;
            // Registered as an interactor so GoldenGawkFilming can collect it with
            // GetInteractiveAnimators.
            level.AddToInteractors(this);
            // Random target offset from the hero's Y, from 32 minus Utility.Randomize(64), so
            // followers fly at different heights. It is rolled again after every flap.
            heroYOffset = 32 - Utility.Randomize(64);
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }
            flapDelay--;
            if (flapDelay <= 0 && self.Y > level.hero.Y + heroYOffset)
            {
                self.Animator.PlayAnimation("flap", true);
                flapDelay = 30;
                heroYOffset = 32 - Utility.Randomize(64);
            }
            // Followers kick on frame 1 rather than 2, so their lift starts one frame into the
            // flap.
            if (self.Animator.ChangedFrameTo(1))
            {
                velocity.Y = -(2.3f + Utility.Randomize(0.5f));
            }
            velocity.Y += 0.1f;
            pos += velocity;
            self.SetPosition(pos);
            base.Update(parent);
        }
    }
}
