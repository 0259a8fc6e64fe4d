/*
 * Hides a gawk in a named bush. When that bush's shaker is shaking while the gawk is still hidden,
 * the gawk triggers itself. Its reveal shakes the bush and plays a rustle in place of the base
 * enemy registration.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkHidingBush : GawkHiding
    {
        private string bushName;
        private TextureSprite bush;
        private ShakerMovement bushShaker;

        public GawkHidingBush(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            // The first argument names the bush sprite in level.storedSprites.
            bushName = args[0];
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var shaking = level.storedSprites[bushName].TryGetAnimator<ShakerMovement>();
            if (shaking.HasValue)
            {
                bushShaker = shaking.Value;
            }
        }

        public override void AppearEffect()
        {
            bushShaker.SetShakeAmount(5f, 0f, true);
            AudioManager.PlaySoundPitched("GawkHidingBushAppearEffect", "bush2", 0.5f);
        }

        public override void Update(Sprite parent)
        {
            // pos is reread from the sprite before triggering.
            if (bushShaker.Shaking && status == Status.hide)
            {
                pos = self.Pos;
                activated = true;
                Activate();
            }
            base.Update(parent);
        }
    }
}
