/*
 * Makes a busy pirate that fires three-bullet fans of fast super bullets, drawn from a shared pool
 * of nine. While working, it calls TeleportOutSpottedGunners and switches to SpottedHero once the
 * hero is in sight within its defined rectangles. Shoot plays the gun animation and places the fan
 * at the muzzle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class SuperGunPirate : BusyPirate
  {
    private readonly Pool<SuperBullet> bullets;

    public SuperGunPirate(Level level, TextureSprite self) : base(level, self)
    {
      bullets = level.sharedPools.Get<SuperBullet>("superBullet", 9, CreateBullet);

      level.AddToEnemyList(self);
    }

    protected SuperBullet CreateBullet(Pool<SuperBullet> pool)
    {
      var b = TextureSprite.CreateSprite(level, "Bullets\\backgroundHyperBeam_56x10", 56, 10, self.X, self.Y, self.Layer, false);

      var s = new SuperBullet(level, b, pool);

      // Each pooled bullet gets speed 22 here, before any SetAngle call builds its velocity.
      s.Speed = 22;

      b.AddAnimator(s);

      return s;
    }

    protected override void StartedWorking()
    {
      
    }

    protected override void UpdateWorking()
    {
      TeleportOutSpottedGunners();

      var b = InSightRange(hero, self.definedRectangles);

      if (b)
      {
        CurrentState = State.SpottedHero;
      }
    }

    protected override void Shoot()
    {
      gun.Animator.PlayAnimation(0, true);

      var pos = gun.Pos + Geometry.ToVector(gun.Width - 3, gun.angle);

      // The fan starts 10 degrees less than the gun angle and steps 10 degrees per bullet, so a
      // gun angle of 0 gives -10, 0 and +10 degrees.
      var angle = gun.angle - Geometry.Rad(10);

      for (var i = 0; i < 3; i++)
      {
        var placedBullet = bullets.PlaceParticle(pos, gun.Layer);

        if (placedBullet.HasValue)
        {
          var b = placedBullet.Value;

          b.SetAngle(Parse.AsRad(angle));

          // The angle advances only when a bullet was placed, so an empty pool slot does not use
          // up an angle; the next placed bullet takes it.
          angle += Geometry.Rad(10);
        }
      }

      AudioManager.PlaySound("SuperGunPirateShoot", "shotgun");
    }

    protected override bool VulnerableToWebs()
    {
      return base.VulnerableToWebs();
    }
  }
}
