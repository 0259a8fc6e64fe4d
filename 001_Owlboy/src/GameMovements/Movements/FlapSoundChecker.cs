/*
 * Swaps the hero's flap sounds and flap volume when the hero enters any of this sprite's defined
 * rectangles. LoadAdditionalContent catches a hero who starts inside, and Update applies the set
 * again only on each fresh entry, with isInside remembering which side the hero is on. Leaving the
 * area changes nothing.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Parse = GamedevUtility.Parse;

namespace Owlboy.GameMovements.Movements
{
    public class FlapSoundChecker : SpriteAnimator
    {
        bool isInside = false;
        string[] flapSoundList;

        float flapVolume = -12;

        public FlapSoundChecker(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // The first argument is the volume and the rest are sound names: "-6", "a", "b" give
            // volume -6 and sounds {a, b}, and a single argument leaves the sound list empty.
            flapVolume = Parse.AsFloat(args[0]);

            flapSoundList = new string[args.Count - 1];
            for (int i = 1; i < args.Count; i++)
            {
                flapSoundList[i - 1] = args[i];
            }
        }

        public override void LoadAdditionalContent()
        {
            foreach (Rectangle rect in self.definedRectangles)
            {
                if (rect.Intersects(level.hero.collisionRect))
                {
                    isInside = true;
                    level.heroMove.SetFlapSoundVolume(flapVolume);
                    level.heroMove.SetFlapSounds(flapSoundList);
                    break;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            // While inside, only re-test whether any rectangle still touches the hero, so the
            // sounds are not reapplied every frame.
            if (isInside)
            {
                isInside = false;
                foreach (Rectangle rect in self.definedRectangles)
                {
                    if (rect.Intersects(level.hero.collisionRect))
                    {
                        isInside = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (Rectangle rect in self.definedRectangles)
                {
                    if (rect.Intersects(level.hero.collisionRect))
                    {
                        isInside = true;
                        level.heroMove.SetFlapSoundVolume(flapVolume);
                        level.heroMove.SetFlapSounds(flapSoundList);
                        break;
                    }
                }
            }
        }
    }
}
