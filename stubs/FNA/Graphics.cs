// Stand-in for FNA's Microsoft.Xna.Framework.Graphics (FNA is served by no registry here). There
// is no renderer to drive: nothing is drawn, but sizes, viewports, render targets, presentation
// parameters, effect parameters and the pixel data given to SetData are kept for the code to read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

    public enum SurfaceFormat { Color }

    public enum DepthFormat { None, Depth16, Depth24, Depth24Stencil8 }

    public enum RenderTargetUsage { DiscardContents, PreserveContents, PlatformContents }

    public enum Blend { One, Zero, SourceAlpha, InverseSourceAlpha }

    public enum BlendFunction { Add, Subtract, ReverseSubtract, Max, Min }

    public class BlendState
    {
        /// <summary>
        /// These presets set no blend factors here, so every property keeps its enum default (One
        /// and Add) and all three presets are alike; in FNA, AlphaBlend uses One with
        /// InverseSourceAlpha and NonPremultiplied uses SourceAlpha with InverseSourceAlpha.
        /// </summary>
        public static readonly BlendState AlphaBlend = new BlendState();
        public static readonly BlendState NonPremultiplied = new BlendState();
        public static readonly BlendState Opaque = new BlendState();

        public Blend ColorSourceBlend { get; set; }
        public Blend ColorDestinationBlend { get; set; }
        public BlendFunction ColorBlendFunction { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction AlphaBlendFunction { get; set; }
    }

    public class SamplerState
    {
        public static readonly SamplerState LinearClamp = new SamplerState();
        public static readonly SamplerState PointClamp = new SamplerState();
        public static readonly SamplerState PointWrap = new SamplerState();
    }

    public class DepthStencilState
    {
        public static readonly DepthStencilState Default = new DepthStencilState();
        public static readonly DepthStencilState None = new DepthStencilState();
    }

    public class RasterizerState
    {
        public static readonly RasterizerState CullNone = new RasterizerState();

        public bool ScissorTestEnable { get; set; }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Viewport(Rectangle bounds) : this(bounds.X, bounds.Y, bounds.Width, bounds.Height) { }

        public Rectangle Bounds { get { return new Rectangle(X, Y, Width, Height); } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public RenderTargetUsage RenderTargetUsage { get; set; }

        public Rectangle Bounds { get { return new Rectangle(0, 0, BackBufferWidth, BackBufferHeight); } }
    }

    public class DisplayMode
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }

        public DisplayMode(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class DisplayModeCollection : ReadOnlyCollection<DisplayMode>
    {
        public DisplayModeCollection(IList<DisplayMode> modes) : base(modes) { }
    }

    public class GraphicsAdapter
    {
        public static readonly GraphicsAdapter DefaultAdapter = new GraphicsAdapter();

        // Without a display the desktop is taken to be the common 1920x1080, which offers the
        // common smaller modes too.
        public DisplayMode CurrentDisplayMode { get { return new DisplayMode(1920, 1080); } }

        public DisplayModeCollection SupportedDisplayModes
        {
            get
            {
                return new DisplayModeCollection(new List<DisplayMode> {
                    new DisplayMode(1280, 720), new DisplayMode(1366, 768), new DisplayMode(1600, 900), CurrentDisplayMode });
            }
        }
    }

    // Raised by a device that lost its display; this stand-in's device never does.
    public class DeviceLostException : Exception
    {
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice
    {
        private RenderTargetBinding[] renderTargets = new RenderTargetBinding[0];

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; set; }
        public Rectangle ScissorRectangle { get; set; }
        public BlendState BlendState { get; set; }
        public TextureCollection Textures { get; private set; }

        public DisplayMode DisplayMode
        {
            get { return GraphicsAdapter.DefaultAdapter.CurrentDisplayMode; }
        }

        public GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            Textures = new TextureCollection();
            Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
        }

        /// <summary>
        /// Nothing is cleared here, so pixels kept in a bound render target stay as they were; FNA
        /// fills the target with the given color.
        /// </summary>
        public void Clear(Color color) { }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            renderTargets = renderTarget == null ? new RenderTargetBinding[0] : new[] { new RenderTargetBinding(renderTarget) };
            Viewport = renderTarget == null
                ? new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight)
                : new Viewport(0, 0, renderTarget.Width, renderTarget.Height);
        }

        public RenderTargetBinding[] GetRenderTargets() { return (RenderTargetBinding[])renderTargets.Clone(); }

        /// <summary>
        /// This does nothing here; FNA rebuilds the device from its presentation parameters.
        /// </summary>
        public void Reset() { }
    }

    public class TextureCollection
    {
        private readonly Texture[] textures = new Texture[16];

        public Texture this[int index]
        {
            get { return textures[index]; }
            set { textures[index] = value; }
        }
    }

    public struct RenderTargetBinding
    {
        public Texture RenderTarget { get; private set; }

        public RenderTargetBinding(RenderTarget2D renderTarget) : this() { RenderTarget = renderTarget; }
    }

    public abstract class Texture : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }
        public bool IsDisposed { get; private set; }
        public object Tag { get; set; }
        public string Name { get; set; }

        public void Dispose() { IsDisposed = true; }
    }

    public class Texture2D : Texture
    {
        // RGBA bytes, four a pixel, row by row.
        private byte[] pixels;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Rectangle Bounds { get { return new Rectangle(0, 0, Width, Height); } }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            pixels = new byte[width * height * 4];
        }

        // Copies count bytes between the pixels (from pixelOffset) and an array of any pixel type
        // (from its byte dataOffset), in the direction given.
        private void Copy<T>(T[] data, int dataOffset, int pixelOffset, int count, bool toPixels) where T : struct
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr pointer = pin.AddrOfPinnedObject() + dataOffset;
                if (toPixels)
                    Marshal.Copy(pointer, pixels, pixelOffset, count);
                else
                    Marshal.Copy(pixels, pixelOffset, pointer, count);
            }
            finally
            {
                pin.Free();
            }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Copy(data, 0, 0, Math.Min(data.Length * Marshal.SizeOf(typeof(T)), pixels.Length), true);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Copy(data, 0, 0, Math.Min(data.Length * Marshal.SizeOf(typeof(T)), pixels.Length), false);
        }

        // Copies elementCount pixels between rect (the whole texture when null), row by row, and
        // data from startIndex, in the direction given.
        private void CopyRectangle<T>(Rectangle? rect, T[] data, int startIndex, int elementCount, bool toPixels) where T : struct
        {
            Rectangle r = rect ?? Bounds;
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < elementCount; i++)
            {
                int pixel = (r.Y + i / r.Width) * Width + r.X + i % r.Width;
                Copy(data, (startIndex + i) * size, pixel * 4, size, toPixels);
            }
        }

        /// <summary>
        /// The level argument is ignored here, since a texture holds only its one level, while FNA
        /// reads or writes the given mip level.
        /// </summary>
        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            CopyRectangle(rect, data, startIndex, elementCount, false);
        }

        public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            CopyRectangle(rect, data, startIndex, elementCount, true);
        }

        /// <summary>Copies dataLength bytes of RGBA pixels from data (level and rectangle: the whole texture).</summary>
        public void SetDataPointerEXT(int level, Rectangle? rect, IntPtr data, int dataLength)
        {
            Marshal.Copy(data, pixels, 0, Math.Min(dataLength, pixels.Length));
        }

        /// <summary>Reads an image (PNG) for its size and pixels.</summary>
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (Image<Rgba32> image = Image.Load<Rgba32>(stream))
            {
                Texture2D texture = new Texture2D(graphicsDevice, image.Width, image.Height);
                byte[] bytes = new byte[image.Width * image.Height * 4];
                image.CopyPixelDataTo(bytes);
                texture.SetData(bytes);
                return texture;
            }
        }

        /// <summary>Writes the pixels as a PNG of the given size.</summary>
        public void SaveAsPng(Stream stream, int width, int height)
        {
            byte[] bytes = new byte[Width * Height * 4];
            GetData(bytes);
            using (Image<Rgba32> image = Image.LoadPixelData<Rgba32>(bytes, Width, Height))
            {
                image.Mutate(context => context.Resize(width, height));
                image.SaveAsPng(stream);
            }
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTargetUsage RenderTargetUsage { get; private set; }

        // Its contents live in memory here, so a lost device never takes them.
        public bool IsContentLost { get { return false; } }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(graphicsDevice, width, height) { }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap,
            SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat, int preferredMultiSampleCount,
            RenderTargetUsage usage)
            : base(graphicsDevice, width, height)
        {
            // The mipMap flag, both formats and the multisample count are ignored here; FNA builds
            // the target with them.
            RenderTargetUsage = usage;
        }
    }

    public class SpriteFont
    {
        // Per character: left side bearing, glyph width, right side bearing.
        private readonly Dictionary<char, Vector3> kerning = new Dictionary<char, Vector3>();

        public int LineSpacing { get; set; }
        public float Spacing { get; set; }
        public ReadOnlyCollection<char> Characters { get; private set; }

        public SpriteFont(IList<char> characters, IList<Vector3> characterKerning, int lineSpacing, float spacing)
        {
            Characters = new ReadOnlyCollection<char>(characters);
            for (int i = 0; i < characters.Count; i++)
                kerning[characters[i]] = characterKerning[i];
            LineSpacing = lineSpacing;
            Spacing = spacing;
        }

        /// <summary>The width of the widest line and the height of all lines.</summary>
        public Vector2 MeasureString(string text)
        {
            float width = 0f, lineWidth = 0f;
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    lines++;
                    lineWidth = 0f;
                    continue;
                }
                Vector3 k;
                // A character that the font lacks is skipped here; FNA measures DefaultCharacter
                // in its place, or throws an ArgumentException when that is unset.
                if (c == '\r' || !kerning.TryGetValue(c, out k))
                    continue;
                lineWidth += k.X + k.Y + k.Z + Spacing;
                width = Math.Max(width, lineWidth);
            }
            return new Vector2(width, lines * LineSpacing);
        }
    }

    public class SpriteBatch : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; private set; }

        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        /// <summary>
        /// Begin, End and every Draw and DrawString do nothing here, and a Draw outside Begin or a
        /// second Begin goes unnoticed; FNA queues and renders the sprites and throws
        /// InvalidOperationException for such calls.
        /// </summary>
        public void Begin() { }

        public void Begin(SpriteSortMode sortMode, BlendState blendState) { }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState,
            DepthStencilState depthStencilState, RasterizerState rasterizerState) { }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState,
            DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect) { }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState,
            DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix transformMatrix) { }

        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Color color) { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }

        public void Dispose() { }
    }

    public class EffectParameter
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public EffectParameter(string name) { Name = name; }

        public void SetValue(float value) { Value = value; }
        public void SetValue(int value) { Value = value; }
        public void SetValue(bool value) { Value = value; }
        public void SetValue(Vector2 value) { Value = value; }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
        public void SetValue(float[] value) { Value = value; }
        public void SetValue(Vector2[] value) { Value = value; }
        public void SetValue(Vector3[] value) { Value = value; }

        public float GetValueSingle() { return (float)Value; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        // An effect's parameters come from its compiled file, which this stand-in does not read:
        // a parameter is made the first time the code names it, and keeps what is set on it.
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                    parameters[name] = parameter = new EffectParameter(name);
                return parameter;
            }
        }
    }

    public class EffectPass
    {
        public void Apply() { }
    }

    public class EffectPassCollection : List<EffectPass>
    {
    }

    public class EffectTechnique
    {
        public EffectPassCollection Passes { get; private set; }

        public EffectTechnique() { Passes = new EffectPassCollection { new EffectPass() }; }
    }

    public class Effect : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode)
        {
            // Whatever effectCode holds, CurrentTechnique is one made here with a single pass
            // whose Apply does nothing, while FNA takes the techniques and passes from the
            // bytecode.
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection();
            CurrentTechnique = new EffectTechnique();
        }

        public bool IsDisposed { get; private set; }

        public void Dispose() { IsDisposed = true; }
    }
}
