/*
 * Speech builds a speech-bubble sprite for a host sprite and sizes it to the measured text. It
 * registers itself as an animator on the bubble, so its Update runs with the bubble while self
 * still refers to the host. Each frame it places the bubble at the host position plus an offset
 * plus the camera's displacement. It can optionally push the bubble back inside the camera's
 * horizontal edges and shift the arrow so it still points at the host. The bubble is removed
 * either by an AutoTimer attached to the bubble or by this class's own countdown. SlowSpeech
 * reveals the same text one character at a time.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class Speech : SpriteAnimator
    {
        /// <summary>
        /// The bubble is created by InitBubble during construction. Every property below forwards
        /// to it or to its renderer.
        /// </summary>
        protected DefaultSpeechBubble bubble;
        /// <summary>
        /// Separate from the constructor's destroyDelay. It stays 0, meaning off, unless
        /// SetDestroyTimer is called.
        /// </summary>
        int destroyTimer;
        /// <summary>
        /// When set, Update keeps the bubble inside the camera's left and right edges.
        /// </summary>
        public bool ClampToScreenX;

        public Speech(Level level, TextureSprite self, string thingToSay, int destroyDelay = 200) : base(level, self)
        {
            // InitBubble also assigns the bubble field itself, so it is usable before this
            // assignment runs.
            bubble = InitBubble(thingToSay, destroyDelay);
            var size = bubble.Font.MeasureString(thingToSay);
            var width = size.X.Ceil();
            var height = size.Y.Ceil();
            InitBubbleDimensions(bubble, width, height);
        }

        private void InitBubbleDimensions(DefaultSpeechBubble bubble, int width, int height)
        {
            // The measured text width is padded by 6, and 15 is taken off the height, before being
            // passed as the bubble's bounds.
            bubble.SetDestinationRectBounds(width + 2 * 3, height - 5 * 3);
            var oldRenderer = (SpeechBubbleRenderer)bubble.SpriteRenderer;
            // The arrow starts centred. The origin at bottom-centre of the text makes the bubble's
            // position the point it hangs above.
            oldRenderer.ArrowX = width / 2;
            bubble.origin = new Vector2(width / 2, height);
        }

        private DefaultSpeechBubble InitBubble(string thingToSay, int destroyDelay)
        {
            bubble = DefaultSpeechBubble.Create(_spriteHandler, thingToSay, self.X, self.Y, self.Layer);
            bubble.storedText = thingToSay;
            var bubbleRenderer = (SpeechBubbleRenderer)bubble.SpriteRenderer;
            bubbleRenderer.CenterText = true;

            // A delay of zero or less means no automatic removal. The AutoTimer calls
            // bubble.destroy directly rather than Remove.
            if (destroyDelay > 0)
            {
                var destroyTimer = new AutoTimer(level, destroyDelay, bubble.destroy);
                bubble.AddAnimator(destroyTimer);
            }

            // This registration is what makes Update run at all.
            bubble.AddAnimator(this);
            return bubble;
        }

        public SpeechBubbleSprite Sprite
        {
            get
            {
                return bubble;
            }
        }

        SpeechBubbleRenderer Renderer
        {
            get
            {
                return (SpeechBubbleRenderer)bubble.SpriteRenderer;
            }
        }

        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Width
        {
            get
            {
                return bubble.DestinationRect.Width;
            }
        }
        public int Height
        {
            get
            {
                return bubble.DestinationRect.Height;
            }
        }
        public bool ShowArrow
        {
            get
            {
                return bubble.ShowArrow;
            }
            set
            {
                bubble.ShowArrow = value;
            }
        }
        public bool ShowContinueArrow
        {
            get
            {
                return bubble.ShowContinueArrow;
            }
            set
            {
                bubble.ShowContinueArrow = value;
            }
        }
        public bool RenderTextSeparately
        {
            get
            {
                return Renderer.RenderTextSeparately;
            }
            set
            {
                Renderer.RenderTextSeparately = value;
            }
        }
        public bool DrawBackground
        {
            get
            {
                return !Renderer.DrawOnlyText;
            }
            set
            {
                Renderer.DrawOnlyText = !value;
            }
        }

        public Color TextColor
        {
            get
            {
                return Renderer.FixedColor;
            }
            set
            {
                Renderer.FixedColor = value;
            }
        }

        public void SetOffset(int x, int y)
        {
            XOffset = x;
            YOffset = y;
            // Places the bubble at once without the camera term. The next Update adds the camera
            // displacement back.
            bubble.SetPosition(self.X + XOffset, self.Y + YOffset);
        }

        public void SetScale(float scale)
        {
            var bubRender = (SpeechBubbleRenderer)bubble.SpriteRenderer;
            bubRender.scale = scale;
        }

        public void Show()
        {
            bubble.Layer = level.topmostLayer;
        }

        public void Remove()
        {
            // Every animator on the bubble, including this one and any AutoTimer, is switched off
            // before destroy, so none of them runs again.
            foreach (SpriteAnimator anim in bubble.SpriteAnimators)
            {
                anim.active = false;
            }
            bubble.destroy();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // How far the camera has moved from its base position. This is added so the bubble
            // follows the host in screen terms.
            int camX = (int)(level.cam.x - level.cam.BaseX);
            int camY = (int)(level.cam.y - level.cam.BaseY);

            if (ClampToScreenX)
            {
                bubble.SetPosition(self.X + XOffset + camX, self.Y + YOffset + camY);
                var camRight = level.cam.Right();
                var camLeft = level.cam.Left();
                // xDifference is how far the right edge, plus 15 of padding and minus the origin,
                // sticks out past the camera's right side; a positive value means overflow.
                // rightDifference measures the left side in the same way, with 9 of padding, and
                // is negative on overflow. Example: Right 1000, origin X 50 and camRight 950 give
                // 15, so extraX is -15.
                var xDifference = bubble.DestinationRect.Right + 5 * 3 - (int)bubble.origin.X - camRight;
                var rightDifference = bubble.DestinationRect.Left - 3 * 3 - (int)bubble.origin.X - camLeft;
                var targetX = bubble.X;
                var extraX = 0;

                if (xDifference > 0)
                {
                    extraX = -xDifference;
                }

                // Checked second, so if the bubble overflows on both sides the left correction
                // wins.
                if (rightDifference < 0)
                {
                    extraX = -rightDifference;
                }

                targetX += extraX;

                bubble.SetPosition(targetX + camX, self.Y + YOffset + camY);

                var oldRenderer = (SpeechBubbleRenderer)bubble.SpriteRenderer;
                // The arrow moves opposite to the bubble so it keeps pointing at the host. When
                // the bubble shifts left by 15, the arrow sits at width/2 + 15.
                oldRenderer.ArrowX = (bubble.DestinationRect.Width / 2) - extraX;
            }
            else
            {
                bubble.SetPosition(self.X + XOffset + camX, self.Y + YOffset + camY);
            }

            // Counts only while positive. Reaching 0 calls Remove, which also stops any AutoTimer.
            if (destroyTimer > 0)
            {
                destroyTimer--;

                if (destroyTimer <= 0)
                {
                    Remove();
                }
            }
        }

        public void SetDestroyTimer(int time)
        {
            this.destroyTimer = time;
        }
    }

    public class SlowSpeech : Speech
    {
        /// <summary>
        /// Frames to wait between revealing characters.
        /// </summary>
        public int delayPerChar = 3;
        readonly string fullText;
        /// <summary>
        /// Starts at 0, so the first character appears on the first Update. The constructor's delay
        /// argument goes to the base class as the bubble's lifetime, not here.
        /// </summary>
        int delay;
        /// <summary>
        /// Number of characters currently shown.
        /// </summary>
        int max;

        public SlowSpeech(Level level, TextureSprite self, string thingToSay, int delay = 200) : base(level, self, thingToSay, delay)
        {
            fullText = thingToSay;
            bubble.displayText = "";
        }

        public bool IsFinished()
        {
            return bubble.displayText == fullText;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            delay--;

            // With "Hi!" and delayPerChar 3, frame 1 shows "H", frame 4 shows "Hi" and frame 7
            // shows "Hi!". After that max equals the length and nothing more changes.
            if(delay <= 0 && max < fullText.Length)
            {
                max++;
                if(max == fullText.Length)
                {
                    // Assigning fullText itself makes the equality in IsFinished hold.
                    bubble.displayText = fullText;
                }
                else
                {
                    bubble.displayText = fullText.Remove(max);
                }
                delay = delayPerChar;
            }
        }
    }
}
