/*
 * Runs a pooled, fast projectile that knocks out the hero and also damages enemies it overlaps.
 * Place readies a reused bullet at the sprite's position and restores its collision delay.
 * SetAngle sets its heading, and Update moves it each tick and, once the delay runs out, damages
 * an overlapping shootable. Leaving the view destroys it, and OnDestroy hands it back to its pool.
 * Rubble pieces come from a shared, recoloured pool.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System.Collections.Generic;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class SuperBullet : BaseEnemyMovement, IRecycler
  {
    private readonly Pool<SuperBullet> pool;

    private readonly Pool<ReuseSprite> rubble;

    private Vector2 pos;

    private Vector2 velocity;

    private int colDelay;

    private int origColDelay;

    public SuperBullet(Level level, TextureSprite self, Pool<SuperBullet> pool) : base(level, self)
    {
      this.pool = pool;

      rubble = level.sharedPools.Get("superBulletRubble", 80, CreateRubble);

      velocity = new Vector2(Speed, 0);

      self.setOriginMidRight();

      self.SetCollisionDefinition(-4, -4, 8, 8);

      self.spriteID = "SuperBullet" + GameInfo.UniqueSpriteId;

      Speed = 18;

      enemyDamage = 20;

      KnockOutHero = true;
    }

    public void SetAngle(Rad angle)
    {
      // Velocity is rebuilt from the current Speed, so Speed has to be set before SetAngle;
      // SuperGunPirate sets 22 when it builds each bullet.
      velocity = Geometry.ToVector(Speed, angle);

      self.angle = (float)angle;
    }

    /// <summary>
    /// Setting ColDelay also stores the value that Place restores, so every reuse of the bullet
    /// starts with the same grace period before it can hit anything.
    /// </summary>
    public int ColDelay
    {
      get
      {
        return colDelay;
      }

      set
      {
        colDelay = value;

        origColDelay = value;
      }
    }

    public float Speed { get; set; }

    public override void Update(Sprite parent)
    {
      pos += velocity;

      self.SetPosition(pos);

      if (colDelay > 0)
      {
        colDelay--;
      }
      else
      {
        // Targets come from the level's enemy searcher, and only a sprite with an IShootable
        // animator takes damage.
        var collidingSprite = level.enemySearcher.FindCollidingSprite(self);

        if (collidingSprite.HasValue)
        {
          var ani = collidingSprite.Value.TryGetAnimator<IShootable>();

          if (ani.HasValue)
          {
            var s = ani.Value;

            // HurtEnemy is tried first. If it returns false, damage falls back to bulletDamage
            // with a new BulletMovement of power 20.
            var hurt = s.HurtEnemy(25, "SuperPirateBullet", this);

            if (!hurt)
            {
              var bm = new BulletMovements.BulletMovement(level, self, BulletType.None);

              bm.powerValue = 20;

              s.bulletDamage(bm, self, 20, false);
            }
          }
        }
      }
      
      // Nothing above stops the bullet when it hits; it is removed here only after it leaves the
      // view.
      if (!self.IsInsideView(level))
      {
        self.destroy();
      }
    }

    public override void OnDestroy(Sprite parent)
    {
      base.OnDestroy(parent);

      // Requeue hands the bullet back to its pool so a later Place can reuse it.
      Requeue();

      AudioManager.PlaySound("SuperBulletExplode", "sndExplosionSmall2");
    }

    /// <summary>
    /// Throws four rubble pieces roughly opposite the bullet's heading, each moving away along its
    /// own random angle, and shakes the camera.
    /// </summary>
    private void Impact()
    {
      level.cam.SetWildShake(3, 0.3f, 3);

      for(var i = 0; i < 4; i++)
      {
        var spd = 24 + Utility.Randomize(16);

        var angle = self.angle + Utility.ToRadians(180)  + Geometry.Rad(35 - Utility.Randomize(70));

        var pos = self.Pos + Geometry.ToVector(spd, angle);

        var rub = rubble.PlaceParticle(pos.X, pos.Y, self.Layer);

        if (rub.HasValue)
        {
          var r = rub.Value;

          var rubbleVelocity = Geometry.ToVector(2 + Utility.Randomize(5f), angle);

          var m = r.MustGetAnimator<ParticleMovement>();

          m.rotateSpeed = -10f + Utility.Randomize(20f);

          m.hspeed = rubbleVelocity.X;

          m.vspeed = rubbleVelocity.Y;

          m.grav.force = m.vspeed;
        }
      }
    }

    public void Requeue()
    {
      pool.Requeue(this);
    }

    public void Place()
    {
      pos = self.Pos;

      colDelay = origColDelay;

      level.AddToEnemyList(self);
    }

    private ReuseSprite CreateRubble(Pool<ReuseSprite> pool)
    {
      var result = new ReuseSprite(level, pool, "Levels\\Dungeon1\\_Pillars\\rubbleType1_19x19_strip2", 19, 19);
      result.setOriginMiddle();
      result.SetCollisionDefinition(-6, -6, 12, 12);

      result.spriteID = "RubbleSprite" + GameInfo.UniqueSpriteId;

      // FromColors and ToColors each list seven colours, kept in the same order.
      var cs = new ColorSwap("lol");

      cs.FromColors = new List<Color> {
        new Color(69, 41, 43),
        new Color(71, 73, 88),
        new Color(103, 140, 150),
        new Color(87, 102, 119),
        new Color(24, 22, 20),
        new Color(153, 145, 174),
        new Color(174, 171, 164)
      };

      cs.ToColors = new List<Color> {
        new Color(41, 54, 69),
        new Color(88, 71, 71),
        new Color(150, 104, 104),
        new Color(119, 88, 88),
        new Color(20, 20, 24),
        new Color(174, 146, 146),
        new Color(168, 164, 174)
      };

      var count = level.ColorSwaps.Count;

      // The swap is added to the level's list before the sprite is recoloured with it.
      level.ColorSwaps.Add(cs);

      result.Recolor(cs);

      // About half the pieces show the strip's second 19x19 frame instead of the first.
      if (Utility.Randomize(1f) >= 0.5f)
      {
        result.SetSourceRect(19, 0, 19, 19);
      }

      var m = new ParticleMovement(level, result, true);

      m.bounceFromGround = true;
      m.grav.active = true;
      m.grav.PullDelay = m.grav.MaxPull = 0.3f;
      m.grav.FloatingPointPrecision = true;
      m.grav.Bounce = true;
      m.grav.RecalculateDetectors(result);
      m.IgnoreObstacles = true;
      m.frictionX = 0.02f;
      m.PlaySound = false;

      result.AddAnimator(m);
      // Each piece fades out after 180 delay steps and is also given a DeleteOffScreen animator.
      result.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.05f, result) { delaySteps = 180 });
      result.AddAnimator(new DeleteOffScreen(level, self));

      return result;
    }
  }
}
