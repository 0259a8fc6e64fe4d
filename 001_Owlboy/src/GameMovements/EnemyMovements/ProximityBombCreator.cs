/*
 * Builds and pools ProximityBombs. Each premade bomb gets a texture sprite, a physical particle
 * that bounces from the ground, and a DeleteWhen animator that removes it once it is 100 below the
 * camera's bottom. GetOrNew creates a creator and returns whatever Init hands back for the 43×55
 * texture. Closest lets the bombs decide which one peeps.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ProximityBombCreator : OldEffectCreator<ProximityBomb>
    {
        public ProximityBombCreator(Level level) : base(level)
        {
        }

        public static ProximityBombCreator GetOrNew(Level level)
        {
            ProximityBombCreator creator = new ProximityBombCreator(level);
            // Init may return a different creator than the one passed in, so the result is cast
            // and used instead.
            creator = (ProximityBombCreator)Init(creator, 43, 55, 100, "Levels\\Hazards\\sprPirateSmallBomb_43x55");
            AudioManager.PreloadSound("torqueThrow1");
            return creator;
        }

        protected override ProximityBomb PremakeParticle()
        {
            var newSprite = GetTextureSprite();
            newSprite.setOriginMiddle();

            var particle1 = EffectCreator.CreatePhysicalParticle(level, newSprite, 0, new Rad(0), new Rad(0), 0);
            particle1.bounceFromGround = true;

            var bomb = new ProximityBomb(level, newSprite, this, particle1);
            var wait = new DeleteWhen(level, newSprite, spr => spr.Y > level.cam.Bottom() + 100);
            newSprite.AddAnimators(bomb, wait);

            return bomb;
        }

        public bool Closest(ProximityBomb bomb)
        {
            var hero = level.hero;
            var distance = bomb.self.DistanceSquared(hero);
            // Returns false as soon as any active bomb is strictly closer to the hero. The bomb's
            // own entry and bombs at equal distance do not count, so tied bombs all return true.
            foreach (var other in activeParticles)
            {
                var otherDistance = other.self.DistanceSquared(hero);
                if (otherDistance < distance)
                    return false;
            }

            return true;
        }
    }
}
