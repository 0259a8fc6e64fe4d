/*
 * Positions a speech bubble on screen each update in one of three modes chosen by its config. The
 * bubble can sit centred on the speaker's coordinates, at a fixed offset from the screen centre,
 * or above or below the speaker as projected through the camera. The bubble size is first scaled
 * by the renderer's text scale. In the default mode the position is then clamped inside screen
 * margins and the renderer's arrow is aimed at the speaker. IsUnderSprite reports which side the
 * last default-mode update chose.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents.EventClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class SpeechBubbleFollowSprite : SpriteAnimator
    {
        /// <summary>
        /// In the default mode, this height is kept clear at the top and bottom in addition to the
        /// margins.
        /// </summary>
        private const int CutsceneBarHeight = 13;
        private readonly int offsetAbove;
        private readonly int offsetBelow;
        private readonly SpeechBubbleConfig config;
        private readonly CameraMovement camera;
        private readonly Sprite speaker;
        private bool isUnderSprite;
        /// <summary>
        /// A margin of 48 units per screen edge; it is counted twice when bounding the bubble
        /// width.
        /// </summary>
        private int margins = 3 * 16;

        public SpeechBubbleFollowSprite(SpriteHandler spriteHandler, Sprite target, CameraMovement cam, SpeechBubbleConfig config) : base(spriteHandler)
        {
            this.config = config;
            speaker = target;
            camera = cam;
            active = true;
            // Optional per-speaker offsets are read from the speaker's alterable values; a missing
            // entry gives 0.
            offsetAbove = speaker.AlterableValues
                .GetMaybe("sbOffsetAbove")
                .OrElse(0);

            offsetBelow = speaker
                .AlterableValues
                .GetMaybe("sbOffsetBelow")
                .OrElse(0);
        }


        public bool IsUnderSprite => isUnderSprite;


        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            var spriteBubble = (SpeechBubbleSprite) parent;
            var bubbleRenderer = spriteBubble.SpriteRenderer as SpeechBubbleRenderer;
            var dstRect = spriteBubble.DestinationRect;
            if (bubbleRenderer != null)
            {
                // The text scale starts at TextSize*2+1 and is raised so the bubble spans at least
                // half the screen width minus two margins. With a GameResolution.X of 640 and a
                // bubble 100 wide, 224/100 = 2.24 wins over 1.
                bubbleRenderer.textScale = GameInfo.Options.TextSize * 2 + 1;
                float maxWidth = (GameInfo.GameResolution.X / 2f) - margins * 2;
                float textScale = maxWidth / dstRect.Width;
                bubbleRenderer.textScale = Utility.Max(bubbleRenderer.textScale, textScale);
            }
            // From here on, dstRect holds the scaled bubble size that all placement uses.
            dstRect = new Rectangle(dstRect.X, dstRect.Y, (int)(dstRect.Width * bubbleRenderer.textScale), (int)(dstRect.Height * bubbleRenderer.textScale));

            var realHeight = camera.getRealScreenHeight();
            var realWidth = camera.getRealScreenWidth();
            var tw = bubbleRenderer.SpeechBubbleTileWidth;
            var th = bubbleRenderer.SpeechBubbleTileHeight;

            if (config.JustFollowSprite)
            {
                spriteBubble.X = speaker.X - dstRect.Width / 2;
                spriteBubble.Y = speaker.Y - dstRect.Height / 2;
                return;
            }

            if (config.StaticPlacement)
            {
                // Static placement uses the screen centre in scaled pixels plus the configured
                // offset; the camera's base position plays no part.
                var tx = realWidth / 2f * camera.LayerScale - dstRect.Width / 2f;
                var ty = realHeight / 2f * camera.LayerScale - dstRect.Height / 2f;
                var offset = config.StaticPositionOffset;
                tx += offset.X;
                ty += offset.Y;
                spriteBubble.X = Utility.Floor(tx);
                spriteBubble.Y = Utility.Floor(ty);
                return;
            }

            var bx = (int) camera.BaseX;
            var by = (int) camera.BaseY;

            // The larger of the sprite's Y and its collision box Y picks the side. When that value
            // is above the camera's base Y, the bubble goes below the speaker.
            var yDefinition = Utility.Max(speaker.Y, speaker.collisionRect.Y);
            isUnderSprite = yDefinition < by;
            if (isUnderSprite)
            {
                // The speaker's Y relative to the camera, plus half the screen height, gives its
                // screen row; that row is scaled by LayerScale and pushed down by one tile height.
                var ty = speaker.Y - by + realHeight / 2f;
                var shiftedY = ty + offsetBelow;
                spriteBubble.Y = (int) (shiftedY * camera.LayerScale + th);
            }
            else
            {
                var ty = speaker.Y - by + realHeight / 2f;
                var shiftedY = ty + offsetAbove;
                // When the bubble sits above the speaker, it is lifted by its own height, one tile
                // height and the speaker's drawn height.
                var yOffset = dstRect.Height + th;
                var dstHeight = speaker.DestinationRect.Height + yOffset;
                spriteBubble.Y = (int) (shiftedY * camera.LayerScale - dstHeight);
            }

            var centerx = speaker.X + realWidth / 2f - bx;
            var transX = centerx * camera.LayerScale - dstRect.Width / 2f;
            spriteBubble.X = Utility.Floor(transX);
            // These bounds keep the bubble a tile plus the margins away from each edge, with the
            // cutscene bar height added vertically.
            var marginXMin = tw + margins;
            var marginYMin = th + CutsceneBarHeight + margins;
            var marginXMax = (int)(realWidth * camera.LayerScale) - dstRect.Width - tw - margins;
            var marginYMax = (int)(realHeight * camera.LayerScale) - dstRect.Height - th - CutsceneBarHeight - margins;

            spriteBubble.X = Utility.Clamp(spriteBubble.X, marginXMin, marginXMax);
            spriteBubble.Y = Utility.Clamp(spriteBubble.Y, marginYMin, marginYMax);

            // The arrow position is measured from the clamped bubble, so it still points at the
            // speaker after clamping has moved the bubble; it is clamped to the bubble width.
            var arrowX = (int)(centerx * camera.LayerScale) - spriteBubble.X;
            bubbleRenderer.ArrowX = Utility.Clamp(arrowX, 0, dstRect.Width);
            // The arrow sits on the bottom edge when the bubble is above the speaker.
            bubbleRenderer.ArrowOnBottom = !isUnderSprite;
        }
    }
}
