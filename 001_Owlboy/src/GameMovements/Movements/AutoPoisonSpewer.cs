/*
 * Turns itself on: each frame it is active and on screen it calls Activate, then runs the normal
 * PoisonSpewer update.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements {
    public class AutoPoisonSpewer : PoisonSpewer {
        public AutoPoisonSpewer(Level level, TextureSprite self, Arguments args) : base(level, self, args) {}

        public override void Update(Sprite parent) {
            if(active && self.IsInsideView(level)){
                Activate();
            }

            base.Update(parent);
        }
    }
}
