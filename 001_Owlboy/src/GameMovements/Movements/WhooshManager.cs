/*
 * Plays a mist transition in which a column of white mist slides in from the camera's left edge
 * and then fades. WhooshOut resets the slide, shows the mist at full alpha and sets offsetX to
 * ease toward 500. Each Update passes that offset to the nested CloudBlanket, which places its
 * sprites relative to the camera and steps their alpha. When the slide comes within 2 pixels of
 * its target, the blanket is told to fade, and WhooshIn forces that fade earlier. Destroy removes
 * the blanket's sprites.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    class WhooshManager : SpriteAnimator
    {
        readonly CloudBlanket blanket;
        float offsetX;
        float targetX;

        public WhooshManager(Level level, TextureSprite self) : base(level, self)
        {
            var mistLayer = TextureSprite.CreateSprite(
                level, "sprite", 16, 16,
                0, 0, self.Layer, true);
            blanket = new CloudBlanket(level, mistLayer);
            blanket.AddTo(mistLayer);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var dif = targetX - offsetX;
            // The speed is a twentieth of the remaining distance, clamped to between 1 and 20, so
            // the slide starts fast and slows. With 500 left it moves 20, with 100 left it moves
            // 5, and with 10 left it moves 1.
            var spd = Utility.Clamp(dif / 20, 1f, 20f);
            offsetX = Utility.StepTowards(offsetX, spd, targetX);

            blanket.OffsetX = offsetX;
            // Before any WhooshOut both values are 0, so dif is 0 and the blanket stays set to
            // fade.
            if (dif < 2) {
                blanket.FadeOut = true;
            }
        }

        public void WhooshOut()
        {
            AudioManager.PlaySound("MistWhoosh", "mistTransition");
            targetX = 500;
            offsetX = 0;
            blanket.OffsetX = offsetX;
            blanket.FadeOut = false;
            blanket.Show();
        }

        public void WhooshIn()
        {
            blanket.FadeOut = true;
        }

        public void Destroy() {
            blanket.Destroy();
        }

        /// <summary>
        /// CloudBlanket stacks four 268 by 180 mist sprites downward from the camera top. A white
        /// padding block to their left fills the remaining space, and all five sprites share one
        /// alpha.
        /// </summary>
        class CloudBlanket : SpriteAnimator
        {
            readonly TextureSprite[] mists;
            readonly TextureSprite padding;
            float alpha;

            public float OffsetX;
            public bool FadeOut;

            public CloudBlanket(Level level, TextureSprite self) : base(level, self)
            {
                mists = new TextureSprite[4];

                for (int i = 0; i < 4; i++)
                {
                    var mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_268x180",
                        268, 180, 0, 0, self.Layer, true);
                    mist.Alpha = 0;
                    mists[i] = mist;
                }
                padding = TextureSprite.CreateSprite(level, "white",
                    32, 32, 0, 0, self.Layer, true);
                // The padding is 800 wide and four mists tall, so it matches the height of the
                // stacked column.
                padding.SetDestinationRectBounds(800, mists[0].Height * 4);
                padding.Alpha = 0;

                self.UpdateOffscreen = true;
            }

            public void Show()
            {
                SetAlpha(1f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                var camLeft = level.cam.Left();
                var camTop = level.cam.Top();
                for (int i = 0; i < 4; i++) {
                    var mist = mists[i];
                    // Each mist sits its full width left of the camera edge, plus OffsetX. At
                    // offset 0 it is just off screen, and at 268 its left edge meets the camera
                    // edge.
                    mist.X = camLeft - mist.DestinationRect.Width + (int)OffsetX;
                    mist.Y = camTop + (mist.Height * i);
                }
                padding.X = mists[0].X - padding.DestinationRect.Width;
                padding.Y = camTop;

                var endAlpha = FadeOut ? 0f : 1f;
                // Alpha moves 0.06 per frame toward 0 or 1, so a full fade takes 17 frames.
                alpha = Utility.StepTowards(alpha, 0.06f, endAlpha);
                SetAlpha(alpha);
            }

            public void Destroy() {
                foreach(var m in mists) {
                    m.destroy();
                }
                padding.destroy();
            }
            void SetAlpha(float alpha) {
                foreach (var m in mists) {
                    m.Alpha = alpha;
                }
                padding.Alpha = alpha;
            }
        }
    }
}
