namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// An NPC the hero can talk to: whether it can be talked to now (also in flight), the tooltips
    /// shown beside it, and the interaction itself.
    /// </summary>
    public interface INPC
    {
        string Tooltip { get; }
        string SecondaryTooltip { get; }
        bool IsInteractable { get; }
        bool IsFlyingInteraction { get; }
        void Interact();
    }
}
