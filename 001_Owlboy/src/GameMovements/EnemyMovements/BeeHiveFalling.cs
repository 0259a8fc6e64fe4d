/*
 * Moves a falling beehive debris sprite under gravity and handles its two landings. On the first
 * landing it raises dust, plays a bounce sound, sets the gravity force to -4 and marks hitGround.
 * From then on it turns by 4 degrees every frame. On the second landing it creates explosion and
 * smoke effects, plays crush and death sounds, and dims then destroys the TorchLightable on the
 * stored sprite "TorchBeehive1". It then adds a hidden sprite carrying a fade-to-black animator
 * and destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BeeHiveFalling : SpriteAnimator
    {
        Gravity grav;
        /// <summary>
        /// False until the first ground contact; it decides whether a landing bounces or ends the
        /// debris.
        /// </summary>
        bool hitGround;
        TorchLightable beehiveTorch;
        public BeeHiveFalling(Level level, TextureSprite self)
            : base(level, self)
        {
            self.origin = new Vector2(34, 40); 
            self.AddTextures(level, "Enemies\\Beehive\\Debris\\", "fallen");
            self.SetCollisionDefinition(new Rectangle(-25, -25, 50, 50));
            grav = MovementCreator.CreateGravityMovement(self, level);
            self.AddAnimator(grav);
            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(2, -1, 0, 0.12f);
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.Animator.setAnimation(1);
            // Requires level.storedSprites to contain "TorchBeehive1" with a TorchLightable
            // animator when the debris is created.
            beehiveTorch = level.storedSprites["TorchBeehive1"].GetAnimator<TorchLightable>();
        }
        public override void Update(Sprite parent)
        {
            if (hitGround)
            {
                self.angle -= Utility.ToRadians(4f);           
            }
            if (hitGround)
            {
                if (grav.CheckBottom(self))
                {
                    level.effects.CreateExplosionEffect(self.Center.X, self.Center.Y, self.Layer);
                    level.effects.CreateSmokeEffect(self.CenterX, self.CenterY, 5, 16, level.spriteLayer);
                    AudioManager.PlaySound("beehiveHitGround", "crush");
                    AudioManager.PlaySound("beehiveHitdie", "sndEnemyDeath");
                    beehiveTorch.SetDimValue(19, 100);
                    beehiveTorch.Destroy();
                    // The sprite is never shown; it only carries the FadeOutScreenMovement, which
                    // is given black and 30.
                    TextureSprite sprDark = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer, true);
                    sprDark.Visible = false;
                    sprDark.AddAnimator(new FadeOutScreenMovement(level, sprDark, Color.Black, 30));
                    self.destroy();
                }
            }
            else
            {
                if (grav.CheckBottom(self))
                {
                    self.Animator.setAnimation(1);
                    AudioManager.PlaySound("beehiveBounce", "jumpHard");                   
                    // Sets the gravity force to -4 for the bounce; the next CheckBottom hit then
                    // takes the destroy branch.
                    grav.force = -4f;
                    hitGround = true;
                    level.effects.CreateLandingDust(self.X, self.Y + 25, null);
                }
            }          
            base.Update(parent);
        }
    }
}
