/*
 * Animates a coin that has just been earned. It rises 64 pixels from where it spawned, slows its
 * animation to a stop and fades out. When it is fully transparent it credits its value to the
 * CoinMaker and destroys itself. While visible it drops glow particles at intervals through the
 * CoinMaker's particle system.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    public class CoinAppear : SpriteAnimator, IResettable
    {
        private int coinValue;
        private int glowTimer;
        private int pickupTimer;
        private float appearFactor;
        private CoinMaker coinMaker;
        private Vector2 origPos;
        private Vector2 pos;
        private Owlboy.ScreenManagement.Animators.LightweightAnimator anim;

        public CoinAppear(Level level, TextureSprite self, CoinMaker coinMaker, int coinValue) : base(level, self)
        {
            self.TexRenderer.SetUseEffect(true);
            self.zOrder = int.MaxValue;
            self.setOriginMiddle();
            // The first glow appears after 60 updates plus Randomize(60); later glows use the
            // shorter interval set in Update.
            glowTimer = 60 + GamedevUtility.Utility.Randomize(60);
            this.coinValue = coinValue;
            this.coinMaker = coinMaker;
            pos = self.Pos;
            // origPos stays fixed, so each update places the coin at an eased offset from the
            // spawn point instead of adding to its last position.
            origPos = pos;
            anim = new Owlboy.ScreenManagement.Animators.LightweightAnimator(level, self, 12, 0.08f, false, true);
            self.AddAnimator(anim);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!active)
            {
                return;
            }

            if(appearFactor < 1f)
            {
                // appearFactor grows by 0.05 per update, so the rise takes about 20 updates; the
                // eased offset runs from 0 to -64, which moves the coin upward.
                appearFactor += 0.05f;
                float y = Tween.ByFunction(0f, -64f, appearFactor, Tween.EaseOutSine);
                pos.X = origPos.X;
                pos.Y = origPos.Y + y;
                self.SetPosition(pos);
            }

            if(anim.Speed > 0f)
            {
                // The animation slows by 0.05 per update and is clamped at zero so the speed never
                // goes negative.
                anim.Speed -= 0.05f;

                if(anim.Speed <= 0f)
                {
                    anim.Speed = 0f;
                }
            }

            // From full opacity of 1, losing 0.025 per update empties alpha in 40 updates, and
            // that ends the coin through PickUp.
            self.Alpha -= 0.025f;

            if(self.Alpha <= 0f)
            {
                PickUp();
            }

            glowTimer--;

            if(glowTimer <= 0)
            {
                // Later glows come every 50 plus Randomize(20) updates, at a random point within
                // 16 pixels around the coin's position.
                glowTimer = 50 + GamedevUtility.Utility.Randomize(20);
                int particleX = self.X - 8 + GamedevUtility.Utility.Randomize(16);
                int particleY = self.Y - 8 + GamedevUtility.Utility.Randomize(16);
                coinMaker.glowParticles.PlaceParticle(particleX, particleY, self.Layer);
            }
        }

        private void PickUp()
        {
            Owlboy.ScreenManagement.AudioManager.PlaySound("CoinGet", "ring_get");
            level.effects.CreateItemParticleEffect(self.X, self.Y);
            // The amount passed to the constructor is credited to the CoinMaker before the sprite
            // is destroyed.
            coinMaker.GetCoin(coinValue);
            self.destroy();
        }

        public void Reset()
        {
        }
    }
}
