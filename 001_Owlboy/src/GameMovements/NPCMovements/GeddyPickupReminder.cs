/*
 * Fires its event once, when the hero leaves this sprite's first defined rectangle, unless it has
 * been switched off first. If it sees the hero carrying the sprite with ID "Mechanic", it switches
 * off without firing. It starts inactive, so nothing happens until active is set elsewhere.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// An event that triggers if the player passes it without picking up Geddy.
    /// </summary>
    public class GeddyPickupReminder : SpriteAnimator
    {
        private string eventName;

        public GeddyPickupReminder(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            eventName = args[0];
            AddEvent(eventName);
            active = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active == false) return;
            // Leaving is tested before carrying, so if the hero leaves on the same frame the carry
            // begins, the event still fires.
            if (!level.hero.Intersects(self.definedRectangles[0]))
            {
                // Hero past this point.
                active = false;
                StartEvent(eventName);
                return;
            }
            if (level.heroMove.CarryingSprite != null && level.heroMove.CarryingSprite.spriteID == "Mechanic")
            {
                // Geddy being carried.
                active = false;
            }
        }
    }
}
