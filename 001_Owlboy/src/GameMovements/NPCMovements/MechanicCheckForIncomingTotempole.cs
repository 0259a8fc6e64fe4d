/*
 * Watches for a totem overlapping this NPC. Each frame it scans the level's NPC list for a sprite
 * with a TotemMovement whose collision box touches this sprite. On contact it records that totem
 * and, if the player threw it and no game event is running, queues the hit event. It then waits
 * until that totem stops overlapping before scanning again, so one contact triggers the event at
 * most once.
 */
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MechanicCheckForIncomingTotempole  : SpriteAnimator
    {
        /// <summary>
        /// Latch set on contact and cleared only when currentTotemHitting no longer overlaps, which
        /// stops the event repeating every frame.
        /// </summary>
        private bool gotHitByTotem;
        private readonly TextureSpriteAnimator anims;
        private Sprite currentTotemHitting;
        public MechanicCheckForIncomingTotempole(SpriteHandler spriteHandler, TextureSprite self, TextureSpriteAnimator anims) : base(spriteHandler, self)
        {
            // Registers the custom events here so the availableEvents lookup below can find the
            // hit event.
            spriteHandler.AddCustomEvent("GeddyHitByTotem");
            spriteHandler.AddCustomEvent("GeddyHoveredOverWithTotem");
            this.anims = anims;
        }

        public override void Update(Sprite parent)
        {
            if (!this.gotHitByTotem)
            {
                //hit active totems and npc totems
                for (int c = 0; c < level.npcList.Count; c++)
                {
                    Sprite testSprite = level.npcList.Values[c];
                    foreach (SpriteAnimator anim in testSprite.SpriteAnimators)
                    {
                        TotemMovement totemMove = anim as TotemMovement;
                        if (totemMove != null)
                        {
                            if (testSprite.collisionRect.Intersects(self.collisionRect))
                            {
                                currentTotemHitting = testSprite;
                                gotHitByTotem = true;
                                if (totemMove.pickup.PlayerThrown)
                                {
                                    // Queues the event only when no other game event is pending,
                                    // so a hit during another event is skipped rather than queued.
                                    if (level.gameEvents.isEmpty() == true)
                                    {
                                        level.availableEvents["GeddyHitByTotem"].AddNextEvent(null, null);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else if (!currentTotemHitting.collisionRect.Intersects(self.collisionRect))
            {
                gotHitByTotem = false;
            }
        }
    }
}
