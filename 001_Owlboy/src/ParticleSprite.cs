/*
 * Lightweight sprite that draws one source rectangle of a texture at Pos with tint, size and
 * scale, handing per-frame work and teardown to its Animator. destroy raises a deletion flag that
 * owners such as SpriteHandler's accelerated list read through ShouldDelete, and Recover lowers it
 * again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy;

public class ParticleSprite : SpriteBase
{
    private readonly SpriteHandler spriteHandler;
    public int Width, Height;
    public Vector2 Pos;
    private bool shouldDelete;
    private readonly Texture2D texture;

    public Rectangle SourceRect;
    public float Scale = 1.0f;
    public SpriteAnimator Animator;
    public Color Tint;

    public ParticleSprite(SpriteHandler spriteHandler, Texture2D texture, int width, int height)
    {
        this.spriteHandler = spriteHandler;
        this.texture = texture;
        this.Width = width;
        this.Height = height;
        // The default source is the whole width by height area from the texture's top-left corner.
        this.SourceRect = new Rectangle(0,0, width, height);
    }

    /// <summary>
    /// Resolves the texture by name with the owning screen's load handle before chaining, so
    /// spriteHandler cannot be null here.
    /// </summary>
    public ParticleSprite(SpriteHandler spriteHandler, string texture, int width, int height) : this(spriteHandler, TextureHandler.GetTexture(texture, spriteHandler.GameScreen.LoadHandle), width, height)
    {
    }

    public bool ShouldDelete()
    {
        return shouldDelete;
    }

    public void Recover()
    {
        shouldDelete = false;
    }

    /// <summary>
    /// Animator must be assigned before destroy or Update is called, since both dereference it.
    /// </summary>
    public void destroy()
    {
        shouldDelete = true;
        Animator.OnDestroy(null);
    }

    public void Draw(ScaledSpriteBatch spriteBatch)
    {
        spriteBatch.Draw(texture, Pos, SourceRect, Tint, Width, Height, Scale);
    }

    public void Update(double elapsedSeconds)
    {
        Animator.Update(null);
    }

    public void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
    {
    }
}
