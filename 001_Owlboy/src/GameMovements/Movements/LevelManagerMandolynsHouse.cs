/*
 * Sets up a level on load by showing map text and then using the VellieProgress flag to choose
 * unlocks, music and which characters remain, before offsetting two cutscene positions.
 */
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerMandolynsHouse : LevelManager
    {
        public LevelManagerMandolynsHouse(Level level, TextureSprite self) : base(level, self) { }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            ActivateMapText();
            int vellieFlag = Flag("VellieProgress");
            if (vellieFlag == 9)
            {
                level.Unlocks.TeleporterEnabled = false;
                level.Unlocks.GeddyUnlocked = false;
                level.Unlocks.AlphonseUnlocked = false;
            }
            if (vellieFlag < 15)
            {
                // Below 15, music starts at once except at progress 9 and 10, so progress 8 plays
                // it and progress 9 stays silent.
                if (vellieFlag != 10 && vellieFlag != 9) { playMusicImmediate("musicMandolyn"); }

                // Both characters are removed at every progress below 15.
                TryDestroy("PropellerHead", "Mandolyn");
            }
            SetRelativeCutscenePos("Mandolyn", -40);
            SetRelativeCutscenePos("PropellerHead", 40);
        }
    }
}
