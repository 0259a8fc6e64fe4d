/*
 * Runs a scripted dream sequence. Once the hero passes a fixed X, it stops the camera from
 * scrolling back, turns on an invisible wall that follows the camera, forces a slow walk without
 * flying or jumping, and darkens the screen as the hero nears this sprite. Outside calls move the
 * scene along: IncreaseTension speeds up the flicker, reveals eyes, flashes white, removes one
 * villager mist and saddens the hero, and TheyWillKnowFear slides black mist blankets in from the
 * screen edges. LoadAdditionalContent must run before Update, because it fills the villagers, the
 * eyes and the stored animation speeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class DreamDarkness : SpriteAnimator
    {
        /// <summary>
        /// Set by TheyWillKnowFear; from then on, Update moves the blankets inward every frame.
        /// </summary>
        private bool slideItIn;
        private bool staticActivated;
        private bool staticRampant;
        private bool flashing;
        /// <summary>
        /// Frame counter used only to pace the blanket sliding, every second or third frame.
        /// </summary>
        private int movementTimer;
        /// <summary>
        /// Grows by a random amount each frame; static lines are spawned whenever it passes 30.
        /// </summary>
        private int staticTimer;
        /// <summary>
        /// Upper bound of the random part added to staticTimer each frame; it grows by 0.5 per
        /// frame once the static is rampant.
        /// </summary>
        private float staticAmount;
        /// <summary>
        /// Index of the next villager mist to fade out: 0 is Professor, 1 is Bomboman, 2 is
        /// Mandolyn.
        /// </summary>
        private int step;

        /// <summary>
        /// Hero animation indices whose speed Update rescales with the darkness.
        /// </summary>
        private readonly int[] animationsToAdjust =
        {
            0,
            1,
            8,
            9,
            10,
            44,
            45,
        };

        private readonly List<CirclePoint> rightBlanket;
        private readonly List<CirclePoint> leftBlanket;
        private readonly List<CirclePoint> rightBackBlanket;
        private readonly List<CirclePoint> leftBackBlanket;
        /// <summary>
        /// Drives the invisible blocker wall, which follows the camera 8 pixels left of its
        /// position; it stays inactive until the hero passes the trigger X.
        /// </summary>
        private readonly FollowCamera obstacleMover;
        private readonly TextureSprite whiteOverlay;
        private readonly List<Sprite> villagers;
        private readonly List<TextureSprite> cornerList;
        /// <summary>
        /// Speeds captured once at load, so each rescale starts from the untouched value instead of
        /// building on the last one.
        /// </summary>
        private readonly Dictionary<int, float> originalAnimationSpeeds;
        private float flashLevel;
        /// <summary>
        /// Only ever rises and is capped at 0.6; it drives the screen fade, the backdrop color and
        /// the hero's animation speed.
        /// </summary>
        private float darknessLevel = 0f;
        /// <summary>
        /// Grows to the furthest camera X seen, and minCamX eases toward it, so the camera's lower
        /// bound only moves right.
        /// </summary>
        private float targetMinCamX;
        private float minCamX;
        /// <summary>
        /// Phase of the sine wave that makes the darkness flicker; sinIncrement sets its speed.
        /// </summary>
        private float sinStep;
        private float sinIncrement = 0.03f;
        private DreamEyes eyes;

        public DreamDarkness(Level level, TextureSprite self) : base(level, self)
        {
            rightBlanket = new List<CirclePoint>();
            leftBlanket = new List<CirclePoint>();
            rightBackBlanket = new List<CirclePoint>();
            leftBackBlanket = new List<CirclePoint>();
            villagers = new List<Sprite>();
            originalAnimationSpeeds = new Dictionary<int, float>();
            staticAmount = 8;
            
            // Full-screen white overlay that follows the camera; its alpha mirrors flashLevel to
            // make the white flash.
            whiteOverlay = TextureSprite.CreateSprite(level, "white", 800, 600, 0, 0, level.layerDictionary["whiteOverlay"]);
            whiteOverlay.AddAnimator(new FollowCamera(level, whiteOverlay, 0, 0));
            whiteOverlay.Alpha = 0;

            // A 16 by 800 invisible obstacle named GoingBackBlocker, registered as an obstacle so
            // the hero cannot walk back left.
            var obstacle = TextureSprite.CreateSprite(level, "white", 16, 800, 0, 0);
            obstacleMover = new FollowCamera(level, obstacle, -8, 0) { active = false };
            obstacle.AddAnimator(obstacleMover);
            obstacle.spriteID = "GoingBackBlocker";
            obstacle.Alpha = 0;
            obstacle.ObstacleCollisionList = new Rectangle[1];
            // The collision rectangle is copied from the sprite's destination rectangle at
            // creation.
            obstacle.ObstacleCollisionList[0] = obstacle.DestinationRect;
            obstacle.ObstacleEnabled = true;
            level.AddToObstacleList(obstacle);
            
            // Front blankets go on the above layer and back blankets on the bg layer; all stay
            // hidden until TheyWillKnowFear places them.
            CreateBlanket(rightBlanket, "above");
            CreateBlanket(leftBlanket, "above");
            CreateBlanket(rightBackBlanket, "bg");
            CreateBlanket(leftBackBlanket, "bg");
            
            cornerList = new List<TextureSprite>();
            var layer = level.layerDictionary["above"];
            CreateDreamBorder(layer, DreamCorner.Corner.TopLeft);
            CreateDreamBorder(layer, DreamCorner.Corner.TopRight);
            CreateDreamBorder(layer, DreamCorner.Corner.BotLeft);
            CreateDreamBorder(layer, DreamCorner.Corner.BotRight);

            ControllingFade = true;
            ControlCameraDirection = true;

            // Create afterimage
            var hero = level.hero;
            // Afterimage sprite sized like the hero, kept updating off-screen and driven by an
            // Afterimage animator tied to the hero.
            var afterimage = TextureSprite.CreateSprite(level, "white", hero.Width, hero.Height, 0, 0, level.spriteLayer);
            afterimage.UpdateOffscreen = true;
            afterimage.AddAnimator(new Afterimage(level, afterimage, hero));
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var bomboman = level.npcList["Bomboman"];
            var professor = level.npcList["Professor"];
            var mandolyn = level.npcList["Mandolyn"];
            villagers.Add(bomboman);
            villagers.Add(professor);
            villagers.Add(mandolyn);

            // First throws if the stored BackgroundEyes sprite has no DreamEyes animator.
            eyes = level.storedSprites["BackgroundEyes"].SpriteAnimators.OfType<DreamEyes>().First();

            var anims = level.heroMove.Animator;
            foreach (var animation in animationsToAdjust)
            {
                // Dictionary.Add throws on a repeated key, so this method must run only once per
                // instance.
                originalAnimationSpeeds.Add(animation, anims.GetAnimationSpeed(animation));
            }
        }

        private void CreateDreamBorder(SpriteList layer, DreamCorner.Corner corner)
        {
            var spriteName = "Levels\\Dream\\dreamCorner_170x170_strip8";
            var sprite = TextureSprite.CreateSprite(_spriteHandler, spriteName, 170, 170, 0, 0, layer);
            sprite.AddAnimator(new DreamCorner(level, sprite, corner));
            sprite.Tint = Color.Black;
            sprite.Alpha = 0;
            sprite.zOrder = 100000;
            cornerList.Add(sprite);
        }

        public bool ControllingFade { get; set; }

        public bool ControlCameraDirection { get; set; }

        /// <summary>
        /// Must be filled by the caller before IncreaseTension runs; it is keyed by villager name
        /// and read through step.
        /// </summary>
        public Dictionary<string, TextureSprite[]> VillagerMists { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            // Control camera
            minCamX = Utility.EaseTowards(minCamX, 0.1f, targetMinCamX);
            // minCamX eases toward targetMinCamX every frame, but everything inside this block
            // runs only while the hero's X is above 3614.
            if (level.hero.X > 3614 || level.hero.X > 3953)
            {
                // Raising cam.x to at least minCamX stops the camera from scrolling back left.
                if (ControlCameraDirection)
                    level.cam.x = Math.Max(level.cam.x, minCamX);

                // Control darkness
                var distance = Geometry.PointDistance(self.Position, level.hero.Position);
                // Darkness comes from distance to this sprite; for example, 600 pixels gives an
                // effect of 0.75 and a lightening of 0.25, while 100 pixels gives 0.875 and is
                // clamped to 0.6.
                var effect = distance / 800;
                var ambientLightening = 1 - effect;
                ambientLightening = Utility.Clamp(ambientLightening, darknessLevel, 0.6f);

                // The clamp's lower bound is the current darknessLevel, so walking away never
                // lightens the scene again.
                darknessLevel = Math.Max(darknessLevel, ambientLightening);

                // Can't fly nor jump
                level.heroMove.CanFly = false;
                level.heroMove.CanJump = false;

                // Constantly run right with small speed
                level.heroMove.Walking = true;
                // Walking is forced on with a top speed of 1, so the hero keeps moving slowly.
                level.heroMove.maxRunningSpeed = 1;
                // The wall starts following the camera from here and keeps updating off-screen.
                obstacleMover.active = true;
                obstacleMover.self.UpdateOffscreen = true;

                // Temporary light level
                var tempLevel = darknessLevel + (float) Math.Sin(sinStep) * 0.08f;

                // Make Arlo's animations slower
                foreach (var pair in originalAnimationSpeeds)
                {
                    var animNr = pair.Key;
                    var originalSpeed = pair.Value;
                    // The divisor falls from 1.2 at zero darkness to 0.6 at full darkness; for
                    // example, an original speed of 0.12 becomes 0.1 and then 0.2. The result is
                    // clamped to at most 1.
                    var speed = originalSpeed / (1 - darknessLevel + 0.2f);
                    speed = Utility.Clamp(speed, 0, 1f);

                    var anim = level.heroMove.Animator;
                    level.heroMove.horizontalSpeed = level.heroMove.horizontalSpeed * 1f;
                    // Only the animation playing right now gets its custom speed.
                    if (anim.CurrentAnimation == animNr)
                        level.heroMove.Animator.setCustomSpeed(speed);
                }

                // Calculate light level
                tempLevel = tempLevel - darknessLevel / 10 + Utility.Randomize(darknessLevel / 5);
                // Darkness minus the flash, clamped to 0 through 1, is what the backdrop fades by:
                // the backdrop is white at 0 and black at 1.
                var t = Utility.Clamp(darknessLevel - flashLevel, 0, 1);
                // With darkness 0.5 and a sine of 0, tempLevel is 0.45 plus up to 0.1 of noise,
                // before the flash is subtracted.
                tempLevel = Utility.Clamp(tempLevel - flashLevel, 0, 1);

                whiteOverlay.Alpha = flashLevel;

                // Set low backdrop color and set fade alpha
                level.backdropColor = new Color(
                    Geometry.Lerp(1, 0, t),
                    Geometry.Lerp(1, 0, t),
                    Geometry.Lerp(1, 0, t));

                // A tempLevel of 0.5 gives a fade of 127; the fade is applied only while
                // ControllingFade is set and no game event is queued.
                var fade = (int) (255 * tempLevel);
                if (ControllingFade && level.gameEvents.isEmpty())
                {
                    level.MainGameFrame.BackBufferColor = new Color(0, 0, 0);
                    level.MainGameFrame.ScreenFade = fade;
                }

                // Step ahead
                targetMinCamX = Math.Max(targetMinCamX, level.cam.x);
                sinStep += sinIncrement;
                
                // Set increased focus
                foreach (var sprite in cornerList)
                {
                    // Each corner gains 0.02 alpha per frame until it reaches about 0.4.
                    if (sprite.Alpha < 0.4f)
                        sprite.Alpha += 0.02f;
                }
            }
            
            // Create blanket
            if (slideItIn)
            {
                // Right blankets move left and left blankets move right; front ones move a pixel
                // every third frame and back ones every second frame.
                foreach (var circle in rightBlanket)
                {
                    if (movementTimer % 3 == 0)
                        circle.BaseX--;
                }

                foreach (var circle in rightBackBlanket)
                {
                    if (movementTimer % 2 == 0)
                        circle.BaseX--;
                }

                foreach (var circle in leftBlanket)
                {
                    if (movementTimer % 3 == 0)
                        circle.BaseX++;
                }

                foreach (var circle in leftBackBlanket)
                {
                    if (movementTimer % 2 == 0)
                        circle.BaseX++;
                }
            }
            
            // Trigger static trail
            if (!staticActivated)
            {
                // The first time the static trail is activated is when the player
                // meets the first villager
                foreach (var villager in villagers)
                {
                    // The static starts the first time any villager comes into view.
                    if (villager.IsInsideView(level))
                        staticActivated = true;
                }
            }
            else if (staticTimer > 30)
            {
                // Make static trail
                var statics = TextureSprite.CreateSprite(level, "Levels\\Dream\\sprStatic_398x1_strip4", 398, 1, -398 + Utility.Randomize(798), Utility.Randomize(500));
                // Each line spawns at a random offset, from -398 to 400 in X and 0 to 500 in Y,
                // and FollowCamera keeps it at that offset.
                statics.AddAnimator(new StaticMovement(level, statics, 8, 4) { Speed = 0.05f });
                statics.AddAnimator(new FollowCamera(level, statics, statics.X, statics.Y));
                statics.UpdateOffscreen = true;

                // A timer above 50 adds a second line and one above 80 adds a third. The timer
                // also keeps growing before activation, so the first spawn may add all three.
                if (staticTimer > 50)
                {
                    var statics2 = TextureSprite.CreateSprite(level, "Levels\\Dream\\sprStatic_398x1_strip4", 398, 1, -398 + Utility.Randomize(798), Utility.Randomize(500));
                    statics2.AddAnimator(new StaticMovement(level, statics2, 8, 4) { Speed = 0.05f });
                    statics2.AddAnimator(new FollowCamera(level, statics2, statics2.X, statics2.Y));

                    if (staticTimer > 80)
                    {
                        var statics3 = TextureSprite.CreateSprite(level, "Levels\\Dream\\sprStatic_398x1_strip4", 398, 1, -398 + Utility.Randomize(798), Utility.Randomize(500));
                        statics3.AddAnimator(new StaticMovement(level, statics3, 8, 4) { Speed = 0.05f });
                        statics3.AddAnimator(new FollowCamera(level, statics3, statics3.X, statics3.Y));
                    }
                }
                // The counter resets only after a spawn.
                staticTimer = 0;
            }
            // With staticAmount at 8, each frame adds 5 to 12, so a spawn comes every few frames;
            // rampant growth shortens the wait and makes extra lines more likely.
            staticTimer += 5 + Utility.Floor(Utility.Randomize(staticAmount));
            if (staticRampant) staticAmount += 0.5f;
            
            // Flash screen
            if (flashing)
            {
                // The flash rises 0.05 per frame to 1, taking 20 frames, then falls back at the
                // same rate.
                flashLevel += 0.05f;
                if (flashLevel > 1f)
                {
                    flashLevel = 1f;
                    flashing = false;
                }
            }
            else if (flashLevel > 0)
            {
                flashLevel -= 0.05f;
            }
            // Clamp so the last decrement cannot leave the flash negative.
            if (flashLevel < 0)
            {
                flashLevel = 0;
            }

            movementTimer++;
        }

        public void ControlCamera()
        {
            // Snaps both the eased minimum and its target to the current camera X, so the lock
            // starts from where the camera is now.
            minCamX = targetMinCamX = level.cam.x;
        }

        public void MoveHeroToGround()
        {
            var hero = level.hero;
            var g = level.heroMove.PlayerGravity;
            // Pushes the hero down one pixel at a time until the gravity bottom check finds
            // ground.
            while (!g.CheckBottom(hero))
                hero.Y++;
        }

        public void IncreaseTension()
        {
            // A larger increment makes the darkness flicker faster; each call also slows the
            // corner animations by 0.03, down to 0.
            sinIncrement += 0.03f;
            foreach (var sprite in cornerList)
            {
                var speed = sprite.Animator.GetAnimationSpeed(0);
                speed = Utility.StepTowards(speed, 0.03f, 0);
                sprite.Animator.setAnimationSpeed(0, speed);
            }
            // Each call reveals one more eye layer in DreamEyes.
            eyes.ShowMore();

            flashing = true;
            FadeOutMist();
            WorsenMood();
        }

        public void WaveOut(string spriteID, float amplitude, float waveLength)
        {
            var sprite = (TextureSprite) level.storedSprites[spriteID];
            var waveOut = new WaveOut(level, sprite, amplitude, waveLength);
            sprite.AddAnimator(waveOut);
        }

        private void WorsenMood()
        {
            var movement = level.heroMove;
            var mood = movement.Mood;

            // Blank and Serious moods become Sad; any other mood is left as it is.
            switch (mood)
            {
                case Mood.Blank:
                    movement.Mood = Mood.Sad;
                    break;

                case Mood.Serious:
                    movement.Mood = Mood.Sad;
                    break;
            }
        }

        public void TheyWillKnowFear()
        {
            // Odd sprites are flipped and always follow their even partner, so i - 1 is never
            // below 0.
            for (int i = 0; i < rightBlanket.Count; i++)
            {
                var circlePoint = rightBlanket[i];
                circlePoint.BaseX = level.cam.getRightScreenX() + Utility.Floor(Utility.Randomize(30f));
                if (circlePoint.self.flipped == SpriteEffects.FlipVertically)
                {
                    circlePoint.BaseY = rightBlanket[i - 1].BaseY + circlePoint.self.Height;
                }
                else
                {
                    // Unflipped sprites start half a sprite height above the screen top and step
                    // down a fifth of a height per index, plus up to 40 pixels of jitter.
                    circlePoint.BaseY = level.cam.getTopScreenY() - circlePoint.self.Height / 2 + i * (circlePoint.self.Height / 5) + Utility.Randomize(40);
                }
                circlePoint.self.X = circlePoint.BaseX;
                circlePoint.self.Y = circlePoint.BaseY;
                circlePoint.self.Alpha = 0.6f;
                circlePoint.self.Visible = true;
            }

            for (int i = 0; i < leftBlanket.Count; i++)
            {
                var circlePoint = leftBlanket[i];
                // Left blankets start a full width past the left edge, plus up to 30 pixels; right
                // ones start up to 30 pixels past the right edge.
                circlePoint.BaseX = level.cam.getLeftScreenX() - circlePoint.self.Width - Utility.Floor(Utility.Randomize(30f));
                if (circlePoint.self.flipped == SpriteEffects.FlipVertically)
                {
                    circlePoint.BaseY = leftBlanket[i - 1].BaseY + circlePoint.self.Height;
                }
                else
                {
                    circlePoint.BaseY = level.cam.getTopScreenY() - circlePoint.self.Height / 2 + i * (circlePoint.self.Height / 5) + Utility.Randomize(40);
                }
                circlePoint.self.X = circlePoint.BaseX;
                circlePoint.self.Y = circlePoint.BaseY;
                circlePoint.self.Alpha = 0.6f;
                circlePoint.self.Visible = true;
            }

            for (int i = 0; i < rightBackBlanket.Count; i++)
            {
                var circlePoint = rightBackBlanket[i];
                circlePoint.BaseX = level.cam.getRightScreenX() + Utility.Floor(Utility.Randomize(30f));
                if (circlePoint.self.flipped == SpriteEffects.FlipVertically)
                {
                    circlePoint.BaseY = rightBackBlanket[i - 1].BaseY + circlePoint.self.Height;
                }
                else
                {
                    circlePoint.BaseY = level.cam.getTopScreenY() - circlePoint.self.Height / 2 + i * (circlePoint.self.Height / 5) + Utility.Randomize(40);
                }
                circlePoint.self.X = circlePoint.BaseX;
                circlePoint.self.Y = circlePoint.BaseY;
                // Back blankets are fully opaque, while front ones use 0.6 alpha.
                circlePoint.self.Alpha = 1;
                circlePoint.self.Visible = true;
            }

            for (int i = 0; i < leftBackBlanket.Count; i++)
            {
                var circlePoint = leftBackBlanket[i];
                circlePoint.BaseX = level.cam.getLeftScreenX() - circlePoint.self.Width - Utility.Floor(Utility.Randomize(30f));
                if (circlePoint.self.flipped == SpriteEffects.FlipVertically)
                {
                    circlePoint.BaseY = leftBackBlanket[i - 1].BaseY + circlePoint.self.Height;
                }
                else
                {
                    circlePoint.BaseY = level.cam.getTopScreenY() - circlePoint.self.Height / 2 + i * (circlePoint.self.Height / 5) + Utility.Randomize(40);
                }
                circlePoint.self.X = circlePoint.BaseX;
                circlePoint.self.Y = circlePoint.BaseY;
                circlePoint.self.Alpha = 1;
                circlePoint.self.Visible = true;
            }

            // Starts the inward slide and makes staticAmount grow every frame.
            slideItIn = true;
            staticRampant = true;
        }

        private void CreateBlanket(List<CirclePoint> circlePoints, string layer)
        {
            // Pairs each even sprite with the next odd, flipped sprite: each sprite gets its own
            // CirclePoint, and TheyWillKnowFear places the odd one directly below the even one.
            for (int i = 0; i < 10; i++)
            {
                // Each blanket has ten 558 by 208 black mist sprites that stay invisible until
                // TheyWillKnowFear.
                var sprite = new TextureSprite(_spriteHandler, "Levels\\Dream\\blackMist_558x208", 558, 208);
                sprite.LoadTexture();
                sprite.Visible = false;
                if (i % 2 == 1)
                {
                    sprite.flipped = SpriteEffects.FlipVertically;
                }

                var circlePoint = new CirclePoint(level, sprite) { Radius = 20 };
                sprite.AddAnimator(circlePoint);
                sprite.AddToLayer(level, layer);
                circlePoints.Add(circlePoint);
            }
        }

        private void FadeOutMist()
        {
            var mistType = "";
            // Picks the villager mist for the current step, then advances step, so each call fades
            // a different villager's mist in the order Professor, Bomboman, Mandolyn.
            switch (step)
            {
                case 0: // professor
                    mistType = "Professor";
                    break;

                case 1: // bomboman
                    mistType = "Bomboman";
                    break;

                case 2: // mandolyn
                    mistType = "Mandolyn";
                    break;
            }
            var sprites = VillagerMists[mistType];
            foreach (var sprite in sprites)
            {
                // Each mist sprite fades by 0.01 per frame and is destroyed when it is gone.
                sprite.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.01f, sprite));
            }
            step++;
        }
    }
}
