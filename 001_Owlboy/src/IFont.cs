/*
 * Font contract covering disposal, text measurement and drawing, with separate screen and map draw
 * methods; scale defaults to 1, lineHeight to -1 and pad to false.
 */
using Microsoft.Xna.Framework;

namespace Owlboy
{
  public interface IFont
  {
    bool IsDisposed { get; }

    void Dispose();

    bool IsHighRes(string text);

    int GetHeight(string text);

    int GetTextWidth(string s, int start = 0, int end = -1);

    Vector2 Measure(string text);

    Vector2 MeasureString(string text);

    void DrawOnScreen(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint, float scale = 1f, int lineHeight = -1, bool pad = false);

    /// <summary>
    /// maxWidth defaults to 2147483647, which is int.MaxValue, so text without an explicit width
    /// gets no limit below int's range.
    /// </summary>
    void DrawOnMap(
      ScaledSpriteBatch spriteBatch,
      string text,
      Vector2 pos,
      Color tint,
      float scale = 1f,
      int maxWidth = 2147483647,
      int lineHeight = -1,
      bool oldCoordinateSystem = false,
      bool pad = false);
  }
}
