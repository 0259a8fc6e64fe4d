using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Owlboy
{
    /// <summary>
    /// A decoded image as the texture pack stores it: its size and one packed RGBA value a pixel,
    /// row by row (red in the lowest byte, as Color.PackedValue has it).
    /// </summary>
    public class Bitmap
    {
        public readonly int Width;
        public readonly int Height;
        public readonly uint[] Data;

        public Bitmap(int width, int height, uint[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public static implicit operator Bitmap(Image<Rgba32> image)
        {
            var data = new uint[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    data[y * image.Width + x] = image[x, y].PackedValue;
                }
            }
            return new Bitmap(image.Width, image.Height, data);
        }
    }
}
