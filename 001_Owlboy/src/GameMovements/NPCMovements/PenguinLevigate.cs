/*
 * A penguin held by a chain. It counts as saved once the chain sprite is marked for deletion, and
 * that starts the saved event once. On load, progress flags decide whether the chain is removed at
 * once or the penguin removes itself.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
    public class PenguinLevigate :PenguinRollFree {

        LevigateChainManager levigateChain;
        bool isSaved;

        public PenguinLevigate(Level level, TextureSprite self) : base(level, self) {
            self.Animator.setAnimation("fallen");
            AddEvent("Penguins\\savedMesosPenguin");
        }

        public override void LoadAdditionalContent () {
          levigateChain = level.enemyList["LevigateChainPenguin"].MustGetAnimator<LevigateChainManager>();
          if (level.Flags["Penguins\\meetMesosPenguin1"] >= 2) {
            isSaved = true;
            levigateChain.DestroyChain();
          }
          if (level.Flags["PenguinMet3"] > 0) {
            self.destroy();
          }
          base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {
            // isSaved makes the event fire only on the first frame that the chain sprite reports
            // ShouldDelete.
            if (!isSaved && levigateChain.self.ShouldDelete()) {
                isSaved = true;
                StartEvent("Penguins\\savedMesosPenguin");
            }
            base.Update (parent);
        }
    }
}
