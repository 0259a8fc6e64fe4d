/*
 * Interface, not a base class, requiring a delete test, drawing, an update given elapsed seconds,
 * and render-target creation.
 */
namespace Owlboy
{
  public interface SpriteBase
  {
    bool ShouldDelete();

    void Draw(ScaledSpriteBatch spriteBatch);

    void Update(double elapsedSeconds);

    void CreateRenderTargets(ScaledSpriteBatch spriteBatch);
  }
}
