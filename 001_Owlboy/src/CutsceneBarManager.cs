/*
 * Keeps the cutscene bars on while at least one named reason requests them, and pushes every
 * change into the level's GUI: bars shown and health bar hidden while active, the reverse when the
 * last reason is cancelled.
 */
namespace Owlboy
{
    public class CutsceneBarManager
    {
        public CutsceneBarManager(Level level)
        {
            this.level = level;
        }

        public void RemoveAllCutsceneBarRequests()
        {
            cutsceneEnabled.CancelAllRequests();
            this.AreBarsActive = false;
        }

        /// <summary>
        /// Reasons form a set, so requesting the same reason twice and cancelling it once turns the
        /// bars off.
        /// </summary>
        public void RequestCutsceneBars(string reason)
        {
            cutsceneEnabled.AddRequest(reason);
            this.AreBarsActive = cutsceneEnabled;
        }

        public void CancelCutsceneBarRequest(string reason)
        {
            cutsceneEnabled.CancelRequest(reason);
            this.AreBarsActive = cutsceneEnabled;
        }

        public bool AreBarsActive
        {
            get => m_areBarsActive;
            // GUI parts are null-checked, so requests made before the GUI exists only record the
            // state; the step factor of 0.025 is set each time true is written.
            private set
            {
                m_areBarsActive = value;
                if(level.guiRender != null)
                {
                    if(value == true)
                        level.guiRender.SetCutsceneFactorPerStep(0.025f);

                    level.guiRender.ShowCutsceneBars = value;
                }
                if(level.guiUpdater != null)
                {
                    level.guiUpdater.healthBar.Hide = value;
                }
            }
        }

        private bool m_areBarsActive = false;
        private readonly Level level;
        private readonly NegotiatedBool cutsceneEnabled = new NegotiatedBool();
    }
}
