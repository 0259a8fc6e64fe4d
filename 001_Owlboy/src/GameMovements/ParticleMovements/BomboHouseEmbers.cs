/*
 * Emits steam clouds from a sprite that stays hidden and idle until AirBlast is called. AirBlast
 * releases a burst of five clouds and activates the emitter, which then adds one cloud every 60
 * frames, starting on its first active frame.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class BomboHouseEmbers : SpriteAnimator
    {
        private int timer;

        public BomboHouseEmbers(Level level, TextureSprite self) : base(level, self)
        {
            active = false;
        }

        public void AirBlast()
        {
            for (int i = 0; i < 5; i++)
            {
                CreateSteamParticle();
            }
            this.active = true;
            this.self.Visible = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (timer % 60 == 0)
            {
                CreateSteamParticle();
            }

            timer++;
        }
        private void CreateSteamParticle()
        {
            TextureSprite tSprite = new TextureSprite(_spriteHandler, "Levels\\Level2\\wind-clouds", 32, 32);
            TextureSpriteRenderer renderer = (TextureSpriteRenderer) tSprite.SpriteRenderer;
            // Picks one of the texture's rows at random, each Height pixels tall.
            renderer.SetSourceRectY(tSprite.Height * Utility.Randomize(2));
            tSprite.LoadTexture();
            tSprite.setOriginMiddle();
            // X is spread around self.X by the difference of two random half-width offsets. The
            // movement below gets its own independent draw.
            tSprite.X = self.X + Utility.Randomize(self.Width / 2) - Utility.Randomize(self.Width / 2);
            tSprite.Y = self.Y - 13; 
            tSprite.Alpha = 0.0f;

            WindParticleMovement movement = new WindParticleMovement(this.level.sprites, this.level.obstacleList, 0, 1);
            movement.Reset(0, -0.2f, self.X + Utility.Randomize(self.Width / 2) - Utility.Randomize(self.Width / 2), self.Y - 13);
            // Runs one update before attaching, so the sprite takes the reset position at once.
            movement.Update(tSprite);
            tSprite.AddAnimator(movement);

            tSprite.AddToLayer(level, "aboveLayer");
        }
    }
}
