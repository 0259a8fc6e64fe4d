/*
 * Reads a master ring id and a delay value from its arguments and resolves that combo ring at load
 * time. Its Update is empty and does not call the base update.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RingDelayChecker : SpriteAnimator
    {
        private RingCombo masterRing;
        private string masterRingId;
        private int delayToSet;

        public RingDelayChecker(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            masterRingId = args[0];
            delayToSet = GamedevUtility.Parse.AsInt(args[1]);
        }

        public override void LoadAdditionalContent()
        {
            // The master must already be in the level's ring list under that id, which the
            // RingCombo constructor does.
            masterRing = level.ringList[masterRingId].MustGetAnimator<RingCombo>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            
        }
    }
}
