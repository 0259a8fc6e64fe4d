/*
 * Sets up the level on load: stops the day-night cycle and holds it at a plain (255, 255, 255)
 * tint, switches off the rumble manager and attaches a FlyChecker to the FlyingChecker sprite.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerAdventIntro : LevelManager
    {
        public LevelManagerAdventIntro(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var cicleManager = GetSprite("DayNightCycleManager");
            var cicleManagerAnimator = cicleManager.GetAnimator<DayNightCycleManager>();
            cicleManagerAnimator.SetActive(false);
            cicleManagerAnimator.SetCustomTint(255, 255, 255);

            // disablet rumble so we are on our way to the mining camp
            RumbleManager rm = GetAnimator<RumbleManager>("RumbleManager");
            rm.active = false;

            var checker = GetSprite("FlyingChecker");
            checker.AddAnimator(new FlyChecker(level, checker));
        }

        /// <summary>
        /// Left empty and does not call base.Update, so none of the base LevelManager per-frame
        /// work runs for this level.
        /// </summary>
        public override void Update(Sprite parent)
        {
        }
    }
}
