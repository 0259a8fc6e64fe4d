/*
 * Swaps a sprite's look for a second overlay sprite. Show makes the host transparent, starts the
 * overlay's animation at frame 0 and begins copying the host's position, angle, flip and offset
 * onto the overlay each frame. Hide turns the overlay off and makes the host opaque again. The
 * overlay is destroyed along with the host.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class OverlaySpriteMovement : SpriteAnimator
  {
    private TextureSprite sprOverlay;

    public OverlaySpriteMovement(Level level, TextureSprite self, TextureSprite sprOverlay) : base(level, self)
    {
      this.sprOverlay = sprOverlay;
      // Starts hidden, so the overlay is not synced until Show is called.
      active = false;
    }

    public override void OnDestroy(Sprite parent)
    {
      sprOverlay.destroy();
      base.OnDestroy(parent);
    }

    public override void Update(Sprite parent)
    {
      if (active)
      {
        // Copies the host's transform before base.Update, so the overlay uses the values from
        // before this frame's update.
        sprOverlay.SetPosition(self.Pos);
        sprOverlay.angle = self.angle;
        sprOverlay.flipped = self.flipped;
        sprOverlay.Offset = self.Offset;
      }
      base.Update(parent);
    }

    public void Show()
    {
      sprOverlay.Visible = true;
      sprOverlay.Animator.active = true;
      sprOverlay.Animator.setAnimation(0, true, 0);
      self.Alpha = 0;
      active = true;
    }

    public void Hide()
    {
      sprOverlay.Visible = false;
      sprOverlay.Animator.active = false;
      self.Alpha = 1f;
      active = false;
    }
  }
}
