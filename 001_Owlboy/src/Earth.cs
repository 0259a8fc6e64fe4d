/*
 * At random intervals, picks one EarthLightning from the level's interactors and makes it flash.
 * It creates a single full-screen white sprite that every lightning shares: a flash raises that
 * sprite's alpha, and this animator fades it back toward 0 by 0.02 each update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Owlboy.ScreenManagement.Animators;
        public class Earth : SpriteAnimator
        {
            public Earth(Level level, TextureSprite self) : base(level, self) { }


            TextureSprite foregroundFlash;
            EarthLightning[] lightnings;
            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();

                // The lightnings register themselves in their constructors, so the list is built
                // here at load time and not in this constructor.
                lightnings = level.Interactors.Are<EarthLightning>().ToArray();

                Point size = GameInfo.GameResolution.AsPoint();
                // Sizes the flash to the game resolution and places it at minus half that size,
                // which centers it on the origin.
                var flash = TextureSprite.CreateSprite(level, "white", 32, 32, -size.X / 2, -size.Y / 2, self.Layer, true);
                flash.Alpha = 0f;
                flash.SetDestinationRectBounds(size.X, size.Y);

                foreach (var lightning in lightnings)
                    lightning.foregroundFlash = flash;
                foregroundFlash = flash;
            }

            int timer;
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // The timer starts at 0, so the first flash fires on the first update, and later
                // flashes wait 20 ticks plus a random extra drawn from up to 120.
                timer--;
                if (timer <= 0)
                {
                    var lightning = lightnings.GetRandomItem();
                    lightning.Flash();
                    timer = 20 + 120.Randomize();
                }

                foregroundFlash.Alpha = foregroundFlash.Alpha.StepTowards(0.02f, 0f);
            }
        }
    }
}
