/*
 * A pullable red fruit that carries an inactive FruitRed pickup sharing its gravity animator. When
 * popped, it hands the fruit straight to the hero, who switches to carrying it. It then removes
 * itself from the sprite, so from then on only the pickup logic drives the fruit.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PullFruit : PulleyObject
    {
        #region Fields
        FruitRed pickup;
        #endregion

        #region Constructor
        public PullFruit(Level level, TextureSprite self) : base(level, self)
        {
            pickup = new FruitRed(level, self, grav);
            pickup.active = false;
            self.AddAnimator(pickup);

            var origin = self.origin;
            self.setOriginMiddle();

            // Makes up for the switch to a middle origin, so the sprite stays where it was placed.
            self.X += (int)(self.origin.X - origin.X);
            self.Y += (int)(self.origin.Y - origin.Y);

            var halfWidth = self.Width / 2;

            self.SetCollisionDefinition(-halfWidth, -self.Height, self.Width, self.Height);
            grav.RecalculateDetectors(self, 0);

            HeroOffsetY = 22;
            PullHeight = 4;
        }
        #endregion

        #region Overrides
        public override void Pop()
        {
            for (int i = 0; i < 3; i++)
            {
                TextureSprite effect = level.effects.CreateDustEffect(
                    self.X + 16 - Utility.Randomize(32), 
                    self.Y + Utility.Randomize(8), 
                    0, (NonNull<SpriteList>)self.Layer,
                    1, 0, -1, 0);

                if (effect != null)
                    effect.zOrder = int.MaxValue;
            }

            pickup.PickUpByHero(null);
            pickup.throwCooldown = 2;
            pickup.active = true;
        
            level.heroMove.SetAnim("flyCarry", false, 0);
            level.heroMove.isCarrying = true;

            // Disabled and detached here, with collision and gravity reshaped for the carried
            // fruit and the camera sent back to the hero.
            this.active = false;
            IsInteractable = false;

            self.SetCollisionDefinition(-8, -8, 16, 24);
            grav.RecalculateDetectors(self, 0);

            grav.MaxFallSpeed = 8f;
            
            grav.MaxPull = grav.PullDelay = 0.5f;
            
            self.SpriteAnimators.Remove(this);
            level.cam.setTarget(level.heroMove.focusPoint);
            level.cam.setWeightX(0f);
            level.cam.EaseIn = false;
        }
        #endregion
    }
}
