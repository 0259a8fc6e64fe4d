/*
 * Drives a flying target that steers toward a fixed point and bobs vertically, and tells listeners
 * when it is destroyed. Each Update either accelerates toward Target or, in the waiting state,
 * advances a sine phase. Both paths recompute a vertical offset that is added to the tracked
 * position before the sprite is placed. Any bullet hit destroys it, which raises Changed through
 * OnDestroy. Reset puts it back at its starting position so the same sprite can be reused.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
  public partial class PirateTarget : BaseEnemyMovement, IResettable
  {
    private enum State
    {
      Moving,
      WaitingToBeShot
    }

    public Vector2 Target { get; set; }

    /// <summary>
    /// Raised when the target changes in a way an observer cares about: when it is destroyed.
    /// </summary>
    public event System.Action Changed;

    private State CurrentState
    {
      get
      {
        return m_state;
      }

      set
      {
        m_state = value;
      }
    }

    private float sin;

    private Vector2 pos;

    private Vector2 offset;

    private Vector2 vel;

    private Vector2 origPos;

    private State m_state;

    public PirateTarget(Level level, TextureSprite self, Point target) : base(level, self)
    {
      var w = self.Width;
      var h = self.Height;

      // The box is centred horizontally and reaches upward one full height from the origin, which
      // fits a sprite anchored at its bottom.
      self.SetCollisionDefinition(-w / 2, -h, w, h);

      sin = (float)Rad.Random;

      pos = self.Pos;

      origPos = pos;

      Target = target.AsVector2();
      
      level.AddToEnemyList(self);
    }

    public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
    {
      base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

      self.destroy();
    }

    public override void OnDestroy(Sprite parent)
    {
      base.OnDestroy(parent);

      SignalChange();
    }

    public void Reset()
    {
      pos = origPos;

      sin = (float)Rad.Random;

      vel = Vector2.Zero;

      CurrentState = State.Moving;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      if (!active)
      {
        return;
      }

      switch (CurrentState)
      {
        case State.Moving:
          // Each tick adds 0.05 of acceleration toward Target and then Clamp(2) caps the velocity,
          // so the target speeds up gradually instead of jumping to its goal.
          var v = Geometry.ToVector(0.05f, Rad.Direction(pos, Target));

          vel += v;

          vel = vel.Clamp(2);

          pos += vel;

          // In this state sin is not advanced, so the bob offset stays fixed while the target
          // travels.
          CalculateOffset(ref offset);
          break;
        case State.WaitingToBeShot:
          sin += 0.2f;

          CalculateOffset(ref offset);
          break;
      }

      self.SetPosition(pos + offset);
    }

    private void CalculateOffset(ref Vector2 offset)
    {
      offset = new Vector2(offset.X, Geometry.Sin(sin));
    }

    private void SignalChange()
    {
      Changed?.Invoke();
    }
  }
}
