/*
 * Works as a bell that calls the ferry. While the hero touches it with input enabled, it summons
 * the level's Ferry to this bell's dock at AppearX and sets the ferryman's voyage event. Its
 * arguments are the dock id, the appear X and the event name. The Ferry sprite must be in the NPC
 * list with a Ferry animator by the time LoadAdditionalContent runs.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FerryBell : SpriteAnimator
    {
        private readonly string dockId;
        private Ferry ferryMove;
        private string voyageEvent;

        public int AppearX { get; private set; }

        public FerryBell(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            dockId = args[0];
            AppearX = Parse.AsInt(args[1]);
            voyageEvent = args[2];

            AddEvent(voyageEvent);
        }

        public override void LoadAdditionalContent()
        {
            var ferryMoveOption = level.npcList["Ferry"].TryGetAnimator<Ferry>();
            if (ferryMoveOption.HasValue)
            {
                ferryMove = ferryMoveOption.Value;
            }
            else
            {
                // A map without a Ferry animator cannot work with a bell, so loading stops here.
                throw new System.ArgumentException("Add Ferry to map");
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!level.heroMove.InputDisabled && level.hero.collisionRect.Intersects(self.DestinationRect))
            {
                // This runs on every overlapping update. AppearAtDock ignores calls for the dock
                // that is already current, but the voyage event is reassigned each time.
                ferryMove.AppearAtDock(dockId, AppearX);
                
                if (Utility.IsNotNull(voyageEvent))
                {
                    ferryMove.FerryMan.SetVoyageInfo(voyageEvent);
                }
            }

            base.Update(parent);
        }
    }
}
