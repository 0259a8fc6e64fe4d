using System.Collections.Generic;
using Owlboy.GameEvents;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    /// <summary>
    /// A totem pole that the hero can pick up and throw (map movement type set up by
    /// MovementCreator.CreateTotemMovement). It holds the totem's pick-up and gravity, so that
    /// Geddy's totem check can tell whether the player threw it.
    /// </summary>
    public class TotemMovement : SpriteAnimator
    {
        public readonly int        totemType;
        public readonly Gravity    gravity;
        public readonly PickUpItem pickup;

        readonly SortedList<string, Sprite>    npcList;
        readonly string[]                      switchPositions;
        readonly GameEventHandler              gameEvents;
        readonly Dictionary<string, EventQueue> availableEvents;

        public TotemMovement(SpriteHandler sprites, int totemType, Gravity gravity, PickUpItem pickup,
                             SortedList<string, Sprite> npcList, string switchPosition1, string switchPosition2,
                             string switchPosition3, GameEventHandler gameEvents,
                             Dictionary<string, EventQueue> availableEvents, TextureSprite self)
            : base(sprites, self)
        {
            this.totemType       = totemType;
            this.gravity         = gravity;
            this.pickup          = pickup;
            this.npcList         = npcList;
            this.switchPositions = new[] { switchPosition1, switchPosition2, switchPosition3 };
            this.gameEvents      = gameEvents;
            this.availableEvents = availableEvents;
        }
    }
}
