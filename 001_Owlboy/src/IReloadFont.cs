namespace Owlboy
{
    /// <summary>
    /// A bitmap font that FontManager reloads from its file when the locale changes; a disposed
    /// one is dropped instead.
    /// </summary>
    public interface IReloadFont
    {
        bool IsDisposed { get; }

        void LoadFromFile(string fileName);
    }
}
