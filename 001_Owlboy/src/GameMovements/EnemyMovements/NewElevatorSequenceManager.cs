/*
 * Offers helpers for an elevator sequence. SuddenlyFly switches a stored sprite's gravity to
 * converge to zero and sets its falling pose. PressedFlightButton shows the fly tooltip and
 * reports whether the hero is flying.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class NewElevatorSequenceManager : SpriteAnimator
    {
        public NewElevatorSequenceManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public void SuddenlyFly(string spriteName)
        {
            TextureSprite spr = (TextureSprite)level.storedSprites[spriteName];
            var grav = spr.MustGetAnimator<Gravity>();
            // The pose is set now and set again one step later through Delay.
            grav.ConvergeToZero = true;
            SetFallAnim(spriteName);
            Delay(1, () => {
                SetFallAnim(spriteName);
            });     
        }

        void SetFallAnim(string spriteName)
        {
            TextureSprite spr = (TextureSprite) level.storedSprites[spriteName];
            // Only "hero" and "Mechanic" get a pose, and the hero's is frame 3 of jumpDown; any
            // other name leaves the animation unchanged.
            switch (spriteName)
            {
                case "hero": 
                    spr.Animator.PlayAnimation("jumpDown", false, 0);   
                    spr.Animator.CurrentFrame = 3;                                   
                    break; 
                case "Mechanic": 
                    spr.Animator.PlayAnimation("fall", false, 0);
                    break; 
                default: break; 
            }
        }
        
        /// <summary>
        /// Shows the tooltip on every call, so it stays up while polled, and returns true once the
        /// hero is flying.
        /// </summary>
        public bool PressedFlightButton()
        {
            level.guiUpdater.SetTooltipRight("fly", "Up", "", false, false, false);
            return level.heroMove.IsFlying;
        }
    }
}
