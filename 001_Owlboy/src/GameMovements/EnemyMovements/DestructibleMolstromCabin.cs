/*
 * Switches the cabin sprite to a texture built from two named images, with its own animations and
 * a very high zOrder so it draws in front. DestroyDeskAndThrone plays animation 1 to show the
 * smashed room.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class DestructibleMolstromCabin : SpriteAnimator
    {
        public DestructibleMolstromCabin(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetNewTexture("Levels\\MolstromsCabin\\", 577, 388, new[]{ "spr_MolstromRoom_577x388", "smashedWindowAndThrone" });
            self.CreateAnimations(level, 8);
            self.DefineAnimation(1, -1, 0, .12f);
            self.DefineAnimation(1, 0, 0, .1f);
            self.zOrder = 10000000;
        }

        public void DestroyDeskAndThrone()
        {
            self.Animator.PlayAnimation(1);
        }
    }
}
