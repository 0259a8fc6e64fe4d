/*
 * Hides the sprite at construction and reveals it once the given number of updates has passed; a
 * starting count of zero or less keeps it hidden.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using Owlboy.ScreenManagement.Animators;

  public class AppearOnTicks : SpriteAnimator
  {
    public AppearOnTicks(Level level, TextureSprite self, int steps) : base(level, self)
    {
      self.Visible = false;
      this.steps = steps;
    }

    private int steps;

    public override void Update(Sprite parent)
    {
      if (steps > 0)
      {
        steps--;
        if (steps <= 0)
        {
          self.Visible = true;
        }
      }

      base.Update(parent);
    }
  }
}
