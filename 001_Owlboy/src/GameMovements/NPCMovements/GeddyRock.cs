/*
 * Moves a thrown rock along a falling arc and hurts the first enemy it touches. The constructor
 * seeds a float position and velocity from the sprite. Each Update adds the velocity to that
 * position and pushes it to the sprite, then tests nearby enemies, destroying the rock once a hit
 * reports its target destroyed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.NPCMovements
{
    public class GeddyRock : SpriteAnimator
    {
        Vector2 pos;
        Vector2 velocity;
        Gravity grav;
        
        public GeddyRock(Level level, TextureSprite self, float speedX, float speedY) : base(level, self)
        {
            pos = self.Pos;
            velocity = new Vector2(speedX, speedY);
            self.setOriginMiddle();
            // Collision box is 16 by 16, centred on the middle origin set just above.
            self.SetCollisionDefinition(-8, -8, 16, 16);
        }
        
        public override void Update(Sprite parent)
        {
            // Vertical speed is stepped each frame through StepTowards, so the throw bends instead
            // of flying straight.
            velocity.Y = Utility.StepTowards(velocity.Y, 0.3f, 12);

            pos += velocity;
            self.SetPosition(pos);

            if (!self.ShouldDelete())
            {
                // Broad phase: only sprites the enemy searcher returns near the rock's box get the
                // exact intersection test below.
                FastClearList<Sprite> sprts = level.enemySearcher.GetCloseSprites(self.collisionRect);
                foreach (var enemySprite in sprts)
                {
                    if (self.collisionRect.Intersects(enemySprite.collisionRect))
                    {
                        Option<IShootable> sho = enemySprite.TryGetAnimator<IShootable>();

                        if (sho.HasValue)
                        {
                            // Damage is 0, and the return value says whether the enemy was
                            // destroyed; only then is the rock removed and the scan stopped, so it
                            // cannot hit a second enemy.
                            bool isDestroyed = sho.Value.HurtEnemy(0, "GeddyRock", this);

                            if (isDestroyed)
                            {
                                self.destroy();
                                break;
                            }
                        }
                    }                    
                }
            }
            base.Update(parent);
        }
    }
}
