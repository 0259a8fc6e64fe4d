/*
 * Displays a text string as a sprite through an IFont. When a font is passed to the constructor,
 * the nested FontRenderer is installed as the sprite's renderer, and it draws displayText at the
 * sprite position, shifted for alignment and origin. The measuring methods call the same font, so
 * they need a constructor that received one.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy {
  public class BitmapFontSprite : Sprite {
    private readonly IFont render;

    public readonly LoadHandle loadHandle;

    private string m_text;
    
    public Align align;

    /// <summary>
    /// This constructor sets no font, no renderer and no text, so displayText stays null until
    /// assigned.
    /// </summary>
    public BitmapFontSprite(LoadHandle loadHandle) {
      this.loadHandle = loadHandle;
    }

    public BitmapFontSprite(LoadHandle loadHandle, IFont render) {
      this.loadHandle = loadHandle;
      this.render = render;
      SpriteRenderer = new FontRenderer(render);
      displayText = "";
    }

    public BitmapFontSprite(SpriteHandler spriteHandler) {
      loadHandle = spriteHandler.LoadHandle;
      displayText = "";
    }

    public BitmapFontSprite(SpriteHandler spriteHandler, IFont render) {
      loadHandle = spriteHandler.LoadHandle;
      this.render = render;
      SpriteRenderer = new FontRenderer(render);
      displayText = "";
    }

    public string displayText {
      set { m_text = value; }
      get { return m_text; }
    }

    /// <summary>
    /// The value is stored before the check, so passing Align.Right leaves align set to Right even
    /// though the call throws.
    /// </summary>
    public void SetAlign(Align align) {
      this.align = align;
      if (align == Align.Right)
        throw new NotImplementedException("Haven't implemented right align for bitmap fonts.");
    }

    public int getTextWidth() => (int) render.Measure(displayText).X;

    public Vector2 MeasureString() => render.Measure(displayText);

    public Vector2 MeasureString(string text) => render.Measure(text);

    private class FontRenderer : SpriteRenderer {
      private IFont font;

      public FontRenderer(IFont font) {
        this.font = font;
      }

      public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent) {
        base.Draw(spriteBatch, parent);

        // The cast requires the sprite being drawn to be a BitmapFontSprite.
        BitmapFontSprite fs = (BitmapFontSprite) parent;
        Vector2 pos = fs.Pos;

        if (fs.align == Align.Center) {
          // Centering moves the left edge back by half the text width; for example, a position X
          // of 100 and a measured width of 40 start the text at 80.
          pos.X -= font.Measure(fs.displayText).X / 2;
        }


        pos.X -= parent.origin.X;
        pos.Y -= parent.origin.Y;

        font.DrawOnMap(spriteBatch, fs.displayText, pos, fs.DrawingColor, 1, int.MaxValue);
      }

      /// <summary>
      /// Draw runs base.Draw again after base.DrawTinted, and the text is drawn with DrawingColor
      /// rather than the tint argument.
      /// </summary>
      public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint) {
        base.DrawTinted(spriteBatch, parent, tint);
        Draw(spriteBatch, parent);
      }
    }
  }
}
