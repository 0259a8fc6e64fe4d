/*
 * Pooled debris piece drawn through a quarter of a 32x32 mask strip. It falls, slows down, bounces
 * back off obstacle tiles, spins and fades. When it fades out it destroys itself, and OnDestroy
 * hands it back to the creator's queue. A creator reuses a particle by setting its position,
 * calling Recover and then Place, in that order, because Place reads the current position.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using System;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class MaskedSpriteParticle : SpriteAnimator, IRecycler
  {
    private readonly IParticleCreator creator;
    private Vector2 pos;
    private Vector2 velocity;

    public MaskedSpriteParticle(Level level, TextureSprite self, IParticleCreator creator, int frame)
      : base(level, self)
    {
      this.creator = creator;
      // frame picks which of the strip's four mask frames cuts this piece's outline.
      var mask = new Owlboy.Shaders.Mask(_spriteHandler, "Masks\\ParticleMask_32x32_strip4", 4, frame);
      var shader = new MaskShader(_spriteHandler, self, mask, GameInfo.ScreenManager.GraphicsDevice);
      self.Shader = shader;
      self.TexRenderer.SetUseEffect(true);
      self.UpdateOffscreen = true;
      self.origin = shader.GetOriginMiddle;
      self.angle = (float)Rad.Random;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      // Adds gravity of 0.16 per frame and then keeps 98 percent of the velocity, so falling speed
      // levels off.
      velocity.Y += 0.16f;
      velocity *= 0.98f;
      // Inside an obstacle tile, the velocity is reversed and cut to 80 percent, giving a damped
      // bounce.
      if (level.col.HasObstacleTile((int)pos.X, (int)pos.Y))
        velocity = -velocity * 0.8f;
      pos += velocity;
      // Alpha falls by 0.02 per frame, so a particle placed at alpha 1 lasts about 50 frames
      // before it destroys itself.
      self.Alpha = self.Alpha.StepTowards(0.02f, 0f);
      if (self.Alpha <= 0)
        self.destroy();
      self.angle += 0.2f;
      self.SetPosition(pos);
    }

    public void SetVelocity(Rad angle, float force)
    {
      velocity = Geometry.ToVector(force, angle);
    }

    public override void OnDestroy(Sprite parent)
    {
      base.OnDestroy(parent);
      Requeue();
    }

    #region IRecycler members
    public void Requeue()
    {
      creator.Requeue(this);
    }

    public void Place()
    {
      pos = self.Pos;
      // Speed 2 in a random direction, with one unit taken off Y, gives the burst an upward kick
      // against the gravity in Update.
      velocity = Geometry.ToVector(2, Rad.Random);
      velocity.Y--;
      self.Alpha = 1;
      self.Tint = Color.Red;
    }
    #endregion
  }
}
