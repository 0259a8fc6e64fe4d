/*
 * Animates one dungeon grate: during content loading it registers itself with the grate manager
 * stored as "GrateManager". When the manager restarts its animation, entering frame 3 plays the
 * closing sound and shakes the camera.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GrateDungeon3 : SpriteAnimator
    {
        public GrateDungeon3(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1, false);
            self.DefineAnimation(8, 0, 0, 0.1f);
        }

        public override void Update(Sprite parent)
        {
            if (self.Animator.ChangedFrameTo(3))
            {
                AudioManager.PlaySound("GrateDungeon3Close", "crush");
                level.cam.SetShakeAmount(2f, 0.3f);
            }

            base.Update(parent);
        }

        public override void LoadAdditionalContent()
        {
            // The manager sprite must already be in storedSprites when this runs.
            GrateManagerDungeon3 gm = level.storedSprites["GrateManager"].GetAnimator<GrateManagerDungeon3>();
            gm.AddToGrateList(this);
            base.LoadAdditionalContent();
        }
    }
}
