using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Manager of the bongo drums in Bomboman's house: each drum reports its index when the hero
    /// lands on it, and the manager keeps the order in which they were beaten.
    /// </summary>
    public class ManagerBombomanHouse : SpriteAnimator
    {
        private readonly List<int> beatenDrums = new List<int>();

        public ManagerBombomanHouse(SpriteHandler sprHandler) : base(sprHandler)
        {
        }

        public void BeatDrum(int drumIndex)
        {
            beatenDrums.Add(drumIndex);
        }
    }
}
