/*
 * A hidden sprite that registers the event named by its first argument. On its first active update
 * it passes that name to the level as the skip event, and does this only once.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SkipLevelManager : SpriteAnimator
    {
        private readonly string skipEvent;
        private bool added;

        public SkipLevelManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            self.Visible = false;
            skipEvent = args[0];

            AddEvent(skipEvent);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!active)
            {
                return;
            }

            // The added flag keeps the level from receiving the skip event again on later updates.
            if(!added)
            {
                level.SetLevelSkipEvent(skipEvent);
                added = true;
            }
        }
    }
}
