/*
 * StarManager creates 75 Star sprites at random positions on a named layer. Every tick it moves a
 * shared vertical speed toward a maximum, and each Star adds that speed to its float Y. Each star
 * loops through a cycle: wait, fade out, jump to a new random spot with a new frame, wait, fade
 * in, wait briefly, and fade out again.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class Star : SpriteAnimator
    {
        float fadeSpeed;
        int fadeDelay;
        bool fade;

        StarManager manager;

        Vector2 pos;

        public Star(Level level, TextureSprite self, StarManager manager) : base(level, self)
        {
            this.manager = manager;
            self.UpdateOffscreen = true;
            self.TexRenderer.SetSourceRectX(11 * Utility.Randomize(10));
            fadeDelay = Utility.Randomize(640);
            // About half the stars start fully visible and fade out first. The rest start
            // invisible and fade in first.
            fade = Utility.Randomize(100) < 50;
            if(fade)
            {
                self.Alpha = 1f;
            }
            else
            {
                self.Alpha = 0f;
            }
            fadeSpeed = 0.005f + Utility.Randomize(0.010f);
            // pos keeps fractional drift that the integer Y would drop.
            pos = self.Pos;
        }

        public override void Update(Sprite parent)
        {
            pos.Y += manager.GetYSpeed();
            self.Y = (int)pos.Y;

            if (fadeDelay > 0)
            {
                fadeDelay--;
            }
            else if (fade)
            {
                if (self.Alpha > 0)
                {
                    self.Alpha -= fadeSpeed;
                    if (self.Alpha <= 0)
                    {
                        fade = false;
                        fadeSpeed = 0.005f + Utility.Randomize(0.015f);
                        fadeDelay = 60 + Utility.Randomize(60 * 4);
                        // X is 320 minus a roll up to 640, and Y is -180 plus a roll up to 200. A
                        // roll of 100 for X gives 220.
                        int posX = 320 - Utility.Randomize(320 * 2);
                        int posY = -180 + Utility.Randomize(180 + 20);
                        self.TexRenderer.SetSourceRectX(11 * Utility.Randomize(10));
                        self.SetPosition(posX, posY);
                        // Resetting pos makes the drift continue from the new spot.
                        pos = self.Pos;
                    }
                }
            }
            else if (self.Alpha < 1)
            {
                self.Alpha += fadeSpeed;
                if (self.Alpha >= 1)
                {
                    fade = true;
                    fadeSpeed = 0.005f + Utility.Randomize(0.015f);
                    fadeDelay = Utility.Randomize(15);
                }
            }

            base.Update(parent);
        }
    }

    public class StarManager : SpriteAnimator
    {
        float ySpeed;
        Arguments args;

        float accel;
        float maxSpeed;

        public StarManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.args = args;

            // With one argument or none, accel and maxSpeed stay 0, so ySpeed never changes and
            // the stars do not drift.
            if(args.Count > 1)
            {
                accel = Parse.AsFloat(args[1]);
                maxSpeed = Parse.AsFloat(args[2]);
            }
        }

        public override void LoadAdditionalContent()
        {
            // args[0] names the layer that receives the stars.
            SpriteList targetLayer = level.layerDictionary[args[0]];
            for (int i = 0; i < 75; i++)
            {
                int posX = 320 - Utility.Randomize(320 * 2);
                int posY = -180 + Utility.Randomize(180 + 20);
                TextureSprite starsMedium = TextureSprite.CreateSprite(level, "Levels\\Skies\\sprStarsMedium_11x11_strip10", 11, 11, posX, posY, targetLayer, true);
                starsMedium.AddAnimator(new Star(level, starsMedium, this));
            }
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            ySpeed = Utility.StepTowards(ySpeed, accel, maxSpeed);

            base.Update(parent);
        }

        public float GetYSpeed()
        {
            return ySpeed;
        }
    }
}
