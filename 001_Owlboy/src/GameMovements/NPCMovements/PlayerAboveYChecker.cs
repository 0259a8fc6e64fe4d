/*
 * Starts a named event when the hero rises above a Y line, optionally only while standing. The
 * constructor registers the event and finds the hero's Gravity animator. Update stops for good
 * once the game flag with the event's name equals 1.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PlayerAboveYChecker : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        Sprite hero;
        GameEventHandler gameEvents;
        Dictionary<string, EventQueue> availableEvents;
        Gravity heroGravity;
        string eventName;
        int y;
        bool isStanding;

        public PlayerAboveYChecker(SpriteHandler spriteHandler, Sprite hero, GameEventHandler gameEvents, Dictionary<string, EventQueue> events,  string eventName, int y, bool isStanding) : base(spriteHandler)
        {
            this.hero = hero;
            this.gameEvents = gameEvents;
            this.eventName = eventName;
            this.y = y;
            this.isStanding = isStanding;
            _spriteHandler.AddCustomEvent(this.eventName);
            active = true;
            this.availableEvents = events;

            // If the hero has more than one Gravity animator, the last one found is kept.
            foreach (var anim in hero.SpriteAnimators)
            {
                var gravity = anim as Gravity;
                if (gravity != null)
                {
                    heroGravity = gravity;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            var tex = parent as TextureSprite;
            if (tex != null && active)
            {
                if (level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName) && level.CurrentPlayerInfo.gameFlags[eventName] == 1)
                {
                    active = false;
                    return;
                }
                // Screen Y grows downward, so hero.Y < y means above the line.
                if (hero.Y < y)
                {
                    // collision[3] is the standing check when isStanding is set. The event starts
                    // only when no other game event is running, and is tried again on each update
                    // until the flag is set.
                    if (heroGravity.collision[3] || !isStanding)
                    {
                        if (gameEvents.isEmpty())
                        {
                            StartEvent(eventName);
                        }
                    }
                }
            }
        }
    }
}
