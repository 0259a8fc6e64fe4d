/*
 * Controls a dropped coin that bounces as a physical particle under gravity and sparkles at random
 * intervals. It is collected when the hero's pickup rectangle or any gunner in the level touches
 * it. Collection plays a sound and an effect, credits the CoinMaker with the coin's value and
 * hides the coin. MustLandBeforePickup blocks collection until gravity reports a bottom contact,
 * and SetValue picks the look from the value 1, 2 or 5.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.ItemMovements
{
    public class Coin : SpriteAnimator, Owlboy.GameMovements.EnemyMovements.IResettable
    {
        private int coinValue = 1;

        private int magnetDelay;

        private float magnetFactor = 1f;

        private int glowTimer;

        private readonly ParticleMovement particleMovement;

        private readonly CoinMaker coinMaker;

        private readonly Gravity grav;

        private Vector2 magnetPos;

        private ICoinSpawner spawner;

        /// <summary>
        /// When true, CheckPickup returns early; Update clears it on the first bottom contact, and
        /// Reset clears it too.
        /// </summary>
        public bool MustLandBeforePickup;

        private bool isPickedUp;

        public Coin(Level level, TextureSprite self, CoinMaker coinMaker) : base(level, self)
        {
            self.TexRenderer.SetUseEffect(true);
            self.zOrder = int.MaxValue;
            self.setOriginMiddle();
            var halfWidth = self.Width / 2;
            var halfHeight = self.Height / 2;
            // The collision box is centred on the middle origin, with a small random vertical
            // shift from Utility.Randomize(2).
            self.SetCollisionDefinition(-halfWidth, -halfHeight + Utility.Randomize(2), self.Width, self.Height);
            self.zOrder = 1;
            particleMovement = EffectCreator.CreatePhysicalParticle(level, self, 2f, new Rad(0f), new Rad(0f), 4f);
            particleMovement.PlaySound = true;
            particleMovement.soundOnCollision = "seedDrop";
            particleMovement.rotateOnBounce = false;
            grav = particleMovement.grav;
            grav.MaxFallSpeed = 12f;
            grav.MaxPull = (grav.PullDelay = 0.25f);
            grav.ShadowRender = null;
            // The first sparkle comes 60 plus a random amount of up to 60 updates after creation;
            // later sparkles use 50 plus up to 20.
            glowTimer = 60 + Utility.Randomize(60);
            this.coinMaker = coinMaker;

            self.CreateAnimations(level, 3, true, null);
            self.DefineAnimation(8, -1, 0, 0.08f);
            self.DefineAnimation(12, -1, 0, 0.08f);
            self.DefineAnimation(14, -1, 0, 0.08f);
        }

        public void SetCoinSpawner(ICoinSpawner spawner)
        {
            this.spawner = spawner;
        }

        public void CreateGlowParticle(int pX, int pY)
        {
            coinMaker.glowParticles.PlaceParticle(pX, pY, self.Layer);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            glowTimer--;
            if (glowTimer <= 0)
            {
                glowTimer = 50 + Utility.Randomize(20);
                // The sparkle is placed at an offset of -8 plus a random value of up to 16 on each
                // axis, so it lands roughly within 8 pixels of the coin.
                var pX = self.X - 8 + Utility.Randomize(16);
                var pY = self.Y - 8 + Utility.Randomize(16);
                CreateGlowParticle(pX, pY);
            }
            if (grav.active && grav.CheckBottom(null))
            {
                MustLandBeforePickup = false;
                // On ground contact the coin is relaunched at 270 degrees with 60% of the current
                // gravity force, so a force of 5 gives a speed of 3.
                particleMovement.SetSpeed(Utility.Abs(grav.force) * 0.6f, Geometry.Rad(270f), 0.005f, 0f);
            }
            CheckPickup();
        }

        private void CheckPickup()
        {
            if (MustLandBeforePickup) return;

            // The hero is checked first; failing that, any gunner overlapping the coin also
            // collects it, and the coin's value is still credited through CoinMaker.
            if (self.CollidesWith(level.heroMove.PickupRect))
            {
                PickUp();
                return;
            }

            foreach (var enemy in level.gunnerList)
            {
                if (enemy.collisionRect.Intersects(self.collisionRect))
                {
                    PickUp();
                    return;
                }
            }
        }

        private void PickUp()
        {
            AudioManager.PlaySound("CoinGet", "ring_get");
            level.effects.CreateItemParticleEffect(self.X, self.Y);
            coinMaker.GetCoin(coinValue);
            magnetFactor = 1f;
            isPickedUp = true;
            // Deactivating stops Update from running the timer and pickup checks again, so the
            // coin is credited once.
            active = false;
            self.Visible = false;
        }

        public void SetSpeedAndAngle(float speed, float angle)
        {
            particleMovement.SetSpeed(speed, angle, 0.0025f, Utility.Randomize(16));
        }

        public void SetSpeed(float minSpeed = 3f, float randomSpeed = 2f)
        {
            // The launch angle is 230 plus a random value of up to 90 degrees.
            particleMovement.SetSpeed(minSpeed + Utility.Randomize(randomSpeed), Geometry.Rad(230 + Utility.Randomize(90)), 0.0025f, Utility.Randomize(16));
        }

        public void Reset()
        {
            magnetDelay = 15 + Utility.Randomize(10);
            magnetFactor = 1f;
            MustLandBeforePickup = false;
            particleMovement.SetSpeed(3f + Utility.Randomize(2f), Geometry.Rad(230 + Utility.Randomize(90)), 0.0025f, Utility.Randomize(16));
        }

        public void SetValue(int value)
        {
            coinValue = value;
            // Values 1, 2 and 5 map to animations 0, 1 and 2, which have 8, 12 and 14 frames; any
            // other value throws ArgumentException.
            switch (coinValue)
            {
                case 1:
                    self.Animator.setAnimation(0);
                    return;
                case 2:
                    self.Animator.setAnimation(1);
                    return;
                case 5:
                    self.Animator.setAnimation(2);
                    return;
                default:
                    throw new ArgumentException("Invalid value. Must be 1, 2 or 5");
            }
        }

        public bool IsPickedUp()
        {
            return isPickedUp;
        }

        public int GetCoinValue()
        {
            return coinValue;
        }
    }
}
