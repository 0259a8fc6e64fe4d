/*
 * Keeps the level's airlocks and the hero's flight in sync. It registers as the NPC AirlockManager
 * so buttons can find it, gathers every NewAirlock when content loads and applies the saved
 * airlocked state. Closing the airlocks enables flight; opening them disables it and brings the
 * hero out of the air.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class AirlockManager : SpriteAnimator
    {
        private List<NewAirlock> airlocks;

        public AirlockManager(Level level, TextureSprite self)
            : base(level, self)
        {
            self.spriteID = "AirlockManager";
            // Registration happens in the constructor so NewAirlockButton.LoadAdditionalContent
            // can look the manager up under this id.
            level.AddToNpcList(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // CloseAirlocks and OpenAirlocks iterate this list, so they depend on this method
            // having run.
            airlocks = level.interactiveObjectList.OfType<NewAirlock>().ToList();

            var airlocked = level.CurrentPlayerInfo.airlocked;
            level.airlocked = airlocked;
            SetFlightEnabled(airlocked);

            if (airlocked)
                CloseAirlocks();
            else
                OpenAirlocks();
        }

        public void CloseAirlocks()
        {
            foreach (var airlock in airlocks)
            {
                airlock.Close();
            }

            SetFlightEnabled(true);
        }

        public void OpenAirlocks()
        {
            foreach (var airlock in airlocks)
            {
                airlock.Open();
            }

            SetFlightEnabled(false);
        }

        private void SetFlightEnabled(bool airlocked)
        {
            level.airlocked = airlocked;

            var hero = level.heroMove;
            hero.flightEnabled = airlocked;

            // With the airlocks open, the hero calls Throw(false) and stops flying.
            if(airlocked == false)
            {
                hero.Throw(false);
                hero.IsFlying = false;
            }
        }
    }
}
