namespace Owlboy.GameEvents.EventClasses {
    /// <summary>
    /// Indexes of the hero's animations that events play: 0 is the idle stance the hero returns to,
    /// 39 the collect-item pose (as HeroGainItemFromBuccanary and DroppedQuestItem play it).
    /// </summary>
    public enum OwlAction {
        stand = 0,
        collectitem = 39
    }
}
