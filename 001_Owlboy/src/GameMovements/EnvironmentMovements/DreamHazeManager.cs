/*
 * Drives the drifting white mist of the dream level across three scrolling depths plus one
 * translucent foreground sheet. The constructor takes the first sky-layer sprite and hides it,
 * then spawns five mist sprites per depth next to the camera. Each update slides every group left
 * at its own speed, wraps sprites that leave one camera edge to the other, and fades the
 * translucent sheet according to cutscene and camera state. RepositionMists moves the mists
 * vertically onto the backdrops of the current scene and advances the scene counter, so each call
 * moves on to the next scene.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class DreamHazeManager : SpriteAnimator
    {
        /// <summary>
        /// Indices into level.listOfLayers; the cloud and parallax mists are placed on the layer
        /// one above their index but positioned and scrolled with the index layer's scrolling
        /// coefficient.
        /// </summary>
        const int CloudLayerIndex = 4;
        const int ParallaxLayerIndex = 6;
        const int ForegroundLayerIndex = 14;

        List<TextureSprite> cloudMists, parallaxMists, foregroundMists;
        TextureSprite transparentMist;

        /// <summary>
        /// One-based scene number: definedRectangles is read at currentScene - 1 and the backdrop
        /// keys end in the number itself. It starts at 1, and only RepositionMists increments it.
        /// </summary>
        int currentScene = 1;

        TextureSprite scarySky;

        /// <summary>
        /// Fractional horizontal movement carried between updates, one per mist group, so sub-pixel
        /// speeds still add up to whole-pixel steps.
        /// </summary>
        float cloudCumulative;
        float parallaxCumulative;
        float foregroundCumulative;
        float transparentCumulative;

        /// <summary>
        /// Scratch counter shared by the three Create methods; each resets it to 0 so that its
        /// group's x positions start at the camera's left edge.
        /// </summary>
        int numberOfClouds;

        /// <summary>
        /// State advanced by Random on every call.
        /// </summary>
        float seed;

        public DreamHazeManager(Level level, TextureSprite self) : base(level, self)
        {
            // The sky layer's first sprite is the one ShowScarySky and HideScarySky toggle, so it
            // has to be stored before HideScarySky runs.
            scarySky = (TextureSprite)level.layerDictionary["skyLayer"][0];
            HideScarySky();

            CreateCloudLayerMists();
            CreateParallaxLayerMists();
            CreateForegroundMists();
            CreateTransparentMist();

            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Hides the GUI health bar once content has loaded.
            level.guiRender.HealthBarActive = false;
        }

        public void ShowScarySky()
        {
            scarySky.Alpha = 1;
        }

        public void HideScarySky()
        {
            scarySky.Alpha = 0;
        }

        void CreateTransparentMist()
        {
            SpriteList forelayer = level.listOfLayers[ForegroundLayerIndex];
            transparentMist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_558x208", 558, 208, 0, 0, forelayer, true);
            // Origin at half the 558-pixel width, i.e. 279, the same half-width
            // UpdateMistPositions uses for its wrap margins.
            transparentMist.SetOriginX(transparentMist.Width / 2);
            transparentMist.Alpha = 0.4f;
        }

        void CreateForegroundMists()
        {
            numberOfClouds = 0;
            foregroundMists = new List<TextureSprite>();

            SpriteList foreGroundLayer = level.listOfLayers[ForegroundLayerIndex];
            Vector2 cFG = foreGroundLayer.scrollingCoeff;
            CameraMovement cam = level.cam;

            int camLeft = cam.Left(cFG.X);

            var rect = self.definedRectangles[currentScene - 1];
            // The top comes from the scene's defined rectangle scaled by the layer's vertical
            // scroll coefficient rather than from the camera, matching what RepositionMists later
            // uses for this group.
            int camTop = (rect.Top * foreGroundLayer.scrollingCoeff.Y).Floor();

            for (int i = 0; i < 5; i++)
            {
                // Five mists spaced 237 pixels apart sit at x = camLeft + 0, 237, 474, 711 and
                // 948; at 558 pixels wide, neighbours overlap by 321 pixels.
                var mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_558x208", 558, 208, camLeft + 237 * numberOfClouds, camTop, foreGroundLayer, true);
                mist.SetOriginX(mist.Width / 2);
                foregroundMists.Add(mist);
                numberOfClouds++;
            }
        }

        void CreateCloudLayerMists()
        {
            numberOfClouds = 0;
            cloudMists = new List<TextureSprite>();

            SpriteList cloudHighLayer = level.listOfLayers[CloudLayerIndex + 1];
            SpriteList cloudLayer = level.listOfLayers[CloudLayerIndex];
            Vector2 cCloud = cloudLayer.scrollingCoeff;
            var cam = level.cam;

            int camLeft = cam.Left(cCloud.X);
            int camWidth = cam.Right(cCloud.X) - cam.Left(cCloud.X);
            int camTop = cam.Top(cCloud.Y);
            int camHeight = cam.Bottom(cCloud.Y) - cam.Top(cCloud.Y);

            for (int i = 0; i < 5; i++)
            {
                // The vertical spot is camTop plus Random(camHeight), a value drawn from the
                // fractional part of seed and scaled by the layer's visible height.
                var mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_558x208", 558, 208, camLeft + 237 * numberOfClouds, camTop + Random(camHeight).Floor(),
                    cloudHighLayer, true);
                mist.SetOriginX(mist.Width / 2);
                cloudMists.Add(mist);
                numberOfClouds++;
            }
        }

        void CreateParallaxLayerMists()
        {
            numberOfClouds = 0;
            parallaxMists = new List<TextureSprite>();

            SpriteList parallaxHighLayer = level.listOfLayers[ParallaxLayerIndex + 1];
            SpriteList parallaxLayer = level.listOfLayers[ParallaxLayerIndex];
            Vector2 cParallax = parallaxLayer.scrollingCoeff;
            var cam = level.cam;

            int camLeft = cam.Left(cParallax.X);
            int camWidth = cam.Right(cParallax.X) - cam.Left(cParallax.X);
            int camTop = cam.Top(cParallax.Y);
            int camHeight = cam.Bottom(cParallax.Y) - cam.Top(cParallax.Y);

            for (int i = 0; i < 5; i++)
            {
                // Parallax mists sit 200 pixels apart instead of 237: x = camLeft + 0, 200, 400,
                // 600, 800.
                var mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_558x208", 558, 208, camLeft + 200 * numberOfClouds, camTop + Random(camHeight).Floor(),
                    parallaxHighLayer, true);
                mist.SetOriginX(mist.Width / 2);
                parallaxMists.Add(mist);
                numberOfClouds++;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            SpriteList cloudLayer = level.listOfLayers[CloudLayerIndex];
            SpriteList parallaxLayer = level.listOfLayers[ParallaxLayerIndex];
            SpriteList foreLayer = level.listOfLayers[ForegroundLayerIndex];

            // Speeds grow toward the viewer: -0.1, -0.2, -0.4 and -0.6 pixels per update for the
            // cloud, parallax, foreground and translucent groups.
            UpdateMistPositions(cloudMists, cloudLayer.scrollingCoeff, -0.1f, ref cloudCumulative);

            UpdateMistPositions(parallaxMists, parallaxLayer.scrollingCoeff, -0.2f, ref parallaxCumulative);

            UpdateMistPositions(foregroundMists, foreLayer.scrollingCoeff, -0.4f, ref foregroundCumulative);

            // The single translucent mist is wrapped in a one-item list so it can share
            // UpdateMistPositions while keeping its own accumulator.
            List<TextureSprite> transparentMistList = new List<TextureSprite>(1);
            transparentMistList.Add(transparentMist);
            UpdateMistPositions(transparentMistList, foreLayer.scrollingCoeff, -0.6f, ref transparentCumulative);
            CameraMovement cam = level.cam;
            ICameraTarget target = cam.getTarget();

            bool showCutscene = level.CutsceneIsPlaying;
            // The camera counts as settled when it is within 2 pixels of the target horizontally,
            // and within 2 pixels of the target's Y minus 20 vertically.
            bool enoughX = (cam.x - target.CameraX).Abs() < 2;
            bool enoughY = (cam.y - (target.CameraY - 20)).Abs() < 2;
            bool enoughCam = enoughX && enoughY;

            bool miscond = false;
            // Only read when the room list has more than two entries; the second room being
            // inactive then counts as a reason to show the sheet.
            if (cam.roomList.Length > 2)
            {
                miscond = !cam.roomList[1].active;
            }

            // The sheet fades toward 0.4 alpha by 0.01 per update (40 updates from 0) when no
            // cutscene plays, the camera has settled, or the room condition holds. Only during a
            // cutscene with the camera still moving and that room active does it fade toward 0.
            if (!showCutscene || enoughCam || miscond)
            {
                transparentMist.Alpha = transparentMist.Alpha.StepTowards(0.01f, 0.4f);
            }
            else
            {
                transparentMist.Alpha = transparentMist.Alpha.StepTowards(0.01f, 0f);
            }
        }
        /// <summary>
        /// Adds moveSpeed to the group's accumulator, wraps and shifts every mist by the
        /// whole-pixel part, then keeps only the remainder. At -0.1, for example, the group moves
        /// one pixel per ten updates. A null list, as left by Destroy, is skipped.
        /// </summary>
        void UpdateMistPositions(IEnumerable<TextureSprite> mists, Vector2 cScr, float moveSpeed, ref float cumulativeMove)
        {
            if (mists != null)
            {
                CameraMovement cam = level.cam;

                cumulativeMove += moveSpeed;

                foreach (TextureSprite mist in mists)
                {
                    // A mist more than its 279-pixel half-width plus 50 pixels past one edge jumps
                    // to 279 pixels beyond the other edge; that 50-pixel gap between trigger and
                    // landing spot keeps it from being sent back on the next update.
                    if (mist.X < cam.Left(cScr.X) - 279 - 50)
                    {
                        mist.X = cam.Right(cScr.X) + 279;
                    }
                    if (mist.X > cam.Right(cScr.X) + 279 + 50)
                    {
                        mist.X = cam.Left(cScr.X) - 279;
                    }
                    mist.X += cumulativeMove.Floor();
                }
                cumulativeMove -= cumulativeMove.Floor();
            }
        }

        public void RepositionMists()
        {
            // Backdrop tile indices are looked up under keys built from the scene number, so
            // entries for the current scene must exist in storedBackdrops.
            string paraback = "paraback2-para1-" + (currentScene.ToString());
            int parabackIndex = level.storedBackdrops[paraback];
            string clouds = "bg_clouds3-para2-" + (currentScene.ToString());
            int cloudsIndex = level.storedBackdrops[clouds];

            BackdropTile backdrop1 = level.layerDictionary["paraback2"].tiles[parabackIndex];
            BackdropTile backdrop2 = level.layerDictionary["bg_clouds3"].tiles[cloudsIndex];
            
            foreach (TextureSprite mist in parallaxMists)
            {
                // Parallax and cloud mists sit at fixed offsets below the top of their scene's
                // backdrop tile: 170 and 70 pixels.
                mist.Y = backdrop1.destRect.Y + 170;
            }
            foreach (TextureSprite mist in cloudMists)
            {
                mist.Y = backdrop2.destRect.Y + 70;
            }

            SpriteList foreLayer = level.listOfLayers[ForegroundLayerIndex];
            var rect = self.definedRectangles[currentScene - 1];
            foreach (var mist in foregroundMists)
            {
                mist.Y = (rect.Top * foreLayer.scrollingCoeff.Y).Floor();
            }

            // From the fourth scene on, the translucent sheet's alpha is set to 0 instead of
            // moving it.
            if (currentScene < 4)
            {
                // 130 pixels above the line the foreground mists were just moved to.
                transparentMist.Y = (rect.Top * foreLayer.scrollingCoeff.Y).Floor() - 130;
            }
            else
            {
                transparentMist.Alpha = 0;
            }

            // Incremented last, so the next call positions the mists for the following scene.
            currentScene++;
        }
        /// <summary>
        /// Destroys the cloud and parallax mist sprites and drops both lists. The foreground mists
        /// and translucent sheet are left as they are, and Update keeps running because
        /// UpdateMistPositions skips null lists.
        /// </summary>
        public void Destroy()
        {
            foreach (TextureSprite cloud in cloudMists)
            {
                cloud.destroy();
            }
            foreach (TextureSprite parallax in parallaxMists)
            {
                parallax.destroy();
            }
            cloudMists = null;
            parallaxMists = null;
        }

        /// <summary>
        /// Moves seed by its own remainder modulo 14.15124, then returns abs(seed) mod 1 times x,
        /// so the result lies between 0 and x; positive only flips the sign when x is negative.
        /// </summary>
        float Random(float x, bool positive = false)
        {
            seed += seed % 14.15124f;
            float abs = seed.Abs();
            var value = abs % 1 * x;
            if (positive)
            {
                return value.Abs();
            }
            return value;
        }
    }
}
