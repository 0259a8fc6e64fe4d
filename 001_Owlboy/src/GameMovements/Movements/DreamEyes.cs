/*
 * Builds four full-screen eye layers on the bg layer that follow the camera and start invisible.
 * Each ShowMore call lets one more layer fade in, in order from smallest to largest.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class DreamEyes : SpriteAnimator
    {
        private readonly List<TextureSprite> eyeSprites;
        private int step;
        /// <summary>
        /// Highest eye index allowed to fade in; -1 means none.
        /// </summary>
        private int numberOfEyesToShow;

        public DreamEyes(Level level, TextureSprite self) : base(level, self)
        {
            string[] eyesSmallest = { Path("eyesSmallest_660x360_strip3_Part1"), Path("eyesSmallest_660x360_strip3_Part2") };
            string[] eyesSecondSmallest = { Path("eyesSecondSmallest_660x360_strip3_Part1"), Path("eyesSecondSmallest_660x360_strip3_Part2") };
            string[] eyesSecondLargest = { Path("eyesSecondLargest_660x360_strip3_Part1"), Path("eyesSecondLargest_660x360_strip3_Part2") };
            string[] eyesLargest = { Path("eyesLargest_660x360_strip3_Part1"), Path("eyesLargest_660x360_strip3_Part2") };
            string[][] allEyes = { eyesSmallest, eyesSecondSmallest, eyesSecondLargest, eyesLargest };
            
            var layer = level.layerDictionary["bg"];
            eyeSprites = new List<TextureSprite>();
            foreach (var eyes in allEyes)
            {
                // Each eye layer is made from a two-part texture, 660 by 360, and plays animation
                // 0.
                var eye = TextureSprite.CreateSprite(level, eyes, 660, 360, 0, 0, layer);
                eye.Alpha = 0;
                eye.UpdateOffscreen = true;
                eye.CreateAnimations(level, 2);
                eye.DefineAnimation(3, 0, 0, 0.12f, 1);
                eye.DefineAnimation(3, 0, 0, 0.12f, 0);
                eye.Animator.PlayAnimation(0);
                eye.AddAnimator(new FollowCamera(level, eye, 0, 0));
                eyeSprites.Add(eye);
            }

            // Starting at -1 keeps Update's loop empty until the first ShowMore.
            numberOfEyesToShow = -1;

            self.UpdateOffscreen = true;
        }

        private string Path(string s)
        {
            return "Levels\\Dream\\_Eyes\\" + s;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Every eye up to the current index keeps stepping toward full alpha each frame.
            for (int i = 0; i <= numberOfEyesToShow; i++)
            {
                //guard against skipped eyes...
                var eyeSprite = eyeSprites.GetMaybe(i); //extension method
                // Calls beyond the fourth eye give indices past the list, which GetMaybe skips.
                if (eyeSprite.HasValue)
                {
                    var eye = eyeSprite.Value;
                    // The first eye gains 0.005 alpha per frame and takes 200 frames to show
                    // fully; the others gain 0.02 and take 50.
                    var target = i == 0 ? 0.005f : 0.02f;
                    eye.Alpha = Utility.StepTowards(eye.Alpha, target, 1);
                }
            }
        }

        public void ShowMore()
        {
            numberOfEyesToShow++;
        }
    }
}
