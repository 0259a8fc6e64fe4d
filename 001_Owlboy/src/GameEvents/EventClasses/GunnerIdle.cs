using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
    // This event toggles the idle player animation to prepare for NPC talking event.
    public class GunnerIdle : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public GunnerIdle(EventQueue thisQueue) : base(thisQueue)
        {}

        /// <summary>
        /// base.createEvent is not called here.
        /// </summary>
        public override void createEvent()
        {
            TextureSprite gunnerSprite = level.sprGunner;
            string currentGunner = level.activeGunnerName;
            int animationIndex = 0;
            TextureSpriteAnimator animator = null; // Store animator that we're going to call

            //This section ensure we have the correct index for each gunner in the animator
            switch (currentGunner)
            {
                case "Mechanic":
                case "Kernelle":
                    animationIndex = 0;
                    break;
                case "Alphonse":
                    animationIndex = 4;
                    break;
                case "Spiderguy":
                    animationIndex = 13;
                    break;
            }

            //This section loops through all of the animators until it finds one that is a TextureSpriteAnimator and it then sets the animation
            //within there to gunner idle
            foreach (SpriteAnimator anim in gunnerSprite.SpriteAnimators)
            {
                if (anim is TextureSpriteAnimator)
                {
                    animator = anim as TextureSpriteAnimator;
                    animator.setAnimation(animationIndex, false, 0);
                }
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
