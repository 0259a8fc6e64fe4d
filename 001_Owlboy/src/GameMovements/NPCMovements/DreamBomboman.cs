/*
 * Swaps the sprite to a single 79 by 56 still-frame Bomboman texture at construction; each update
 * just runs the base animator.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using Microsoft.Xna.Framework;
  using Owlboy.ScreenManagement;
  using Owlboy.ScreenManagement.Animators;

  public class DreamBomboman : SpriteAnimator
  {
    public DreamBomboman(Level level, TextureSprite self) : base(level, self)
    {
      self.SetNewTexture(79, 56, @"Characters\Bomboman\bombomanStillframe_79x56");
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
    }
  }
}
