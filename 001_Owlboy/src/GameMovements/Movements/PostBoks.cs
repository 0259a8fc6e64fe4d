/*
 * Animates a mailbox that puffs steam after the player's money changes from the last amount it
 * recorded, and that stops when popped. Update runs only while the sprite is in view and compares
 * level.CurrentPlayerInfo.money with the currentCoinsDiscovered flag. A change starts a 60-tick
 * countdown, after which the steam and the 'ready' animation repeat every 45 ticks. Pop clears the
 * countdown and sets IsDiscoveredVellie to 2.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class PostBoks : SpriteAnimator
    {
        private int steamDelay;
        private TextureSprite sprSteam;

        public PostBoks(Level level, TextureSprite self) : base(level, self)
        {
            // Four named animations; the steam sprite sits one zOrder behind the box and starts on
            // frame 9, the last of its 10.
            self.CreateAnimations(level, 4);
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "close");  // Close
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "open");   // Open
            self.DefineAnimation(6, 0, 0, 0.1f, -1, "ready");   // Ready
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "mail");   // Mail
            // Steam
            sprSteam = TextureSprite.CreateSprite(level, "Effects\\potSteam_14x14_strip10", 14, 14, self.Layer);
            sprSteam.CreateAnimations(level, 1);
            sprSteam.DefineAnimation(10, 0, 0, 0.06f);
            sprSteam.Animator.CurrentFrame = 9;
            sprSteam.zOrder = self.zOrder - 1;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (self.IsInsideView(level))
            {
                // Once started, the countdown reloads to 45 each time it runs out, so the steam
                // keeps repeating until Pop sets it to 0.
                if (steamDelay > 0)
                {
                    steamDelay--;

                    if (steamDelay <= 0)
                    {
                        steamDelay = 45;
                        AudioManager.PlaySound("posboxsteam", "throw", 3);
                        AudioManager.PlaySoundPitched("postboxsteam", "spot", 0.75f, 3);
                        // The steam is placed 2 pixels right of and 54 above the box position,
                        // plus random offsets from Randomize(6) and Randomize(3).
                        sprSteam.SetPosition(self.X + 2 + Utility.Randomize(6), self.Y - 54 + Utility.Randomize(3));
                        sprSteam.Animator.setAnimation(0, true);
                        self.Animator.setAnimation("ready", true);
                        level.Flags["currentCoinsDiscovered"] = level.CurrentPlayerInfo.money;
                    }
                }
                else
                {
                    // A difference in either direction starts the countdown, and recording the new
                    // amount makes it start once per change.
                    if (level.Flags["currentCoinsDiscovered"] != level.CurrentPlayerInfo.money)
                    {
                        steamDelay = 60;
                        self.Animator.setAnimation("ready", false);
                        level.Flags["currentCoinsDiscovered"] = level.CurrentPlayerInfo.money;
                    }
                }
            }
        }

        public void Pop()
        {
            AudioManager.PlaySound("postboxpop", "click");
            self.Animator.setAnimation("mail", false);
            steamDelay = 0;
            // Writes 2 to the key that DiscoverChecker would set to 1 for the location "Vellie".
            level.Flags["IsDiscoveredVellie"] = 2;
        }

        public void ShowCoinOverview()
        {
            level.heroMove.OpenMenu(null, false, null, true, false);
        }
    }
}
