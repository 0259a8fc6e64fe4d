/*
 * Defines a throwable mask pickup that becomes the hero's hat when picked up, playing a transform
 * sound and releasing ten dust particles 32 pixels above the hero, shifted 8 pixels one way or the
 * other by IsFlipped, before the pickup destroys itself.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;

    public class GawkMask : PickUpItem
    {
        public GawkMask(Level level, TextureSprite self) : base(level, self)
        {
            this.movementType = "GawkMask";

            this.IsThrowable = true;
            this.SpeedMax = 4f;

            self.SetCollisionDefinition(new Rectangle(-16, -10, 32, 24));
            level.AddToPickupList(self);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {
            this.level.heroMove.hat.SetHat("HAT_GAWKMASK");
            AudioManager.PlaySound("GawkMaskPickUpByHero", "sndTransform");

            var xDiffParticle = 8;

            if (this.level.hero.IsFlipped)
            {
                xDiffParticle = -8;
            }

            for (int i = 0; i < 10; i++)
            {
                
                var heroParticle = this.level.effects.CreateDustEffect(
                     this.level.hero.X + xDiffParticle,
                     this.level.hero.Y - 32, 
                     24, this.level.spriteLayer, 
                     0.005f, 
                     -1f, 
                     -3f, 
                     -2f, 
                     2f, 1f, 1f);

                // Raising zOrder 20000 above the hero's keeps the dust ordered above the hero.
                heroParticle.zOrder = this.level.hero.zOrder + 20000;
            }

            this.self.destroy();

            return true;
        }
    }
}
