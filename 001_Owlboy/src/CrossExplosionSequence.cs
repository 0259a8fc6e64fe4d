/*
 * Plays a growing cross of small explosions around its sprite, then destroys the sprite. The
 * constructor scatters ten explosions at offsets built from Utility.Randomize. Each later burst
 * places four explosions 90 degrees apart on a cross turned by a random angle, with each arm 24
 * pixels longer than the last.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    public class CrossExplosionSequence : SpriteAnimator
    {
        int index;
        int indexMax;
        int delay;
        int delayMax;
        float angleOffset;
        float length;

        public CrossExplosionSequence(Level level, TextureSprite self): base (level, self)
        {
            indexMax = 6;
            delay = 7;
            delayMax = 8;
            angleOffset = Geometry.Rad(Utility.Randomize(360.0f));
            for (int i = 0; i < 10; i++)
            {
                float dist = Utility.Randomize(48.0f);
                float angle = Geometry.Rad(Utility.Randomize(360));
                Vector2 pos = self.Pos + Geometry.ToVector(dist, angle);
                level.effects.CreateSmallExplosion(pos, self.Layer);
            }
        }

        /// <summary>
        /// Nothing runs while the sprite has no layer. Bursts come after 7, 8, 9 and so on updates,
        /// because delayMax grows after each burst. The sixth burst, with arms of 144, destroys the
        /// sprite.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (self.Layer == null)
                return;
            delay--;
            if (delay <= 0)
            {
                delay = delayMax;
                delayMax++;
                length += 24;
                for (int i = 0; i < 4; i++)
                {
                    var angle = angleOffset + i * Geometry.Rad(90);
                    float x = self.X + length * Geometry.Sin(angle);
                    float y = self.Y + length * Geometry.Cos(angle);
                    Vector2 pos = new Vector2(x, y);
                    level.effects.CreateSmallExplosion(pos, self.Layer);
                }
                index++;
                if (index >= indexMax)
                    self.destroy();
            }
            base.Update(parent);
        }
    }
}
