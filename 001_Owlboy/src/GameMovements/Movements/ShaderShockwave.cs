using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Rewrites the sprite's first texture into a radial gradient for the displacement shader,
    /// fading from neutral grey at the centre to the original pixels at the edge.
    /// </summary>
    public class ShaderShockwave : DisplacementShaded
    {
        bool processedTexture = false; // Use to ensure our texture logic isn't running every update.

        public ShaderShockwave(Level level , TextureSprite self) : base (level , self) 
        {

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Runs once, on the first update, because the texture renderer is only read from here.
            if (processedTexture == false)
            {
                ProcessTexture(self.TexRenderer._texture[0]); // Want it to run once.
                processedTexture = true;
            }
        }

        void ProcessTexture(Texture2D texture)
        {
            var width = texture.Width;
            var height = texture.Height;
            Color[] pixels = new Color[width * height]; // Creating our array of pixels, all our texture pixels will go here

            // Get all pixel data
            texture.GetData(pixels);

            var cx = width / 2;
            var cy = height / 2;

            // The radius comes from the width alone, so on a tall texture the rows beyond the
            // width are left untouched.
            var outerSize = width / 2;

            //Run a for loop to process colours of effect.

            Color circleColor = new Color(127, 127, 127);
            Color backgroundColor = Color.FromNonPremultiplied(127, 127, 127, 0);

            for (var i = 0; i < height; i++) // rows
            {
                for (var j = 0; j < width; j++) // columns
                {
                    var index = i * width + j; // Get our current index.

                    var distance = Geometry.PointDistance(j, i, cx, cy);
                    var distanceNormal = distance / outerSize;

                    // Only the exact centre pixel, where the distance is 0, gets this branch.
                    if(distanceNormal <= 0) 
                    {
                        // inside the inner circle
                        pixels[index] = circleColor;
                        continue;
                    }
                    
                    // Pixels at or beyond the radius keep their original colour.
                    if(distanceNormal >= 1) 
                    {
                        // outside the outer circle
                        continue;

                    }

                    var pointColor = pixels[index];
                    // Blends from circle grey to the original colour as the distance grows. For
                    // example, at distance 0.5 the eased factor is about 0.71.
                    var newColor = Tween.ByFunction(circleColor, pointColor, distanceNormal, Tween.EaseOutSine);
                    pixels[index] = newColor;
                    
                }
            }

            // The pixels are written to a new texture rather than the loaded one, and it replaces
            // slot 0.
            var newTexture = TextureHandler.GenerateTexture(width, height , CurrentLoadHandle); // Creates a new texture from the original , returns it.
            newTexture.SetData(pixels); // Set the data to our new texture.
            self.TexRenderer._texture[0] = newTexture;

        }
    }
}
