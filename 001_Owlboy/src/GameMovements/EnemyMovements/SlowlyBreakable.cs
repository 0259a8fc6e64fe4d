/*
 * Wall that breaks after three hero spin attacks. Each earlier hit throws ten small black debris
 * squares toward the hero and makes the wall shake. On the last hit, the wall and any named
 * related walls shatter through Breakable. The debris pool defaults to 25 particles, so
 * PartsPerMaskFrame is 7 and the mask frames get 7, 7, 7 and 4 pieces.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class SlowlyBreakable : Breakable
  {
    private readonly string[] wallPartNames;

    public SlowlyBreakable(Level level, TextureSprite self, Arguments args)
      : base(level, self, args, args.GetMaybe<int>("numParticles").OrElse(25))
    {
      // The collision box is always reset to the full sprite, even if one was already defined.
      self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
      wallPartNames = args.UnnamedArgs;
      // Three health points, and only spin attacks remove them.
      health = 3;
    }

    protected override int NumParticles
    {
      get { return numParticles; }
    }

    public override void LoadAdditionalContent()
    {
      base.LoadAdditionalContent();
      // With no names, the wall breaks alone, and Breakable's ShouldDelete check keeps it from
      // being destroyed twice. With names, only the listed Breakable walls are destroyed through
      // the list, and then Breakable destroys this wall itself.
      if (wallPartNames.Length == 0)
      {
        wallParts = new Breakable[1];
        wallParts[0] = this;
        return;
      }
      wallParts = new Breakable[wallPartNames.Length];
      for (var i = 0; i < wallPartNames.Length; i++)
      {
        var wallPartName = wallPartNames[i];
        wallParts[i] = level.enemyList[wallPartName].MustGetAnimator<Breakable>();
      }
    }

    public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
    {
      base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
      // Other bullet types still go through base.bulletDamage but do not count toward breaking
      // this wall.
      if (bullet.bulletType == BulletType.HeroSpinAttack)
      {
        health--;
        if (health <= 0)
        {
          DestroyWithRelatedSprites();
          return;
        }
        for (var i = 0; i < 10; i++)
        {
          CreateParticle();
        }
        // The shake is added only if one is not already running, so repeated hits do not stack
        // several StirMovements.
        if (!self.HasAnimator<StirMovement>())
          self.AddAnimator(new StirMovement(level, self, 2) { Timer = 20 });
      }
    }

    private void CreateParticle()
    {
      var selfRect = self.DestinationRect;
      // Debris starts 2 pixels past the right edge, at a random height within the sprite.
      var x = selfRect.Right + 2;
      var y = self.Y + Utility.Randomize(self.Height);
      var sqr = TextureSprite.CreateSprite(level, "black", 3, 3, x, y, self.Layer, true);
      sqr.setOriginMiddle();

      // Speed is 1 plus Randomize(3f).
      var speed = 1f + Utility.Randomize(3f);
      // Aims the debris between 20 degrees before and about 20 after the direction from the wall
      // to hero, so with a random span of 40 it fans across that arc.
      var angle = Rad.Direction(self.X, self.Y, hero.X, hero.Y) - Rad.FromDeg(20) + Rad.Random * 40;
      var force = Geometry.ToVector(speed, angle);
      var particle = ParticleMovement.BouncerWithSpeed(level, sqr, force);
      sqr.AddAnimator(particle);
    }
  }
}
