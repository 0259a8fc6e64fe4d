/*
 * A slime projectile. The constructor aims it at the hero with a random angle offset, places it 32
 * units along that heading plus a random scatter, plays a start sound, and attaches a frame
 * animation together with a LightweightAnimatorDestroyer for it. Each Update then moves it along
 * that fixed angle at a speed that falls by 0.2 per frame, and hurts the hero while the two
 * overlap.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AlgrossSpewThrow : SpriteAnimator
    {
        private Vector2 pos, velocity;

        private float speed;
        public AlgrossSpewThrow(Level level, TextureSprite self) : base(level, self)
        {
            this.pos = new Vector2(self.X, self.Y);
            // Starting speed is 12 plus a random part; at exactly 12, the 0.2 decrements in Update
            // bring it to about 0 after 60 frames.
            speed = 12 + Utility.Randomize(3);
            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();
            self.UpdateOffscreen = true;
            AudioManager.PlaySound("AlgrossSpewThrowStart", "bolt");
            var anima = new LightweightAnimator(level, self, 10, 0.1f + Utility.Randomize(0.02f), false);
            self.AddAnimator(anima);
            self.AddAnimator(new LightweightAnimatorDestroyer(level, self, anima, 10));
            self.angle = Geometry.PointDirection(self.Position, level.hero.Position);
            self.angle = self.angle + Geometry.Rad(5 - Utility.Randomize(10));
            this.velocity = Geometry.ToVector(32, self.angle);
            this.pos += this.velocity;
            pos.X += 16 - Utility.Randomize(32);
            pos.Y += 16 - Utility.Randomize(32);

            self.SetPosition(pos);
        }

        public override void Update(Sprite parent)
        {
            if(speed > 0)
            {
                speed-=0.2f;
            }
            this.velocity = Geometry.ToVector(speed, self.angle);
            this.pos += this.velocity;
            self.SetPosition(pos);

            if(self.CollidesWith(level.hero))
            {
                level.heroMove.HurtPlayer(1, true,false,true, 30, null, 30, 0, 0, 0, false);
            }
            base.Update(parent);
        }
    }
}
