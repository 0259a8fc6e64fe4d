/*
 * Moves a rope sprite up and down in time with the frames of the level NPC keyed "Buccanary".
 * While that NPC plays animation 3, the rope's offsetY follows a per-frame table. When animation 4
 * reaches frame 1, a bounce sequence starts; it advances every third level tick through shrinking
 * offsets and settles at 0. LoadAdditionalContent must run before Update, because Update reads the
 * NPC sprite that it looks up.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BuccanaryRope : SpriteAnimator
    {
        /// <summary>
        /// Looked up by name in LoadAdditionalContent and null until then.
        /// </summary>
        TextureSprite sprBuccanary;

        public BuccanaryRope(Level level, TextureSprite self)
            : base(level, self)
        {
            // -1 marks a sequence as not running.
            pullStep = -1;
            releaseStep = -1;
        }

        public override void LoadAdditionalContent()
        {
            sprBuccanary = level.npcList["Buccanary"] as TextureSprite;

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Position in the bounce table in Update; -1 means no bounce is running. Frame 1 of the
        /// NPC's animation 4 sets it to 0.
        /// </summary>
        private int releaseStep;

        private int pullStep;
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // CheckFrameChange makes the offset change only when the NPC's frame changes. Frames 0
            // to 2 keep the rope at 0, then frames 3, 4 and 5 set it to 1, 16 and 17.
            if (sprBuccanary.Animator.CurrentAnimation == 3 && sprBuccanary.Animator.CheckFrameChange())
            {
                switch (sprBuccanary.Animator.CurrentFrame)
                {
                    case 0:
                        self.offsetY = 0;
                        break;
                    case 1:
                        self.offsetY = 0;
                        break;
                    case 2:
                        self.offsetY = 0;
                        break;

                    case 3:
                        self.offsetY = 1;
                        break;
                    case 4:
                        self.offsetY = 16;
                        break;
                    case 5:
                        self.offsetY = 17;
                        break;
                }
            }



            if (sprBuccanary.Animator.CurrentAnimation == 4 && sprBuccanary.Animator.CheckFrameChange())
            {
                switch (sprBuccanary.Animator.CurrentFrame)
                {
                    case 0:
                        self.offsetY = 1;
                        break;
                    case 1:
                        self.offsetY = 0;
                        releaseStep = 0;
                        break;
                }
            }

            // The step is incremented before the switch, so the first offset applied is step 1's
            // -6. Over about 18 ticks it then goes -6, 2, -2, 1, -1 and finally 0, where
            // releaseStep returns to -1 and the bounce stops.
            if (releaseStep >= 0 && level.ticks % 3 == 0)
            {
                releaseStep++;

                switch (releaseStep)
                {
                    case 0:
                        self.offsetY = -12;
                        break;
                    case 1:
                        self.offsetY = -6;
                        break;
                    case 2:
                        self.offsetY = 2;
                        break;
                    case 3:
                        self.offsetY = -2;
                        break;
                    case 4:
                        self.offsetY = 1;
                        break;
                    case 5:
                        self.offsetY = -1;
                        break;
                    case 6:
                        self.offsetY = 0;
                        releaseStep = -1;
                        break;
                }

            }



        }

        /// <summary>
        /// These change this rope sprite's source X and play the curtain sounds, in the same way as
        /// BuccanaryCurtain.Open and Close.
        /// </summary>
        public void Open()
        {
            self.SetSourceRectX(18);
            AudioManager.PlaySound("buccanaryCurtainOpen", "sndCurtain");
        }

        public void Close()
        {
            self.SetSourceRectX(0);
            AudioManager.PlaySound("buccanaryCurtainClose", "sndCurtain");
        }
    }
}
