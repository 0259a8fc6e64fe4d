/*
 * Plays out the Rasta pirate's end in the maelstrom chase. Once active, it shows the fall or
 * defeat animation while gravity is on. Otherwise it plays up to three effects, each started when
 * its Start method seeds a ratio above zero: a 30 px rise, a pulsing growth to 1.3 scale, and a
 * fade to white through a blend shader. Explode then scatters metal debris, whose pool the
 * constructor prepares, and destroys the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RastaPirateMolstromChase : RastaPirateBase
    {
        private readonly BlendColorShader shader;
        private int floatStartY;
        private int floatTargetY;
        private float growthRatio;
        private float whiteRatio;
        private float floatRatio;
        private float pulseStep;

        public RastaPirateMolstromChase(Level level, TextureSprite self) : base(level, self)
        {
            this.shader = new BlendColorShader(_spriteHandler, Color.White);
            self.Shader = shader;

            level.effects.PrepareMetalDebris(50);
        }

        public Gravity Gravity => gravity;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;


            // Update falling animations
            if (gravity.active)
            {
                // While gravity is on, the float tween is skipped, which is why StartFloating
                // switches gravity off.
                anims.PlayAnimation(gravity.CheckBottom() ? "defeat" : "fall");
            }
            else if (floatRatio > 0.0f)
            {
                // The ratio climbs 0.01 per update, so the rise takes about 100 updates and then
                // keeps Y pinned at the target.
                self.Y = (int)Movements.Tween.ByFunction(floatStartY, floatTargetY, floatRatio, Movements.Tween.EaseOutSine);
                floatRatio = floatRatio.StepTowards(0.01f, 1);
            }

            // Update growth animation
            if (growthRatio > 0.0f)
            {
                float scale = Movements.Tween.ByFunction(1f, 1.3f, growthRatio, Movements.Tween.EaseOutSine);
                // Only the negative half of the sine is used, so the pulse can only shrink the
                // sprite, by up to 0.1 below the growth scale; that scale takes about 1000 updates
                // to reach 1.3.
                float pulse = GamedevUtility.Utility.Min(Geometry.Sin(pulseStep), 0) * 0.1f;
                self.SetScale(scale + pulse);
                pulseStep += 0.02f;
                growthRatio = growthRatio.StepTowards(0.001f, 1);
            }

            // Update whitening animation
            if (whiteRatio > 0.0f)
            {
                // Alpha reaches 1 after about 100 updates and then stays there, with the effect
                // left on.
                float alpha = Movements.Tween.ByFunction(0.0f, 1f, whiteRatio, Movements.Tween.EaseOutSine);
                shader.Alpha = alpha;
                self.UseEffect = true;
                whiteRatio = whiteRatio.StepTowards(0.01f, 1);
            }
        }

        public void Explode()
        {
            Point pos = new Point(this.self.Position.X, this.self.Position.Y - 50);
            level.effects.CreateMetalDebrisCircle(pos.X, pos.Y, this.self.Layer!, amount: 15, radius: 30, baseSpeed: 5, speedOffset: 2);
            level.effects.CreateExplosionCloud(pos.AsVector2(), this.self.Layer!);

            level.cam.SetWildShake(6, 0.02f, 3);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.02f);

            this.self.destroy();
        }

        public void StartFloating()
        {
            // A tiny positive value is enough to switch the float on in Update; Y is captured here
            // as the start.
            floatRatio += 0.0001f;
            floatStartY = self.Y;
            floatTargetY = self.Y - 30;
            gravity.active = false;

            anims.PlayAnimation("hurt");
        }

        public void StartGrowth()
        {
            growthRatio += 0.0001f;
        }

        public void StartWhitening()
        {
            whiteRatio += 0.0001f;
        }
    }
}
