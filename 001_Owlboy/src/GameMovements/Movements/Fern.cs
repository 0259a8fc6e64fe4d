/*
 * Makes a destructible fern that only Geddy bullets affect, plus the pooled leaf particles it
 * scatters when destroyed. A hit shakes the fern, sets a flash countdown that Update turns into
 * the white shader effect, and lowers hp. At zero hp it places up to eight leaves from the shared
 * pool, launches each one outward, and destroys the fern. Each leaf falls under capped gravity,
 * spins, and fades out once its delay runs down.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class Fern : SpriteAnimator, IShootable
    {
        protected ShakerMovement shakeMove;
        /// <summary>
        /// Requested from the level's shared pools under the name "fernLeaves", with a size of 16
        /// and the effects' fern-leaf premake method.
        /// </summary>
        protected Pool<ReuseSprite> leafParticles;
        /// <summary>
        /// Ticks of white flash left; Update keeps UseEffect on while this is above zero.
        /// </summary>
        int flashDelay;
        public bool IgnoreAim => true;
        int hp = 2;
        public Fern(Level level, TextureSprite self) : base(level, self)
        {
            // Overrides the field's starting value, so a single Geddy bullet destroys the fern.
            hp = 1;
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            leafParticles = level.sharedPools.Get("fernLeaves", 16, level.effects.PremakeFernLeaf);
            // Ferns placed without an id get a unique "fern"-prefixed one.
            if (self.spriteID.IsNull())
                self.spriteID = "fern" + GameInfo.UniqueSpriteId;
            self.AddToEnemyList(level);
            bulletCollision = BulletCollisionType.Destroy;
            // A flipped sprite's collision box starts one width to the left of its position, so it
            // covers the mirrored image.
            if (self.IsFlipped)
                self.SetCollisionDefinition(-self.RealDestRect.Width, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            else
                self.SetCollisionDefinition(0, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            // Solid white shader; UseEffect switches it on only during the hit flash.
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();
        }
        public override void Update(Sprite parent)
        {
            // After flashDelay is set to 7, the effect stays on for the next six updates (6 down
            // to 1) and goes off on the seventh, when the count reaches 0.
            if (flashDelay > 0)
            {
                flashDelay--;
                self.UseEffect = flashDelay > 0;
            }
            base.Update(parent);
        }
        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Hits with no bullet object are ignored.
            if (bullet == null)
                return;
            BulletType type = bullet.bulletType;
            // Only GeddyBullet does anything; every other bullet type leaves the fern untouched.
            switch (type)
            {
                case BulletType.GeddyBullet:
                    shakeMove.SetShakeAmount(3, 0);
                    flashDelay = 7;
                    hp--;
                    if (hp <= 0)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            // The same angle is used for the spawn offset and the launch velocity,
                            // so each leaf flies out along the line it was placed on.
                            float angle = Geometry.Rad(225 + Utility.Randomize(90));
                            var pos = self.CenterPos + Geometry.ToVector(Utility.Randomize(8f), angle);
                            var particle = leafParticles.PlaceParticle(pos, self.Layer);
                            // A leaf is skipped when PlaceParticle returns no value.
                            if (particle.HasValue)
                            {
                                var movement = particle.Value.MustGetAnimator<FernLeaf>();
                                movement.SetVelocity(3 + Utility.Randomize(1f), angle);
                            }
                        }
                        self.destroy();
                    }
                    break;
            }
        }
        /// <summary>
        /// Never hurts the fern and reports false; damage only comes through bulletDamage.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
    }
    public class FernLeaf : SpriteAnimator, IResettable
    {
        LightweightAnimator anim;
        float rotateSpeed;
        float fadeSpeed;
        Vector2 velocity;
        Vector2 pos;
        int fadeTimer;
        public FernLeaf(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            // Eight-frame animation whose speed is randomized per leaf, so the leaves do not flap
            // in step.
            anim = new LightweightAnimator(level, self, 8, 0.16f + Utility.Randomize(0.04f), false, true);
            self.AddAnimator(anim);
        }
        public override void Update(Sprite parent)
        {
            self.angle += rotateSpeed;
            // Adds 0.2 per tick while the fall speed is below 6, so the cap can be slightly
            // exceeded: 5.9 becomes 6.1 and then stays there.
            if (velocity.Y < 6f)
                velocity.Y += 0.2f;
            // Position is kept as a float vector separately from the sprite, so sub-pixel
            // velocities add up over frames.
            pos += velocity;
            self.SetPosition(pos);
            // The leaf holds full alpha until fadeTimer runs out; after that, a fadeSpeed of 0.05
            // takes alpha from 1 to 0 in 20 ticks, and the leaf is destroyed.
            if (fadeTimer > 0)
            {
                fadeTimer--;
            }
            else
            {
                self.Alpha -= fadeSpeed;
                if (self.Alpha <= 0)
                {
                    self.destroy();
                }
            }
        }
        public void SetVelocity(float speed, float angle)
        {
            velocity = Geometry.ToVector(speed, angle);
        }
        public void Reset()
        {
            // Takes the sprite's current position as the start point, so the sprite must already
            // be placed when Reset runs, or Update moves it back to the old spot.
            pos = self.Pos;
            fadeTimer = 15 + Utility.Randomize(5);
            fadeSpeed = 0.05f + Utility.Randomize(0.025f);
            self.Alpha = 1;
            self.angle = Geometry.Rad(Utility.Randomize(360));
            rotateSpeed = Geometry.Rad(3f + Utility.Randomize(3f));
            // Roughly half the leaves spin the other way.
            if (Utility.Randomize(100) < 50)
                rotateSpeed = -rotateSpeed;
        }
    }
}
