/*
 * Plays the scene after the hero dies in the abyss: a dream border fades in around the camera, the
 * camera eases back to full scale, a large black sprite fades over everything, and the level
 * restarts. The constructor builds both overlay sprites centred on the camera position at that
 * moment and sets flags on the hero's movement so death music continues and the hero counts as
 * exiting. Update runs once per frame and drives all three effects from two countdowns, and
 * pressing Start or Back skips to the restart.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using GamedevUtility;

namespace Owlboy.Screens {
    public class AbyssDeathManager : SpriteAnimator
    {
        public AbyssDeathManager(SpriteHandler sprites,
        Level level, TextureSprite self, GameScreen currentScreen,
        SpriteList layerBack, CameraMovement cam)
        : base(sprites, self)
        {
            this.cam = cam;
            this.level = level;
            this.currentScreen = currentScreen;
            // Both timers count Update calls. The black sprite starts fading after 180 calls and
            // reaches full opacity 40 calls later at 0.025 per call, around call 220, so the
            // screen is dark before the restart at call 240.
            backgroundTimer = 180;
            fadeTimer = 240;
            level.heroMove.ContinueMusicOnDeath = true;
            self.Layer.AddSprite(level.hero);
            level.heroMove.isExiting = true;
            sprBackground = new TextureSprite(level.sprites, "black", 32, 32);
            // Offsetting by half of 2000 centres the black square on the camera, and the 640x360
            // border below is centred the same way.
            sprBackground.SetPosition((int) cam.x - 1000,
            (int) cam.y - 1000);
            sprBackground.spriteID = "frontBlack";
            sprBackground.SetDestinationRectWidth(2000);
            sprBackground.SetDestinationRectHeight(2000);
            sprBackground.Alpha = 0f;
            sprBackground.zOrder = int.MaxValue;
            self.Layer.AddSprite(sprBackground);
            sprDreamBorder = new TextureSprite(level.sprites,
            "Levels\\Dream\\dreamBorder_640x360", 640, 360);
            sprDreamBorder.SetPosition((int) cam.x - 320,
            (int)cam.y - 180);
            sprDreamBorder.Alpha = 0.0f;
            sprDreamBorder.Tint = Color.Black;
            sprDreamBorder.zOrder = 100000;
            self.Layer.AddBackdrop(sprDreamBorder);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (sprDreamBorder.Alpha < 1.0f)
                sprDreamBorder.Alpha += 0.01f;
            ZoomIn();
            backgroundTimer--;
            if (backgroundTimer <= 0 && sprBackground.Alpha < 1f)
            {
                sprBackground.Alpha += 0.025f;
                if (sprBackground.Alpha >= 1f)
                    sprBackground.Alpha = 1f;
            }
            var state = Input.State;
            if (state.Start == true || state.Back == true)
            {
                if (level != null && level.heroMove != null)
                {
                    currentScreen.ExitScreen();
                    AudioManager.StopAllSounds();
                    level.heroMove.RestartLevel();
                }
            }
            else if (fadeTimer >= 0)
            {
                fadeTimer--;
                if (fadeTimer <= 0)
                {
                    AudioManager.StopAllSounds();
                    currentScreen.ExitScreen();
                    level.heroMove.RestartLevel();
                }
            }
        }

        private void ZoomIn()
        {
            if (cam.LayerScale < 1.0f)
            {
                // Each step covers a thirtieth of the remaining gap, so the zoom eases in. At
                // scale 0.4 the step is 0.02. At 0.97 it would be 0.001, which is raised to the
                // 0.002 floor so the scale does reach 1.
                float zoomInFinal = (cam.LayerScale - 1.0f).Abs()/30.0F;
                zoomInFinal = zoomInFinal.Clamp(0.002f, 0.5f);
                cam.LayerScale += zoomInFinal;
                if (cam.LayerScale >= 1.0) cam.LayerScale = 1.0f;
            }
        }
        private Level level;
        private GameScreen currentScreen;
        private TextureSprite sprBackground;
        private TextureSprite sprDreamBorder;
        private CameraMovement cam;
        private int backgroundTimer;
        private int fadeTimer;
    }
}
