/*
 * Turns the shadow of a sprite's Gravity animator on or off by assigning or clearing its
 * ShadowRender. The sprite also becomes the queue's CurrentSprite, through an as-cast that yields
 * null for sprites that are not TextureSprites.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses
{
    public class CrateSetShadowEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string spriteName;
        bool show;

        public CrateSetShadowEvent(EventQueue thisQueue, string spriteName, bool show) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.show = show;
        }

        public override void createEvent()
        {
           base.createEvent();
            Sprite sprite = thisQueue.GetSprite(spriteName);
            thisQueue.CurrentSprite = sprite as TextureSprite;
            var grav = sprite.MustGetAnimator<Gravity>();
            if (show)
            {
                // Showing the shadow reuses the level's shared shadowRender; hiding it sets the
                // field to null.
                grav.ShadowRender = level.shadowRender;
            }
            else
            {
                grav.ShadowRender = null;
            }
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();    
        }
    }
}
