/*
 * Spawns a pack of gawk sprites that stay idle until the hero touches the pack's first defined
 * rectangle, then sends all of them off together. Update latches the start once and raises the
 * level flag on the first frame of contact. Each ScaredGawk then moves itself at a fixed
 * horizontal speed with its own vertical motion.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    
    public class ScaredGawkPack : SpriteAnimator {
        public ScaredGawkPack(Level level, TextureSprite self, Arguments args) : base(level, self) {
            // "num" defaults to 3; each gawk is created at the pack's position on the pack's
            // layer.
            int size = args.GetMaybe<int>("num").OrElse(3);
            gawks = new List<ScaredGawk>(size);
            for (int i = 0; i < size; ++i) {
                gawks.Add(CreateGawk());
            }

            insideRect = self.definedRectangles[0];
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) return;

            bool oldstarted = started;

            // The |= keeps started true once set, so the hero leaving the rectangle does not stop
            // the pack.
            started |= insideRect.Intersects(level.hero.collisionRect);

            // Comparing with the previous value raises the flag only on the frame the hero first
            // enters.
            if (started && !oldstarted) {
                level.Flag(self, 1);
            }

            foreach (var gawk in gawks) {
                gawk.active = this.started;
            }
        }

        private ScaredGawk CreateGawk() {
            var texSprite = TextureSprite.CreateSprite(level, "Enemies\\Gawk\\spr_gawk_81x70", 81, 70,
                self.X, self.Y, self.Layer);
            var gawk = new ScaredGawk(level, texSprite);
            texSprite.AddAnimator(gawk);
            return gawk;
        }

        private List<ScaredGawk> gawks;
        private bool started;
        private Rectangle insideRect;
    }

    public class ScaredGawk : SpriteAnimator {
        public ScaredGawk(Level level, TextureSprite self) : base(level, self) {
            // Draws the gawk in flat dark grey, and the random frame time gives each gawk its own
            // animation speed.
            self.Shader = new FullColorShader(_spriteHandler, Color.FromNonPremultiplied(60, 60, 60, 255));
            self.CreateAnimations(level);
            self.DefineAnimation(6, -1, 0, 0.06f + Utility.Randomize(0.06f));
            speed = 3;
            // Scales the gawk by its layer's horizontal scroll factor.
            self.SetScale(this.self.Layer.scrollingCoeff.X);
            pos = self.Pos;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) return;

            if (self.Animator.CurrentFrame == 1 && self.Animator.LastFrame != 1) {
                gravity = -4;
            }

            gravity += 0.15f;
            gravity = Utility.Max(gravity, 3);

            // Each frame the gawk moves speed (3) pixels on X and gravity pixels on Y, tracked in
            // a float position.
            pos += new Vector2(speed, gravity);
            self.SetPosition(pos);
        }

        private float gravity;
        private float speed;
        private Vector2 pos;
    }
}
