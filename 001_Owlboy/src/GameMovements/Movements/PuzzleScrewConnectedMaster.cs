using System.Collections.Generic;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Screw that starts the event once it and every screw sharing its spawn prefix are on
    /// animation 1.
    /// </summary>
    public class PuzzleScrewConnectedMaster : PuzzleScrewConnected
    {
        private string eventName;
        private List<PuzzleScrewConnected> screwList; // All screws with same spawn.
        private bool checkSuccess = true;

        public PuzzleScrewConnectedMaster(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // [0] We must have the event to trigger once the puzzle is completed.
            eventName = args[0];
            AddEvent(eventName);

            // [1] Now we have the rotation.
            var rot = 0;
            // Arguments are shifted by one compared with the base screw, because the event name
            // comes first.
            if (args.Count > 1)
            {
                rot = GamedevUtility.Parse.AsInt(args[1]);
            }

            // [2] Optionally, we have connected screws to rotate/activate:
            //  PuzzleScrewConnectedMaster <event_name> <rand_initial_rotation> <screw_id1> <screw_id2> ...
            if (args.Count > 2)
            {
                connectedIds = new List<string>();
                for (var i = 2; i < args.Count; ++i)
                {
                    connectedIds.Add(args[i]);
                }
            }

            // Ready to go.
            self.Animator.setAnimation(rot, true, 4);
        }
        
        public override void LoadAdditionalContent()
        {
            var possibleScrewList = level.GetInteractiveAnimators<PuzzleScrewConnected>();
            screwList = new List<PuzzleScrewConnected>();
            foreach (var screw in possibleScrewList)
            {
                // The spawn prefix is the sprite ID up to the first underscore. The list includes
                // this master, and also screws that are not in its connected list.
                var mySpawnId = self.spriteID.Split('_');
                var othersSpawnId = screw.self.spriteID.Split('_');
                if (mySpawnId[0] == othersSpawnId[0])
                {
                    screwList.Add(screw);
                }
            }

            base.LoadAdditionalContent();
        }

        #region Update
        public override void Update(Sprite parent)
        {
            if (!active) return;

            // Is the puzzle completed? 
            if (checkSuccess && self.Animator.CurrentAnimation == 1)
            {
                // Is every connected screw being rotated to achieve the puzzle?
                var success = true;
                foreach (var screw in screwList)
                {
                    if (screw.self.Animator.CurrentAnimation != 1) success = false;
                }

                if (success)
                {
                    // The puzzle can complete only once; every screw in the group is locked so it
                    // cannot be solved again.
                    checkSuccess = false;
                    StartEvent(eventName);

                    // Lock rotation on connected screws.
                    foreach (var screw in screwList)
                    {
                        screw.SetLocked(true);
                    }
                    SetLocked(true);
                }
            }

            base.Update(parent);
        }
        #endregion
    }
}
