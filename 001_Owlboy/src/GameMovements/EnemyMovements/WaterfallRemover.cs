/*
 * Turns off a level's waterfalls. Loading gathers its WaterfallPatch and WaterfallArea
 * interactors, and RemoveWaterfalls later removes each patch and deactivates each area through
 * Delay.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class WaterfallRemover : SpriteAnimator
    {
        List<WaterfallPatch> waterfallPatches;
        List<WaterfallArea> waterfallAreas;

        public WaterfallRemover(Level level, TextureSprite self) : base(level, self)
        {
            
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            waterfallPatches = level.Interactors.Are<WaterfallPatch>();
            waterfallAreas = level.Interactors.Are<WaterfallArea>();
        }

        public void RemoveWaterfalls()
        {
            // The removal is handed to Delay with 1 rather than run inline.
            Delay(1, this.ActuallyRemove);
        }

        /// <summary>
        /// Both lists must already be filled by LoadAdditionalContent, because a foreach over a
        /// null list throws.
        /// </summary>
        private void ActuallyRemove()
        {
            foreach (var patch in waterfallPatches)
            {
                patch.Remove();
            }

            foreach (var area in waterfallAreas)
            {
                area.active = false;
            }
        }
    }
}
