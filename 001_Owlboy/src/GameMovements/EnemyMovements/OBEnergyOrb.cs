/*
 * Pooled energy-orb projectiles and their effect particles. An OBEnergyOrb moves each update,
 * periodically spawns a middle and a small orb that chase it in a chain, and sheds randomized
 * trail particles. When it leaves the inflated room rectangle, it destroys itself and places a
 * rotated wall-hit explosion on the side it left. Each update ends with a hero collision check.
 * HomingEnergyOrb launches toward the hero and re-aims while its heading stays near the launch
 * angle. A spin attack or a touch during the hero's melee animation turns it toward the stored
 * Owlboy sprite.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
  class OBEnergyOrb : EnemyParticle
  {
    private readonly Pool<OBEnergyOrb> pool;
    private readonly Pool<Orb> middleOrbs;
    private readonly Pool<Orb> smallOrbs;
    private readonly Pool<ReuseSprite> explosions;
    private readonly Pool<TrailParticle> trails;

    /// <summary>
    /// Counts down once per update. At zero or below, a middle/small orb pair spawns and the count
    /// resets to 300. Requeue and Launch zero it, so a reused orb trails on its first update.
    /// </summary>
    protected int spawnTrailerDelay;
    /// <summary>
    /// Also counts down per update; when it expires, one trail particle is placed and a new random
    /// delay is drawn.
    /// </summary>
    protected int spawnParticleDelay;

    static readonly SpriteCreateInfo orbParticle1 = "Effects\\OwlboyFight\\OwlOrbParticles1_22x22_strip6";
    static readonly SpriteCreateInfo orbParticle2 = "Effects\\OwlboyFight\\OwlOrbParticles1_22x22_strip6";
    static readonly SpriteCreateInfo[] orbParticles = new[] { orbParticle1, orbParticle2 };

    /// <summary>
    /// This constructor leaves pool unassigned; HomingEnergyOrb overrides Requeue to use its own
    /// pool.
    /// </summary>
    protected OBEnergyOrb(Level level, TextureSprite self) : base(level, self)
    {
      var effectPath = @"Effects\OwlboyFight\";

      // These pools are fetched by name, so orbs built by earlier instances are visited again by
      // the loops below.
      middleOrbs = Pool.SharedAnims<Orb>("OBHMiddleOrbs", level, 40,
          effectPath + "middleOrb_90x73_strip6");

      smallOrbs = Pool.SharedAnims<Orb>("OBHSmallOrbs", level, 40,
          effectPath + "smallOrb_90x73_strip12");

      trails = Pool.SharedAnims<TrailParticle>("OBHTrailParticles", level, 80, orbParticles);
      explosions = level.sharedPools.GetOrCreateNamedPool("OBHOrbExplosions", 40, PremakeExplosions);

      self.AddAnimator(new LightweightAnimator(level, self, 6, 0.06f, false, true));
      // SetMaxFrames ignores repeat calls, so revisiting the same orb never stacks a second
      // animator.
      foreach (var p in middleOrbs)
        p.SetMaxFrames(6);
      foreach (var p in smallOrbs)
        p.SetMaxFrames(12);

      // A 24x24 box centred on the position: its top-left is half the size, -12, on each axis.
      self.SetCollisionDefinition(-24 / 2, -24 / 2, 24, 24);
      self.spriteID = "OBEnergyOrb" + GameInfo.UniqueSpriteId;
    }

    public OBEnergyOrb(Level level, TextureSprite self, Pool<OBEnergyOrb> pool) : this(level, self)
    {
      this.pool = pool;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      ob += velocity;
      UpdatePos();

      spawnTrailerDelay--;
      Option<Orb> middleOrb, smallOrb;

      if (spawnTrailerDelay <= 0)
      {
        // The chain is built here: the middle orb follows the small orb at 0.6 of this orb's
        // velocity, and the small orb follows this orb at 0.8.
        middleOrb = middleOrbs.PlaceParticle(self.Pos, self.Layer);
        smallOrb = smallOrbs.PlaceParticle(self.Pos, self.Layer);

        PlaceOrb(middleOrb.Value, velocity * .6f, smallOrb.Value.self);
        PlaceOrb(smallOrb.Value, velocity * .8f, self);

        spawnTrailerDelay = 5 * 60;
      }

      spawnParticleDelay--;

      if (spawnParticleDelay <= 0)
      {
        // The next trail waits 3 plus Utility.Randomize(6) updates.
        spawnParticleDelay = 3 + Utility.Randomize(6);
        var mTrail = trails.PlaceParticle(self.collisionRect, self.Layer);
        if (mTrail.HasValue)
        {
          var trail = mTrail.Value;
          // A trail inherits the orb's velocity plus a speed-2 push in a random direction, which
          // TrailParticle then decays.
          trail.Velocity = this.velocity + Geometry.ToVector(2, Rad.Random);
        }
      }

      var useRect = level.cam.currentRoom.AsRect();
      // The room rectangle is grown by 13 and 28, so the orb is removed only once it is clear of
      // that margin.
      var rect = useRect.WithInflate(13, 28);

      if (!self.CollidesWith(rect))
      {
        var pos = self.Pos;
        var angle = 0f;

        // The first matching side decides the explosion. Leaving past the left edge gives a 90
        // degree angle at x = Left - 24. Anything not left, right or above falls to the bottom
        // case with angle 0.
        if (self.collisionRect.Right < rect.Left)
        {
          angle = Geometry.Rad(90);
          pos.X = rect.Left - 24;
        }
        else if (self.collisionRect.Left > rect.Right)
        {
          angle = -Geometry.Rad(90);
          pos.X = rect.Right + 24;
        }
        else if (self.collisionRect.Bottom < rect.Top)
        {
          angle = Geometry.Rad(180);
          pos.Y = rect.Top - 26;
        }
        else
        {
          pos.Y = rect.Bottom + 24;
        }

        self.destroy();

        var sOptAnim = explosions.PlaceParticle(pos, self.Layer);
        
        if (sOptAnim.HasValue)
        {
          var anim = sOptAnim.Value;
          anim.self.angle = angle;
        }
      }

      CheckHeroDamage();
    }

    protected virtual void CheckHeroDamage()
    {
      if (self.CollidesWith(level.hero))
      {
        level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30);
      }
    }

    private void PlaceOrb(Orb orb, Vector2 velocity, TextureSprite leader)
    {
      // Adding 180 degrees points the sprite opposite its travel direction.
      orb.self.angle = Geometry.GetAngle(velocity) + Geometry.Rad(180);
      orb.SetVelocity(velocity);
      orb.leader = leader;
      orb.self.Alpha = 1;
      orb.self.MustGetAnimator<LightweightAnimator>().CurrentFrame = 0;
      level.AddToEnemyList(self);
    }

    public override void Requeue()
    {
      pool.Requeue(this);
      spawnTrailerDelay = 0;
    }

    ReuseSprite PremakeExplosions(Pool<ReuseSprite> pool)
    {
      var particle = new ReuseSprite(level, pool, "Effects\\OwlboyFight\\OwlOrbWallHit_57x57_strip13", 57, 57);
      // The origin sits near the horizontal middle of the 57-pixel frame and 3 pixels above its
      // bottom, so the angle set on exit rotates the effect about that point.
      particle.origin = new Vector2(27, 57 - 3);
      particle.AddAnimator(new LightweightAnimator(level, particle, 13, 0.07f, true, false));
      return particle;
    }

    /// <summary>
    /// A chasing orb that keeps its speed but turns its velocity toward its leader each update, and
    /// destroys itself once outside the view.
    /// </summary>
    private class Orb : Particle
    {
      public TextureSprite leader;
      private readonly Pool<Orb> pool;
      private bool hasAnim;

      public Orb(Level level, TextureSprite self, Pool<Orb> pool) : base(level, self)
      {
        this.pool = pool;
        self.UpdateOffscreen = true;
      }

      public void SetMaxFrames(int maxFrames)
      {
        // hasAnim makes this idempotent: the first call fixes the frame count, later calls do
        // nothing.
        if (!hasAnim)
        {
          hasAnim = true;
          self.AddAnimator(new LightweightAnimator(level, self, maxFrames, 0.06f, true, false));
        }
      }

      public override void Update(Sprite parent)
      {
        base.Update(parent);
        // Only the direction changes; speed is preserved. For example, speed 3 aimed at a leader
        // straight right becomes (3, 0).
        var speed = velocity.Length();
        var dir = Geometry.PointDirection(self.Pos, leader.Pos);
        velocity = Geometry.ToVector(speed, dir);
        self.angle = dir + Geometry.Rad(180);

        pos += velocity;
        UpdatePos();

        if (!self.IsInsideView(level))
          self.destroy();
      }

      public override void Requeue()
      {
        pool.Requeue(this);
      }
    }

    /// <summary>
    /// A trail puff whose velocity shrinks by 2 percent per update: a speed of 2 falls to about
    /// 1.34 after 20 updates.
    /// </summary>
    private class TrailParticle : Particle
    {
      private readonly Pool<TrailParticle> pool;

      public TrailParticle(Level level, TextureSprite self, Pool<TrailParticle> pool) : base(level, self)
      {
        this.pool = pool;
        self.UpdateOffscreen = true;
        self.AddAnimator(new LightweightAnimator(level, self, 6, 0.06f, true, false));
      }

      public override void Update(Sprite parent)
      {
        base.Update(parent);
        velocity *= 0.98f;
        UpdatePos();
      }

      public override void Reset()
      {
        base.Reset();
        // Pooled puffs restart their animation from the first frame on every reuse.
        self.MustGetAnimator<LightweightAnimator>().CurrentFrame = 0;
      }

      public override void Requeue()
      {
        pool.Requeue(this);
      }
    }
  }

  /// <summary>
  /// A rising puff. Each update adds a random jitter and 0.06 of upward pull, and alpha falls by
  /// 0.01, so a puff reset to alpha 1 is destroyed after 100 updates.
  /// </summary>
  class OBWhiteParticle : Particle
  {
    private readonly Pool<OBWhiteParticle> pool;

    public OBWhiteParticle(Level level, TextureSprite self, Pool<OBWhiteParticle> pool) : base(level, self)
    {
      this.pool = pool;
      self.UpdateOffscreen = true;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      velocity += Geometry.ToVector(Utility.Randomize(0.2f), Rad.Random);
      velocity.Y -= 0.06f;

      UpdatePos();

      self.Alpha -= 1 / 100.0f;

      if (self.Alpha <= 0)
        self.destroy();
    }

    public override void Reset()
    {
      base.Reset();
      velocity = Geometry.ToVector(2, Rad.Random);
      self.Alpha = 1;
    }

    public override void Requeue()
    {
      pool.Requeue(this);
    }
  }

  class HomingEnergyOrb : OBEnergyOrb
  {
    private readonly Pool<HomingEnergyOrb> pool;
    private readonly Pool<OBWhiteParticle> particles;

    /// <summary>
    /// Reflecting this orb also reflects other, so paired orbs turn together.
    /// </summary>
    public HomingEnergyOrb other;
    private Sprite target, owlboy;
    private Rad origAngle;

    public HomingEnergyOrb(Level level, TextureSprite self, Pool<HomingEnergyOrb> pool) : base(level, self)
    {
      this.pool = pool;

      particles = Pool.SharedAnims<OBWhiteParticle>("fireballparticles", level, 40,
          "white", 2, 2);
    }

    public override void LoadAdditionalContent()
    {
      base.LoadAdditionalContent();
      // Requires a stored sprite named "Owlboy"; the indexer lookup happens when content loads.
      owlboy = level.storedSprites["Owlboy"];
    }

    public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
    {
      base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

      // Only the hero spin attack reflects; other bullet types get just the base damage handling.
      switch (bullet.bulletType)
      {
        case BulletType.HeroSpinAttack:
          ReflectedByHero();
          break;
      }
    }

    public void ReflectedByHero()
    {
      level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, 1, 0.1f);
      level.cam.SetWildShake(6, 1 / 5.0f, 3);
      target = owlboy;
      var angle = Geometry.PointDirection(self.Center, target.Center);
      // Speed is kept and only the heading is replaced, aiming from this orb's centre to the
      // Owlboy sprite's centre.
      velocity = Geometry.ToVector(velocity.Length(), angle);

      if (other != null)
        other.ReflectedByHero();
    }

    public override void Update(Sprite parent)
    {
      // Speed grows by 0.01 each update while the heading is kept.
      velocity = Geometry.ToVector(velocity.Length() + 0.01f, Geometry.GetAngle(velocity));

      var angleNow = new Rad(Geometry.GetAngle(velocity));

      // check to see if it's close to the angle it was given. If so it's going to the normal target, so update to new target location
      if (angleNow.CloseTo(origAngle, 0.9f))
      {
        var toThis = Rad.Direction(self.CenterPos, target.CenterPos);
        velocity = Geometry.ToVector(velocity.Length(), toThis);
      }

      self.angle = Geometry.GetAngle(velocity) + Geometry.Rad(180);

      // Only a reflected orb can hurt the Owlboy sprite; it is destroyed only when HurtEnemy
      // reports a hit.
      if (target == owlboy && self.CollidesWith(target))
      {
        var anim = owlboy.MustGetAnimator<OwlboyFight>();
        if (anim.HurtEnemy(1, "OBFireball", this))
        {
          level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, 0.4f, 0.1f);
          self.destroy();
        }
      }

      // The base update runs last, after steering, so movement, trails, the room-exit explosion
      // and CheckHeroDamage use this update's velocity.
      base.Update(parent);
    }

    protected override void CheckHeroDamage()
    {
      if (target == level.hero && self.CollidesWith(target))
      {
        var heroPlaying = level.heroMove.animator.AnimationPlaying;

        // Touching the hero during the melee animation reflects the orb and destroys it 50 delay
        // units later, instead of hurting the hero.
        if (heroPlaying == "melee")
        {
          target = owlboy;
          var angle = Geometry.PointDirection(self.Center, target.Center);
          velocity = Geometry.ToVector(velocity.Length(), angle);
          Delay(50, () => self.destroy());
        }
        else
        {
          base.CheckHeroDamage();
        }
      }
    }

    public void Launch(float force, Rad angle)
    {
      // Four white puffs burst at the launch point.
      for (int i = 0; i < 4; ++i)
        particles.PlaceParticle(self.Pos, self.Layer);
      
      Velocity = Geometry.ToVector(force, angle);
      // origAngle records the launch heading that Update compares against.
      origAngle = new Rad(Geometry.GetAngle(velocity));
      spawnTrailerDelay = 0;
      target = level.hero;
      level.AddToEnemyList(self);
    }

    public override void Requeue()
    {
      pool.Requeue(this);
    }
  }
}
