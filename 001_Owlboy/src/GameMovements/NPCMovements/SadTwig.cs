/*
 * Sets up a crying NPC with six animations, custom frame delays, an NPC-list entry, a collision
 * box and a shadow. While crying is on, Update counts a delay down, spawns a one-pixel tear sprite
 * driven by WaterDropPixel near the face, then re-arms the delay.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class SadTwig : SpriteAnimator
    {
        /// <summary>
        /// Frames until the next tear; 0 means not crying.
        /// </summary>
        private int tearDelay;

        public SadTwig(Level level, TextureSprite self) : base(level, self)
        {
            CustomTimingSpriteAnimator customTimingSpriteAnimator = self.CreateCustomTimingAnimations(level, 6, true, null);
            self.DefineAnimation(5, -1, 0, 0.06f, -1, "idle", null);
            self.DefineAnimation(12, -1, 0, 0.09f, -1, "talk", null);
            self.DefineAnimation(3, 0, 0, 0.09f, -1, "timidStart", null);
            self.DefineAnimation(13, -1, 0, 0.09f, -1, "timid", null);
            self.DefineAnimation(14, -1, 0, 0.09f, -1, "timidTalk", null);
            self.DefineAnimation(2, 0, 0, 0.09f, -1, "timidEnd", null);
            customTimingSpriteAnimator.SetFrameDelay(0, 0, 2f);
            customTimingSpriteAnimator.SetFrameDelay(3, 0, 2f);
            level.AddToNpcList(self);
            self.SetCollisionDefinition(-20, -50, 40, 30);
            self.AddAnimator(new Shadow(level, self));
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (tearDelay > 0)
            {
                tearDelay--;
                if (tearDelay <= 0)
                {
                    // Tear X is one of two offsets left of self.X, picked at random, or one of a
                    // further-left pair when flipped. The tear spawns 46 pixels above self.Y.
                    int tearX = self.X - 10;
                    if (Utility.Randomize(100) < 50)
                    {
                        tearX = self.X - 4;
                    }
                    if (self.IsFlipped)
                    {
                        tearX = self.X - 14;
                        if (Utility.Randomize(100) < 50)
                        {
                            tearX = self.X - 22;
                        }
                    }
                    TextureSprite textureSprite = TextureSprite.CreateSprite(level, "whitePixel", 1, 1, tearX, self.Y - 46, self.Layer, true);
                    // One zOrder above Twig, so the tear draws in front.
                    textureSprite.zOrder = self.zOrder + 1;
                    textureSprite.setOriginMiddle();
                    textureSprite.AddAnimator(new WaterDropPixel(level, textureSprite, self.Y));
                    // Re-arming keeps her crying, with gaps of 180 frames plus a random extra.
                    tearDelay = 180 + Utility.Randomize(60);
                }
            }
        }

        public void StartCry()
        {
            // 1 makes the first tear appear on the very next Update.
            tearDelay = 1;
        }

        public void StopCry()
        {
            // 0 skips the countdown, so no further tears spawn.
            tearDelay = 0;
        }
    }
}
