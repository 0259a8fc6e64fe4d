/*
 * Drives a pole whose linked part sprites scroll their texture in a 28-pixel loop every frame.
 * Once Break is called, it runs a chain of small explosions up a defined rectangle, and a final
 * flash then destroys the pole and every part. Break only arms a countdown and Update does the
 * timed work. Exploded turns true once the pole sprite is marked for deletion.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using System.Collections.Generic;
    using System.Linq;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    using GamedevUtility;

    using Microsoft.Xna.Framework;

    public class BreakingElevatorPole : SpriteAnimator
    {
        private readonly List<TextureSprite> poleParts;
        private readonly Rectangle explodeRect;

        public float velocityY;

        private float y;
        private float ratio;
        private int delay;
        public BreakingElevatorPole(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            this.explodeRect = self.definedRectangles[0];
            var list = args.GetNameRange();

            // Each name in the argument range must be a stored sprite that is a TextureSprite, or
            // the cast fails. UpdateOffscreen keeps the parts scrolling while they are off camera.
            this.poleParts = list.Select(s => (TextureSprite)level.storedSprites[s]).ToList();
            foreach (var part in this.poleParts)
                part.UpdateOffscreen = true;
        }

        public void Break()
        {
            this.delay = 20;
        }

        public bool Exploded { get { return this.self.ShouldDelete(); } }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            this.velocityY = 4;
            this.y += velocityY;

            // y grows by 4 each frame, so the offset runs 0, -4 … -24 and then wraps. For example,
            // y = 32 gives 32 % 28 = 4, an offset of -4.
            int Offset = (int)-(y % 28);
            foreach (var part in poleParts)
                part.SetSourceRectY(Offset);

            if(this.delay > 0)
            {
                delay--;
                if(delay <= 0)
                {
                    // After the first 20-frame wait, steps come every 5 frames and ratio rises
                    // 0.05 each time. Explosions therefore start near the bottom of the rectangle
                    // (ratio 0.05 places one at 95% of its height) and climb toward its top.
                    // Between ratio 1 and 1.5 nothing fires, which leaves a pause before the final
                    // blast.
                    delay = 5;
                    this.ratio += 0.05f;
                    if (0 < this.ratio && this.ratio < 1)
                    {
                        var r = explodeRect;
                        var height = r.Height * (1 - ratio);
                        var explodePos = new Vector2(r.X + Utility.Randomize(r.Width), r.Y + height);
                        AudioManager.PlaySound("breakingElevatorPoleExplode", "sndExplosionSmall2");
                        level.effects.CreateSmallExplosion(explodePos, self.Layer);
                        level.cam.SetWildShake(4, 0.2f);
                    }
                    else if(this.ratio > 1.5f)
                    {
                        level.cam.SetWildShake(8, 0.2f);
                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.2f);
                        self.destroy();
                        foreach (var part in poleParts)
                            part.destroy();
                    }
                }
            }
        }
    }
}
