/*
 * A heavy TNT barrel that the hero can carry and throw. Fire lights its fuse, and when the fuse
 * runs out it explodes, hurting the hero and nearby shootable sprites. The constructor sets up
 * animations, collision and gravity, and adds the barrel to the level's pickup, enemy and
 * interactor lists. Each Update picks an animation for the thrown, carried, grounded or lit state,
 * makes the barrel solid again once it reaches a Y set by the dispenser, and calls Explode when
 * the fuse animation finishes. HurtEnemy lights the fuse through Ignite or explodes at once on a
 * crush, and bulletDamage knocks the barrel away on a hero spin attack.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// The code uses these animation indices: 0 while resting on the ground, 1 for the lit fuse, 2
    /// while thrown by the player and 3 while carried. Once index 1 is set, the state checks in
    /// Update no longer replace it, so a lit barrel keeps burning until it explodes.
    /// </summary>
    public class BarrelTNTPickup : PickUpItem, IShootable
    {
        public bool IgnoreAim { get { return false; } }

        private ShakerMovement shakeMove;
        /// <summary>
        /// Counts down in Update, and the shader effect stays on while the count is above zero, so
        /// a value of 7 shows the flash for 6 updates.
        /// </summary>
        private int flashDelay;
        /// <summary>
        /// The Y at which the barrel becomes solid again after SetLowestY turned its collisions
        /// off.
        /// </summary>
        private int collisionKickInY;
        private Pool<ReuseSprite> flameParticles;
        /// <summary>
        /// Set on every active Update to 32 pixels below the sprite's position, and returned by
        /// GrapplePoint.
        /// </summary>
        private Vector2 grapplePoint;

        public BarrelTNTPickup(Level level, TextureSprite self)
            : base(level, self, null, 0, 28, 30, false, 0)
        {
            CarryOffsetX = 0;
            CarryOffsetY = -28;

            // Building the barrel with this one texture name throws, so level data must use the
            // texture named in the message.
            if (self.Texture == "levels\\dungeonpirate\\spr_barreltnt_61x63")
            {
                throw new System.Exception("Please replace this texture with 'levels\\dungeonpirate\\tntbarrel\\spr_TNTBarrel_90x85' instead");
            }
            // The five animations below are defined in order, and their indices are the ones
            // Update, Ignite and HurtEnemy switch between.
            self.CreateAnimations(level, 5, true);
            self.DefineAnimation(1, -1, 0, 0.12f, -1);
            self.DefineAnimation(5, 2, 0, 0.1f, -1);
            self.DefineAnimation(4, 0, 0, 0.1f, -1);
            self.DefineAnimation(6, -1, 0, 0.24f, -1);
            self.DefineAnimation(2, 0, 0, 0.12f, -1);

            // The detectors are recomputed after the collision rectangle is set, so gravity tests
            // against the 54 by 54 box.
            self.SetCollisionDefinition(-25, 2, 54, 54);
            grav.RecalculateDetectors(self);
            self.SetOrigin(47, 30);

            if (self.spriteID.IsNull())
            {
                self.spriteID = "TNTBarrel" + GameInfo.UniqueSpriteId;
            }

            level.AddToPickupList(self);
            // Being in the enemy list is what lets enemySearcher return this barrel, so other
            // explosions and fire attacks can reach its HurtEnemy.
            level.AddToEnemyList(self);

            //----------------------
            IsThrowable = true;
            IsHeavy = true;

            SpeedMax = 7f;
            collisionEffect = CollisionEffectType.Heavy;
            collisionSound = "sndBoulderLand";
            IgnoreEnemyBounce = true;
            ResizeCollisions = true;
            AdjustAngleOnGrab = true;

            //-----------------
            grav.IgnoreCollisions = false;
            grav.PullDelay = grav.MaxPull = 0.3f;
            grav.MaxFallSpeed = 12;

            //----------------------
            flameParticles = level.sharedPools.Get("flameBurst", 25,
                level.effects.PremakeFlameBurst);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // This shader is what UseEffect switches on during the hit and ignition flash.
            self.Shader = new FullColorShader(_spriteHandler);
            self.Shader.LoadEffect();

            level.AddToInteractors(this);
        }

        public override Option<Vector2> GrapplePoint
        {
            get
            {
                return grapplePoint;
            }
        }

        /// <summary>
        /// The dispenser calls this on a new barrel. Collisions stay off while the barrel falls,
        /// and once its Y reaches the given value, Update makes it solid and moves it to the main
        /// sprite layer.
        /// </summary>
        public void SetLowestY(int y)
        {
            collisionKickInY = y;
            grav.IgnoreCollisions = true;//no clipping 
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                grapplePoint = new Vector2(self.X, self.Y + 32);
                // The carried and thrown animations apply only while the fuse is unlit, and the
                // thrown animation wins over the carried one.
                if (self.Animator.CurrentAnimation != 1)
                {
                    if (PlayerThrown)
                    {
                        self.Animator.setAnimation(2);
                    }
                    else if (isPickedUp)
                    {
                        self.Animator.setAnimation(3);
                    }

                }

                // Collision index 3 is the bottom side, as in CollisionEffect. Landing sets the
                // angle back to 0 and, unless the fuse is lit, sets the resting animation.
                if (grav.collision[3])
                {
                    if (self.Animator.CurrentAnimation != 1)
                    {
                        self.Animator.setAnimation(0);
                    }

                    self.angle = 0;
                }

                // Testing IgnoreCollisions first means the layer switch happens once, on the first
                // update at or below collisionKickInY.
                if (grav.IgnoreCollisions && self.Y >= collisionKickInY)//make solid
                {
                    grav.IgnoreCollisions = false;
                    self.Layer = level.spriteLayer;
                }

                // The fuse lasts as long as animation 1. The fuse sound is stopped before
                // exploding so it does not keep playing after the barrel is gone.
                if (self.Animator.CurrentAnimation == 1 &&
                    self.Animator.AnimationFinished)
                {
                    AudioManager.stopSound("sndFuseTimer");
                    Explode();
                }

                // The counter is decremented before the test, so when flashDelay is 1 the effect
                // turns off on this same update.
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.UseEffect = flashDelay > 0;
                }

                // While the barrel is in flight after a throw, every enemy it overlaps gets a
                // zero-damage "chestPickup" hit on each update of contact.
                if (PlayerThrown)
                {
                    FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);

                    foreach (Sprite s in closeSprites)
                    {
                        if (s.CollidesWith(self))
                        {
                            Option<BaseEnemyMovement> colEnemy = s.TryGetAnimator<BaseEnemyMovement>();
                            if (colEnemy.HasValue)
                            {
                                colEnemy.Value.HurtEnemy(0, "chestPickup", this);
                            }
                        }
                    }
                }
            }

            base.Update(parent);
        }

        private void Explode()
        {
            // The sound, camera shake and white screen flash come first, then the visual
            // explosions, then damage. The barrel is destroyed last, so self is still usable for
            // the distance checks.
            AudioManager.PlaySound("barrelTNTPickupExplode", "sndExplodeBig");//big explosion sound
            level.cam.SetWildShake(24, 0.25f);

            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.05f);

            // An invisible 32 by 32 sprite, placed 50 pixels below the barrel, carries the
            // CrossExplosionSequence animator.
            TextureSprite rect = TextureSprite.CreateSprite(_spriteHandler, "sprite",
                32, 32, self.X, self.Y + 50, self.Layer, true);
            rect.Visible = false;
            rect.AddAnimator(new CrossExplosionSequence(level, rect));

            SpriteList layer = self.Layer;
            // Five explosion effects form a plus shape: one at the centre and one 32 pixels to the
            // left, right, below and above.
            level.effects.CreateExplosionEffect(self.X, self.CenterY, layer);
            level.effects.CreateExplosionEffect(self.X - 32, self.CenterY, layer);
            level.effects.CreateExplosionEffect(self.X + 32, self.CenterY, layer);
            level.effects.CreateExplosionEffect(self.X, self.CenterY + 32, layer);
            level.effects.CreateExplosionEffect(self.X, self.CenterY - 32, layer);

            //hurt hero
            if (self.DistanceTo(level.hero) < 128)
            {
                level.heroMove.HurtPlayer(75, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit", false);
            }

            //hurt enemies
            FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);

            foreach (Sprite s in closeSprites)
            {
                if (s != self && self.DistanceTo(s) < 200)
                {
                    Option<IShootable> colEnemy = s.TryGetAnimator<IShootable>();
                    if (colEnemy.HasValue)
                    {
                        colEnemy.Value.HurtEnemy(1000, "explode", this);
                    }
                }
            }

            self.destroy();
        }

        public BulletCollisionType bulletCollision { get; private set; }
        /// <summary>
        /// Only a hero spin attack has an effect. The barrel flashes, shakes and is launched at 0.5
        /// speed: at 225 degrees, or 315 when the bullet's X is less than the barrel's. Other
        /// bullet types are ignored.
        /// </summary>
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (bullet != null)
            {
                BulletType type = bullet.GetBulletType;

                if (type == BulletType.HeroSpinAttack)
                {
                    float angle = 225;
                    if (bullet.self.X < self.X)
                    {
                        angle = 315;
                    }

                    flashDelay = 7;
                    shakeMove.SetShake(0, -3);
                    Launch(Geometry.Rad(angle), 0.5f);
                }
            }
        }

        /// <summary>
        /// "fireBlast" and "lighter" light the fuse unless it is already burning, and return true
        /// either way. "crush" explodes the barrel at once but returns false, as every other action
        /// does.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            if (action == "fireBlast" || action == "lighter")
            {
                if (self.Animator.CurrentAnimation != 1)
                {
                    Ignite();
                }
                return true;
            }
            else if (action == "crush")
            {
                Explode();
            }

            return false;
        }

        /// <summary>
        /// Sets the fuse animation, whose end in Update triggers Explode, and starts the fuse sound
        /// that Explode stops.
        /// </summary>
        private void Ignite()
        {
            self.Animator.setAnimation(1);
            AudioManager.PlaySound("barrelTNTPickupFuse", "sndFuseTimer");
            shakeMove.SetShake(0, -3);
            flashDelay = 7;

            // Each of the 15 rounds places one flame burst and one small smoke puff. Each position
            // is the centre plus an offset of (32, 16) or (32, 32) minus Utility.Randomize(64) on
            // each axis.
            for (int i = 0; i < 15; i++)
            {
                Vector2 pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 16 - Utility.Randomize(64));
                flameParticles.PlaceParticle(pos, self.Layer);
                pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 32 - Utility.Randomize(64));
                level.effects.CreateSmallSmoke(pos, self.Layer);
            }
        }

        /// <summary>
        /// Each side gets dust on that edge, a camera shake and the collision sound at -3. A bottom
        /// landing gets a stronger shake (9 instead of 6), the sound at 0 and a sprite shake. Any
        /// other direction value only gets the base effect.
        /// </summary>
        protected override void CollisionEffect(int direction)
        {
            switch (direction)
            {
                case 0://right
                    this.CreateLandingDust(self.collisionRect.Right, self.CenterY, Utility.ToRadians(270));
                    level.cam.SetWildShake(6, 0.5f);
                    AudioManager.PlaySound("barrelTNTPickupCollision", collisionSound, -3f);
                    break;
                case 2://left
                    this.CreateLandingDust(self.collisionRect.Left, self.CenterY, Utility.ToRadians(90));
                    level.cam.SetWildShake(6, 0.5f);
                    AudioManager.PlaySound("barrelTNTPickupCollision", collisionSound, -3f);
                    break;
                case 1://up
                    this.CreateLandingDust(self.CenterX, self.collisionRect.Top, Utility.ToRadians(180));
                    level.cam.SetWildShake(6, 0.5f);
                    AudioManager.PlaySound("barrelTNTPickupCollision", collisionSound, -3f);
                    break;
                case 3://bottom
                    this.CreateLandingDust(self.CenterX, self.collisionRect.Bottom, 0);
                    level.cam.SetWildShake(9, 0.5f);
                    AudioManager.PlaySound("barrelTNTPickupCollision", collisionSound, 0);
                    shakeMove.SetShake(0, -3);
                    break;
                default:
                    break;
            }

            base.CollisionEffect(direction);
        }
    }
}
