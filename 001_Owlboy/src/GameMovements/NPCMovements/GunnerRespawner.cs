/*
 * Marks a respawn spot for a gunner: when active, Spawn starts the optional event named by the
 * "event" argument and moves the gunner onto this sprite's position.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class GunnerRespawner : SpriteAnimator
    {
        private readonly Option<string> eventName;
        public GunnerRespawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.eventName = args.GetMaybe<string>("event");
            eventName.Try(this.AddEvent);
            // Starts inactive, so Spawn does nothing until active is set true.
            active = false;
        }

        public void Spawn(TextureSprite gunner)
        {
            if (active)
            {
                eventName.Try(this.StartEvent);

                gunner.SetPosition(self.X, self.Y);
            }
        }
    }
}
