/*
 * Runs the closing screen. A black overlay pinned to the camera's top-left eases its alpha toward
 * targetFade at fadeSpeed per frame. Once ShowGoodbye is set, a centered thank-you line fades in.
 * After the text is fully opaque and 60 more frames pass, pressing X, A, B or Y sets GameOver.
 * ShowGoodbye, targetFade and fadeSpeed act as inputs, and GameOver is the output.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GoodbyeManager : SpriteAnimator
    {
        private readonly BitmapFontSprite fontSprite;
        private readonly TextureSprite blackOverlay;
        public float targetFade = 1;
        public float fadeSpeed = 0.002f;

        private float screenFade = 1f;
        public bool ShowGoodbye;

        private int gameOverDelay;
        private bool prepareToQuit;
        public bool GameOver = false;

        public GoodbyeManager(Level level, TextureSprite self) : base(level, self)
        {
            blackOverlay = TextureSprite.CreateSprite(level, "white", 32, 32, level.topmostLayer, true);
            blackOverlay.SetDestinationRectBounds(1280, 720);
            blackOverlay.Tint = Color.Black;
            blackOverlay.Alpha = 0;
            fontSprite = new BitmapFontSprite(_spriteHandler, BitmapFonts.PaddedFloatFont);
            fontSprite.displayText = "Thank you for playing.";
            fontSprite.Alpha = 0f;
            fontSprite.Layer = level.topmostLayer;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Gives the six ocean animations alternating start frames, 0 and 7, instead of
            // starting them all together.
            GetAnimator("ocean-1").CurrentFrame = 0;
            GetAnimator("ocean-2").CurrentFrame = 7;
            GetAnimator("ocean-3").CurrentFrame = 0;
            GetAnimator("ocean-4").CurrentFrame = 7;
            GetAnimator("ocean-5").CurrentFrame = 0;
            GetAnimator("ocean-6").CurrentFrame = 7;
        }

        private LightweightAnimator GetAnimator(string sprid)
        {
            return level.storedSprites[sprid].GetAnimator<LightweightAnimator>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            blackOverlay.X = level.cam.Left();
            blackOverlay.Y = level.cam.Top();
            // With the defaults, the overlay goes from 0 to 1 at 0.002 per frame, which takes 500
            // frames.
            blackOverlay.Alpha = blackOverlay.Alpha.StepTowards(fadeSpeed, targetFade);

            if (ShowGoodbye)
            {
                fontSprite.SetPosition(level.cam.Pos);
                fontSprite.SetAlign(Align.Center);
                // The text fades in at 0.02 per frame, taking 50 frames from 0 to 1.
                fontSprite.Alpha = fontSprite.Alpha.StepTowards(0.02f, 1f);
                if (!prepareToQuit && fontSprite.Alpha >= 1)
                {
                    // Sets up a 60-frame wait before button presses are read; prepareToQuit keeps
                    // this from restarting.
                    gameOverDelay = 60;
                    prepareToQuit = true;
                }
            }

            // gameOverDelay keeps falling every frame, but only its value after prepareToQuit is
            // set matters.
            gameOverDelay--;
            if (prepareToQuit && gameOverDelay <= 0)
            {
                var inputState = Input.State;

                if (inputState.XPressed || inputState.APressed || inputState.BPressed || inputState.YPressed)
                {
                    // Nothing here resets GameOver once it is set.
                    GameOver = true;
                }
            }
        }
    }
}
