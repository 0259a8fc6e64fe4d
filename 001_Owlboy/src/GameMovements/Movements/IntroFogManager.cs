/*
 * Drifting fog: CreateFog spawns a fog sprite near the camera on the paraabove2 layer and gives it
 * a FogMovement. FogMovement pushes the sprite right one pixel per frame and wraps it around the
 * camera's view as seen from that layer. The view rectangle is rebuilt every frame from the camera
 * position scaled by the layer's scrolling coefficient, so the wrapping follows the parallax.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class IntroFogManager : SpriteAnimator
    {
        public IntroFogManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        private void CreateFog(string textureName, bool isFlipped)
        {
            var camera = level.cam;
            // The camera's left or top edge plus a random offset within the screen size is scaled
            // by 1.2. For example, a left edge of 100 and an offset of 200 give x = 360.
            var x = Utility.Floor((camera.getLeftScreenX() + Utility.Randomize(camera.getRealScreenWidth())) * 1.2f);
            var y = Utility.Floor((camera.getTopScreenY() + Utility.Randomize(camera.getRealScreenHeight())) * 1.2f);
            var fog = TextureSprite.FromTextureName(level, textureName, x, y, level.layerDictionary["paraabove2"]);
            fog.setOriginMiddle();
            // Half opacity plus a random extra from Randomize(.25f).
            fog.Alpha = .5f + Utility.Randomize(.25f);
            fog.AddAnimator(new FogMovement(level, fog));
            fog.IsFlipped = isFlipped;
        }
    }

    public class FogMovement : SpriteAnimator
    {
        public FogMovement(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            self.X += 1;

            var camera = level.cam;
            var cameraWidth = camera.getRealScreenWidth();
            var cameraHeight = camera.getRealScreenHeight();
            // View rectangle in this layer's coordinates: the camera position times
            // scrollingCoeff, centred by subtracting half the screen size. Camera x 1000,
            // coefficient 0.5 and width 640 give Left = 180.
            var rect = new Microsoft.Xna.Framework.Rectangle((int)(camera.x * self.Layer.scrollingCoeff.X - cameraWidth / 2), (int)(camera.y * self.Layer.scrollingCoeff.Y - cameraHeight / 2), cameraWidth, cameraHeight);

            // Past the right edge, the fog re-enters beyond the left edge at a random height.
            if (self.X - self.Width / 2 > rect.Right)
            {
                self.X = rect.Left - (self.Width / 2);
                self.Y = rect.Top + Utility.Randomize(rect.Height);
            }
            // The fog itself only moves right, so this wrap applies when the view outruns it to
            // the right.
            if (self.X + self.Width / 2 < rect.Left)
            {
                self.X = rect.Right + (self.Width / 2);
                self.Y = rect.Top + Utility.Randomize(rect.Height);
            }
            if (self.Y - self.Height / 2 > rect.Bottom)  // Note: This does not recalculate x position
            {
                self.Y = rect.Top - (self.Height / 2);
            }
            if (self.Y + self.Height / 2 < rect.Top)
            {
                self.Y = rect.Bottom + (self.Height / 2);
            }
            base.Update(parent);
        }
    }
}
