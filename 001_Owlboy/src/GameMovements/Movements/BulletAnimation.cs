/*
 * Base animator for bullets that holds optional impact and ricochet sound names for subclasses to
 * fill in. DestroyAnimation is a virtual hook that does nothing here.
 */
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BulletAnimation : SpriteAnimator
    {
        protected string bulletImpactSound = "";
        protected string ricochetSound = "";

        public BulletAnimation(SpriteHandler spriteHandler)
            : base(spriteHandler)
        {

        }

        public virtual void DestroyAnimation(Sprite parent)
        {

        }

        public void PlayImpactSound()
        {
            // An empty name means the bullet has no impact sound.
            if(bulletImpactSound != "")
            {
                AudioManager.PlaySound("bulletImpact", bulletImpactSound);
            }
        }

        public void PlayRicochetSound()
        {
            if (ricochetSound != "")
            {
                // A ricochet sound does not restart while the same sound is still playing, so
                // rapid ricochets don't stack.
                if (!AudioManager.isSoundPlaying(ricochetSound))
                {
                    AudioManager.PlaySound("bulletRicochet", ricochetSound);
                }
            }
        }

    }
}
