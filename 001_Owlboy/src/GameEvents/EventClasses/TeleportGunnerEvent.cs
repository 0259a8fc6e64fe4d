/*
 * Teleports a gunner, either into the hero's hands or to a position evaluated from two
 * expressions, by calling the first CallGunnerMovement animator found on the hero sprite. The name
 * "gunner" is replaced by the level's active gunner name. Any other name also becomes the level's
 * sprGunner texture sprite. The event finishes and destroys itself in createEvent.
 */
using GamedevUtility;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    public class TeleportGunnerEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        [EventDebuggerDisplay]
        protected string spriteName;
        PositionExpression targetX;
        PositionExpression targetY;
        protected int x;
        protected int y;
        protected bool intoHands;
        
        public TeleportGunnerEvent(EventQueue thisQueue, string spriteName, PositionExpression targetX, PositionExpression targetY, bool intoHands) : base (thisQueue)
        {
            this.spriteName = spriteName;
            this.targetX = targetX;
            this.targetY = targetY;
            this.intoHands = intoHands;
        }

        public override void createEvent()
        {
            base.createEvent();
            Sprite hero = thisQueue.GetSprite("hero");
            x = EvaluatePosition(targetX);
            y = EvaluatePosition(targetY);
            if (spriteName == "gunner")
            {
                spriteName = level.activeGunnerName;
            }
            else
            {
                // The cast requires the named sprite to be a TextureSprite; a sprite of another
                // type makes the cast throw.
                level.sprGunner = (TextureSprite)thisQueue.GetSprite(spriteName);
            }

            foreach(SpriteAnimator sa in hero.SpriteAnimators)
            {
                if (sa is CallGunnerMovement)
                {
                    // Into hands: switches the hero's gunner to spriteName, which by now holds the
                    // resolved name, and places it at the hero's X and collisionRect.Y + 100;
                    // otherwise only the evaluated x and y are used.
                    if (intoHands)
                    {
                        if(spriteName != "gunner")
                            ((CallGunnerMovement)sa).ChangeGunner(spriteName);
                        ((CallGunnerMovement)sa).TeleportIntoHands(hero as TextureSprite, level.hero.X, level.hero.collisionRect.Y + 100);
                    }
                    else
                    {
                        ((CallGunnerMovement)sa).TeleportToPosition(spriteName, this.x, this.y);
                    }
                    // Only the first CallGunnerMovement is used; if the hero has none, nothing is
                    // teleported, but the event still finishes.
                    break;
                }
            }
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
