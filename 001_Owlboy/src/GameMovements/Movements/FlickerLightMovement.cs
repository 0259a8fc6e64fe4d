/*
 * Makes its parent sprite flicker like a faulty light: it sits at alpha 0.3 and, with a 1 in 100
 * chance per update, dims to 0.2 for 30 updates.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FlickerLightMovement : SpriteAnimator
    {
        private System.Random random;
        private int countDown;

        public FlickerLightMovement(SpriteHandler sprites, System.Random random)
            : base(sprites)
        {
            active = true;
            // A shared generator can be passed in; null gets a private one.
            if (random == null)
            {
                this.random = new System.Random();
            }
            else
            {
                this.random = random;
            }
            
            countDown = 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            
            if(active){
                if (countDown == 0)
                {
                    parent.Alpha = 0.3f;
                    
                    
                    // Next(100) returns 0-99, so this is the 1% chance that starts a dim spell.
                    if (random.Next(100) == 99)
                    {
                        countDown = 30;
                    }
                }
                else
                {
                    countDown--;
                    parent.Alpha = 0.2f;
                }
            }
        }
    }
}
