/*
 * Runs a heavy chest the hero can carry and throw; it also registers as an enemy so attacks and
 * enemy searches find it. When the player throws it, it breaks on the first enemy it overlaps,
 * hurts that enemy and scatters pooled wood debris built by PremakeWoodParticle. Landings raise
 * dust and shake the camera, and a bottom landing alerts pirate minions under it. Web pulls alert
 * nearby pirate minions too. A hero spin knocks it away from the attacker, while bullets do
 * nothing.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class ChestPickup : PickUpItem, IShootable
    {
        /// <summary>
        /// Up to 20 debris sprites, built by PremakeWoodParticle and reused by Destroy.
        /// </summary>
        private readonly Pool<ReuseSprite> woodDebris;

        private ShakerMovement shakeMove;

        /// <summary>
        /// Bullets pass through without interacting, and bulletDamage is empty.
        /// </summary>
        public BulletCollisionType bulletCollision
        {
            get { return BulletCollisionType.Nothing; }
        }

        public bool IgnoreAim
        {
            get { return false; }
        }

        /// <summary>
        /// Delegates with null args, which leaves gravity at the base class setting.
        /// </summary>
        public ChestPickup(Level level, TextureSprite self)
            : this(level, self, null)
        {
        }

        public ChestPickup(Level level, TextureSprite self, string[] args) : base(level, self, null, 1)
        {
            woodDebris = new Pool<ReuseSprite>(20, this.PremakeWoodParticle);

            // With the origin centered, the position moves by half the size so it refers to the
            // chest's middle. A flipped sprite moves left instead of right.
            self.setOriginMiddle();
            if (self.IsFlipped)
            {
                self.X -= self.Width / 2;
            }
            else
            {
                self.X += self.Width / 2;
            }
            self.Y += self.Height / 2;
            // Box relative to the centered origin: 40 wide and 30 tall, starting 20 left of and 10
            // above the center. Gravity detectors must be rebuilt after any change to it.
            self.SetCollisionDefinition(-20, -10, 40, 30);
            grav.RecalculateDetectors(self, 0);
            CarryOffsetY = -15;
            yOffsetOnPickup = 4;
            IsThrowable = true;
            IsHeavy = true;
            SpeedMax = 7f;
            collisionEffect = CollisionEffectType.None;
            collisionSound = "sndBoulderLand";
            EnemyDamage = 10;
            IgnoreEnemyBounce = true;
            ResizeCollisions = true;
            AdjustAngleOnGrab = true;

            // A generated id is used when the level supplied none, so every chest ends up with a
            // non-null id.
            if (self.spriteID.IsNull())
            {
                self.spriteID = "ChestPickup" + GameInfo.UniqueSpriteId;
            }

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            level.AddToPickupList(self);
            level.AddToEnemyList(self);

            // An args[0] of "true" turns gravity on, and any other value turns it off.
            if (args != null && args.Length != 0)
            {
                grav.active = args[0] == "true";
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Only a player throw breaks the chest. Each nearby enemy sprite that truly overlaps
            // and has a BaseEnemyMovement is hurt with zero damage and the "chestPickup" action,
            // and then the chest is destroyed.
            if (PlayerThrown)
            {
                var closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                foreach (var sprite in closeSprites)
                {
                    if (sprite.CollidesWith(self))
                    {
                        var baseMove = sprite.TryGetAnimator<BaseEnemyMovement>();
                        if (baseMove.HasValue)
                        {
                            baseMove.Value.HurtEnemy(0, "chestPickup", this);
                            Destroy();
                        }
                    }
                }
            }
            base.Update(parent);
        }

        public override void Drop(float angle, bool correctPlayerTop, float throwStrength = 1f, bool ignoreHero = false)
        {
            // The caller's ignoreHero is replaced with false when forwarded.
            base.Drop(angle, correctPlayerTop, throwStrength, false);
        }

        public override void WebPull(TwigWebAnchor web)
        {
            // Pirate minions within 350 pixels of the chest, among the sprites the enemy search
            // returns near it, are made to spot the chest.
            var closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
            foreach (var sprite in closeSprites)
            {
                var distance = Geometry.PointDistance(self.Pos, sprite.Pos);
                if (distance < 350)
                {
                    var pirate = sprite.TryGetAnimator<PirateMinionMovement>();
                    if (pirate.HasValue)
                    {
                        pirate.Value.Spot(self.Pos, this);
                    }
                }
            }

            base.WebPull(web);
        }

        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {
            // On a failed pickup, the layer and collision box stay as they were.
            var pickedUp = base.PickUpByHero(origCollisions, origIsCarrying);
            if (!pickedUp)
            {
                return false;
            }

            // While carried, the chest draws on the hero's layer one step in front of it. Its box
            // is 2 pixels shorter than the resting 30.
            self.Layer = level.hero.Layer;
            self.zOrder = level.hero.zOrder + 1;
            self.SetCollisionDefinition(-20, -10, 40, 28);
            grav.RecalculateDetectors(self, 0);

            return true;
        }

        protected override void CollisionEffect(int direction)
        {
            // Dust placement shows the directions: 0 is the right side, 1 the top, 2 the left side
            // and 3 the bottom. A bottom landing shakes harder (3 against 1) and plays louder (0
            // against -3).
            switch (direction)
            {
                case 0:
                    CreateLandingDust(self.collisionRect.Right, self.CenterY, Utility.ToRadians(270));
                    level.cam.SetWildShake(1, 0.25f, 3);
                    AudioManager.PlaySound("ChestPickupCollision", collisionSound, -3);
                    break;
                case 2:
                    CreateLandingDust(self.collisionRect.Left, self.CenterY, Utility.ToRadians(90));
                    level.cam.SetWildShake(1, 0.25f, 3);
                    AudioManager.PlaySound("ChestPickupCollision", collisionSound, -3);
                    break;
                case 1:
                    CreateLandingDust(self.CenterX, self.collisionRect.Top, Utility.ToRadians(180));
                    level.cam.SetWildShake(1, 0.25f, 3);
                    AudioManager.PlaySound("ChestPickupCollision", collisionSound, -3);
                    break;
                case 3:
                    CreateLandingDust(self.CenterX, self.collisionRect.Bottom, 0);
                    level.cam.SetWildShake(3, 0.5f, 3);
                    AudioManager.PlaySound("ChestPickupCollision", collisionSound, 0);
                    var closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                    foreach (var sprite in closeSprites)
                    {
                        bool attackEnemy = false;
                        // Only sprites with defined rectangles can be alerted, and the first
                        // rectangle that overlaps the chest is enough.
                        if (sprite.definedRectangles != null)
                        {
                            foreach (var rect in sprite.definedRectangles)
                            {
                                if (self.CollidesWith(rect))
                                {
                                    attackEnemy = true;
                                    break;
                                }
                            }
                        }
                        if (attackEnemy)
                        {
                            var pirate = sprite.TryGetAnimator<PirateMinionMovement>();
                            if (pirate.HasValue)
                            {
                                pirate.Value.Spot(self.Pos, this);
                            }
                        }
                    }
                    break;
            }
            // Any collision, including an unhandled direction, sets the chest upright before the
            // base handling runs.
            self.angle = 0;
            base.CollisionEffect(direction);
        }

        private void Destroy()
        {
            level.cam.SetWildShake(6, 0.5f, 3);
            AudioManager.PlaySound("ChestPickupDestroy", "sndCrack");
            AudioManager.PlaySound("ChestPickupDestroy", "sndExplosionSmall2");
            // Produces three dust bursts, then up to seven pooled debris sprites placed inside the
            // chest's bounds shrunk by 10 on each side.
            for (int i = 0; i < 3; i++)
            {
                level.effects.CreateDustEffect(self.X, self.Y, 40, self.Layer, 1, 1.5f);
            }

            for (int i = 0; i < 7; i++)
            {
                Option<ReuseSprite> optional = woodDebris.PlaceParticle(self.RealDestRect.WithInflate(-10, -10), self.Layer);
                // When the pool is empty, that piece is skipped.
                if (optional.HasValue)
                {
                    var reuse = optional.Value;
                    var par = reuse.MustGetAnimator<ParticleMovement>();
                    float rotateSpeed = Utility.Randomize(0.5f);
                    // Velocity is a speed of 2 plus Randomize(3) at 290 minus Randomize(40)
                    // degrees, plus a push of speed 3 in a random direction. The vertical part
                    // then loses 1 more.
                    Vector2 hvspeed = Geometry.ToVector(2.0f + Utility.Randomize(3.0f), Geometry.Rad(290 - Utility.Randomize(40)));
                    Vector2 randomSpeed = Geometry.ToVector(3.0f, Rad.Random);
                    hvspeed += randomSpeed;
                    par.hspeed = hvspeed.X;
                    par.vspeed = hvspeed.Y - 1f;
                    par.rotateSpeed = rotateSpeed;
                }
            }

            // Removed last, after the effects have read its position.
            self.destroy();
        }

        /// <summary>
        /// Pool factory that builds one debris sprite with a random wood image and a 10 by 10 box.
        /// The sprite gets gravity that bounces off the ground, spin and horizontal friction.
        /// </summary>
        private ReuseSprite PremakeWoodParticle(Pool<ReuseSprite> pool)
        {
            var spriteCreateInfo = Sprites.WoodDebris.GetRandomItem();
            var sprite = new ReuseSprite(level, pool, spriteCreateInfo);

            sprite.X = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
            sprite.Y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);

            sprite.SetCollisionDefinition(-5, -5, 10, 10);
            // int.MinValue puts debris behind everything else in its layer order.
            sprite.zOrder = int.MinValue;

            var animator = new ParticleMovement(level, sprite);

            animator.bounceFromGround = true;
            animator.grav.active = true;
            animator.grav.PullDelay = animator.grav.MaxPull = .12f;
            // The fall force starts from the new animator's current vspeed.
            animator.grav.force = animator.vspeed;
            animator.grav.FloatingPointPrecision = true;
            animator.grav.Bounce = true;
            animator.grav.RecalculateDetectors(sprite, 0);

            animator.rotateSpeed = -10 + Utility.Randomize(20f);
            animator.frictionX = 0.02f;
            sprite.AddAnimator(animator);

            // After 90 plus Randomize(30) steps the sprite fades by 0.01 alpha per step. A fully
            // opaque piece therefore needs 100 more steps to vanish.
            var fade = new FadeOutAndDestroy(level, sprite, alphaPerStep: 0.01F);
            fade.delaySteps = 90 + Utility.Randomize(30);
            sprite.AddAnimator(fade);

            return sprite;
        }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) //override from IShootable
        {
            //does nothing, dont even bother
        }

        public bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement) //override from IShootable
        {
            // A hero spin launches the chest away from the attacker at half strength: 225 degrees
            // when the attacker is to the right, otherwise 315. Example: an attacker at X 300 and
            // a chest at X 200 give 225.
            if (action == "heroSpin")
            {
                AudioManager.PlaySound("HitChest", "break");
                shakeMove.SetShake(3, 3);
                if (otherMovement.self.X > self.X)
                {
                    Launch(Geometry.Rad(225), 0.5f);
                }
                else
                {
                    Launch(Geometry.Rad(315), 0.5f);
                }
                return true;
            }
            else if (action == "twigWeb")
            {
                AudioManager.PlaySound("TwigHandleHit", "click");
                shakeMove.SetShake(2, 2);
                return true;
            }
            return false;
        }
    }
}
