/*
 * An interactable journal prop: it shows a "read" tooltip, cannot be used while flying, and starts
 * the event named by its first argument when interacted with. Its collision box is its first
 * defined rectangle, made relative to the sprite's position.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.NPCMovements
{
    public class MandolynsJournal : BaseNPCMovement
    {
        private readonly string eventName;

        public MandolynsJournal(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            MoveHelper.SafeSetOriginBottom(self);
            self.SetCollisionDefinition(self.definedRectangles[0].WithOffset(-self.Pos));
            eventName = args[0];
            self.CreateAnimations(level, 2, false);
            self.DefineAnimation(6, 0, 0, 0.07f, -1, "open", null);
            self.DefineAnimation(6, 0, 0, 0.07f, -1, "close", null);
            self.Animator.AddNamedFreezeFrame("idle", 0, 0);
            IsFlyingInteraction = false;
            Tooltip = "read";
            IsInteractable = true;
            AddEvent(eventName);
        }

        public override void Interact()
        {
            base.Interact();
            // base.Interact runs before the event starts.
            StartEvent(eventName);
        }
    }
}
