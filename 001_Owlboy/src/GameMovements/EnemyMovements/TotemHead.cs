/*
 * Drives a totem head sprite that starts invisible and is tied to the level's RelicTotem so it
 * moves with it. Show makes it visible, and Whacked starts a shock animation chosen by the stage.
 * Update sends a finished pulse animation back to the matching idle loop. LoadAdditionalContent
 * needs the RelicTotem to be registered as an interactor by the time it runs.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    class TotemHead : SpriteAnimator {
        readonly TextureSpriteAnimator anims;
        /// <summary>
        /// Chooses which shock Whacked plays and which idle follows pulse2. Only 1 to 3 have a
        /// shock; any other value leaves the current animation running.
        /// </summary>
        int stage = 1;
        public TotemHead(Level level, TextureSprite self) : base(level, self) {
            anims = self.CreateAnimations(level, 9);
            self.DefineAnimation(10, "idle1", -1, 0, 0.12f);
            self.DefineAnimation(4, "shock1", -1, 0, 0.04f);
            self.DefineAnimation(5, "pulse1", 0, 0, 0.12f);
            self.DefineAnimation(8, "idle2", -1, 0, 0.12f);
            self.DefineAnimation(4, "shock2", -1, 0, 0.04f);
            self.DefineAnimation(5, "pulse2", 0, 0, 0.09f);
            self.DefineAnimation(8, "idle3", -1, 0, 0.12f);
            self.DefineAnimation(4, "shock3", -1, 0, 0.04f);
            self.DefineAnimation(6, "broken", -1, 0, 0.08f);
            self.Alpha = 0;
            anims.PlayAnimation("idle1");
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            var totem = level.Interactors.Is<RelicTotem>();
            var relpos = new RelativePositioner(level, self, totem.self);
            self.AddAnimator(relpos);
            totem.self.addLinkedSprite(self);
        }

        public void Show() {
            self.Alpha = 1;
        }

        public void Whacked() {
            switch (stage) {
                case 1:
                    anims.PlayAnimation("shock1");
                    break;
                case 2:
                    anims.PlayAnimation("shock2");
                    break;
                case 3:
                    anims.PlayAnimation("shock3");
                    break;
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!anims.AnimationFinished) return;
            // Only pulse animations are mapped back here; a finished shock or idle is not replaced
            // in this method.
            switch (anims.AnimationPlaying) {
                case "pulse1":
                    anims.PlayAnimation("idle1");
                    break;
                case "pulse2":
                    // pulse2 returns to idle2 only in stage 2, and every other stage goes to
                    // idle3.
                    if (stage == 2) {
                        anims.PlayAnimation("idle2");
                    } else {
                        anims.PlayAnimation("idle3");
                    }
                    break;
            }
        }
    }
}
