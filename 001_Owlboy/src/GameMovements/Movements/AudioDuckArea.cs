/*
 * While the hero touches any defined rectangle, each frame ducks or unducks the music according to
 * the boolean argument; outside the rectangles the music is left as it is.
 */
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class AudioDuckArea : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        bool isDuck;

        public AudioDuckArea(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            isDuck = args[0].AsBool();
        }

        public override void Update(Sprite parent)
        {
            foreach (Rectangle r in self.definedRectangles)
            {
                // Overlapping rectangles make the same call once for each rectangle the hero
                // touches.
                if (level.hero.Intersects(r))
                {
                    if (isDuck)
                    {
                        AudioManager.DuckMusic();
                    }
                    else
                    {
                        AudioManager.UnduckMusic();
                    }
                }
            }
        }
    }
}
