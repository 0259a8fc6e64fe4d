/*
 * Sets up a cutscene level in which the hero is hidden and pinned to the "DarkFigure" sprite. The
 * five pirates are switched to cutscene mode. Both choppers are set inactive and given their
 * speed, direction, scale and tint, and the two search lights are set to update offscreen.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;


namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerSolusEscapes : LevelManager
    {
        public LevelManagerSolusEscapes(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// An animator that moves the hero onto the tracked sprite's position on every update.
        /// </summary>
        private class HeroTarget : SpriteAnimator
        {
            private TextureSprite solus;

            public HeroTarget(Level level, TextureSprite self, TextureSprite solus) : base(level, self)
            {
                this.solus = solus;

                // Lets the hero keep following even when this sprite is offscreen.
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Runs after the base update, so the hero lands on the position left by that
                // update.
                level.hero.SetPosition(solus.Pos);
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var solus = GetSprite("DarkFigure");
            // The hero is invisible, and HeroTarget supplies its position.
            level.hero.Alpha = 0;
            GetAnimator<AutoShootingCutscenePirate>("Pirate1").RunningInCutscene = true;
            GetAnimator<AutoShootingCutscenePirate>("Pirate2").RunningInCutscene = true;
            GetAnimator<AutoShootingCutscenePirate>("Pirate3").RunningInCutscene = true;
            GetAnimator<AutoShootingCutscenePirate>("Pirate4").RunningInCutscene = true;
            GetAnimator<AutoShootingCutscenePirate>("Pirate5").RunningInCutscene = true;
            
            // Both choppers start inactive, though their animators are still set up below.
            GetSprite("Choppa1").Active = false;
            GetSprite("Choppa2").Active = false;

            GetSprite("SearchLight1").UpdateOffscreen = true;
            GetSprite("SearchLight2").UpdateOffscreen = true;

            var choppa1 = GetAnimator<CruisingChopper>("Choppa1");
            choppa1.SpeedCoefficient = 1;
            choppa1.MovingRight = true;

            GetSprite("Choppa1").SetScale(1);
            GetSprite("Choppa1").Tint = Color.FromNonPremultiplied(255, 255, 255, 255);
            GetSprite("Choppa1").UpdateOffscreen = true;

            var choppa2 = GetAnimator<CruisingChopper>("Choppa2");
            choppa2.SpeedCoefficient = 0.8f;
            choppa2.MovingRight = true;

            // Compared with Choppa1, Choppa2 gets a 0.8 scale, a 0.8 speed and a darker tint.
            GetSprite("Choppa2").SetScale(0.8f);
            GetSprite("Choppa2").Tint = Color.FromNonPremultiplied(70, 70, 70, 255);
            GetSprite("Choppa2").UpdateOffscreen = true;

            // The same sprite is both the animated sprite and the target.
            solus.AddAnimator(new HeroTarget(level, solus, solus));
        }
    }
}
