/*
 * Watches a teapot sprite and starts the "teapotOnTable" event once the teapot is not held, its
 * Gravity reports collision[3], and it overlaps the sprite this animator is attached to. The
 * constructor finds the teapot's Gravity animator and registers the event name. Each update scans
 * the teapot's animators for a PickUpItem to test these conditions.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameEvents;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class TeapotChecker : SpriteAnimator
    {
        private Owlboy.Sprite teapot;
        private GameEventHandler gameEvents;
        private Dictionary<String, EventQueue> availableEvents;
        private Gravity teapotGravity;

        public TeapotChecker(SpriteHandler spriteHandler, Owlboy.Sprite teapot, GameEventHandler gameEvents, Dictionary<String, EventQueue> events)
            : base(spriteHandler)
        {
            active = true;

            this.teapot = teapot;
            // If several Gravity animators are attached, the last one found wins; if there are
            // none, teapotGravity stays null.
            foreach (SpriteAnimator anim in teapot.SpriteAnimators)
            {
                Gravity gr = anim as Gravity;

                if (gr != null)
                {
                    teapotGravity = gr;
                }
            }

            this.gameEvents = gameEvents;
            availableEvents = events;

            _spriteHandler.AddCustomEvent("teapotOnTable");
        }
        public override void Update(Sprite parent)
        {
            TextureSprite che = parent as TextureSprite;

            if (che != null)
            {
                if (active)
                {
                    foreach (SpriteAnimator anim in teapot.SpriteAnimators)
                    {
                        PickUpItem pickUpItem = anim as PickUpItem;
                        if (pickUpItem != null && !pickUpItem.IsPickedUp)
                        {
                            // The teapot must have collision[3] set, so a teapot still in the air
                            // does not count.
                            if (teapotGravity.collision[3])
                            {
                                // The event is queued only while no other game event is running.
                                if (che.collisionRect.Intersects(teapot.collisionRect) && gameEvents.isEmpty())
                                {
                                    availableEvents["teapotOnTable"].AddNextEvent(null, null);
                                    // Destroying the checker sprite and breaking out of the loop
                                    // leaves after the event has been queued once.
                                    che.destroy();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
