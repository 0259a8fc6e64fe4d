/*
 * Spins a display blade up from rest once the hero touches its first defined rectangle. Each frame
 * the turn speed steps by 0.001 radians toward 0.22, and Done reports true through IDone once the
 * target is reached. Past 0.1 radians per frame, the blade randomly sheds black pixel particles
 * from its rim.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HazardBladeDemonstration : SpriteAnimator, IDone
    {
        public bool Done => done;

        private bool done;
        private bool started;
        private Rad spinSpeed;
        private Rad targetSpeed;
        private Rad speedUp;

        public HazardBladeDemonstration(Level level, TextureSprite self) : base(level, self)
        {
            targetSpeed = new Rad(0.22f);
            speedUp = new Rad(0.001f);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            

            if (!started)
            {
                TextureSprite hero = level.hero;
                if (hero.CollidesWith(self.definedRectangles[0]))
                {
                    started = true;
                }
            }
            else
            {
                // Particles appear once the speed passes 0.1, about 100 frames in if each step
                // adds 0.001, on frames whose Randomize(1f) roll is below 0.09; they spawn half a
                // width from the center at 210 degrees and fly off 90 degrees from that.
                if (spinSpeed > new Rad(0.1f) && Utility.Randomize(1f) < 0.09f)
                {
                    Rad spawnDir = Rad.FromDeg(210);
                    Vector2 offs = Geometry.ToVector(self.Width / 2, spawnDir);
                    Point spawnPos = GamedevUtility.Utility.AsPoint(self.Pos + offs);

                    level.effects.CreatePixelParticleEffect(spawnPos.X, spawnPos.Y, 1, (float) (spawnDir  + new Rad(90)), 10f, 0, Parse.AsList<Color>(Color.Black), 4f, 9f, 0.02f, 0.025f, 0.12f);
                }

                // Going from 0 to 0.22 at 0.001 per step takes 220 frames; done is set on the
                // frame the speed equals the target and stays set.
                spinSpeed = spinSpeed.StepTowards(speedUp, targetSpeed);
                float rot = self.angle;
                rot += (float) spinSpeed;
                self.UnsafeSetAngle(rot);
                if (spinSpeed == targetSpeed)
                {
                    this.done = true;
                }
            }
        }
    }
}
