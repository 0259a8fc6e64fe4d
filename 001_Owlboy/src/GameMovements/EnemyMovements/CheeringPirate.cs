/*
 * Turns one pirate sprite into a crowd. The sprite plays animation 6, and a custom draw routine
 * renders it once in place, then 12 more times at random offsets. Each copy is shifted by its own
 * random number of animation frames, so the copies don't move in step.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CheeringPirate : SpriteAnimator
    {
        private readonly Point[] offsets;
        private readonly int[] frameOffsets;

        public CheeringPirate(Level level, TextureSprite self) : base(level, self)
        {
            // Indices 0 to 5 get identical definitions; only index 6, the one that is played,
            // differs.
            self.CreateAnimations(level, 7);
            self.DefineAnimation(0, 0, 0, 0.12f, -1, "");
            self.DefineAnimation(0, 0, 0, 0.12f, -1, "");
            self.DefineAnimation(0, 0, 0, 0.12f, -1, "");
            self.DefineAnimation(0, 0, 0, 0.12f, -1, "");
            self.DefineAnimation(0, 0, 0, 0.12f, -1, "");
            self.DefineAnimation(0, 0, 0, 0.12f, -1, "");
            self.DefineAnimation(6, -1, 0, 0.06f, -1, "");
            self.Animator.PlayAnimation(6);

            const int MAX_ITEMS = 12;
            offsets = new Point[MAX_ITEMS];
            frameOffsets = new int[MAX_ITEMS];
            for (var i = 0; i < offsets.Length; i++)
            {
                // Copies spread horizontally to one side of the sprite, mirrored when it is
                // flipped.
                int x = self.IsFlipped ? -Utility.Randomize(300) : Utility.Randomize(300);
                offsets[i] = new Point(x, -Utility.Randomize(5));
                frameOffsets[i] = Utility.Randomize(self.Animator.CurrentMaxFrame);
            }

            // Sorted by Y axis to replicate a pseudo z-order within the same ActiveSpriteList
            offsets.TimSort((a, b) => CompareFunction(a).CompareTo(CompareFunction(b)));
            self.Tint = Color.Gray; // So they don't stand out too much from the original sprite
            self.SpriteRenderer = new GenericRenderer(self, Draw);
        }

        /// <summary>
        /// Sorting ascending on -Y puts the copies with the largest Y first in the array, so they
        /// are drawn before the rest.
        /// </summary>
        private int CompareFunction(Point p)
        {
            return -p.Y;
        }
        
        /// <summary>
        /// Switches the animator's frame for each copy and restores the saved frame at the end, so
        /// the real animation keeps its own progress.
        /// </summary>
        private void Draw(ScaledSpriteBatch s, Sprite parent, TextureSpriteRenderer render)
        {
            int lastFrame = self.Animator.CurrentFrame;
            render.DrawSprite(s, parent, 0, 0); // Original
            for (int i = 0; i < offsets.Length; i++)
            {
                Point offset = offsets[i];
                int frameOffset = frameOffsets[i];
                int correctFrame = lastFrame + frameOffset;
                // Wraps the shifted frame into range. For example, frame 2 with offset 4 and
                // CurrentMaxFrame 6 gives 6 % 5 = 1.
                int circularFrame = correctFrame%(self.Animator.CurrentMaxFrame - 1);
                self.Animator.SetFrameSilent(circularFrame);
                render.DrawSprite(s, parent, offset.X, offset.Y);
            }

            self.Animator.SetFrameSilent(lastFrame);
        }
    }
}
