/*
 * Runs a throwable bomb pickup that explodes when it hits a wall, when a SpreadFireBullet hits it,
 * or when an enemy's HurtEnemy accepts the "TriggerBomb" action. Update checks these triggers
 * before the base pickup update. TryExplode is guarded by the exploding flag; it shakes the
 * camera, places a pooled explosion cloud and a ring of small blasts, then destroys the sprite.
 * OnDestroy gives the bomb back to its BombCreator. Place must be called when the bomb is reused,
 * so the thrown, bounced and exploding flags start clear.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Bomb : PickUpItem, IRecycler
    {
        private const int ExplosionRadius = 120;
        /// <summary>
        /// An explosion animation that hurts enemies within ExplosionRadius once, when its
        /// animation reaches frame 2; Reset makes it ready to hurt again.
        /// </summary>
        private class Explosion : SpriteAnimator, IResettable
        {
            private readonly LightweightAnimator anim;
            /// <summary>
            /// Set after the damage pass, so the pass runs once per play even if frame 2 is seen on
            /// more than one update.
            /// </summary>
            private bool hitStuff;

            public Explosion(Level level, TextureSprite self)
                : base(level, self)
            {
                self.origin = new Vector2(52, 78);
                self.zOrder = 10000000;
                self.SetScale(1.4f);
                anim = new LightweightAnimator(level, self, 18, 0.06f, true, false);
                self.AddAnimator(anim);
                Reset();
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (anim.CurrentFrame == 2 && !hitStuff)
                {
                    hitStuff = true;
                    // The inflated square only narrows the search, and the distance check below
                    // makes the area round. An enemy 120 px right and 120 px down, about 170 px
                    // away, is inside the square but is not hurt.
                    var detectRect = self.Pos.WithInflate(ExplosionRadius, ExplosionRadius);
                    var closeSprites = level.enemySearcher.GetCloseSprites(detectRect);
                    foreach (var s in closeSprites)
                    {
                        if (self.DistanceTo(s) < ExplosionRadius)
                        {
                            var es = s.TryGetAnimator<BaseEnemyMovement>();
                            if (es.HasValue)
                            {
                                var bem = es.Value;
                                bem.HurtEnemy(20, "explode", this);
                            }
                        }
                    }
                }
            }

            public void Reset()
            {
                hitStuff = false;
            }
        }

        private readonly Pool<ReuseSprite> explosions;
        private readonly BombCreator creator;
        private bool exploding;

        public Bomb(Level level, TextureSprite self, Gravity grav, BombCreator creator)
            : base(level, self, grav, 0, -20, 0, false, 0)
        {
            this.creator = creator;
            yOffsetOnPickup = 0;
            self.spriteID = GameInfo.UniqueSpriteId;
            SpeedMax = 10;
            throwable = true;
            grav.RecalculateDetectors(self, 0);
            // A pool of one explosion cloud per bomb. PlaceParticle returns an optional, so the
            // Explode call in TryExplode runs only when a cloud was available.
            explosions = Pool.Populate<SteambombExplosionMovement>(level, 1, "Effects\\explosionCloud_104x128_strip18", 104, 128);
        }

        /// <summary>
        /// Called when a bomb is reused: it rejoins the level's pickup list and clears the flags
        /// left set by a throw or an explosion.
        /// </summary>
        public void Place()
        {
            level.AddToPickupList(self);
            thrown = false;
            Bounced = false;
            exploding = false;
        }

        public override void Update(Sprite parent)
        {
            // A wall hit explodes the bomb even while it is held.
            if (collisionWithWall)
            {
                TryExplode();
            }
            if (!IsPickedUp)
            {
                // Only SpreadFireBullet shots set the bomb off; other overlapping bullets have no
                // effect.
                var bulletList = level.bulletList.Values;
                foreach (var s in bulletList)
                {
                    if (s.CollidesWith(self))
                    {
                        var bmq = s.TryGetAnimator<SpreadFireBullet>();
                        if (bmq.HasValue)
                        {
                            TryExplode();
                        }
                    }
                }
                if (collisionWithWall)
                {
                    TryExplode();
                }
                var closeSprites = level.enemySearcher.GetCloseSprites(self);
                foreach (var s in closeSprites)
                {
                    if (s.CollidesWith(self))
                    {
                        var es = s.MustGetAnimator<BaseEnemyMovement>();
                        // Damage 0 with "TriggerBomb" lets the enemy decide whether touching it
                        // sets the bomb off; only a true result explodes it.
                        var success = es.HurtEnemy(0, "TriggerBomb", this);
                        if (success)
                        {
                            TryExplode();
                        }
                    }
                }
            }
            base.Update(parent);
        }

        public void Requeue()
        {
            creator.Requeue(this);
        }

        /// <summary>
        /// Hands the bomb back to its creator after the base cleanup.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }

        private void TryExplode()
        {
            // Several triggers can fire in one update, and the flag lets only the first one
            // explode the bomb.
            if (!exploding)
            {
                exploding = true;
                level.cam.SetShakeAmount(5, 0.3f);
                var pos = self.Pos.WithOffset(0, 40);
                var newExplosion = explosions.PlaceParticle(pos, self.Layer);
                newExplosion.Try(p =>
                {
                    var expMovement = p.MustGetAnimator<SteambombExplosionMovement>();
                    expMovement.Explode(true, true);
                });

                // Ten small blasts at random angles, each 32 px plus Utility.Randomize(16f) from
                // the bomb.
                for (int i = 0; i < 10; i++)
                {
                    var randomOffset = GamedevUtility.Geometry.ToVector(
                        32 + Utility.Randomize(16f),
                        Geometry.Rad(Utility.Randomize(360f)));
                    var effectPos = self.Pos + randomOffset;
                    level.effects.CreateSmallExplosion(effectPos, self.Layer);
                }
                self.destroy();
                AudioManager.PlaySound("BombExplode", "sndExplosionSmall");
            }
        }
    }
}
